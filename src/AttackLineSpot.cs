/*
 * Holds one attack spot's open flag, index and world position.
 */
using UnityEngine;

public class AttackLineSpot 
{
	public bool isOpen = false;
	public int index;
	public Vector3 pos = Vector3.zero;
	
	public AttackLineSpot() {
	}
}
