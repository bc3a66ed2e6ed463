/// <summary>
/// Steps of a skill in play: the intro, placing it, its effect, done.
/// </summary>
public enum CHAR_SKILL_STATE
{
	INIT,
	INTRO,
	POSITION,
	EFFECT,
	END,
}
