/// <summary>
/// The name the skills give MapObject.state of a destroyed building (they compare it with
/// OBJECT_STATE).
/// </summary>
public static class BLD_STATE
{
	public const OBJECT_STATE DESTROYED = OBJECT_STATE.DESTROYED;
}
