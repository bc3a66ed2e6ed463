/// <summary>
/// One frame of a two-finger pinch: magnitude is how much the fingers closed, as a fraction of
/// the screen height (negative when they spread).
/// </summary>
public class PinchInfo
{
	public float magnitude;
}
