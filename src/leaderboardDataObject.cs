/*
 * Parses a leaderboard response into four optional lists (leaders, guilds, weekly guild scores and
 * weekly player scores), plus a title, a column label and a member cap. Each list is rebuilt on
 * every call and stays empty when its key is missing, empty or not a list. The two weekly types
 * extend the plain entry types: they run the base parse first and then add a score.
 */
using System.Collections.Generic;


public class leaderboardDataObject : DataObject
{
	
	public List<leaderboardDataItem> leaderData;
	public List<guildDataObject> guildData;
	
	public List<guildLeaderboardObject> guildWeeklyData;
	public List<playerWeeklyLeaderboardObject> playerWeeklyData;
	
	/// <summary>
	/// Stays 40 unless a response sets member_max; title and column likewise keep their old values
	/// when absent.
	/// </summary>
	public int member_max = 40;
	public string title = string.Empty;
	public string column = string.Empty;

	public leaderboardDataObject()
	{
	}

	public override void Init()
	{
	}

	override public void ProcessObject(object obj){
		
		// A direct cast, so a non-dictionary input throws before any list is reset.
		Dictionary< string, object > d = (Dictionary< string, object>)obj;
		
		leaderData = new List<leaderboardDataItem>();
		if(d.ContainsKey("leaders")){
			List<object> arr = d["leaders"] as List<object>;
			// arr is null when the value is not a list, and this check then skips the loop.
			if(arr is List<object> && arr.Count > 0){
			    for(int i=0;i < arr.Count;i++ ){
				   
					leaderboardDataItem po = new leaderboardDataItem();
					po.ProcessObject(arr[i]);
					leaderData.Add(po);
				}
			}
		}
		
		guildData = new List<guildDataObject>();
		if(d.ContainsKey("guilds")){
			List<object> arr = d["guilds"] as List<object>;
			if(arr is List<object> && arr.Count > 0){
			    for(int i=0;i < arr.Count;i++ ){
				   
					guildDataObject po = new guildDataObject();
					po.ProcessObject(arr[i]);
					guildData.Add(po);
				}
			}
		}

		guildWeeklyData = new List<guildLeaderboardObject>();
		if(d.ContainsKey("guildweekly")){
			List<object> arr = d["guildweekly"] as List<object>;
			if(arr is List<object> && arr.Count > 0){
			    for(int i=0;i < arr.Count;i++ ){
				   
					guildLeaderboardObject po = new guildLeaderboardObject();
					po.ProcessObject(arr[i]);
					guildWeeklyData.Add(po);
				}
			}
		}

		playerWeeklyData = new List<playerWeeklyLeaderboardObject>();
		if(d.ContainsKey("playerweekly")){
			List<object> arr = d["playerweekly"] as List<object>;
			if(arr is List<object> && arr.Count > 0){
			    for(int i=0;i < arr.Count;i++ ){
				   
					playerWeeklyLeaderboardObject po = new playerWeeklyLeaderboardObject();
					po.ProcessObject(arr[i]);
					playerWeeklyData.Add(po);
				}
			}
		}

		
		if(d.ContainsKey("title")){
			title = ToString (d["title"]);
		}

		if(d.ContainsKey("column")){
			column = ToString (d["column"]);
		}
				
		if(d.ContainsKey("member_max")){
			member_max = ToInt (d["member_max"]);
		}
		
	}
	
	
	
	override public void Process(DataResponse response){
		
		ProcessObject(response.data);
		
	}
	
}



public class playerWeeklyLeaderboardObject : leaderboardDataItem
{
	public int score;
	
	
	override public void ProcessObject(object obj){
		
		// Base fields are parsed first, so score is the only addition; a non-dictionary input
		// returns after the base call.
		base.ProcessObject(obj);
		
		Dictionary< string, object > d = obj as Dictionary< string, object >;
		
		if (d == null) {
			return;
		}
		
		if(d.ContainsKey("score")){
			score = ToInt (d["score"]);
			UnityEngine.Debug.Log("data score " + score);
		}
	}
}


public class guildLeaderboardObject : guildDataObject
{
	public int score;
	
	override public void ProcessObject(object obj){
		
		// guildDataObject's parse runs first and requires guild_id; the score is then read only
		// when present.
		base.ProcessObject(obj);
		
		Dictionary< string, object> d = obj as Dictionary< string, object >;
		
		if (d == null) {
			return;
		}
		
		if(d.ContainsKey("score")){
			score = ToInt (d["score"]);
		}
	}
}
