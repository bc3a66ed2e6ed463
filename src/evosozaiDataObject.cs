using System.Collections.Generic;

/// <summary>
/// One evolution material (system "sozaiItems").
/// </summary>
public class evosozaiDataObject : DataObject
{
	public int evosozai_id;
	public string name;

	public evosozaiDataObject()
	{
	}

	/// <summary>
	/// {evosozai_id, name}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("evosozai_id"))
			evosozai_id = ToInt(d["evosozai_id"]);

		if (d.ContainsKey("name"))
			name = ToString(d["name"]);
	}
}
