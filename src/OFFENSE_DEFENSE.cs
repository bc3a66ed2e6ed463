/// <summary>
/// The offense or defense role of a squad, read from its attackType (UnitManager.IsOffenseAlive):
/// a squad attacks when it deals damage.
/// </summary>
public static class OFFENSE_DEFENSE
{
	public const ATTACK_TYPE ATTACK = ATTACK_TYPE.DAMAGE;
}
