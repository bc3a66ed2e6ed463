/*
 * A building that reports a fixed resource amount and identifies itself as a resource building.
 */
using UnityEngine;

public class ResourceBuilding : MapBuilding
{
	public float resourceGet = 50;	
	
	public override void Init ()
	{
		base.Init ();
		// This runs after base.Init, so the marker setup there used the type set beforehand.
		type = BUILDING_TYPE.RESOURCE;
	}
	
	public float GetResources ()
	{
		return resourceGet;
	}
}
