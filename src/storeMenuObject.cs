using System.Collections.Generic;

/// <summary>
/// One tab of the crystal shop (system "storeMenu").
/// </summary>
public class storeMenuObject : DataObject
{
	public string name;
	public int type;
	public int order;

	public storeMenuObject()
	{
	}

	/// <summary>
	/// {name, type, order}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("name"))
			name = ToString(d["name"]);

		if (d.ContainsKey("type"))
			type = ToInt(d["type"]);

		if (d.ContainsKey("order"))
			order = ToInt(d["order"]);
	}
}
