using System.Collections.Generic;

/// <summary>
/// The shared receiver (DataMaster.allDataReciever) of ALL_DATA and of the many calls that answer
/// with the player's new state. It keeps nothing itself but the error: each block goes to its
/// DataMaster object.
/// </summary>
public class allDataObject : DataObject
{
	public allDataObject()
	{
	}

	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}

	/// <summary>
	/// {error?, system?, kuni?, char?, skill?, help?, guide?, defense?, user?}: system is
	/// systemDataObject's shape, kuni kuniDataObject's ({buildlist, buildatts}), char
	/// charDataObject's ({cardData}), skill skillDataObject's, help {helpItems}, guide
	/// {guideItems}, defense {defenders, towers}, user userDataObject's. ALL_DATA sends them all,
	/// the other calls error and user. The masters go first, since the user's buildings and
	/// stamina read them.
	/// </summary>
	public override void ProcessObject(object obj)
	{
		// Shared by every call, so an old error must not survive into the next answer.
		error = string.Empty;

		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		DataMaster dm = DataMaster.instance;

		if (d.ContainsKey("error"))
			error = ToString(d["error"]);

		if (d.ContainsKey("system"))
			dm.systemData.ProcessObject(d["system"]);

		if (d.ContainsKey("kuni"))
			dm.kuniData.ProcessObject(d["kuni"]);

		if (d.ContainsKey("char"))
			dm.charData.ProcessObject(d["char"]);

		if (d.ContainsKey("skill"))
		{
			// skillDataObject only appends, so it starts empty each time.
			dm.skillData.Init();
			dm.skillData.ProcessObject(d["skill"]);
		}

		if (d.ContainsKey("help"))
			dm.helpData.ProcessObject(d["help"]);

		if (d.ContainsKey("guide"))
			dm.guideData.ProcessObject(d["guide"]);

		if (d.ContainsKey("defense"))
			dm.defenseData.ProcessObject(d["defense"]);

		if (d.ContainsKey("user"))
			dm.userData.ProcessObject(d["user"]);
	}
}
