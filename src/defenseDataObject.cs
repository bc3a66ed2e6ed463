using System.Collections.Generic;

/// <summary>
/// A home defense: the units placed on it and its towers. GET_DEFENSE fills the player's own; the
/// multiplayer answers carry the defender's under "defense".
/// </summary>
public class defenseDataObject : DataObject
{
	public List<defenseCharDataObject> defenders = new List<defenseCharDataObject>();
	public List<defenseTowerDataObject> towers = new List<defenseTowerDataObject>();

	public defenseDataObject()
	{
	}

	public override void Init()
	{
		defenders = new List<defenseCharDataObject>();
		towers = new List<defenseTowerDataObject>();
	}

	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}

	/// <summary>
	/// {defenders: [{member_char_id, char_id, level, slot (1-based), start_x, start_y, mpath,
	/// delay, speed, rotation}], towers: [{member_tower_id, tower_id, level, start_x, start_y,
	/// att_val1..att_val5}]}; each list is replaced when sent.
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("defenders"))
		{
			defenders = new List<defenseCharDataObject>();
			List<object> l = d["defenders"] as List<object>;
			if (l != null)
			{
				for (int i = 0; i < l.Count; i++)
				{
					defenseCharDataObject c = new defenseCharDataObject();
					c.ProcessObject(l[i]);
					defenders.Add(c);
				}
			}
		}

		if (d.ContainsKey("towers"))
		{
			towers = new List<defenseTowerDataObject>();
			List<object> l = d["towers"] as List<object>;
			if (l != null)
			{
				for (int i = 0; i < l.Count; i++)
				{
					defenseTowerDataObject t = new defenseTowerDataObject();
					t.ProcessObject(l[i]);
					towers.Add(t);
				}
			}
		}
	}
}
