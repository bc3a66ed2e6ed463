/*
 * Turns server responses, delivered as nested dictionaries and lists, into the player's data model
 * and copies scalar values onto the global DataManager. userDataObject is the root: its Init
 * builds the child objects, and its ProcessObject takes the top-level dictionary, writes currency,
 * stats and counters to DataManager.inst, and hands each known sub-key to a child's ProcessObject
 * (characters, stages, events, kuni buildings, guild, presents and evolution materials). Most
 * parsers overwrite a field only when its key is present, but each handles missing lists in its
 * own way: some clear first and some keep the old contents. userKuniData also resets and updates
 * global building state while it parses.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ModeSword;

/// <summary>
/// Holds the player's character roster, up to MAX_PARTY party line-ups of character unique IDs, a
/// separate worker character and a list of integers under dicList; Init must run before
/// ProcessObject because the party lists are only allocated there.
/// </summary>
public class userCharDataObject : DataObject
{
	/// <summary>
	/// Upper bound on party slots; ProcessObject drops any party beyond this index, so a sixth
	/// party sent by the server is ignored.
	/// </summary>
	public const int MAX_PARTY = 5;
	/// <summary>
	/// Fixed-size array with one list per party slot, filled with unique IDs that match
	/// userCharData.uniqueID.
	/// </summary>
	public List<UInt32>[] partyData;
	public int defaultParty;
    public List<userCharData> charList;
    public userCharData worker;
    public List<int> dicList;

    /// <summary>
    /// Allocates all MAX_PARTY party lists up front so ProcessObject can call Clear on any index
    /// without a null check, plus empty character and dicList collections.
    /// </summary>
    public override void Init() { partyData = new List<UInt32>[MAX_PARTY]; for (int i = 0; i < MAX_PARTY; i++) { partyData[i] = new List<UInt32>(); } charList = new List<userCharData>(); dicList = new List<int>(); }

    public override void DebugData()
    {
    }

    public override void Process(DataResponse response)
    {
        // Unwraps the response payload and uses the same parsing path as nested data passed in
        // from userDataObject.
        ProcessObject(response.data);
    }

	/// <summary>
	/// Updates each section only when its key is present, so a partial payload leaves the other
	/// sections as they were.
	/// </summary>
	public override void ProcessObject(object obj)
    {
        // A payload that is not a dictionary is ignored silently and no state changes.
        Dictionary<string, object> dic = obj as Dictionary<string, object>;
        if (dic == null) return;

		if (dic.ContainsKey("partyData"))
		{
			List<object> partyList = dic["partyData"] as List<object>;
			if (partyList != null)
			{
				// Only the slots the server sends are replaced; if it sends 3 parties, slots 3 and
				// 4 keep their old contents.
				for(int i=0; i<partyList.Count; i++)
				{
					if (i >= userCharDataObject.MAX_PARTY)
						break;

					partyData[i].Clear();
					List<object> party = partyList[i] as List<object>;
					// Each party entry is read as a list of numbers and converted to UInt32 unique
					// IDs in order.
					for (int j = 0; j < party.Count; j++)
					{
						partyData[i].Add(Convert.ToUInt32(party[j]));
					}
				}
			}
		}
		// Left unchanged when the key is missing, so it keeps its last value or the default 0.
		if (dic.ContainsKey("defaultParty"))
			defaultParty = Convert.ToInt32(dic["defaultParty"]);

        if (dic.ContainsKey("charList"))
        {
            // The roster is rebuilt only when the value really is a list; any other value leaves
            // the existing charList untouched.
            List<object> clists = dic["charList"] as List<object>;
            if (clists != null)
            {
                // The whole roster is replaced rather than merged, so characters missing from the
                // new list disappear.
                charList.Clear();
                for (int i = 0; i < clists.Count; i++)
                {
                    Dictionary<string, object> cobj = clists[i] as Dictionary<string, object>;
                    // Entries that are not dictionaries are skipped, so charList can end up
                    // shorter than the server list.
                    if (cobj != null)
                    {
                        userCharData ucd = new userCharData();
                        // cardID, uniqueID, level, exp and stamina are read by direct indexing, so
                        // each of these keys must exist in every entry.
                        ucd.cardID = Convert.ToInt32(cobj["cardID"]);
                        ucd.uniqueID = Convert.ToUInt32(cobj["uniqueID"]);
                        ucd.level = Convert.ToInt32(cobj["level"]);
                        ucd.exp = Convert.ToInt32(cobj["exp"]);
                        ucd.stamina = Convert.ToInt32(cobj["stamina"]);
                        charList.Add(ucd);
                    }
                }
            }
        }

        if (dic.ContainsKey("worker"))
        {
            // A new object replaces the previous worker on every update, so earlier references to
            // the old worker keep stale values.
            worker = new userCharData();
            Dictionary<string, object> cobj = dic["worker"] as Dictionary<string, object>;
            worker.cardID = Convert.ToInt32(cobj["cardID"]);
            worker.uniqueID = Convert.ToUInt32(cobj["uniqueID"]);
            worker.level = Convert.ToInt32(cobj["level"]);
            worker.exp = Convert.ToInt32(cobj["exp"]);
            DataControl.Log("Worker added " + worker.cardID + " " + worker.uniqueID);
        }

        if (dic.ContainsKey("dicList"))
        {
            List<object> dicObj = dic["dicList"] as List<object>;
            if (dicObj != null)
            {
                // As with charList, dicList is cleared and refilled only when a list arrives, and
                // its entries are converted to ints in the order sent.
                dicList.Clear();
                for (int i = 0; i < dicObj.Count; i++)
                {
                    dicList.Add(Convert.ToInt32(dicObj[i]));
                }
            }
        }
    }

    /// <summary>
    /// Returns a new list of every owned copy of the given card, since several characters can share
    /// one cardID; the list is empty, never null, when none match.
    /// </summary>
    public List<userCharData> GetCharsByCharID(int char_id)
    {
        List<userCharData> dataList = new List<userCharData>();

        foreach (userCharData __u in charList)
        {
            if (__u.cardID == char_id)
            {
                dataList.Add(__u);
            }
        }

        return dataList;
    }

    /// <summary>
    /// Linear search that returns the first character with the given unique ID, or null when
    /// nothing matches.
    /// </summary>
    public userCharData GetCharDataByUniqueID(UInt32 _uid)
    {
        userCharData findChar = null;

        foreach (userCharData data in charList)
        {
            if (data.uniqueID == _uid)
            {
                findChar = data;
                break;
            }
        }

        return findChar;
    }
}

/// <summary>
/// One evolution material stack as sent under "evosozai"; the fields are set only from keys that
/// are present, so a fresh object keeps 0 for any missing key.
/// </summary>
public class userEvoData : DataObject {
	/// <summary>
	/// Per-player record ID, read from "member_evosozai_id", which is kept apart from the material
	/// type in evosozai_id.
	/// </summary>
	public int member_evosozai_id;
	public int evosozai_id;
	public int count;
	
	public override void ProcessObject(object obj) {		
		// A hard cast, unlike the 'as' casts elsewhere; userDataObject only passes entries it has
		// already found to be dictionaries.
		Dictionary<string, object> dic = (Dictionary<string, object>) obj;
		if(dic.ContainsKey("evosozai_id")) {
			evosozai_id = ToInt(dic["evosozai_id"]);
		}
		if(dic.ContainsKey("member_evosozai_id")) {
			member_evosozai_id = ToInt(dic["member_evosozai_id"]);
		}
		if(dic.ContainsKey("count")) {
			count = ToInt(dic["count"]);
		}
	}
	
	public override void Process(DataResponse response) {
		ProcessObject(response.data);
	}
}

/// <summary>
/// Root of the player data tree; after a single Init, each ProcessObject call refreshes both the
/// child objects and the global DataManager fields.
/// </summary>
public class userDataObject : DataObject
{
    public userCharDataObject charData;
    public userStageDataObject stageData;
    public userEventDataObject eventData;
    public userFriendDataObject friendData;
    public userKuniData kuniData;
    public userGuildDataObject guildData;
    /// <summary>
    /// Value of Unity's Time.time at the last ProcessObject call, i.e. seconds since the game
    /// started, so other code can tell how old this snapshot is.
    /// </summary>
    public float time;
	/// <summary>
	/// Rebuilt from "presents" on each update that includes the key.
	/// </summary>
	public List<userPresentData> presents;
	public List<userEvoData> evosozai;

    /// <summary>
    /// Creates and initialises every child object; ProcessObject dereferences them without null
    /// checks, so Init has to run first.
    /// </summary>
    public override void Init()
    {
        charData = new userCharDataObject();
        charData.Init();

        stageData = new userStageDataObject();
        stageData.Init();

        eventData = new userEventDataObject();
        eventData.Init();

        friendData = new userFriendDataObject();
        friendData.Init();

        kuniData = new userKuniData();
        kuniData.Init();

        guildData = new userGuildDataObject();
        guildData.Init();

		presents = new List<userPresentData>();
		evosozai = new List<userEvoData>();
    }

    /// <summary>
    /// Loads the bundled "debugdata/_userdata" text asset, parses it with MiniJSON and sends it
    /// through Process, exactly as a server response would go.
    /// </summary>
    public override void DebugData()
    {
        DataResponse response = new DataResponse();
        TextAsset t = Resources.Load("debugdata/_userdata") as TextAsset;
        response.data = MiniJSON.Json.Deserialize(t.text) as Dictionary<string, object>;
        this.Process(response);
    }

    public override void ProcessObject(object obj)
    {
        // Stamps the update time before parsing, so the stamp is still written even if parsing
        // later throws.
        this.time = Time.time;

        Dictionary<string, object> dic = (Dictionary<string, object>)obj;

        // These values are read by direct indexing with no ContainsKey check, so every one of
        // these keys must be in the payload; a full user record is expected here, not a partial
        // one.
        DataManager.inst.coins = Convert.ToUInt32(dic["coins"]);
        DataManager.inst.lumber = Convert.ToUInt32(dic["lumber"]);
        DataManager.inst.stam = Convert.ToUInt32(dic["stam"]);
        // maxStam goes onto the KuniPower object, not onto DataManager itself.
        DataManager.inst.KuniPower.maxStam = Convert.ToInt32(dic["maxStam"]);
        DataManager.inst.crystals = Convert.ToUInt32(dic["crystals"]);
        DataManager.inst.crystal_purchased = Convert.ToUInt32(dic["crystal_purchased"]);
        DataManager.inst.stage_reward_clear = Convert.ToInt32(dic["stage_reward_clear"]);
        // String fields go through DataObject.ToString, while the numeric ones use Convert with a
        // fixed signed or unsigned target type.
        DataManager.inst.nickname = DataObject.ToString(dic["nickname"]);
        DataManager.inst.invitecode = DataObject.ToString(dic["invitecode"]);
        DataManager.inst.guild_point = Convert.ToUInt32(dic["guild_point"]);
        DataManager.inst.transfer_code = DataObject.ToString(dic["transfer_code"]);
        DataManager.inst.transfer_until = DataObject.ToString(dic["transfer_until"]);
        DataManager.inst.rings = Convert.ToUInt32(dic["rings"]);
        DataManager.inst.mp_win = Convert.ToInt32(dic["mp_win"]);
        DataManager.inst.mp_loss = Convert.ToInt32(dic["mp_loss"]);
        DataManager.inst.mp_league = Convert.ToInt32(dic["mp_league"]);
        DataManager.inst.mp_defend_win = Convert.ToInt32(dic["mp_defend_win"]);
        DataManager.inst.mp_defend_loss = Convert.ToInt32(dic["mp_defend_loss"]);
        DataManager.inst.max_coin_storage = Convert.ToInt32(dic["max_coin_storage"]);
        DataManager.inst.max_lumber_storage = Convert.ToInt32(dic["max_lumber_storage"]);
        DataManager.inst.tutorial_step = Convert.ToInt32(dic["tutorial_step"]);
        DataManager.inst.starterPurchased = Convert.ToInt32(dic["starterPurchased"]);
        DataManager.inst.exp = Convert.ToUInt32(dic["exp"]);
        DataManager.inst.userRank = Convert.ToUInt32(dic["userRank"]);

        // outcome is replaced only when present; otherwise the previous dictionary stays on
        // DataManager.
        if (dic.ContainsKey("outcome"))
        {
            DataManager.inst.outcomeDic = DataObject.ToDictionary(dic["outcome"]);
        }

        // Unlike the optional fields below it, inboxlast is reset to 0 when the key is missing
        // instead of keeping its old value.
        if (dic.ContainsKey("inboxlast"))
        {
            DataManager.inst.inboxlast = Convert.ToInt32(dic["inboxlast"]);
        }
        else
        {
            DataManager.inst.inboxlast = 0;
        }

        // shield and the ticket counters are optional and keep their previous values when absent.
        if (dic.ContainsKey("shield"))
        {
            DataManager.inst.shield = ToInt(dic["shield"]);
        }

        if (dic.ContainsKey("ticket5star"))
        {
            DataManager.inst.ticket5star = ToInt(dic["ticket5star"]);
        }

        if (dic.ContainsKey("ticket6star"))
        {
            DataManager.inst.ticket6star = ToInt(dic["ticket6star"]);
        }

        if (dic.ContainsKey("ticketdecide"))
        {
            DataManager.inst.ticketdecide = ToInt(dic["ticketdecide"]);
        }

        // Each child parses its own sub-tree; friendData is never fed from here, and eventData
        // expects a list rather than a dictionary.
        if (dic.ContainsKey("charData"))
        {
            charData.ProcessObject(dic["charData"]);
        }

        if (dic.ContainsKey("stageData"))
        {
            stageData.ProcessObject(dic["stageData"]);
        }

        if (dic.ContainsKey("eventData"))
        {
            eventData.ProcessObject(dic["eventData"]);
        }

        if (dic.ContainsKey("kuniData"))
        {
            kuniData.ProcessObject(dic["kuniData"]);
        }

        if (dic.ContainsKey("guildData"))
        {
            guildData.ProcessObject(dic["guildData"]);
        }

		if (dic.ContainsKey("presents"))
		{
			// Clearing happens before the type check, so a "presents" value that is not a list
			// leaves the list empty instead of keeping the old presents.
			presents.Clear();
			List<object> presentList = dic["presents"] as List<object>; 
			if (presentList != null)
			{
				for(int i=0; i<presentList.Count; i++)
				{
					Dictionary<string, object> pre = presentList[i] as Dictionary<string, object>;
					// Entries that are not dictionaries are skipped; each valid entry becomes a
					// new userPresentData that parses its own fields.
					if (pre != null)
					{
						userPresentData p = new userPresentData();
						p.ProcessObject(presentList[i]);
						presents.Add(p);
					}
				}
			}
		}

		// 進化素材の追加
		if (dic.ContainsKey("evosozai"))
		{
			// Same pattern as presents: the key being present always empties the list, then the
			// valid dictionary entries are appended in order.
			evosozai.Clear();
			List<object> evoList = dic["evosozai"] as List<object>; 
			if (evoList != null)
			{
				for(int i=0; i<evoList.Count; i++)
				{
					Dictionary<string, object> evo = evoList[i] as Dictionary<string, object>;
					if (evo != null)
					{
						userEvoData e = new userEvoData();
						e.ProcessObject(evoList[i]);
						evosozai.Add(e);
					}
				}
			}
		}
    }

    public override void Process(DataResponse response)
    {
        this.ProcessObject(response.data);
    }
}

/// <summary>
/// One inbox present; every field is optional and set only when its key appears, and status is
/// converted from an int to PRESENT_STATUS.
/// </summary>
public class userPresentData : DataObject
{
	public PRESENT_STATUS		status;
	public int					member_present_id;
	/// <summary>
	/// ptype, pkey, pkey2 and pamount are stored exactly as sent; nothing in this class reads or
	/// checks them.
	/// </summary>
	public int					ptype;
	public int					pkey;
	public string				pkey2;
	public int					pamount;
	public string				icon;
	public string				create_date;
	public int					present_id;
	public string				title;
	public string				desc;
	public int					sentstamp;
	
	public override void ProcessObject(object obj) {		
		Dictionary<string, object> dic = obj as Dictionary<string, object>;
		if(dic.ContainsKey("status")) {
			// The int is cast straight to the enum, so a value outside PRESENT_STATUS still gets
			// stored as an unnamed enum value.
			status = (PRESENT_STATUS) ToInt(dic["status"]);
		}
		if(dic.ContainsKey("member_present_id")) {
			member_present_id = ToInt(dic["member_present_id"]);
		}
		if(dic.ContainsKey("ptype")) {
			ptype = ToInt(dic["ptype"]);
		}
		if(dic.ContainsKey("pkey")) {
			pkey = ToInt(dic["pkey"]);
		}
		if(dic.ContainsKey("pkey2")) {
			pkey2 = ToString(dic["pkey2"]);
		}
		if(dic.ContainsKey("pamount")) {
			pamount = ToInt(dic["pamount"]);
		}
		if(dic.ContainsKey("icon")) {
			icon = ToString(dic["icon"]);
		}
		if(dic.ContainsKey("create_date")) {
			create_date = ToString(dic["create_date"]);
		}
		if(dic.ContainsKey("present_id")) {
			present_id = ToInt(dic["present_id"]);
		}
		if(dic.ContainsKey("title")) {
			title = ToString(dic["title"]);
		}
		if(dic.ContainsKey("desc")) {
			desc = ToString(dic["desc"]);
		}
		if(dic.ContainsKey("sentstamp")) {
			sentstamp = ToInt(dic["sentstamp"]);
		}
	}
}

/// <summary>
/// Holds event areas, stored with the same area, stage, enemy and tower types used for normal
/// stages; the only way to fill it is ProcessObject.
/// </summary>
public class userEventDataObject : DataObject
{
    /// <summary>
    /// Built by the field initializer, so it is usable even though Init is empty.
    /// </summary>
    public List<userStageDataObjectArea> evareas = new List<userStageDataObjectArea>();

    public override void Init()
    {
    }

    public override void DebugData()
    {
    }

    /// <summary>
    /// Does nothing, so a direct response routed here changes no data; events are loaded only
    /// through userDataObject calling ProcessObject.
    /// </summary>
    public override void Process(DataResponse response)
    {
    }

    /// <summary>
    /// Searches every area's stages in order and returns the first stage whose id matches, or null;
    /// stage ids are treated as unique across all event areas.
    /// </summary>
    public userStageDataObjectStage GetEventByID(int ev_id)
    {
        for (int a = 0; a < evareas.Count; a++)
        {
            for (int s = 0; s < evareas[a].stages.Count; s++)
            {
                if (evareas[a].stages[s].id == ev_id)
                {
                    return evareas[a].stages[s];
                }
            }
        }
        return null;
    }

    public override void ProcessObject(object obj)
    {
        List<object> list = obj as List<object>;
        // The payload must be a list of area dictionaries; any other value leaves the current
        // events in place.
        if (list == null) return;

        // Events are fully replaced on every update, so stage objects returned earlier by
        // GetEventByID no longer appear in evareas.
        evareas.Clear();
        for (int i = 0; i < list.Count; i++)
        {
            Dictionary<string, object> areaObject = list[i] as Dictionary<string, object>;
            // The per-area status flags are not read from the server; every event area is marked
            // not new, not cleared, unlocked and visible.
            userStageDataObjectArea area = new userStageDataObjectArea();
            area.id = DataObject.ToInt(areaObject["id"]);
            area.name = DataObject.ToString(areaObject["name"]);
            area.label = DataObject.ToString(areaObject["label"]);
            area.isNew = 0;
            area.isClear = 0;
            area.isLocked = 0;
            area.isVisible = 1;
			
			// startstamp, endstamp and dayofweek are required keys for every event area.
			area.startstamp = DataObject.ToInt(areaObject["startstamp"]);
			area.endstamp = DataObject.ToInt(areaObject["endstamp"]);
			area.dayofweek = DataObject.ToInt(areaObject["dayofweek"]);
			
            // stages, enemy and tower are all indexed directly and iterated, so each key must hold
            // a list, even an empty one.
            List<object> stageList = areaObject["stages"] as List<object>;
            for (int j = 0; j < stageList.Count; j++)
            {
                Dictionary<string, object> stageObject = stageList[j] as Dictionary<string, object>;

                userStageDataObjectStage stage = new userStageDataObjectStage();

                stage.id = DataObject.ToInt(stageObject["id"]);
                stage.name = DataObject.ToString(stageObject["name"]);
                stage.label = DataObject.ToString(stageObject["label"]);
                stage.timelimit = DataObject.ToInt(stageObject["timelimit"]);
                stage.isNew = DataObject.ToInt(stageObject["isNew"]);
                stage.isClear = DataObject.ToInt(stageObject["isClear"]);
                stage.isLocked = DataObject.ToInt(stageObject["isLocked"]);
                stage.isVisible = DataObject.ToInt(stageObject["isVisible"]);
                stage.general = DataObject.ToInt(stageObject["general"]);
                stage.prefabid = DataObject.ToInt(stageObject["prefabid"]);
                stage.gamemode = DataObject.ToInt(stageObject["gamemode"]);
                stage.usestamina = DataObject.ToInt(stageObject["usestamina"]);
                stage.getexp = DataObject.ToInt(stageObject["getexp"]);
                stage.getcoin = DataObject.ToInt(stageObject["getcoin"]);
                stage.getlumber = DataObject.ToInt(stageObject["getlumber"]);
				stage.getcrystal = DataObject.ToInt(stageObject["getcrystal"]);
				stage.getchar1 = DataObject.ToInt(stageObject["getchar1"]);
				stage.getchar2 = DataObject.ToInt(stageObject["getchar2"]);
				stage.getchar3 = DataObject.ToInt(stageObject["getchar3"]);
				stage.getchar4 = DataObject.ToInt(stageObject["getchar4"]);
				stage.getchar5 = DataObject.ToInt(stageObject["getchar5"]);
				stage.getsozai1 = DataObject.ToInt(stageObject["getsozai1"]);
				stage.getsozai2 = DataObject.ToInt(stageObject["getsozai2"]);
				stage.getsozai3 = DataObject.ToInt(stageObject["getsozai3"]);
				stage.getsozai4 = DataObject.ToInt(stageObject["getsozai4"]);
				stage.getsozai5 = DataObject.ToInt(stageObject["getsozai5"]);

                stage.bgm = DataObject.ToString(stageObject["bgm"]);
                stage.stars = DataObject.ToInt(stageObject["stars"]);
                stage.enemycplvl = DataObject.ToInt(stageObject["enemycplvl"]);
                // enemyslinglvl is the only optional stage field; when it is absent the new stage
                // keeps whatever value its constructor gives it.
                if (stageObject.ContainsKey("enemyslinglvl")) stage.enemyslinglvl = DataObject.ToInt(stageObject["enemyslinglvl"]);
                stage.eventtype = DataObject.ToInt(stageObject["eventtype"]);

                List<object> enemyList = stageObject["enemy"] as List<object>;
                for (int k = 0; k < enemyList.Count; k++)
                {
                    Dictionary<string, object> enemyObject = enemyList[k] as Dictionary<string, object>;

                    userStageDataObjectEnemy enemy = new userStageDataObjectEnemy();

                    enemy.id = DataObject.ToInt(enemyObject["id"]);
                    enemy.level = DataObject.ToInt(enemyObject["level"]);
                    enemy.start_x = DataObject.ToInt(enemyObject["start_x"]);
                    enemy.start_y = DataObject.ToInt(enemyObject["start_y"]);
                    enemy.grid_x = DataObject.ToInt(enemyObject["grid_x"]);
                    enemy.grid_y = DataObject.ToInt(enemyObject["grid_y"]);
                    enemy.aiStrategy = DataObject.ToInt(enemyObject["aiStrategy"]);
                    enemy.aiDelay = DataObject.ToFloat(enemyObject["aiDelay"]);
                    enemy.appear_time = DataObject.ToInt(enemyObject["appear_time"]);
                    enemy.rotation = DataObject.ToInt(enemyObject["rotation"]);
                    // The path string comes from the "mpath" key, not "pathstr".
                    enemy.pathstr = DataObject.ToString(enemyObject["mpath"]);
                    // wave defaults to 1 and is overwritten only when the enemy entry has a "wave"
                    // key.
                    enemy.wave = 1;
                    if(enemyObject.ContainsKey("wave")) enemy.wave = DataObject.ToInt(enemyObject["wave"]);
                    stage.enemy.Add(enemy);
                }

                List<object> towerList = stageObject["tower"] as List<object>;
                for (int m = 0; m < towerList.Count; m++)
                {
                    Dictionary<string, object> towerObject = towerList[m] as Dictionary<string, object>;

                    userStageDataObjectTower tower = new userStageDataObjectTower();

                    // For event towers the ID is read from "event_tower_id" and stored in the
                    // field that normal stages call stage_tower_id.
                    tower.stage_tower_id = DataObject.ToInt(towerObject["event_tower_id"]);
                    tower.tower_id = DataObject.ToInt(towerObject["tower_id"]);
                    tower.build_id = DataObject.ToInt(towerObject["build_id"]);
                    tower.level = DataObject.ToInt(towerObject["level"]);
                    tower.start_x = DataObject.ToInt(towerObject["start_x"]);
                    tower.start_y = DataObject.ToInt(towerObject["start_y"]);
                    stage.tower.Add(tower);
                }

                area.stages.Add(stage);
            }

            this.evareas.Add(area);
        }
    }
}

/// <summary>
/// Placeholder data object whose overrides do nothing; userDataObject creates and initialises it
/// but never sends it any data.
/// </summary>
public class userFriendDataObject : DataObject
{
    public override void Init()
    {
    }

    public override void DebugData()
    {
    }

    public override void Process(DataResponse response)
    {
    }
}

/// <summary>
/// The player's guild membership, the guild itself, pending requests, characters sent to the guild
/// and guild wars; every update fully rebuilds the three lists.
/// </summary>
public class userGuildDataObject : DataObject
{
    public int guild_id;
    /// <summary>
    /// Replaced with a freshly parsed object only when "guildObject" is present; otherwise the
    /// previous guild stays.
    /// </summary>
    public guildDataObject guildObject;
    public int grank;
    public int gmstatus;
    public string login;
    public string enterdate;
    public int lastrequestval;
    /// <summary>
    /// league and rings are filled from the "mp_league" and "ring_has" keys.
    /// </summary>
    public int league;
    public int rings;
    public int member_id;
    public int engun_sent;
    public int engun_get;
    public string nickname;
    public int userRank;
    public int leader;
    /// <summary>
    /// Filled from the "leaderlvl" key.
    /// </summary>
    public int leader_lv;

    /// <summary>
    /// Lists start empty through field initializers because Init does nothing.
    /// </summary>
    public List<guildSendCharDataObject> sendChars = new List<guildSendCharDataObject>();
    public List<guildShinseiDataObject> shinseiList = new List<guildShinseiDataObject>();
    public List<guildWarObject> wars = new List<guildWarObject>();

    public override void Init()
    {
    }

    public override void DebugData()
    {
    }

    public override void Process(DataResponse response)
    {
        this.ProcessObject(response.data);
    }

    public override void ProcessObject(object obj)
    {
        Dictionary<string, object> dic = obj as Dictionary<string, object>;

        // guild_id is the only required key; every other scalar is optional and keeps its previous
        // value when absent.
        guild_id = DataObject.ToInt(dic["guild_id"]);

        if (dic.ContainsKey("login")) login = DataObject.ToString(dic["login"]);
        if (dic.ContainsKey("lastrequestval")) lastrequestval = DataObject.ToInt(dic["lastrequestval"]);
        if (dic.ContainsKey("grank")) grank = DataObject.ToInt(dic["grank"]);
        if (dic.ContainsKey("gmstatus")) gmstatus = DataObject.ToInt(dic["gmstatus"]);
        if (dic.ContainsKey("enterdate")) enterdate = DataObject.ToString(dic["enterdate"]);
        if (dic.ContainsKey("engun_sent")) engun_sent = DataObject.ToInt(dic["engun_sent"]);
        if (dic.ContainsKey("engun_get")) engun_get = DataObject.ToInt(dic["engun_get"]);
        if (dic.ContainsKey("mp_league")) league = DataObject.ToInt(dic["mp_league"]);
        if (dic.ContainsKey("ring_has")) rings = DataObject.ToInt(dic["ring_has"]);

        if (dic.ContainsKey("guildObject"))
        {
            guildObject = new guildDataObject();
            guildObject.ProcessObject(dic["guildObject"]);
        }

        if (dic.ContainsKey("member_id")) member_id = DataObject.ToInt(dic["member_id"]);
        if (dic.ContainsKey("nickname")) nickname = DataObject.ToString(dic["nickname"]);
        if (dic.ContainsKey("userRank")) userRank = DataObject.ToInt(dic["userRank"]);
        if (dic.ContainsKey("leader")) leader = DataObject.ToInt(dic["leader"]);
        if (dic.ContainsKey("leaderlvl")) leader_lv = DataObject.ToInt(dic["leaderlvl"]);

        // Cleared before the key check, so an update without "sendChars" leaves no sent
        // characters.
        sendChars.Clear();
        if (dic.ContainsKey("sendChars"))
        {
            List<object> l = dic["sendChars"] as List<object>;
            sendChars.Clear();
            // Each entry is handed to guildSendCharDataObject.ProcessObject without a type check
            // here.
            if (l != null && l.Count > 0)
            {
                for (int i = 0; i < l.Count; i++)
                {
                    guildSendCharDataObject g = new guildSendCharDataObject();
                    g.ProcessObject(l[i]);
                    sendChars.Add(g);
                }
            }
        }

        // Requests are cleared on every update in the same way, so a missing "shinsei" key means
        // no pending requests.
        shinseiList.Clear();
        if (dic.ContainsKey("shinsei"))
        {
            List<object> l = dic["shinsei"] as List<object>;
            if (l != null && l.Count > 0)
            {
                for (int i = 0; i < l.Count; i++)
                {
                    guildShinseiDataObject g = new guildShinseiDataObject();
                    g.ProcessObject(l[i]);
                    shinseiList.Add(g);
                }
            }
        }

        // Wars are cleared every time; only entries that are dictionaries become guildWarObject
        // instances.
        wars.Clear();
        if (dic.ContainsKey("wars"))
        {
            List<object> war = dic["wars"] as List<object>;
            if (war != null)
            {
                for(int i=0; i<war.Count; i++)
                {
                    Dictionary<string, object> o = war[i] as Dictionary<string, object>;
                    if(o != null)
                    {
                        guildWarObject w = new guildWarObject();
                        w.ProcessObject(war[i]);
                        wars.Add(w);
                    }
                }
            }
        }
    }
}

/// <summary>
/// One guild-related entry from the "shinsei" list holding a guild ID, symbol number and name;
/// fields are set only for keys present.
/// </summary>
public class guildShinseiDataObject : DataObject
{
    public int guild_id;
    public int gsymbol;
    public string gname;

    public override void Process(DataResponse response)
    {
        this.ProcessObject(response.data);
    }

    public override void ProcessObject(object obj)
    {
        Dictionary<string, object> dic = obj as Dictionary<string, object>;
        if (dic.ContainsKey("guild_id")) guild_id = DataObject.ToInt(dic["guild_id"]);
        if (dic.ContainsKey("gsymbol")) gsymbol = DataObject.ToInt(dic["gsymbol"]);
        if (dic.ContainsKey("gname")) gname = DataObject.ToString(dic["gname"]);
    }
}

/// <summary>
/// A single guild war between two guilds, with both sides' star counts, result and status, and its
/// times kept both as strings and as int stamps.
/// </summary>
public class guildWarObject : DataObject
{
    public int guild_war_id;
    public int guild_id_a;      // atk number
    public int guild_id_b;      // def number
    public int status;
    public int result;
    public int stars_a;
    public int stars_b;
    public string start_date;
    public string end_date;
    public int startstamp;
    public int endstamp;

    public override void Process(DataResponse response)
    {
        this.ProcessObject(response.data);
    }

    public override void ProcessObject(object obj)
    {
        Dictionary<string, object> dic = obj as Dictionary<string, object>;

        if (dic.ContainsKey("guild_war_id")) guild_war_id = DataObject.ToInt(dic["guild_war_id"]);
        if (dic.ContainsKey("guild_id_a")) guild_id_a = DataObject.ToInt(dic["guild_id_a"]);
        if (dic.ContainsKey("guild_id_b")) guild_id_b = DataObject.ToInt(dic["guild_id_b"]);
        if (dic.ContainsKey("status")) status = DataObject.ToInt(dic["status"]);
        if (dic.ContainsKey("result")) result = DataObject.ToInt(dic["result"]);
        if (dic.ContainsKey("stars_a")) stars_a = DataObject.ToInt(dic["stars_a"]);
        if (dic.ContainsKey("stars_b")) stars_b = DataObject.ToInt(dic["stars_b"]);
        if (dic.ContainsKey("startstamp")) startstamp = DataObject.ToInt(dic["startstamp"]);
        if (dic.ContainsKey("endstamp")) endstamp = DataObject.ToInt(dic["endstamp"]);
        if (dic.ContainsKey("start_date")) start_date = DataObject.ToString(dic["start_date"]);
        if (dic.ContainsKey("end_date")) end_date = DataObject.ToString(dic["end_date"]);
    }
}

/// <summary>
/// One character sent to the guild; all five fields are optional and keep their previous values
/// when missing.
/// </summary>
public class guildSendCharDataObject : DataObject
{
    public int member_id;
    public int sender_id;
    public int char_id;
    public int level;
    public string nickname;

    public override void Init()
    {
    }

    public override void DebugData()
    {
    }

    public override void Process(DataResponse response)
    {
        this.ProcessObject(response.data);
    }

    public override void ProcessObject(object obj)
    {
        Dictionary<string, object> dic = obj as Dictionary<string, object>;
        if (dic.ContainsKey("member_id")) member_id = DataObject.ToInt(dic["member_id"]);
        if (dic.ContainsKey("nickname")) nickname = DataObject.ToString(dic["nickname"]);
        if (dic.ContainsKey("sender_id")) sender_id = DataObject.ToInt(dic["sender_id"]);
        if (dic.ContainsKey("char_id")) char_id = DataObject.ToInt(dic["char_id"]);
        if (dic.ContainsKey("level")) level = DataObject.ToInt(dic["level"]);
    }
}

/// <summary>
/// One placed building in the player's kuni, filled by userKuniData from each "buildList" entry.
/// </summary>
public class userBuildData
{
    public int build_id;
    /// <summary>
    /// Per-player building instance ID, read from "member_build_id", which is kept apart from the
    /// building type in build_id.
    /// </summary>
    public UInt32 uniqueID;
    public UInt32 kuni_slot;
    public int level;
    public int state;                           // 0 = idle, 1 = ongoing, 2 = done, 3 = pending
    public int secondsToFinish;
    public int buildtime;
    public int resourceElapsed;

    /// <summary>
    /// Display level that never goes below 1: a building at level 0 shows as 1, and level 3 shows
    /// as 3.
    /// </summary>
    public int showLevel
    {
        get { int lvl = level; if (lvl < 1) lvl = 1; return lvl; }
    }
}

/// <summary>
/// How many of one building type exist (current) and how many are allowed (max), keyed in
/// userKuniData by build_id as a string.
/// </summary>
public class userBuildLimit
{
    public int max;
    public int current;
}

/// <summary>
/// Parses the player's buildings and per-type build limits, and pushes building effects and builder
/// status into global state as a side effect.
/// </summary>
public class userKuniData : DataObject
{
    public List<userBuildData> buildList;
    /// <summary>
    /// Keys are build_id converted to strings, e.g. "12", and never the int itself.
    /// </summary>
    public Dictionary<string, userBuildLimit> buildLimit;

    public override void Init()
    {
        buildList = new List<userBuildData>();
        buildLimit = new Dictionary<string, userBuildLimit>();
    }

    public override void DebugData()
    {
    }

    public override void Process(DataResponse response)
    {
        ProcessObject(response.data);
    }

    /// <summary>
    /// The order matters: buildList runs first so that the counts exist before the buildLimit
    /// section writes max values onto those same entries.
    /// </summary>
    public override void ProcessObject(object obj)
    {
        Dictionary<string, object> dic = obj as Dictionary<string, object>;
        if (dic == null) return;

        if (dic.ContainsKey("buildList"))
        {
            List<object> clists = dic["buildList"] as List<object>;
            if (clists != null)
            {
                // Global kuni state is reset before rebuilding, so the ApplyBuildingParam calls
                // below add up from a clean start instead of stacking on old values.
                ResetKuni();

                // Limits are cleared together with the list only when a new buildList arrives; a
                // payload with just "buildLimit" updates max on the existing counts.
                buildLimit.Clear();
                buildList.Clear();

                for (int i = 0; i < clists.Count; i++)
                {
                    Dictionary<string, object> cobj = clists[i] as Dictionary<string, object>;

                    if (cobj != null)
                    {
                        userBuildData ucd = new userBuildData();
                        // All eight building keys are read by direct indexing and must be present
                        // in every entry.
                        ucd.uniqueID = Convert.ToUInt32(cobj["member_build_id"]);
                        ucd.build_id = Convert.ToInt32(cobj["build_id"]);
                        ucd.kuni_slot = Convert.ToUInt32(cobj["kuni_slot"]);
                        ucd.level = Convert.ToInt32(cobj["level"]);
                        ucd.state = Convert.ToInt32(cobj["state"]);
                        ucd.secondsToFinish = Convert.ToInt32(cobj["secondsToFinish"]);
                        ucd.resourceElapsed = Convert.ToInt32(cobj["resourceElapsed"]);
                        ucd.buildtime = Convert.ToInt32(cobj["buildtime"]);
                        buildList.Add(ucd);

                        int _level = ucd.level;
                        // Only buildings at level 1 or higher apply their parameters; a level 0
                        // entry is listed and counted but has no effect.
                        if (_level > 0)
                        {
                            ApplyBuildingParam(ucd.build_id, _level);
                        }


                        // Counts instances per type: three entries with build_id 7 yield current
                        // 3, and max stays 1 until the buildLimit section replaces it.
                        if (!buildLimit.ContainsKey(ucd.build_id.ToString()))
                        {
                            userBuildLimit u = new userBuildLimit();
                            u.max = 1;
                            u.current = 1;
                            buildLimit.Add(ucd.build_id.ToString(), u);
                        }
                        else
                        {
                            userBuildLimit u = buildLimit[ucd.build_id.ToString()];
                            u.current++;
                            buildLimit[ucd.build_id.ToString()] = u;
                        }
                    }
                }
            }
        }

        if (dic.ContainsKey("buildLimit"))
        {
            List<object> clists = dic["buildLimit"] as List<object>;

            if (clists != null)
            {
                for (int i = 0; i < clists.Count; i++)
                {
                    Dictionary<string, object> cobj = clists[i] as Dictionary<string, object>;

                    if (cobj != null)
                    {
                        int build_id = Convert.ToInt32(cobj["build_id"]);

                        // Overwrites only max, so current keeps the count made above; e.g. a limit
                        // of 4 for build_id 7 makes that entry max 4, current 3.
                        if (buildLimit.ContainsKey(build_id.ToString()))
                        {
                            userBuildLimit u = buildLimit[build_id.ToString()];
                            u.max = Convert.ToInt32(cobj["blimit"]);
                            buildLimit[build_id.ToString()] = u;
                        }
                        else
                        {
                            // A type with a limit but no built instances gets an entry with
                            // current left at 0.
                            userBuildLimit u = new userBuildLimit();
                            u.max = Convert.ToInt32(cobj["blimit"]);
                            buildLimit.Add(build_id.ToString(), u);
                        }
                    }
                }
            }
        }

        if (dic.ContainsKey("builderbusy"))
        {
            // builderbusy is forwarded only when present; otherwise the global builder status is
            // left unchanged.
            SetBuilders(DataObject.ToInt(dic["builderbusy"]));
        }
    }

    /// <summary>
    /// Being virtual, this and the two hooks below let a subclass replace the global side effects
    /// of parsing.
    /// </summary>
    protected virtual void ApplyBuildingParam(int build_id, int level)
    {
        // Sends each building's type and level to the master kuni data, which turns them into the
        // building's effects.
        DataMaster.instance.kuniData.ApplyBuildingParam(build_id, level);
    }

    protected virtual void ResetKuni()
    {
        DataManager.inst.ResetKuni();
    }

    protected virtual void SetBuilders(int builder)
    {
        // Stores the busy-builder value on DataManager.inst.KuniPower.
        DataManager.inst.KuniPower.kuni_builder_busy = DataObject.ToInt(builder);
    }
}



/// <summary>
/// One tower placement in a stage, position included; for event stages stage_tower_id holds the
/// value of "event_tower_id".
/// </summary>
public class userStageDataObjectTower
{
	public int stage_tower_id;
	public int tower_id;
	public int build_id;
	public int level;
	public int start_x;
	public int start_y;
}
