/// <summary>
/// Where the tutorial shows its tap hint around the target.
/// </summary>
public enum TUT_TAPPOS
{
	NONE,
	ABOVE,
	BELOW,
	LEFT,
	RIGHT,
}
