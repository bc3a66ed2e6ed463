/// <summary>
/// How a battle ended; sent to the server as Result, where 1 is a win.
/// </summary>
public enum GAME_RESULT
{
	LOSE = 0,
	WIN = 1,
	QUIT = 2,
}
