/// <summary>
/// What a squad is doing (UnitObject.status). NORMAL, which catapult shots scatter, is a squad
/// standing idle.
/// </summary>
public enum UNIT_STATUS
{
	IDLE,
	MOVING,
	ATTACKING,
	HIDING,
	DEAD,

	NORMAL = IDLE,
}
