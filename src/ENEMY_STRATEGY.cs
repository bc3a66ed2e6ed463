/// <summary>
/// The stage's aiStrategy number for an enemy squad. EnemyManager sets 1 for squads that come
/// out of hiding, which then charge the base.
/// </summary>
public enum ENEMY_STRATEGY
{
	DEFEND = 0,
	CHARGE_BASE = 1,
	CHARGE_UNIT = 2,
	FLANK_BASE = 3,
	FLANK_UNIT = 4,
	FOLLOW = 5,
}
