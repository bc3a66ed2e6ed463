/// <summary>
/// The name SiegeSlinger gives its own MapObject.state once its HP is gone (it compares it with
/// OBJECT_STATE).
/// </summary>
public static class CATAPULT_STATE
{
	public const OBJECT_STATE DESTROY = OBJECT_STATE.FALLING;
}
