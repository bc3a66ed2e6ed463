/// <summary>
/// The name SplashTurretBuilding gives the state of its burst (an AttackBurst, whose state is a
/// BULLET_STATE).
/// </summary>
public static class BURST_STATE
{
	public const BULLET_STATE WAITING = BULLET_STATE.WAITING;
}
