using System.Collections.Generic;

/// <summary>
/// One unit race (system "raceItems").
/// </summary>
public class raceDataObject : DataObject
{
	public int race_id;
	public string name;
	public string desc;

	public raceDataObject()
	{
	}

	/// <summary>
	/// {race_id, name, desc}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("race_id"))
			race_id = ToInt(d["race_id"]);

		if (d.ContainsKey("name"))
			name = ToString(d["name"]);

		if (d.ContainsKey("desc"))
			desc = ToString(d["desc"]);
	}
}
