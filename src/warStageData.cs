/*
 * Holds one war stage row: ids, owning member, order, prefab, game mode, rewards, stamina cost,
 * time limit, name and label. Process passes response.data to ProcessObject, which copies each key
 * that is present, converting ints with DataObject.ToInt and strings with ToString. Absent keys
 * leave their field unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class warStageData : DataObject {

	public int warstage_id;
	public int guild_war_id;
	public int member_id;
	public string name;
	public string label;
	public int junban;
	public int prefabid;
	public int gamemode;
	public int getexp;
	public int getcoin;
	public int getlumber;
	public int getcrystal;
	public int usestamina;
	public int timelimit;

	public override void Process(DataResponse response){
		this.ProcessObject (response.data);
	}

	/// <summary>
	/// Process DataObject instance
	/// </summary>
	public override void ProcessObject (object obj)
	{
		Dictionary<string,object> dict = (Dictionary<string,object>) obj;
		// Only a null input reaches this check; any other non-dictionary makes the cast above
		// throw.
		if (dict == null) {
			Debug.Log ("no data");
			return;
		}
		
		// Keys are independent: a partial dictionary, e.g. one holding only name, updates just
		// that field and keeps every earlier value.
		if( dict.ContainsKey("warstage_id") ){
			this.warstage_id = DataObject.ToInt(dict["warstage_id"]);
		}
		if( dict.ContainsKey("guild_war_id") ){
			this.guild_war_id = DataObject.ToInt(dict["guild_war_id"]);
		}
		if( dict.ContainsKey("member_id") ){
			this.member_id = DataObject.ToInt(dict["member_id"]);
		}
		if( dict.ContainsKey("junban") ){
			this.junban = DataObject.ToInt(dict["junban"]);
		}
		if( dict.ContainsKey("prefabid") ){
			this.prefabid = DataObject.ToInt(dict["prefabid"]);
		}
		if( dict.ContainsKey("gamemode") ){
			this.gamemode = DataObject.ToInt(dict["gamemode"]);
		}
		if( dict.ContainsKey("getexp") ){
			this.getexp = DataObject.ToInt(dict["getexp"]);
		}
		if( dict.ContainsKey("getcoin") ){
			this.getcoin = DataObject.ToInt(dict["getcoin"]);
		}
		if( dict.ContainsKey("getlumber") ){
			this.getlumber = DataObject.ToInt(dict["getlumber"]);
		}
		if( dict.ContainsKey("getcrystal") ){
			this.getcrystal = DataObject.ToInt(dict["getcrystal"]);
		}
		if( dict.ContainsKey("usestamina") ){
			this.usestamina = DataObject.ToInt(dict["usestamina"]);
		}
		if( dict.ContainsKey("timelimit") ){
			this.timelimit = DataObject.ToInt(dict["timelimit"]);
		}
		if( dict.ContainsKey("name") ){
			this.name = DataObject.ToString(dict["name"]);
		}
		if( dict.ContainsKey("label") ){
			this.label = DataObject.ToString(dict["label"]);
		}

	}
}
