/// <summary>
/// One frame of a two-finger pinch: magnitude is how much the fingers closed, in pixels
/// (negative when they spread).
/// </summary>
public class PinchInfo
{
	public float magnitude;
}
