/*
 * Fills one tower of a home defense from a parsed dictionary; defenseDataObject creates one per
 * entry of its "towers" list and calls ProcessObject on it. Each key that is present overwrites
 * its field, so an absent key leaves the field at its previous value, which is zero on a new
 * object.
 */
using System.Collections.Generic;

/// <summary>
/// One tower of a home defense; att_val1..att_val5 are its attributes at its level.
/// </summary>
public class defenseTowerDataObject : DataObject
{
	public int member_tower_id;
	public int tower_id;
	public int level;
	public int start_x;
	public int start_y;
	/// <summary>
	/// Unlike the whole-number fields above, the five attributes are read with ToFloat.
	/// </summary>
	public float att_val1;
	public float att_val2;
	public float att_val3;
	public float att_val4;
	public float att_val5;

	public defenseTowerDataObject()
	{
	}

	/// <summary>
	/// {member_tower_id, tower_id, level, start_x, start_y, att_val1..att_val5}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		// A value that is not a dictionary, including null, returns with every field unchanged.
		if (d == null)
			return;

		if (d.ContainsKey("member_tower_id"))
			member_tower_id = ToInt(d["member_tower_id"]);

		if (d.ContainsKey("tower_id"))
			tower_id = ToInt(d["tower_id"]);

		if (d.ContainsKey("level"))
			level = ToInt(d["level"]);

		if (d.ContainsKey("start_x"))
			start_x = ToInt(d["start_x"]);

		if (d.ContainsKey("start_y"))
			start_y = ToInt(d["start_y"]);

		if (d.ContainsKey("att_val1"))
			att_val1 = ToFloat(d["att_val1"]);

		if (d.ContainsKey("att_val2"))
			att_val2 = ToFloat(d["att_val2"]);

		if (d.ContainsKey("att_val3"))
			att_val3 = ToFloat(d["att_val3"]);

		if (d.ContainsKey("att_val4"))
			att_val4 = ToFloat(d["att_val4"]);

		if (d.ContainsKey("att_val5"))
			att_val5 = ToFloat(d["att_val5"]);
	}
}
