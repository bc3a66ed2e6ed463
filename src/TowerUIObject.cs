/*
 * Plain holder that ties a tower's UI icon, its data, its drag handler and its map object
 * together.
 */
using UnityEngine;

public class TowerUIObject
{
	public GameObject			uiicon;
	
	public defenseTowerDataObject	data;

	public TowerDragDrop 		tdragdrop;
	public MapObject			tower;
}
