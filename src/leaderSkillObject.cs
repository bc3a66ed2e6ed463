using System.Collections.Generic;

/// <summary>
/// One leader skill (system "leaderSkillItems"): units of the element and race (-1 = any) get the
/// percentages added.
/// </summary>
public class leaderSkillObject : DataObject
{
	public int leader_skill_id;
	public string desc;
	public int element;
	public int race;
	public float attack;
	public float defense;
	public float speed;
	public float flank;
	public float hp;

	public leaderSkillObject()
	{
	}

	/// <summary>
	/// {leader_skill_id, desc, element, race, attack, defense, speed, flank, hp}, every key
	/// optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("leader_skill_id"))
			leader_skill_id = ToInt(d["leader_skill_id"]);

		if (d.ContainsKey("desc"))
			desc = ToString(d["desc"]);

		if (d.ContainsKey("element"))
			element = ToInt(d["element"]);

		if (d.ContainsKey("race"))
			race = ToInt(d["race"]);

		if (d.ContainsKey("attack"))
			attack = ToFloat(d["attack"]);

		if (d.ContainsKey("defense"))
			defense = ToFloat(d["defense"]);

		if (d.ContainsKey("speed"))
			speed = ToFloat(d["speed"]);

		if (d.ContainsKey("flank"))
			flank = ToFloat(d["flank"]);

		if (d.ContainsKey("hp"))
			hp = ToFloat(d["hp"]);
	}
}
