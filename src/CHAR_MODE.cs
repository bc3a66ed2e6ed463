/// <summary>
/// What a character is doing (GameCharacter.curAction); TENGOKU is after death.
/// </summary>
public enum CHAR_MODE
{
	IDLE,
	MOVING,
	ATTACKING,
	VICTORY,
	DYING,
	TENGOKU,
}
