// Stand-in for the native bridge's calendar unit of a local notification.
public enum CalendarUnit_X
{
	Second
}
