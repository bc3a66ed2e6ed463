/// <summary>
/// Orders CharManager.DoCommand gives one side's characters.
/// </summary>
public enum COMMAND
{
	CHARGE,
	ATTACK,
	DEFEND,
}
