/// <summary>
/// MapBuilding.type, set on the building prefabs (ResourceBuilding sets RESOURCE itself).
/// </summary>
public enum BUILDING_TYPE
{
	HOMEBASE,
	RESOURCE,
	WALL,
	TREE,
	SIEGE,
	BONUS,
	OREBONUS,
}
