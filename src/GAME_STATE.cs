/// <summary>
/// Steps of a battle scene, in order; code tests "state &lt; SET" and the like.
/// </summary>
public enum GAME_STATE
{
	LOAD,
	INIT,
	SET,
	START,
	PATH,
	PLAY,
	RESULT,
	END,
}
