/*
 * Pairs a stage game object with its bounding box.
 */
using UnityEngine;

public class StageTreeObject
{
	public Bounds rect;
	public GameObject go;
}
