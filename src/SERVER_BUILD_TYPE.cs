/// <summary>
/// buildDataObject.build_type. DLGBuildList filters with 1 &lt;&lt; build_type, so the values
/// follow its FILTER_* bits.
/// </summary>
public enum SERVER_BUILD_TYPE
{
	STANDARD = 0,
	RESOURCE = 1,
	DEFENSE = 2,
	SPECIAL = 3,
	CATAPULT = 4,
}
