/*
 * Loads a guild's message board on a ThreadedJob worker. ThreadFunction sends a synchronous board
 * "get" request through NativeAPI, parses the JSON reply with MiniJSON into a DataResponse, and
 * lets boardData.Process read it. OnFinished then passes boardData to gobj through GetMessageOK.
 * guild_id and gobj must be set before the job starts.
 */
using UnityEngine;
using System.Collections.Generic;

using Pathfinding.Serialization.JsonFx;
using MiniJSON;

public class KeijibanJob : ThreadedJob
{
	public guildBoardDataObject boardData;
	public int guild_id;
	public UIKeijiban gobj;
	
	protected override void ThreadFunction()
	{
		boardData = new guildBoardDataObject();
		guildBoardRequestParam reqparam = new guildBoardRequestParam();
		reqparam.guild_id = guild_id;
		reqparam.action = "get";
		
		string ver = NativeAPI.GetBundleVersionName();
		string pf = "1";
		
		if(Application.platform==RuntimePlatform.IPhonePlayer){
			pf = "2";
		}
		string param = "guild_id="+guild_id.ToString()+"&action=get&mtype="+1+"&engunMaxCost=8";
		param+="&_pf="+pf;
		param+="&_ver="+ver;
		string resultstr = NativeAPI.GetAsyncData (DataControl.api_base + "api/guild/board",param);
		
		DataResponse dr = new DataResponse ();

		// The reply is first read as a JSON object; only when that gives null is it parsed again
		// as a top-level array into dList.
		var dict = Json.Deserialize(resultstr) as Dictionary<string, object>;
		dr.data = dict;
		if (dr.data == null) {
			var list = Json.Deserialize(resultstr) as List<object>;
			dr.dList = list;
		}

		try{
			if(dr!=null)
				boardData.Process(dr);
		}catch(System.Exception e){
			Debug.Log("Data Process Error "+e.Message +" "+e.StackTrace);
		}

		OnFinished ();
	}
	
	protected override void OnFinished()
	{
		base.OnFinished ();
		gobj.GetMessageOK (boardData);
	}
}
