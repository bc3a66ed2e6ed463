using System.Collections.Generic;

/// <summary>
/// One crystal-shop item (system "storeItems"): sid is the store SKU, type the shop tab (3 =
/// starter pack), cost the price in yen, units the crystals it gives.
/// </summary>
public class storeDataObject : DataObject
{
	public string sid;
	public int type;
	public int cost;
	public int units;
	public int order;

	public storeDataObject()
	{
	}

	/// <summary>
	/// {sid, type, cost, units, order}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("sid"))
			sid = ToString(d["sid"]);

		if (d.ContainsKey("type"))
			type = ToInt(d["type"]);

		if (d.ContainsKey("cost"))
			cost = ToInt(d["cost"]);

		if (d.ContainsKey("units"))
			units = ToInt(d["units"]);

		if (d.ContainsKey("order"))
			order = ToInt(d["order"]);
	}
}
