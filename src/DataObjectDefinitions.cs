/*
 * These classes turn JSON dictionaries, the Dictionary<string, object> and List<object> values
 * that MiniJSON produces, into typed public fields for leaderboard rows, battle setup, battle and
 * guild war history, inbox messages, search lists, outcomes, polls, profiles, replays, shinka
 * results, skill cards and stage rewards. Most override ProcessObject to copy each recognised key
 * into a field and leave a field unchanged when its key is absent, and most Process overrides just
 * pass response.data to ProcessObject. Container classes build a new list and give each element to
 * ProcessObject on a fresh item; guild, defense and kuni sub-objects are filled the same way. Some
 * responses also pass a "user" sub-dictionary to DataMaster.instance.userData.ProcessObject, so
 * handling them changes shared user state.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;




/// <summary>
/// One leaderboard row; a field whose key is missing from the row keeps its default, 0 for ints and
/// null for strings.
/// </summary>
public class leaderboardDataItem : DataObject
{
	public string nickname;
	public int ring_has;

	public string gname;
	public int gsymbol;
	public int member_id;

	public int mp_win;
	public int mp_loss;
	public int mp_league;

	public int mp_defend_win;
	public int mp_defend_loss;

   	public int userRank;


	public leaderboardDataItem() : base()
	{
		

	}

	/// <summary>
	/// Does not call base.Init, so whatever the base version does is skipped for this type.
	/// </summary>
	public override void Init()
	{

	}

	public override void ProcessObject(object obj)
	{
        // The cast throws InvalidCastException for a non-dictionary, but null passes the cast and
        // the check below then returns, leaving every field unchanged.
        Dictionary<string, object> d = (Dictionary<string, object>)obj;
        if (d == null)
            return;

        if (d.ContainsKey("nickname"))
            nickname = DataObject.ToString(d["nickname"]);

		if (d.ContainsKey("gname"))
            gname = DataObject.ToString(d["gname"]);

        if (d.ContainsKey("ring_has"))
            ring_has = DataObject.ToInt(d["ring_has"]);

       if (d.ContainsKey("gsymbol"))
            gsymbol = DataObject.ToInt(d["gsymbol"]);
		
		if (d.ContainsKey("member_id"))
            member_id = DataObject.ToInt(d["member_id"]);
		
		if (d.ContainsKey("mp_win"))
            mp_win = DataObject.ToInt(d["mp_win"]);
		
		if (d.ContainsKey("mp_loss"))
            mp_loss = DataObject.ToInt(d["mp_loss"]);
		
		if (d.ContainsKey("mp_league"))
            mp_league = DataObject.ToInt(d["mp_league"]);
		
		if (d.ContainsKey("mp_defend_win"))
            mp_defend_win = DataObject.ToInt(d["mp_defend_win"]);
		
		if (d.ContainsKey("mp_defend_loss"))
            mp_defend_loss = DataObject.ToInt(d["mp_defend_loss"]);

        if (d.ContainsKey("userRank"))
            userRank = DataObject.ToInt(d["userRank"]);
	}

	
	/// <summary>
	/// response.data goes straight to ProcessObject, so a response with null data is quietly
	/// ignored by the null check there.
	/// </summary>
	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}
}
/// <summary>
/// Battle setup read from one response: defender name, rank, league, ID and guild, the get and lose
/// amounts, the defense layout and an enemy kuni object.
/// </summary>
public class multipDataObject : DataObject
{
	public userStageDataObjectStage stageDat;
	public defenseDataObject defense;

	public string defenderName;
	public int defenderRank;
	public int defenderLeague;
	public int defenderID;
	public guildDataObject defenderGuild;
	public int multip_game_id;
	public int getcoin;
	public int getlumber;
	public int getexp;
	public int getcrystal;
	public int getrings;
	public int loserings;
	public int engunCharId;
	public int engunLevel;
	public enemyKuniDataObject kuni;
	
	public multipDataObject () : base ()
	{
		
	}
	
	
	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}

	
	public override void ProcessObject(object obj)
	{
		// Unlike leaderboardDataItem there is no null check here, so a null obj makes the first
		// ContainsKey call throw NullReferenceException.
		Dictionary<string, object> d = (Dictionary<string, object>)obj;
		
		// error is not declared in this class; it belongs to the base DataObject.
		if (d.ContainsKey("error"))
			error = DataObject.ToString(d["error"]);
		
		if (d.ContainsKey("defenderName"))
			defenderName = DataObject.ToString(d["defenderName"]);
		
		if (d.ContainsKey("defenderRank"))
			defenderRank = DataObject.ToInt(d["defenderRank"]);
		
		if (d.ContainsKey("defenderLeague"))
			defenderLeague = DataObject.ToInt(d["defenderLeague"]);
		
		if (d.ContainsKey("defenderID"))
			defenderID = DataObject.ToInt(d["defenderID"]);
		
		if (d.ContainsKey("multip_game_id"))
			multip_game_id = DataObject.ToInt(d["multip_game_id"]);
		
		if (d.ContainsKey("getcoin"))
			getcoin = DataObject.ToInt(d["getcoin"]);
		
		if (d.ContainsKey("getlumber"))
			getlumber = DataObject.ToInt(d["getlumber"]);
		
		if (d.ContainsKey("getexp"))
			getexp = DataObject.ToInt(d["getexp"]);
		
		if (d.ContainsKey("getcrystal"))
			getcrystal = DataObject.ToInt(d["getcrystal"]);
		
		if (d.ContainsKey("getrings"))
			getrings = DataObject.ToInt(d["getrings"]);
		
		if (d.ContainsKey("loserings"))
			loserings = DataObject.ToInt(d["loserings"]);
		
		// A new guildDataObject is built only when the key is present; otherwise defenderGuild
		// keeps its earlier value, which is null on a fresh object.
		if (d.ContainsKey("defenderGuild"))
		{
			defenderGuild = new guildDataObject();
			defenderGuild.ProcessObject(d["defenderGuild"]);
		}
		
		if (d.ContainsKey("engunCharId"))
			engunCharId = DataObject.ToInt(d["engunCharId"]);
		
		if (d.ContainsKey("engunLevel"))
			engunLevel = DataObject.ToInt(d["engunLevel"]);
		
		
		
		if (d.ContainsKey("defense"))
		{
			defense = new defenseDataObject();
			defense.ProcessObject(d["defense"]);
		}

		// kuni is always replaced with a fresh, initialised object, even when the "kuni" key is
		// absent, so once this line runs kuni is never null and data from an earlier call is
		// dropped.
		kuni = new enemyKuniDataObject();
		kuni.Init();
		if(d.ContainsKey("kuni"))
			kuni.ProcessObject(d["kuni"]);
	}
}


/// <summary>
/// One entry of battle history, filled by multipHistoryDataObject from each element of its
/// "history" list.
/// </summary>
public class multipHistoryDataItem : DataObject
{



	public int multip_game_id;
	public int attack_member_id;
	public int defend_member_id;
	public int result;
	public int stars;
	public int damage;
	public int lumber;
	public int gold;
	public int ring_lose;
	public int crystal;
	public int exp;
	public int rings;
	/// <summary>
	/// Defaults to 1, not 0, so an entry without a "revenge" key still reads as 1.
	/// </summary>
	public int revenge = 1;
	public int has_replay;

	public string member_name;
	public string member_guild;
	public int member_rank;
	public int member_guild_icon;
	public int member_league;

	public string create_date;
	public string gametype;

	public multipHistoryDataItem()

	{
	}
	

	/// <summary>
	/// No null check; every key is tested on its own, so the order of these checks does not affect
	/// the result.
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;

		if (d.ContainsKey("multip_game_id"))
			multip_game_id = DataObject.ToInt(d["multip_game_id"]);
		
		if (d.ContainsKey("crystal"))
			crystal = DataObject.ToInt(d["crystal"]);

		if (d.ContainsKey("exp"))
			exp = DataObject.ToInt(d["exp"]);

		if (d.ContainsKey("rings"))
			rings = DataObject.ToInt(d["rings"]);

		if (d.ContainsKey("create_date"))
			create_date = DataObject.ToString(d["create_date"]);
		
		if (d.ContainsKey("revenge"))
			revenge = DataObject.ToInt(d["revenge"]);
		
		if (d.ContainsKey("has_replay"))
			has_replay = DataObject.ToInt(d["has_replay"]);
		
		if (d.ContainsKey("gametype"))
			gametype = DataObject.ToString(d["gametype"]);
		
		
		if (d.ContainsKey("member_guild_icon"))
			member_guild_icon = DataObject.ToInt(d["member_guild_icon"]);
		
		if (d.ContainsKey("member_league"))
			member_league = DataObject.ToInt(d["member_league"]);
		
		if (d.ContainsKey("member_name"))
			member_name = DataObject.ToString(d["member_name"]);
		
		if (d.ContainsKey("member_guild"))
			member_guild = DataObject.ToString(d["member_guild"]);
		
		if (d.ContainsKey("member_rank"))
			member_rank = DataObject.ToInt(d["member_rank"]);
		


		if (d.ContainsKey("attack_member_id"))
			attack_member_id = DataObject.ToInt(d["attack_member_id"]);
		
		if (d.ContainsKey("defend_member_id"))
			defend_member_id = DataObject.ToInt(d["defend_member_id"]);
		
		if (d.ContainsKey("result"))
			result = DataObject.ToInt(d["result"]);
		
		if (d.ContainsKey("stars"))
			stars = DataObject.ToInt(d["stars"]);
		
		if (d.ContainsKey("damage"))
			damage = DataObject.ToInt(d["damage"]);
		
		if (d.ContainsKey("lumber"))
			lumber = DataObject.ToInt(d["lumber"]);
		
		if (d.ContainsKey("gold"))
			gold = DataObject.ToInt(d["gold"]);
		
		if (d.ContainsKey("ring_lose"))
			ring_lose = DataObject.ToInt(d["ring_lose"]);
	}
}


/// <summary>
/// One inbox message, built by inboxDataObject for each element of "messages".
/// </summary>
public class inboxDataObjectItem : DataObject
{
	/// <summary>
	/// Starts as an empty string rather than null, so callers get "" when the message has no
	/// "nickname" key.
	/// </summary>
	public string sender_name = string.Empty;

	public int inbox_id;
	public string message;
	public string create_date;
	public int sender_id;
	public int mtype;
	public int guild_invite_id;
	public int sender_league;
	public guildDataObject guildData;

	public inboxDataObjectItem()
	{
	}
	
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;
		

		if (d.ContainsKey("inbox_id"))
			inbox_id = DataObject.ToInt(d["inbox_id"]);
		if (d.ContainsKey("message"))
			message = DataObject.ToString(d["message"]);
		if (d.ContainsKey("sender_id"))
			sender_id = DataObject.ToInt(d["sender_id"]);
		if (d.ContainsKey("mtype"))
			mtype = DataObject.ToInt(d["mtype"]);
		if (d.ContainsKey("guild_invite_id"))
			guild_invite_id = DataObject.ToInt(d["guild_invite_id"]);
		// The sender's name arrives under "nickname" and, further down, the sender's league under
		// "mp_league", not under this class's field names.
		if (d.ContainsKey("nickname"))
			sender_name = DataObject.ToString(d["nickname"]);
		// guildData is built only when a "guild" sub-object is sent; otherwise it stays null on a
		// fresh item.
		if (d.ContainsKey("guild"))
		{
			guildData = new guildDataObject();
			guildData.ProcessObject(d["guild"]);
		}
		if (d.ContainsKey("mp_league"))
			sender_league = DataObject.ToInt(d["mp_league"]);
		if (d.ContainsKey("create_date"))
			create_date = DataObject.ToString(d["create_date"]);
	}
}
/// <summary>
/// Inbox listing: a list of message items and, when sent, an update to the shared user data.
/// </summary>
public class inboxDataObject : DataObject
{
	public List<inboxDataObjectItem> messages;

	public inboxDataObject()
	{
	}

	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}
	
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;
		
		// When "messages" is present, the list is replaced by a new one; if the value is not a
		// List<object> the as-cast gives null and the list stays empty rather than null. Without
		// the key, messages keeps its previous value.
		if (d.ContainsKey("messages"))
		{
			List<object> messageList = d["messages"] as List<object>;
			messages = new List<inboxDataObjectItem>();
			if (messageList != null && messageList.Count > 0)
			{
				for(var j=0; j < messageList.Count; j++)
				{
					inboxDataObjectItem item = new inboxDataObjectItem();
					item.ProcessObject(messageList[j]);
					messages.Add(item);
				}
			}
		}

		// Passes the embedded user dictionary on to DataMaster.instance.userData, a shared object
		// outside this class.
		if (d.ContainsKey("user"))
			DataMaster.instance.userData.ProcessObject(d["user"]);

	}
	
}
/// <summary>
/// Battle history listing; each element of "history" becomes one multipHistoryDataItem.
/// </summary>
public class multipHistoryDataObject : DataObject
{
	public List<multipHistoryDataItem> mpHistory;

	public multipHistoryDataObject()
	{
	}

	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}
	
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;

		Debug.Log("hi");
		if (d.ContainsKey("history"))
		{
			Debug.Log("has hist");
			List<object> historyList = d["history"] as List<object>;
			// The list is recreated on every call that has the key, so items from an earlier call
			// are never kept.
			mpHistory = new List<multipHistoryDataItem>();
			if (historyList != null && historyList.Count > 0)
			{
				for(var j=0; j < historyList.Count; j++)
				{
					multipHistoryDataItem item = new multipHistoryDataItem();
					item.ProcessObject(historyList[j]);
					mpHistory.Add(item);
				}
			}
		}
	}
}
/// <summary>
/// Guild war history; each element of "history" becomes one guildWarHistoryDataItem.
/// </summary>
public class guildWarHistoryDataObject : DataObject
{
	public List<guildWarHistoryDataItem> warHistory;
	
	public guildWarHistoryDataObject()
	{
	}
	
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;
		
		if (d.ContainsKey("history"))
		{
			List<object> historyList = d["history"] as List<object>;
			warHistory = new List<guildWarHistoryDataItem>();
			if (historyList != null && historyList.Count > 0)
			{
				for(var j=0; j < historyList.Count; j++)
				{
					guildWarHistoryDataItem item = new guildWarHistoryDataItem();
					item.ProcessObject(historyList[j]);
					warHistory.Add(item);
				}
			}
		}
	}


	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}

}
/// <summary>
/// One past guild war, holding both guilds as full guildDataObject instances.
/// </summary>
public class guildWarHistoryDataItem : DataObject
{
	public int guild_war_id;
	public guildDataObject guild_a;
	public guildDataObject guild_b;
	public int status;
	public int result;
	public int stars_a;
	public int stars_b;
	public int fromendseconds;

	public guildWarHistoryDataItem()

	{
	}
	
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;
		
		if (d.ContainsKey("guild_war_id"))
			guild_war_id = DataObject.ToInt(d["guild_war_id"]);
		
		// The guild sub-objects arrive under "guild_a_obj" and "guild_b_obj"; each is built only
		// when its key is present.
		if (d.ContainsKey("guild_a_obj"))
		{
			guild_a = new guildDataObject();
			guild_a.ProcessObject(d["guild_a_obj"]);
		}
		
		if (d.ContainsKey("guild_b_obj"))
		{
			guild_b = new guildDataObject();
			guild_b.ProcessObject(d["guild_b_obj"]);
		}
		
		if (d.ContainsKey("status"))
			status = DataObject.ToInt(d["status"]);
		
		if (d.ContainsKey("result"))
			result = DataObject.ToInt(d["result"]);
		
		if (d.ContainsKey("stars_a"))
			stars_a = DataObject.ToInt(d["stars_a"]);
		
		if (d.ContainsKey("stars_b"))
			stars_b = DataObject.ToInt(d["stars_b"]);
		
		if (d.ContainsKey("fromendseconds"))
			fromendseconds = DataObject.ToInt(d["fromendseconds"]);
	}

	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}
}
/// <summary>
/// Guild war events; each element of "events" becomes one guildWarEventDataItem.
/// </summary>
public class guildWarEventDataObject : DataObject
{
	public List<guildWarEventDataItem> warEvents;
	
	public guildWarEventDataObject()
	{
	}
	
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;
		
		if (d.ContainsKey("events"))
		{
			List<object> eventsList = d["events"] as List<object>;
			// A missing or non-list "events" value leaves warEvents empty when the key exists, and
			// unchanged when it does not.
			warEvents = new List<guildWarEventDataItem>();
			if (eventsList != null && eventsList.Count > 0)
			{
				for(var j=0; j < eventsList.Count; j++)
				{
					guildWarEventDataItem item = new guildWarEventDataItem();
					item.ProcessObject(eventsList[j]);
					warEvents.Add(item);
				}
			}
		}
	}


	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}
	
}
/// <summary>
/// One guild war event; attacker and defender are kept as plain strings, not as guild or member
/// objects.
/// </summary>
public class guildWarEventDataItem : DataObject
{
	public int warstage_game_id;
	public int warstage_id;
	public string attacker;
	public string defender;
	public int result;
	public int junban;
	public int stars;
	public int fromendseconds;
	
	public guildWarEventDataItem()
		
	{
	}
	
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;
		
		if (d.ContainsKey("warstage_game_id"))
			warstage_game_id = DataObject.ToInt(d["warstage_game_id"]);
		
		if (d.ContainsKey("warstage_id"))
			warstage_id = DataObject.ToInt(d["warstage_id"]);

		if (d.ContainsKey("result"))
			result = DataObject.ToInt(d["result"]);
		
		if (d.ContainsKey("stars"))
			stars = DataObject.ToInt(d["stars"]);

		if (d.ContainsKey("fromendseconds"))
			fromendseconds = DataObject.ToInt(d["fromendseconds"]);

		if (d.ContainsKey("junban"))
			junban = DataObject.ToInt(d["junban"]);

		if (d.ContainsKey("attacker"))
			attacker = DataObject.ToString(d["attacker"]);
		
		if (d.ContainsKey("defender"))
			defender = DataObject.ToString(d["defender"]);

	}
	
	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}
}
/// <summary>
/// One search candidate, filled by multipStageDataObject for each element of "searchlist".
/// </summary>
public class multipStageDataItem : DataObject
{

	public string defenderName;
	public int defenderID;
	public int defenderRank;
	public int defenderRings;
	public guildDataObject defenderGuild;
	public defenseDataObject defense;
	public int getcoin;
	public int getlumber;
	public int getrings;
	public int loserings;
	public int getcrystal;

	public multipStageDataItem()

	{
	}

	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;
		
		if (d.ContainsKey("defenderID"))
			defenderID = DataObject.ToInt(d["defenderID"]);
		
		if (d.ContainsKey("defenderName"))
			defenderName = DataObject.ToString(d["defenderName"]);
		
		if (d.ContainsKey("defenderRank"))
			defenderRank = DataObject.ToInt(d["defenderRank"]);

	if (d.ContainsKey("defenderRings"))
		defenderRings = DataObject.ToInt(d["defenderRings"]);
		
		if (d.ContainsKey("getcoin"))
			getcoin = DataObject.ToInt(d["getcoin"]);
		
		if (d.ContainsKey("getcrystal"))
			getcrystal = DataObject.ToInt(d["getcrystal"]);

		if (d.ContainsKey("getlumber"))
			getlumber = DataObject.ToInt(d["getlumber"]);
		
		if (d.ContainsKey("getrings"))
			getrings = DataObject.ToInt(d["getrings"]);
		
		if (d.ContainsKey("loserings"))
			loserings = DataObject.ToInt(d["loserings"]);

		if (d.ContainsKey("defenderGuild"))
		{
			defenderGuild = new guildDataObject();
			defenderGuild.ProcessObject(d["defenderGuild"]);
		}
		
		// defense is built only when a "defense" sub-object is sent, so callers must handle null
		// on a fresh item.
		if (d.ContainsKey("defense"))
		{
			defense = new defenseDataObject();
			defense.ProcessObject(d["defense"]);
		}
	
	}
}
/// <summary>
/// Search results plus shieldtime, read from the same response dictionary.
/// </summary>
public class multipStageDataObject : DataObject
{
	public List<multipStageDataItem> mpSearchItems;
	public int shieldtime;
	
	public multipStageDataObject()
	{
	}
	
	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}
	
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;
		
		if (d.ContainsKey("searchlist"))
		{
			List<object> searchList = d["searchlist"] as List<object>;
			mpSearchItems = new List<multipStageDataItem>();
			if (searchList != null && searchList.Count > 0)
			{
				for(var j=0; j < searchList.Count; j++)
				{
					multipStageDataItem item = new multipStageDataItem();
					item.ProcessObject(searchList[j]);
					mpSearchItems.Add(item);
				}
			}
		}

		// shieldtime is read whether or not "searchlist" was present.
		if (d.ContainsKey("shieldtime"))
			shieldtime = DataObject.ToInt(d["shieldtime"]);

	}
}
/// <summary>
/// Outcome of a request: a value, a present ID, a list of presents and an optional user update.
/// </summary>
public class outcomeDataObject : DataObject
{
	public int value;
	public int present_id;

	/// <summary>
	/// Created non-null here, so GetPresentDataById works even before Process has run.
	/// </summary>
	public List<userPresentData> presents = new List<userPresentData>();

	
	public outcomeDataObject() : base ()
	{
		
	}
	
	
	/// <summary>
	/// Reads response.data directly instead of calling ProcessObject, and this class does not
	/// override ProcessObject, so passing a dictionary to ProcessObject runs the base version, not
	/// this parsing.
	/// </summary>
	public override void Process(DataResponse response)
	{

		// No null check: a null data dictionary throws at the first ContainsKey.
		Dictionary<string, object> d = response.data;
		
		if (d.ContainsKey("value"))
			value = DataObject.ToInt(d["value"]);
		
		if (d.ContainsKey("present_id"))
			present_id = DataObject.ToInt(d["present_id"]);
		
		if (d.ContainsKey("presents"))
		{
			// The existing list object is cleared and refilled rather than replaced, so any
			// reference held elsewhere sees the new presents; without the "presents" key the old
			// entries stay.
			presents.Clear();

			List<object> list = d["presents"] as List<object>;
			
			if (list != null)
			{
				for(int i=0; i<list.Count; i++)
				{
					// Elements that are not dictionaries are skipped, so for [{…}, 5, {…}] only
					// two presents are added.
					Dictionary<string,object> dgd = list[i] as Dictionary<string, object>;
					
					if (dgd != null)
					{
						var n = new userPresentData();
						n.ProcessObject(list[i]);
						presents.Add(n);
					}
				}
			}
		}

		if (d.ContainsKey("user"))
			DataMaster.instance.userData.ProcessObject(d["user"]);

	}
	
	
	
	/// <summary>
	/// Linear search that returns the first present with a matching present_id, or null if none
	/// matches; with IDs [5, 7, 5] and prid 5 the first entry is returned.
	/// </summary>
	public userPresentData GetPresentDataById(int prid)
	{
		// presents is public and could be set to null from outside, which this check covers.
		if (presents != null)
		for(int i=0; i < presents.Count; i++)
		{
			if (presents[i].present_id == prid)
			{
				return presents[i];
			}
		}
		
		return null;
	}
}
/// <summary>
/// Poll data: a league value and the list of engun entries from the "engun" key.
/// </summary>
public class pollDataObject : DataObject
{
	public int league;
	public List<pollEngunData> poll_engun;
	
	
	public pollDataObject() : base()
	{
		
		
	}
	

	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}
	
	public override void ProcessObject(object obj)
	{
		// The as-cast means any non-dictionary input, including null, returns without touching any
		// field.
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;
		
		// poll_engun is reset to an empty list before anything else, so after any call with a
		// dictionary it is never null and earlier entries are gone even without an "engun" key.
		poll_engun = new List<pollEngunData>();
		
		if (d.ContainsKey("engun"))
		{
			List<object> thelist = d["engun"] as List<object>;
			
			
			poll_engun = new List<pollEngunData>();
			
			if (thelist != null && thelist.Count > 0)
			{
				for(int i=0; i < thelist.Count; i++)
				{
					pollEngunData nf = new pollEngunData();
					nf.ProcessObject(thelist[i]);
					poll_engun.Add(nf);
				}
			}
		}

	}

	
}
/// <summary>
/// One engun entry: who sent it, their nickname, and a character ID with its level.
/// </summary>
public class pollEngunData : DataObject
{
	
	public int from_member_id;
	public string nickname;
	public int char_id;
	public int level;
	
	
	public pollEngunData() : base()
	{


	}
	


	public override void ProcessObject(object obj)
	{
	
		Dictionary<string, object> d = (Dictionary<string, object>)obj;
	
		if (d.ContainsKey("from_member_id"))
			from_member_id = DataObject.ToInt(d["from_member_id"]);
		
		if (d.ContainsKey("nickname"))
			nickname = DataObject.ToString(d["nickname"]);
		
		if (d.ContainsKey("char_id"))
			char_id = DataObject.ToInt(d["char_id"]);
		
		if (d.ContainsKey("level"))
			level = DataObject.ToInt(d["level"]);
		
	}
}
/// <summary>
/// Another player's profile, including guild membership, character IDs and levels, progress
/// counters and kuni data.
/// </summary>
public class profileDataObject : DataObject
{
	public int member_id;
	public int rank;
	public int league;
	public int rings;
	public int mp_win;
	public int mp_loss;
	public int guild_id;
	public string guild_name;
	public int guild_role;
	public int guild_symbol;
	public List<int> char_ids;
	public List<int> char_lvl;
	public string progress_stage;
	public int progress_mp_attackwin;
	public int progress_mp_defend;
	public int lastlogin;
	public userKuniData kuniData;
	
	
	public string nickname = string.Empty;
	
	public profileDataObject() : base ()
	{
		
	}
	
	
	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}
	
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;
		
		// member_id is read without ContainsKey, so a dictionary lacking "member_id" throws
		// KeyNotFoundException; every other key is optional.
		member_id = DataObject.ToInt(d["member_id"]);

		if (d.ContainsKey("nickname"))
			nickname = DataObject.ToString(d["nickname"]);
		
		if (d.ContainsKey("rank"))
			rank = DataObject.ToInt(d["rank"]);
		
		// Init runs on the new userKuniData before ProcessObject, so kuniData is set up before the
		// sent values are applied.
		if (d.ContainsKey("kuniData"))
		{
			kuniData = new userKuniData();
			kuniData.Init();
			kuniData.ProcessObject(d["kuniData"]);
		}

		if (d.ContainsKey("league"))
			league = DataObject.ToInt(d["league"]);

		if (d.ContainsKey("rings"))
			rings = DataObject.ToInt(d["rings"]);
		
		
		if (d.ContainsKey("lastlogin"))
			lastlogin = DataObject.ToInt(d["lastlogin"]);

		if (d.ContainsKey("guild_id"))
			guild_id = DataObject.ToInt(d["guild_id"]);
		
		if (d.ContainsKey("guild_name"))
			guild_name = DataObject.ToString(d["guild_name"]);
		
		if (d.ContainsKey("guild_role"))
			guild_role = DataObject.ToInt(d["guild_role"]);
		
		if (d.ContainsKey("guild_symbol"))
			guild_symbol = DataObject.ToInt(d["guild_symbol"]);
		
		
		// char_ids and char_lvl are parsed separately; nothing here checks that the two lists have
		// the same length.
		if (d.ContainsKey("char_ids"))
			char_ids = DataObject.ToIntList(d["char_ids"]);
		
		if (d.ContainsKey("char_lvl"))
			char_lvl = DataObject.ToIntList(d["char_lvl"]);
		
		// The key is "progress_stage_num" but the value is kept as a string in progress_stage.
		if (d.ContainsKey("progress_stage_num"))
			progress_stage = DataObject.ToString(d["progress_stage_num"]);
		
		if (d.ContainsKey("progress_mp_attackwin"))
			progress_mp_attackwin = DataObject.ToInt(d["progress_mp_attackwin"]);
		
		if (d.ContainsKey("progress_mp_defend"))
			progress_mp_defend = DataObject.ToInt(d["progress_mp_defend"]);
	}
	
}
/// <summary>
/// Process reads nothing from the response, so this object carries no data beyond what the base
/// class holds.
/// </summary>
public class pushSendDataObject : DataObject
{
	public pushSendDataObject()
	{
	}
	
	public override void Process(DataResponse response)
	{
	}
}
/// <summary>
/// Both players of a replay, each with rank, league, nickname and an optional guild.
/// </summary>
public class replayDataObject : DataObject
{
	
	public int attackerRank;
	public int attackerLeague;
	public string attackerNickname;
	public guildDataObject attackerGuild;
	
	
	public int defenderRank;
	public int defenderLeague;
	public string defenderNickname;
	public guildDataObject defenderGuild;
	
	public replayDataObject() : base ()
	{
	}
	
	
	public override void Process(DataResponse response)
	{
		// Reads response.data directly with no null check; this class does not override
		// ProcessObject.
		Dictionary<string, object> d = response.data;
		
		if (d.ContainsKey("attackerNickname"))
			attackerNickname = DataObject.ToString(d["attackerNickname"]);
		
		if (d.ContainsKey("attackerLeague"))
			attackerLeague = DataObject.ToInt(d["attackerLeague"]);
		
		if (d.ContainsKey("attackerRank"))
			attackerRank = DataObject.ToInt(d["attackerRank"]);
		
		if (d.ContainsKey("attackerGuild"))
		{
			attackerGuild = new guildDataObject();
			attackerGuild.ProcessObject(d["attackerGuild"]);
		}
		
		
		
		
		
		if (d.ContainsKey("defenderNickname"))
			defenderNickname = DataObject.ToString(d["defenderNickname"]);
		
		if (d.ContainsKey("defenderLeague"))
			defenderLeague = DataObject.ToInt(d["defenderLeague"]);
		
		if (d.ContainsKey("defenderRank"))
			defenderRank = DataObject.ToInt(d["defenderRank"]);
		
		if (d.ContainsKey("defenderGuild"))
		{
			defenderGuild = new guildDataObject();
			defenderGuild.ProcessObject(d["defenderGuild"]);
		}
	}
}
/// <summary>
/// Result of a shinka request: the resulting and base character IDs and levels.
/// </summary>
public class shinkaDataObject : DataObject
{
	public int shinka_char_id;
	public int base_char_id;

	/// <summary>
	/// Both levels default to 1, so a response missing a level key reports level 1, not 0.
	/// </summary>
	public int shinka_char_level = 1;
	public int base_char_level = 1;

	public shinkaDataObject()
	{
	}
	
	public override void Process(DataResponse response)
	{
		Dictionary<string, object> d = response.data;
		
		// The user data is applied before "error" is read, so the shared user state is updated
		// even when the response also carries an error.
		if (d.ContainsKey("user"))
		{
			Debug.Log("has user data");
			DataMaster.instance.userData.ProcessObject(d["user"]);
		}
		
		if (d.ContainsKey("error"))
			error = DataObject.ToString(d["error"]);
		
		if (d.ContainsKey("shinka_char_id"))
			shinka_char_id = DataObject.ToInt(d["shinka_char_id"]);

		if (d.ContainsKey("shinka_char_level"))
			shinka_char_level = DataObject.ToInt(d["shinka_char_level"]);
		
		if (d.ContainsKey("base_char_id"))
			base_char_id = DataObject.ToInt(d["base_char_id"]);

		if (d.ContainsKey("base_char_level"))
			base_char_level = DataObject.ToInt(d["base_char_level"]);
	}
}

/// <summary>
/// Plain holder for one skill's settings; it is not a DataObject and is filled only by
/// skillDataObject.ProcessObject.
/// </summary>
public class skillDataCard
{



	public string name;
	public string desc;
	public int id;
	public int maxgrade;
	public int starget;
	public float delay;
	public float droprange;

	public int shapet;
	/// <summary>
	/// The -1 default never survives parsing, because ProcessObject reads "seid" without checking
	/// for it.
	/// </summary>
	public int seId = -1;
	public float seDelay;

	public int[] damage;
	public int[] radius;
	public int[] duration;
	public int[] rate;
	public int[] cost;
	

	public skillDataCard()
	{

	}


	
}

/// <summary>
/// Keeps every skill card from a dictionary whose values are each one skill's definition.
/// </summary>
public class skillDataObject : DataObject
{
	public List<skillDataCard> skillDataList;
	
	public skillDataObject()
	{
		
		
	}

	public override void Init()
	{
		// The only place skillDataList is created: ProcessObject adds to it without creating it,
		// so Init must run first or Add throws NullReferenceException.
		skillDataList = new List<skillDataCard>();

		
	}

	
	/// <summary>
	/// Loads the TextAsset at "debugdata/_skilldata" from Resources, parses it with MiniJSON and
	/// runs the normal Process path; if the asset cannot be loaded, txt is null and txt.text
	/// throws.
	/// </summary>
	public override void DebugData()
	{
		DataResponse response = new DataResponse();
		TextAsset txt = Resources.Load("debugdata/_skilldata") as TextAsset;
		response.data = Json.Deserialize(txt.text) as Dictionary<string, object>;
		
		Process(response);
	}

	/// <summary>
	/// Linear search that returns the first card with a matching id, or null; it needs Init to have
	/// run, since a null skillDataList makes foreach throw.
	/// </summary>
	public skillDataCard GetCardDataByID(int id)
	{
		
		foreach(skillDataCard scd in skillDataList)
		{
			if (scd.id == id)
			{
				return scd;
			}
		}
		
		return null;
	}
	
	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}
	
	/// <summary>
	/// Cards are appended, never cleared, so running Process twice without Init in between leaves
	/// each skill in the list twice.
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;
		
		// The foreach casts every value to a dictionary and throws InvalidCastException for any
		// other type; the top-level keys themselves are ignored.
		foreach (Dictionary<string, object> dd in d.Values)
		{		
			var cc = new skillDataCard();
			
			// The as-cast sets name or desc to null when the value is not a string, but the key
			// itself must exist or the indexer throws.
			cc.name = dd["name"] as string;
			cc.desc = dd["desc"] as string;
			
			
			// Every attribute key read below must be present in "attrib"; a missing one throws
			// KeyNotFoundException. For example, {"s1": {"name": "A", "desc": "B", "attrib":
			// {"id": 3, …}}} yields one card with id 3.
			Dictionary<string, object> dData = dd["attrib"] as Dictionary<string, object>;
			
			cc.id = DataObject.ToInt(dData["id"]);
			cc.maxgrade = DataObject.ToInt(dData["maxgrade"]);
			cc.starget = DataObject.ToInt(dData["starget"]);
			cc.delay = DataObject.ToFloat(dData["delay"]);
			cc.droprange = DataObject.ToFloat(dData["droprange"]);
			cc.shapet = DataObject.ToInt(dData["shapet"]);
			cc.seId = DataObject.ToInt(dData["seid"]);
			cc.seDelay = DataObject.ToInt(dData["sedelay"]);
			cc.damage = DataObject.ToIntArray(dData["damage"]);
			cc.radius = DataObject.ToIntArray(dData["radius"]);
			cc.duration = DataObject.ToIntArray(dData["duration"]);
			cc.rate = DataObject.ToIntArray(dData["rate"]);
			cc.cost = DataObject.ToIntArray(dData["cost"]);
			
			skillDataList.Add(cc);
		}
	}
	
}
/// <summary>
/// Stage reward list with total_stars and next_stars from the same response.
/// </summary>
public class stageRewardDataObject : DataObject
{
	public List<stageRewardDataItem> stageRewardList;
	public int total_stars;
	public int next_stars;

	public stageRewardDataObject()
	{
	}
	
	/// <summary>
	/// Does not call base.Init; the list is created in ProcessObject instead.
	/// </summary>
	public override void Init()
	{
	}
	
	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}
	
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;

		// Recreated on every call, so stageRewardList is never null afterwards and old rewards are
		// dropped even when "strewards" is absent.
		stageRewardList = new List<stageRewardDataItem>();
		
		if (d.ContainsKey("strewards"))
		{
			List<object> rewards = d["strewards"] as List<object>;
			Debug.Log("has strewards" + (rewards != null ? rewards.Count : 0));
			if (rewards != null && rewards.Count > 0)
			{
				for(int j = 0; j < rewards.Count; j++)
				{
					var u = new stageRewardDataItem();
					u.ProcessObject(rewards[j]);
					stageRewardList.Add(u);
				}
			}
		}
		if (d.ContainsKey("total_stars"))
			total_stars = DataObject.ToInt(d["total_stars"]);
		if (d.ContainsKey("next_stars"))
			next_stars = DataObject.ToInt(d["next_stars"]);
	}
}
