/*
 * Builds the guild member list from a response, parsing each entry with
 * userGuildDataObject.ProcessObject.
 */
using System.Collections.Generic;

public class guildMemberDataObject : DataObject
{
	public List<userGuildDataObject> members;

	override public void Init()
	{
	}

	override public void DebugData()
	{
	}

	override public void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}

	override public void ProcessObject(object obj)
	{
		Dictionary< string, object> d = obj as Dictionary< string, object >;
		// Replaced on every call, so a response without members gives an empty list.
		members = new List<userGuildDataObject>();
		if(d.ContainsKey("members")){
			List<object> arr = d["members"] as List<object>;
			foreach(object o in arr){
				userGuildDataObject guildMember = new userGuildDataObject();
				guildMember.ProcessObject(o);
				members.Add(guildMember);
			}
		}
	}
}
