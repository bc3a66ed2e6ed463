/// <summary>
/// A character's standing order. SPAWN is 0: the troops just deployed, which the CHARGE and
/// ATTACK commands of CharManager pick out as "think == 0" to send them in.
/// </summary>
public enum CHAR_THINK
{
	SPAWN = 0,
	CHARGE,
	DEFENDING,
	PATROL,
	WALLGUARD,
	SHEILD,
	RESOURCE,
}
