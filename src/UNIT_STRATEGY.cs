/// <summary>
/// charCardDataObject.strategy, the server's number for a unit's special way of fighting.
/// </summary>
public enum UNIT_STRATEGY
{
	CHARGE = 0,
	RANGE = 1,
	SCOUT = 2,
	FRONTBLOCK = 3,
	MULTITARGET = 4,
	BOMB = 5,
	BLAST = 6,
	POISON = 7,
	ACID = 8,
	SCREAM = 9,
	SUMMON = 10,
	SPLIT = 11,
	BREAK = 12,
	SKILL = 13,
}
