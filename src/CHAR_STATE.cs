/// <summary>
/// Life of a GameCharacter: FREE until Init, then ALIVE, then DEAD.
/// </summary>
public enum CHAR_STATE
{
	FREE,
	ALIVE,
	DEAD,
}
