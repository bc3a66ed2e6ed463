using System.Collections.Generic;

/// <summary>
/// One multiplayer league (system "leagueItems").
/// </summary>
public class leagueDataObject : DataObject
{
	public int league_id;
	public string name;

	public leagueDataObject()
	{
	}

	/// <summary>
	/// {league_id, name}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("league_id"))
			league_id = ToInt(d["league_id"]);

		if (d.ContainsKey("name"))
			name = ToString(d["name"]);
	}
}
