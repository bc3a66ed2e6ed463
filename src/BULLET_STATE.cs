/// <summary>
/// State of a pooled projectile, burst or explosive.
/// </summary>
public enum BULLET_STATE
{
	WAITING,
	FIRING,
	EXPLODING,
}
