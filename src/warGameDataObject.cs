/*
 * Holds the setup for one war battle against a defender: the game id, the defender's name, rank,
 * league, id and guild, the support character, and the defender's kuni data. ProcessObject copies
 * each present key, stores an error string if one was sent, and always builds a fresh initialised
 * kuni that is filled only when the kuni key exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class warGameDataObject : DataObject {

	public int warstage_game_id;
	public int engunCharId;
	public int engunLevel;

	public string defenderName;
	public int defenderRank;
	public int defenderLeague;
	public int defenderID;
	public guildDataObject defenderGuild;
	public  enemyKuniDataObject kuni;

	public override void Process(DataResponse response){
		this.ProcessObject (response.data);
	}
	
	/// <summary>
	/// Process DataObject instance
	/// </summary>
	public override void ProcessObject (object obj)
	{
		Dictionary<string,object> dict = (Dictionary<string,object>) obj;
		
		// An error does not stop parsing, so any other keys present are still stored.
		if (dict.ContainsKey("error")) {
			error = DataObject.ToString (dict ["error"]);
		}
		
		if( dict.ContainsKey("warstage_game_id") ){
			this.warstage_game_id = DataObject.ToInt(dict["warstage_game_id"]);
		}
		if( dict.ContainsKey("defenderName") ){
			this.defenderName = DataObject.ToString(dict["defenderName"]);
		}
		if( dict.ContainsKey("defenderRank") ){
			this.defenderRank = DataObject.ToInt(dict["defenderRank"]);
		}
		if( dict.ContainsKey("defenderLeague") ){
			this.defenderLeague = DataObject.ToInt(dict["defenderLeague"]);
		}
		if( dict.ContainsKey("defenderID") ){
			this.defenderID = DataObject.ToInt(dict["defenderID"]);
		}
		if( dict.ContainsKey("defenderGuild") ){
			this.defenderGuild = new guildDataObject();
			this.defenderGuild.ProcessObject( dict["defenderGuild"] );
		}
		


		if( dict.ContainsKey("engunCharId") ){
			this.engunCharId = DataObject.ToInt(dict["engunCharId"]);
		}
		
		if( dict.ContainsKey("engunLevel") ){
			this.engunLevel = DataObject.ToInt(dict["engunLevel"]);
		}

		// kuni is never null after a parse, even when the response has no kuni key.
		kuni = new enemyKuniDataObject ();
		kuni.Init ();
		if (dict.ContainsKey ("kuni")) {
			kuni.ProcessObject (dict ["kuni"]);
		}
	}
}
