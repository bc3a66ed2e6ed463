using System.Collections.Generic;

/// <summary>
/// One rarity (system "rarityItems"); rdesc holds the star count as text.
/// </summary>
public class rarityDataObject : DataObject
{
	public int rarity_id;
	public string name;
	public string rdesc;

	public rarityDataObject()
	{
	}

	/// <summary>
	/// {rarity_id, name, rdesc}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("rarity_id"))
			rarity_id = ToInt(d["rarity_id"]);

		if (d.ContainsKey("name"))
			name = ToString(d["name"]);

		if (d.ContainsKey("rdesc"))
			rdesc = ToString(d["rdesc"]);
	}
}
