using System.Collections.Generic;

/// <summary>
/// One character (unit) of the master data: its battle values per level and what it evolves into.
/// </summary>
public class charCardDataObject : DataObject
{
	public class EvolveData
	{
		public int evolve_targetid;
		public int[] evolve_ids = new int[0];
		public int[] evolve_num = new int[0];
	}

	public int id;
	public string name;
	public string prefab;
	public int element;
	public int race;
	public int rarity;
	public int maxlevel;
	public int leadership;
	public int leader_skill_id;
	public int linked_char_id;
	public int skillID;
	public int skillMinUnitCount;
	public int targetType;
	public int attackType;
	public int strategy;
	public int sex;
	public int explosiveHitAll;
	public int projectileStartY;
	public int projectileTween;
	public int se_shoot;
	public int se_hit;
	public int se_explode;
	public float skillChargeRate;
	public float attackHitTime;
	public float falltime;
	public float explosiveDamageTime;
	public float explosiveHt;
	public float explosiveRange;
	public float projectileArc;
	public float projectileSpeed;

	// One entry a level (most callers index level - 1).
	public float[] hp = new float[0];
	public float[] attack = new float[0];
	public float[] defense = new float[0];
	public float[] speed = new float[0];
	public float[] accel = new float[0];
	public float[] ambushing = new float[0];
	public float[] attackDistance = new float[0];
	public float[] attackRange = new float[0];
	public float[] attackRate = new float[0];
	public float[] flanking = new float[0];
	public float[] deployCost = new float[0];
	public int[] deployCount = new int[0];
	public int[] gridx = new int[0];
	public int[] gridy = new int[0];
	public int[] gridn = new int[0];
	public int[] skillGrade = new int[0];
	public int[] nextlevel = new int[0];
	public int[] exp = new int[0];
	public int[] sell = new int[0];
	// TARGET_TYPE values this unit can hit.
	public int[] hitTargets = new int[0];

	// The units it can evolve into; evolve_ids and evolve_num are the materials and their counts.
	public List<EvolveData> evolve = new List<EvolveData>();

	public charCardDataObject()
	{
	}

	/// <summary>
	/// Soldiers in the squad at a level: one per grid cell (gridx by gridy), times the cell's
	/// layout gridn (4 a 2 by 2 block, 2 a row, else one), as CardHolder.DeployTroopsInGrid spawns
	/// them. A full squad is 12.
	/// </summary>
	public int ucount(int level)
	{
		int i = level - 1;
		if (i < 0 || i >= gridx.Length || i >= gridy.Length || i >= gridn.Length)
			return 0;
		int perCell = (gridn[i] == 4) ? 4 : (gridn[i] == 2) ? 2 : 1;
		return gridx[i] * gridy[i] * perCell;
	}

	/// <summary>
	/// {id, name, prefab, element, race, rarity, maxlevel, leadership, leader_skill_id,
	/// linked_char_id, skillID, skillMinUnitCount, targetType, attackType, strategy, sex,
	/// explosiveHitAll, projectileStartY, projectileTween, se_shoot, se_hit, se_explode,
	/// skillChargeRate, attackHitTime, falltime, explosiveDamageTime, explosiveHt, explosiveRange,
	/// projectileArc, projectileSpeed: scalars; hp, attack, defense, speed, accel, ambushing,
	/// attackDistance, attackRange, attackRate, flanking, deployCost, deployCount, gridx, gridy,
	/// gridn, skillGrade, nextlevel, exp, sell: [per level]; hitTargets: [int]; evolve:
	/// [{evolve_targetid, evolve_ids: [int], evolve_num: [int]}]}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("id"))
			id = ToInt(d["id"]);

		if (d.ContainsKey("name"))
			name = ToString(d["name"]);

		if (d.ContainsKey("prefab"))
			prefab = ToString(d["prefab"]);

		if (d.ContainsKey("element"))
			element = ToInt(d["element"]);

		if (d.ContainsKey("race"))
			race = ToInt(d["race"]);

		if (d.ContainsKey("rarity"))
			rarity = ToInt(d["rarity"]);

		if (d.ContainsKey("maxlevel"))
			maxlevel = ToInt(d["maxlevel"]);

		if (d.ContainsKey("leadership"))
			leadership = ToInt(d["leadership"]);

		if (d.ContainsKey("leader_skill_id"))
			leader_skill_id = ToInt(d["leader_skill_id"]);

		if (d.ContainsKey("linked_char_id"))
			linked_char_id = ToInt(d["linked_char_id"]);

		if (d.ContainsKey("skillID"))
			skillID = ToInt(d["skillID"]);

		if (d.ContainsKey("skillMinUnitCount"))
			skillMinUnitCount = ToInt(d["skillMinUnitCount"]);

		if (d.ContainsKey("targetType"))
			targetType = ToInt(d["targetType"]);

		if (d.ContainsKey("attackType"))
			attackType = ToInt(d["attackType"]);

		if (d.ContainsKey("strategy"))
			strategy = ToInt(d["strategy"]);

		if (d.ContainsKey("sex"))
			sex = ToInt(d["sex"]);

		if (d.ContainsKey("explosiveHitAll"))
			explosiveHitAll = ToInt(d["explosiveHitAll"]);

		if (d.ContainsKey("projectileStartY"))
			projectileStartY = ToInt(d["projectileStartY"]);

		if (d.ContainsKey("projectileTween"))
			projectileTween = ToInt(d["projectileTween"]);

		if (d.ContainsKey("se_shoot"))
			se_shoot = ToInt(d["se_shoot"]);

		if (d.ContainsKey("se_hit"))
			se_hit = ToInt(d["se_hit"]);

		if (d.ContainsKey("se_explode"))
			se_explode = ToInt(d["se_explode"]);

		if (d.ContainsKey("skillChargeRate"))
			skillChargeRate = ToFloat(d["skillChargeRate"]);

		if (d.ContainsKey("attackHitTime"))
			attackHitTime = ToFloat(d["attackHitTime"]);

		if (d.ContainsKey("falltime"))
			falltime = ToFloat(d["falltime"]);

		if (d.ContainsKey("explosiveDamageTime"))
			explosiveDamageTime = ToFloat(d["explosiveDamageTime"]);

		if (d.ContainsKey("explosiveHt"))
			explosiveHt = ToFloat(d["explosiveHt"]);

		if (d.ContainsKey("explosiveRange"))
			explosiveRange = ToFloat(d["explosiveRange"]);

		if (d.ContainsKey("projectileArc"))
			projectileArc = ToFloat(d["projectileArc"]);

		if (d.ContainsKey("projectileSpeed"))
			projectileSpeed = ToFloat(d["projectileSpeed"]);

		if (d.ContainsKey("hp"))
			hp = ToFloatArray(d["hp"]);

		if (d.ContainsKey("attack"))
			attack = ToFloatArray(d["attack"]);

		if (d.ContainsKey("defense"))
			defense = ToFloatArray(d["defense"]);

		if (d.ContainsKey("speed"))
			speed = ToFloatArray(d["speed"]);

		if (d.ContainsKey("accel"))
			accel = ToFloatArray(d["accel"]);

		if (d.ContainsKey("ambushing"))
			ambushing = ToFloatArray(d["ambushing"]);

		if (d.ContainsKey("attackDistance"))
			attackDistance = ToFloatArray(d["attackDistance"]);

		if (d.ContainsKey("attackRange"))
			attackRange = ToFloatArray(d["attackRange"]);

		if (d.ContainsKey("attackRate"))
			attackRate = ToFloatArray(d["attackRate"]);

		if (d.ContainsKey("flanking"))
			flanking = ToFloatArray(d["flanking"]);

		if (d.ContainsKey("deployCost"))
			deployCost = ToFloatArray(d["deployCost"]);

		if (d.ContainsKey("deployCount"))
			deployCount = ToIntArray(d["deployCount"]);

		if (d.ContainsKey("gridx"))
			gridx = ToIntArray(d["gridx"]);

		if (d.ContainsKey("gridy"))
			gridy = ToIntArray(d["gridy"]);

		if (d.ContainsKey("gridn"))
			gridn = ToIntArray(d["gridn"]);

		if (d.ContainsKey("skillGrade"))
			skillGrade = ToIntArray(d["skillGrade"]);

		if (d.ContainsKey("nextlevel"))
			nextlevel = ToIntArray(d["nextlevel"]);

		if (d.ContainsKey("exp"))
			exp = ToIntArray(d["exp"]);

		if (d.ContainsKey("sell"))
			sell = ToIntArray(d["sell"]);

		if (d.ContainsKey("hitTargets"))
			hitTargets = ToIntArray(d["hitTargets"]);

		if (d.ContainsKey("evolve"))
		{
			evolve = new List<EvolveData>();
			List<object> l = d["evolve"] as List<object>;
			if (l != null)
			{
				for (int i = 0; i < l.Count; i++)
				{
					Dictionary<string, object> e = l[i] as Dictionary<string, object>;
					if (e == null)
						continue;
					EvolveData ev = new EvolveData();
					if (e.ContainsKey("evolve_targetid"))
						ev.evolve_targetid = ToInt(e["evolve_targetid"]);
					if (e.ContainsKey("evolve_ids"))
						ev.evolve_ids = ToIntArray(e["evolve_ids"]);
					if (e.ContainsKey("evolve_num"))
						ev.evolve_num = ToIntArray(e["evolve_num"]);
					evolve.Add(ev);
				}
			}
		}
	}
}
