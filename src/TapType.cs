/// <summary>
/// How a touch ended: SINGLE for a short touch that hardly moved (a tap), NONE for a drag or a
/// hold.
/// </summary>
public enum TapType
{
	NONE,
	SINGLE,
}
