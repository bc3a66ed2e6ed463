using UnityEngine;

/// <summary>
/// Effect prefabs and textures that the battle scenes (Game, SetDefense, replay) spawn often, held
/// on the scene's main object. Init makes this the shared instance and loads from Resources (FXs/)
/// whatever the scene left unassigned.
/// </summary>
public class GamePreloaded : MonoBehaviour
{
	public static GamePreloaded instance = null;

	// Skill magic circles, indexed by element.
	public Texture[] mcircles;
	// Status flashers, indexed by the id CharStatus passes.
	public GameObject[] flasher;
	public GameObject[] meleeEffects;
	public GameObject[] shadows;
	// Building damage smoke: small and big.
	public GameObject[] bsmoke;
	// Tactic effects, indexed by side - 1.
	public GameObject[] flankEffect;
	public GameObject[] ambushEffect;
	public GameObject[] discoverEffect;

	public GameObject harpyScream;
	public GameObject deadArise;
	public GameObject summonDeadRing;
	public GameObject splitRocks;
	public GameObject splitRocksSmall;

	public GameObject bldBigExplosion;
	public GameObject bldGoldExplosion;
	public GameObject bldOreExplosion;
	public GameObject bldSmallExplosion;

	public GameObject unitDieEffect;
	public GameObject enemyDieEffect;
	public GameObject chargedOnEffect;

	public void Init()
	{
		instance = this;

		mcircles = LoadTextures(mcircles, "mcircle", 5);
		flasher = LoadPrefabs(flasher, "Flasher", 7);
		meleeEffects = LoadPrefabs(meleeEffects, "MeleeHit", 2);
		shadows = LoadPrefabs(shadows, "Shadow", 1);
		bsmoke = LoadPrefabs(bsmoke, "BuildingSmoke", 2);
		flankEffect = LoadPrefabs(flankEffect, "FlankEffect", 2);
		ambushEffect = LoadPrefabs(ambushEffect, "AmbushEffect", 2);
		discoverEffect = LoadPrefabs(discoverEffect, "DiscoverEffect", 2);

		harpyScream = LoadPrefab(harpyScream, "HarpyScream");
		deadArise = LoadPrefab(deadArise, "DeadArise");
		summonDeadRing = LoadPrefab(summonDeadRing, "SummonDeadRing");
		splitRocks = LoadPrefab(splitRocks, "SplitRocks");
		splitRocksSmall = LoadPrefab(splitRocksSmall, "SplitRocksSmall");

		bldBigExplosion = LoadPrefab(bldBigExplosion, "BuildingExplosionBig");
		bldGoldExplosion = LoadPrefab(bldGoldExplosion, "BuildingExplosionGold");
		bldOreExplosion = LoadPrefab(bldOreExplosion, "BuildingExplosionOre");
		bldSmallExplosion = LoadPrefab(bldSmallExplosion, "BuildingExplosionSmall");

		// The prefab names match the die scripts they carry.
		unitDieEffect = LoadPrefab(unitDieEffect, "UnitDie");
		enemyDieEffect = LoadPrefab(enemyDieEffect, "EnemyDie");
		chargedOnEffect = LoadPrefab(chargedOnEffect, "ChargedOn");
	}

	/// <summary>
	/// Called when the battle scene ends.
	/// </summary>
	public void Destroy()
	{
		if (instance == this) {
			instance = null;
		}
	}

	GameObject LoadPrefab(GameObject cur, string name)
	{
		if (cur != null) {
			return cur;
		}
		return Resources.Load("FXs/" + name) as GameObject;
	}

	// Arrays keep the entries already set and are filled up to the count the callers index.
	GameObject[] LoadPrefabs(GameObject[] cur, string name, int count)
	{
		GameObject[] list = new GameObject[count];
		for (int i = 0; i < count; i++) {
			GameObject o = (cur != null && i < cur.Length) ? cur[i] : null;
			list[i] = LoadPrefab(o, name + i);
		}
		return list;
	}

	Texture[] LoadTextures(Texture[] cur, string name, int count)
	{
		Texture[] list = new Texture[count];
		for (int i = 0; i < count; i++) {
			Texture t = (cur != null && i < cur.Length) ? cur[i] : null;
			if (t == null) {
				t = Resources.Load("FXs/" + name + i) as Texture;
			}
			list[i] = t;
		}
		return list;
	}
}
