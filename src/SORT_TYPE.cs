/// <summary>
/// Sort order of a character list. DLGSortChar returns the number of the chosen order (hp 1 to
/// rarity 8) and UISortReciever keeps it in PlayerPrefs LAST_CHAR_SORT, whose default 5 is ENTER;
/// ID, the dictionary's order, is not offered there.
/// </summary>
public enum SORT_TYPE
{
	ID = 0,
	HP = 1,
	ATTACK = 2,
	SPEED = 3,
	LEVEL = 4,
	ENTER = 5,
	COST = 6,
	DEFENSE = 7,
	RARITY = 8,
}
