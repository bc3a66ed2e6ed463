/// <summary>
/// Names the battle code gives MapObject.state when it checks a building (it compares them with
/// OBJECT_STATE): DESTROYED once gone, the others from the moment its HP reaches zero.
/// </summary>
public static class BUILDING_STATE
{
	public const OBJECT_STATE CONFIRMED = OBJECT_STATE.FALLING;
	public const OBJECT_STATE DEAD = OBJECT_STATE.FALLING;
	public const OBJECT_STATE DESTROY = OBJECT_STATE.FALLING;
	public const OBJECT_STATE DESTROYING = OBJECT_STATE.FALLING;
	public const OBJECT_STATE DESTROYED = OBJECT_STATE.DESTROYED;
}
