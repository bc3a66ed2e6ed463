/*
 * Keeps the buildings of both sides of a battle in two lists and answers side-relative queries on
 * them: friendly or hostile lists, the first home base, siege or resource building, summed energy,
 * and whether a unit stands among trees. AddBuilding instantiates a prefab, files its MapBuilding
 * under the caller's side and initializes it. Init must run first because it creates the lists and
 * publishes the static instance. Proc is the per-frame step that ticks every building and
 * recomputes the destroyed and under-attack flags that other code reads from the public fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingManager
{
	BaseMain main;
	/// <summary>
	/// Holds buildings added with side ATTACKER.
	/// </summary>
	List<MapBuilding> defense_b;
	/// <summary>
	/// Holds buildings added with any side other than ATTACKER.
	/// </summary>
	List<MapBuilding> enemy_b;
	/// <summary>
	/// Shared list returned by the target getters when SceneID is 4; every caller receives this
	/// same instance, so nothing should be added to it.
	/// </summary>
	List<MapBuilding> empty;

	public static BuildingManager instance = null;

	/// <summary>
	/// Proc only ever sets these two flags to true and never clears them.
	/// </summary>
	public bool isAttackerBaseDestroyed = false;
	public bool isEnemyBaseDestroyed = false;

	public bool isAttackerAllDestroyed = false;
	public bool isEnemyAllDestroyed = false;

	public int enemyOutpostDestroyed = 0;
	public int attackerOutpostDestroyed = 0;

	public bool attackerBaseUnderAttack = false;
	public bool enemyBaseUnderAttack = false;

	public void Init(BaseMain _main)
	{
		instance = this;
		main = _main;

		defense_b = new List<MapBuilding>();
		enemy_b = new List<MapBuilding>();
		empty = new List<MapBuilding>();
	}

	public void UpdatePathfinder()
	{

	}

	public MapObject AddBuilding(CHAR_SIDE _side, GameObject go, string name, int twr_id, int level)
	{
		// The prefab path is built from the name; if no prefab loads, the method logs a message
		// and returns null without creating anything.
		UnityEngine.Object prefab = Resources.Load("prefabs/buildings/defense/" + name);
		GameObject building = (prefab != null) ? UnityEngine.Object.Instantiate(prefab) as GameObject : null;
		if (building == null)
		{
			Debug.Log("building does not exist");
			return null;
		}

		building.transform.parent = go.transform;

		building.transform.localPosition = new Vector3(0, 0, 0);
		// Attacker buildings are turned 180 degrees about Y, so they face the opposite way from
		// the other side's buildings.
		building.transform.localEulerAngles = new Vector3(0, (_side == CHAR_SIDE.ATTACKER)?180:0 , 0);

		MapObject mo = building.GetComponent<MapObject>();

		if (mo != null)
		{
			mo.side = _side;
			MapBuilding mb = mo as MapBuilding;
			if (mb != null)
			{
				// Level, tower id and side are assigned before mo.Init below, so Init can read
				// them; a MapObject that is not a MapBuilding is initialized but kept in neither
				// list.
				mb.Level = level;
				mb.Tower_id = twr_id;
				if (_side == CHAR_SIDE.ATTACKER)
				{
					defense_b.Add(mb);
				}
				else
				{
					enemy_b.Add(mb);
				}
			}
			mo.Init();
		}
		return mo;
	}
	
	public void Revive(CHAR_SIDE _side)
	{
		if (_side == CHAR_SIDE.ATTACKER)
		{
			foreach(MapBuilding mb1 in defense_b)
			{
				// Trees are skipped only on the attacker side; every enemy-side building is
				// revived, trees included.
				if(mb1.type == BUILDING_TYPE.TREE)
					continue;
				mb1.Revive();
			}
		}
		else 
		{
			foreach(MapBuilding mb2 in enemy_b)
			{
				mb2.Revive();
			}
		}
	}
	
	/// <summary>
	/// Returns true only if every grid cell of the unit lies within 15 units of a grid cell of some
	/// TREE building on either side. Example: cells at 10 and 20 units from the nearest tree cell
	/// give false, and a unit with no grids gives true.
	/// </summary>
	public bool CheckInTrees(MapObject unit)
	{
		float range = 15f;
		List<GameObject> gs = unit.grids;
		
		foreach(GameObject g in gs)//checks for defensebuilding containing tree around it
		{
			bool in_tree = false;
			foreach(MapBuilding mb1 in defense_b)
			{
				if(mb1.type == BUILDING_TYPE.TREE)
				{
					foreach(GameObject t in mb1.grids)
					{
						if(Vector3.Distance(g.transform.position, t.transform.position) < range)
						{
							in_tree = true;
							break;
						}
					}
				}
				if(in_tree)
					continue;
			}
			// A cell already covered by an attacker-side tree skips the enemy-side search.
			if(in_tree)
				continue;
			foreach(MapBuilding mb2 in enemy_b)//checks the same in enemybuildings
			{
				if(mb2.type == BUILDING_TYPE.TREE)
				{
					foreach(GameObject t in mb2.grids)
					{
						if(Vector3.Distance(g.transform.position, t.transform.position) < range)
						{
							in_tree = true;
							break;
						}
					}
				}
				if(in_tree)
					continue;
			}
			if(in_tree)
				continue;
			return false;
		}
		return true;
	}

/// <summary>
/// Sums energyPlus over every building of the side, destroyed ones included; a side with no
/// buildings gives 0.
/// </summary>
public float GetEnergyStat(CHAR_SIDE _side)
	{
		float eplus = 0;
		if (_side == CHAR_SIDE.ATTACKER)
		{
			foreach(MapBuilding mb in defense_b)
			{
				eplus += mb.energyPlus;
			}
		}
		else 
		{
			foreach(MapBuilding mb in enemy_b)
			{
				eplus += mb.energyPlus;
			}
		}
		return eplus;
	}

	public void HighlightEnemy(CHAR_SIDE side, bool on)
	{
		List<MapBuilding> targets = null;
		targets = GetAllTargets(side);

		foreach(MapBuilding target in targets)
		{
			if(target.state == OBJECT_STATE.DESTROYED)
				continue;
			target.HighlightTarget(on);
		}
	}

	/// <summary>
	/// Returns the live list rather than a copy, so callers see the same list that AddBuilding and
	/// Proc use.
	/// </summary>
	public List<MapBuilding> GetAllFriendlyTargets (CHAR_SIDE _side)
	{
		if (GameCurrentData.SceneID == 4)
		{
			return empty;
		}

		if (_side == CHAR_SIDE.ATTACKER)
		{
			return defense_b;
		}
		else 
		{
			return enemy_b;
		}
	}

	/// <summary>
	/// Mirrors GetAllFriendlyTargets: an attacker gets the other side's list, and any other side
	/// gets the attacker list.
	/// </summary>
	public List<MapBuilding> GetAllTargets(CHAR_SIDE _side)
	{
		if (GameCurrentData.SceneID == 4)
		{
			return empty;
		}

		if (_side == CHAR_SIDE.ATTACKER)
		{
			return enemy_b;
		}
		else 
		{
			return defense_b;
		}
	}
	
	public void UpdateCamHt(float ht)
	{
		foreach(MapBuilding mb in enemy_b)
		{
			if(mb.state != OBJECT_STATE.DESTROYED)
				mb.UpdateCamHt(ht);
		}
		foreach(MapBuilding mb in defense_b)
		{
			if(mb.state != OBJECT_STATE.DESTROYED)
				mb.UpdateCamHt(ht);
		}
	}

	/// <summary>
	/// Returns the opposing side's first HOMEBASE in insertion order, or null when there is none.
	/// </summary>
	public MapBuilding GetTargetHomeBase(CHAR_SIDE _side)
	{
		if (_side == CHAR_SIDE.ATTACKER)
		{
			foreach(MapBuilding mb in enemy_b)
			{
				if (mb.type == BUILDING_TYPE.HOMEBASE)
				{
					return mb;
				}
			}
		}
		else 
		{
			foreach(MapBuilding mb in defense_b)
			{
				if (mb.type == BUILDING_TYPE.HOMEBASE)
				{
					return mb;
				}
			}
		}
		return null;
	}

	public MapBuilding GetTargetCatapult(CHAR_SIDE _side)
	{
		if (_side == CHAR_SIDE.ATTACKER)
		{
			foreach(MapBuilding mb in enemy_b)
			{
				if (mb.type == BUILDING_TYPE.SIEGE)
				{
					return mb;
				}
			}
		}
		else 
		{
			foreach(MapBuilding mb in defense_b)
			{
				if (mb.type == BUILDING_TYPE.SIEGE)
				{
					return mb;
				}
			}
		}
		return null;
	}

	public void OpenGates(CHAR_SIDE _side)
	{
		// This check tests for ENEMY, so any other side value opens the gates in the attacker
		// list.
		if (_side == CHAR_SIDE.ENEMY)
		{
			foreach(MapBuilding mb in enemy_b)
			{
				if (mb.isGate)
				{
					mb.OpenGate();
				}
			}
		}
		else 
		{
			foreach(MapBuilding mb in defense_b)
			{
				if (mb.isGate)
				{
					mb.OpenGate();
				}
			}
		}
	}

	public ResourceBuilding GetResourceDepo(CHAR_SIDE _side)
	{
		if (_side == CHAR_SIDE.ENEMY)
		{
			foreach(MapBuilding mb in enemy_b)
			{
				if (mb.type == BUILDING_TYPE.RESOURCE)
				{
					// The cast assumes every RESOURCE-typed building is a ResourceBuilding; unlike
					// the target getters, this searches the requested side's own list.
					return (ResourceBuilding)mb;
				}
			}
		}
		else 
		{
			foreach(MapBuilding mb in defense_b)
			{
				if (mb.type == BUILDING_TYPE.RESOURCE)
				{
					return (ResourceBuilding)mb;
				}
			}
		}
		return null;
	}

	public void Destroy()
	{
		instance = null;
	}
	
	public void Proc()
	{
		// The flags are reset on each call and rebuilt by the loops; all-destroyed starts true and
		// is cleared by any standing building that is not a tree.
		attackerBaseUnderAttack = false;
		enemyBaseUnderAttack = false;

		isAttackerAllDestroyed = true;
		isEnemyAllDestroyed = true;

		foreach(MapBuilding mb in defense_b)
		{
			mb.Proc();
			if (mb.state == OBJECT_STATE.DESTROYED)
			{
				if (mb.type == BUILDING_TYPE.HOMEBASE)
				{
					isAttackerBaseDestroyed = true;
				}
			}
			else if (mb.type != BUILDING_TYPE.TREE)
			{
				isAttackerAllDestroyed = false;
			}

			if (mb.type == BUILDING_TYPE.HOMEBASE)
			{
				// A home base counts as under attack while its b_ui_shown flag is set.
				if (mb.b_ui_shown)
				{
					attackerBaseUnderAttack = true;
				}
			}
		}
		foreach(MapBuilding mb in enemy_b)
		{	
			mb.Proc();
			if (mb.state == OBJECT_STATE.DESTROYED)
			{
				if (mb.type == BUILDING_TYPE.HOMEBASE)
				{
					isEnemyBaseDestroyed = true;
				}
			}
			else if (mb.type != BUILDING_TYPE.TREE)
			{
				isEnemyAllDestroyed = false;
			}

			if (mb.type == BUILDING_TYPE.HOMEBASE)
			{
				if (mb.b_ui_shown)
				{
					enemyBaseUnderAttack = true;
				}
			}
		}
	}
}
