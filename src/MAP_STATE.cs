/// <summary>
/// The name UnitObject gives MapObject.state of a building with no HP left (it compares it with
/// OBJECT_STATE).
/// </summary>
public static class MAP_STATE
{
	public const OBJECT_STATE DEAD = OBJECT_STATE.FALLING;
}
