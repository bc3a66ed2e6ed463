/*
 * Stage component holding a setbox reference; isInTrees answers false for every unit.
 */
using UnityEngine;

public class StageObject : MonoBehaviour
{
	public GameObject setbox;
	public bool isInTrees (UnitObject uobj)
	{
		return false;
	}
}
