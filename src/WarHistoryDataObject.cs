/*
 * Holds one war battle record read from a decoded JSON dictionary. ProcessObject copies each known
 * key into the matching field through DataObject.ToInt or ToString, and absent keys leave their
 * field unchanged, so a fresh object keeps 0 or null for them. Process runs a response's data
 * through the same path, and warDetailDataObject builds one of these for each entry of a stage's
 * history list.
 */
using UnityEngine;
using System.Collections.Generic;

public class WarHistoryDataObject : DataObject {

	public int warstage_game_id;
	public int warstage_id;
	public int guild_war_id;
	public int attack_member_id;
	public int defend_member_id;
	public int status;
	public int result;
	public int stars;
	public int lumber;
	public int gold;
	public int crystal;
	public int exp;
	public int has_replay;

	public string nickname;

	/// <summary>
	/// The cast throws InvalidCastException for any non-dictionary input; a null input passes the
	/// cast and then fails at the first ContainsKey.
	/// </summary>
	public override void ProcessObject (object obj)
	{
		Dictionary<string,object> dict = (Dictionary<string,object>) obj;
		if( dict.ContainsKey("warstage_game_id") ){
			this.warstage_game_id = DataObject.ToInt(dict["warstage_game_id"]);
		}
		if( dict.ContainsKey("warstage_id") ){
			this.warstage_id = DataObject.ToInt(dict["warstage_id"]);
		}
		if( dict.ContainsKey("guild_war_id") ){
			this.guild_war_id = DataObject.ToInt(dict["guild_war_id"]);
		}
		if( dict.ContainsKey("attack_member_id") ){
			this.attack_member_id = DataObject.ToInt(dict["attack_member_id"]);
		}
		if( dict.ContainsKey("defend_member_id") ){
			this.defend_member_id = DataObject.ToInt(dict["defend_member_id"]);
		}
		if( dict.ContainsKey("status") ){
			this.status = DataObject.ToInt(dict["status"]);
		}
		if( dict.ContainsKey("result") ){
			this.result = DataObject.ToInt(dict["result"]);
		}
		if( dict.ContainsKey("stars") ){
			this.stars = DataObject.ToInt(dict["stars"]);
		}
		if( dict.ContainsKey("lumber") ){
			this.lumber = DataObject.ToInt(dict["lumber"]);
		}
		if( dict.ContainsKey("gold") ){
			this.gold = DataObject.ToInt(dict["gold"]);
		}
		if( dict.ContainsKey("crystal") ){
			this.crystal = DataObject.ToInt(dict["crystal"]);
		}
		if( dict.ContainsKey("exp") ){
			this.exp = DataObject.ToInt(dict["exp"]);
		}
		if( dict.ContainsKey("has_replay") ){
			this.has_replay = DataObject.ToInt(dict["has_replay"]);
		}
		if( dict.ContainsKey("nickname") ){
			this.nickname = DataObject.ToString(dict["nickname"]);
		}
	}
	/// <summary>
	/// Process expects response.data to be the record dictionary itself, not a wrapper around it.
	/// </summary>
	public override void Process (DataResponse response)
	{
		this.ProcessObject (response.data);
	}

}
