using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// One unit placed on a home defense: where it stands, and the route it walks (mpath, parsed into
/// path) after delay, at speed.
/// </summary>
public class defenseCharDataObject : DataObject
{
	public int member_char_id;
	public int char_id;
	public int level;
	public int slot;
	public int start_x;
	public int start_y;
	public string mpath;
	public List<Vector3> path;
	public int delay;
	public int speed;
	public int rotation;

	public defenseCharDataObject()
	{
	}

	/// <summary>
	/// {member_char_id, char_id, level, slot, start_x, start_y, mpath ("x:y:z,x:y:z"), delay,
	/// speed, rotation}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("member_char_id"))
			member_char_id = ToInt(d["member_char_id"]);

		if (d.ContainsKey("char_id"))
			char_id = ToInt(d["char_id"]);

		if (d.ContainsKey("level"))
			level = ToInt(d["level"]);

		if (d.ContainsKey("slot"))
			slot = ToInt(d["slot"]);

		if (d.ContainsKey("start_x"))
			start_x = ToInt(d["start_x"]);

		if (d.ContainsKey("start_y"))
			start_y = ToInt(d["start_y"]);

		if (d.ContainsKey("mpath"))
			mpath = ToString(d["mpath"]);

		if (d.ContainsKey("delay"))
			delay = ToInt(d["delay"]);

		if (d.ContainsKey("speed"))
			speed = ToInt(d["speed"]);

		if (d.ContainsKey("rotation"))
			rotation = ToInt(d["rotation"]);
	}

	/// <summary>
	/// Rebuilds path from mpath, as userStageDataObjectStage does for stage enemies: points
	/// without three numbers are dropped, and a string of three characters or fewer is no path.
	/// </summary>
	public void ParsePathData()
	{
		path = new List<Vector3>();
		if (mpath == null || mpath.Length <= 3)
			return;

		string[] pointSet = mpath.Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
		for (int j = 0; j < pointSet.Length; ++j)
		{
			string[] points = pointSet[j].Split(":".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
			if (points.Length != 3)
				continue;

			float x, y, z;
			if (float.TryParse(points[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
				&& float.TryParse(points[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
				&& float.TryParse(points[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
			{
				path.Add(new Vector3(x, y, z));
			}
		}
	}
}
