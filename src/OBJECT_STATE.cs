/// <summary>
/// MapObject.state. A building at zero HP falls (FALLING, the same as being DESTROYING) and then
/// is DESTROYED; the order matters, code tests "state &gt;= ...".
/// </summary>
public enum OBJECT_STATE
{
	IDLE,
	FALLING,
	DESTROYED,

	DESTROYING = FALLING,
}
