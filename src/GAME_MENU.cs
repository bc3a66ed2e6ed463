/// <summary>
/// Which battle menu HomeMain shows.
/// </summary>
public enum GAME_MENU
{
	NONE,
	SETUP,
	PATH,
	GAME,
	RESULT,
}
