/// <summary>
/// charCardDataObject.attackType, the server's number for what a unit's hits do. MELEE and
/// OFFENSE are the names the squad AI and the drag code give a damage dealer (they pick enemies
/// for it and friends for every other type), so they are DAMAGE.
/// </summary>
public enum ATTACK_TYPE
{
	DAMAGE = 0,
	HEAL = 1,
	ATTACKBOOST = 2,
	DEFENSEBOOST = 3,
	REPAIR = 4,

	MELEE = DAMAGE,
	OFFENSE = DAMAGE,
}
