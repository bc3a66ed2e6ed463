using System.Collections.Generic;

/// <summary>
/// Where one area sits on the world map (system "mapAreaItems"); tilen is the map tile that holds
/// it.
/// </summary>
public class mapAreaDataObject : DataObject
{
	public int area_id;
	public int map_x;
	public int map_y;
	public int tilen;

	public mapAreaDataObject()
	{
	}

	/// <summary>
	/// {area_id, map_x, map_y, tilen}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("area_id"))
			area_id = ToInt(d["area_id"]);

		if (d.ContainsKey("map_x"))
			map_x = ToInt(d["map_x"]);

		if (d.ContainsKey("map_y"))
			map_y = ToInt(d["map_y"]);

		if (d.ContainsKey("tilen"))
			tilen = ToInt(d["tilen"]);
	}
}
