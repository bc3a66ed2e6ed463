using System.Collections.Generic;

/// <summary>
/// The BUILD_COLLECT and BUILD_COLLECT_ALL answers: what was gathered, for the effect numbers.
/// </summary>
public class collectDataObject : DataObject
{
	public int collected;
	public int collectgold;
	public int collectore;

	public collectDataObject()
	{
	}

	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}

	/// <summary>
	/// BUILD_COLLECT {collected, user?}; BUILD_COLLECT_ALL {collectgold, collectore, user?}.
	/// The buildings are reloaded from user right after, so the server sends it.
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;

		error = string.Empty;
		if (d.ContainsKey("error"))
			error = ToString(d["error"]);

		if (d.ContainsKey("collected"))
			collected = ToInt(d["collected"]);

		if (d.ContainsKey("collectgold"))
			collectgold = ToInt(d["collectgold"]);

		if (d.ContainsKey("collectore"))
			collectore = ToInt(d["collectore"]);

		if (d.ContainsKey("user"))
			DataMaster.instance.userData.ProcessObject(d["user"]);
	}
}
