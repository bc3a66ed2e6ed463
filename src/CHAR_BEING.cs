/// <summary>
/// The timed status effect a character is under (CharStatus.being); OK is none.
/// </summary>
public enum CHAR_BEING
{
	OK,
	RAGE,
	INSPIRE,
	DEAF,
	POISONED,
	ACID,
	WEAK,
	INVINCIBLE,
	FLANKED,
	AMBUSHED,
	CHARGEDON,
	CHARGEDFROM,
	DISCOVERED,
	HASTE,
	FREEZE,
	PLAUGE,
	ATTAKCKBOOST,
	DEFENSEBOOST,
}
