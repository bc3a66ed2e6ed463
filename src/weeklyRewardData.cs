/*
 * Holds the weekly ranking reward view: the reward tiers, week range, conditions, current and last
 * ranks for player and guild, and the last gifts with their descriptions. ProcessObject rebuilds
 * weeklyRewardList from rewardlist through weeklyRewardDataItem, copies each present scalar key,
 * and, when a user key is present, passes it to DataMaster.instance.userData so the shared user
 * data is updated from the same response.
 */
using UnityEngine;
using System.Collections.Generic;

public class weeklyRewardData : DataObject {

	public List<weeklyRewardDataItem> weeklyRewardList;
	public string weekfrom;
	public string weekto;
	public string playercond;
	public string guildcond;
	public int nowSelfRank;
	public int nowGuildRank;
	public int lastSelfRank;
	public int lastGuildRank;
	public string lastPlayerGift;
	public string lastGuildGift;
	public string lastPlayerGiftDesc;
	public string lastGuildGiftDesc;

	public override void Init(){
	}

	/// <summary>
	/// Process webrequest response
	/// </summary>
	public override void Process (DataResponse response)
	{
		this.ProcessObject (response.data);
	}
	
	/// <summary>
	/// Process DataObject instance
	/// </summary>
	public override void ProcessObject (object obj)
	{
		Dictionary<string,object> dict = (Dictionary<string,object>) obj;
		
		if (dict == null) {
			Debug.Log ("no data");
			return;
		}

		// A new list is built on every parse, so it is empty rather than null when rewardlist is
		// absent, empty or not a list.
		this.weeklyRewardList = new List<weeklyRewardDataItem>();
		if( dict.ContainsKey("rewardlist")){
			List<object> data = dict["rewardlist"] as List<object>;
			if( data != null && data.Count > 0 ){
				for(int i=0;i<data.Count;++i){
					weeklyRewardDataItem d = new weeklyRewardDataItem();
					// A null element yields an item with default fields; any other non-dictionary
					// element makes the item's cast throw.
					d.ProcessObject( data[i] );
					this.weeklyRewardList.Add( d );
				}
			}
		}

		if( dict.ContainsKey("lastPlayerGift") ){
			this.lastPlayerGift = DataObject.ToString(dict["lastPlayerGift"]);
		}
		if( dict.ContainsKey("lastGuildGift") ){
			this.lastGuildGift = DataObject.ToString(dict["lastGuildGift"]);
		}
		if( dict.ContainsKey("lastPlayerGiftDesc") ){
			this.lastPlayerGiftDesc = DataObject.ToString(dict["lastPlayerGiftDesc"]);
		}
		if( dict.ContainsKey("lastGuildGiftDesc") ){
			this.lastGuildGiftDesc = DataObject.ToString(dict["lastGuildGiftDesc"]);
		}
		if( dict.ContainsKey("weekfrom") ){
			this.weekfrom = DataObject.ToString(dict["weekfrom"]);
		}
		if( dict.ContainsKey("weekto") ){
			this.weekto = DataObject.ToString(dict["weekto"]);
		}
		if( dict.ContainsKey("playercond") ){
			this.playercond = DataObject.ToString(dict["playercond"]);
		}
		if( dict.ContainsKey("guildcond") ){
			this.guildcond = DataObject.ToString(dict["guildcond"]);
		}
		if( dict.ContainsKey("nowSelfRank") ){
			this.nowSelfRank = DataObject.ToInt(dict["nowSelfRank"]);
		}
		if( dict.ContainsKey("nowGuildRank") ){
			this.nowGuildRank = DataObject.ToInt(dict["nowGuildRank"]);
		}
		if( dict.ContainsKey("lastSelfRank") ){
			this.lastSelfRank = DataObject.ToInt(dict["lastSelfRank"]);
		}
		if( dict.ContainsKey("lastGuildRank") ){
			this.lastGuildRank = DataObject.ToInt(dict["lastGuildRank"]);
		}

		//user更新
		if( dict.ContainsKey ("user")){
			// This is a side effect on shared state, so processing this response also changes
			// DataMaster.instance.userData.
			DataMaster.instance.userData.ProcessObject(dict ["user"]);
		}
	}
}
