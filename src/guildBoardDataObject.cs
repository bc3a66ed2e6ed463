/*
 * Turns a guild board response into a list of message objects and syncs guild state held in the
 * shared user data. Every field of a message is indexed directly, so each message must carry all
 * of them. A sendChars list replaces the shared guild's sendChars. A changed guild_id or grank is
 * written back and raises needsReload so callers can refetch.
 */
using System.Collections.Generic;

public class guildBoardMessage
{
	// 0 chat is sent by number; a troop request (UIKeijiban sends 1 with its cost) is JOIN_REQUEST, the row that gets the
	// send-troops button (DLGKeijiban).
	public enum msgtype { JOIN_REQUEST = 1, JOIN_REQUEST_GUEST, JOIN_CHALLENGE, JOIN_CHALLENGE_YOU_LOSE, WAR_DECLARATION, WAR_REJECT, WAR_CONFIRM, WAR_DECLARATION_SENT, WAR_CONFIRM_SENT }
	public string msg;
	public string nickname;
	public int member_id;
	public int userRank;
	public int sentval;
	public int sentstamp;
	public int mtype;
	/// <summary>
	/// ProcessObject overwrites this from every message, so the default of 10 holds only for
	/// messages not built there.
	/// </summary>
	public int engunMaxCost = 10;
	
	// Leaguebattle
	public int mp_league;
	public int game_id;

	// Use this for initialization
	public guildBoardMessage ()
	{
	}
}

public class guildBoardDataObject : DataObject
{
	public List<guildBoardMessage> bmessages;
	/// <summary>
	/// Set false each time a dictionary response is parsed. It becomes true when the response's
	/// guild_id or grank differs from the stored value.
	/// </summary>
	public bool needsReload;

	override public void Init(){

	}

	override public void DebugData(){

	}

	override public void Process(DataResponse response){
		ProcessObject(response.data);
	}

	override public void ProcessObject(object obj){
		// Cleared before the type check, so a non-dictionary input yields an empty list and leaves
		// needsReload untouched.
		bmessages = new List<guildBoardMessage>();
		Dictionary< string, object> d = obj as Dictionary< string, object >;
        if (d != null)
        {
		    if(d.ContainsKey("messages")){
			List<object> arr = d["messages"] as List<object>;
                if (arr != null)
                {
                    System.Int32 count = arr.Count;
                    for(int i=0;i < count;i++ ){
                        // Entries that are not dictionaries are skipped; a dictionary lacking any
                        // key read below throws KeyNotFoundException.
                        Dictionary<string,object> sdo = arr[i] as Dictionary<string,object>;
                        if (sdo != null)
                        {
                            guildBoardMessage bmo = new guildBoardMessage();
                            bmo.msg = ToString(sdo["msg"]);
                            bmo.nickname = ToString(sdo["nickname"]);
                            bmo.member_id = ToInt(sdo["member_id"]);
                            bmo.userRank = ToInt(sdo["userRank"]);
                            bmo.sentval = ToInt(sdo["sentval"]);
                            bmo.sentstamp = ToInt(sdo["sentstamp"]);
							bmo.mtype = ToInt(sdo["mtype"]);
							bmo.engunMaxCost = ToInt (sdo["engunMaxCost"]);

							bmo.mp_league = ToInt (sdo["mp_league"]);
							bmo.game_id = ToInt (sdo["game_id"]);

                            bmessages.Add(bmo);
                        }
                    }
                }
            }

			needsReload = false;
			if(d.ContainsKey("sendChars")){
				List<object> slist = d["sendChars"] as List<object>;
				// Built even when the list is missing or empty, so an empty sendChars key clears
				// the stored list.
				var arr = new List<guildSendCharDataObject>();
				if(slist != null && slist.Count > 0){
				    for(int i=0;i < slist.Count;i++ ){
				       
						var sd = new guildSendCharDataObject();
						sd.ProcessObject(slist[i]);
						arr.Add(sd);
					}
				}
				// The assignment is skipped when there is no user data or guild data.
				if(DataMaster.instance.userData != null && DataMaster.instance.userData.guildData != null)
				{
					DataMaster.instance.userData.guildData.sendChars = arr;
				}
			}

			if(d.ContainsKey("guild_id")){
				var gid = ToInt(d["guild_id"]);
				// Example: stored guild_id 5 and response 7 stores 7 and sets needsReload;
				// response 5 leaves both as they are.
				if(gid != DataMaster.instance.userData.guildData.guild_id)
				{
					DataMaster.instance.userData.guildData.guild_id = gid;
					needsReload = true;
				}
			}
			
			if(d.ContainsKey("grank")){
				var gr = ToInt(d["grank"]);
				if(gr != DataMaster.instance.userData.guildData.grank)
				{
					DataMaster.instance.userData.guildData.grank = gr;
					needsReload = true;
				}
			}
        }

	}
}
