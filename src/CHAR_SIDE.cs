/// <summary>
/// Which army a character, squad or building belongs to. Saved in replays as a number, and the
/// side effect arrays are indexed by side - 1, so ATTACKER is 1 and ENEMY 2.
/// </summary>
public enum CHAR_SIDE
{
	NONE = 0,
	ATTACKER = 1,
	ENEMY = 2,
	NEUTRAL = 3,
}
