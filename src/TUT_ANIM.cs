/// <summary>
/// The kind of tween a tutorial "animate" line runs.
/// </summary>
public enum TUT_ANIM
{
	MOVE,
	SCALE,
	ROTATE,
}
