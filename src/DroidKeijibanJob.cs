/*
 * Builds a guild board "get" query with the guild id, a platform code and the bundle version.
 * ThreadFunction posts the query synchronously through NativeAPI and then calls the empty
 * OnFinished hook. This is a plain class, so the caller must set guild_id and call ThreadFunction
 * itself.
 */
using UnityEngine;

using Pathfinding.Serialization.JsonFx;

public class DroidKeijibanJob
{
	public guildBoardDataObject boardData;
	public int guild_id;
	public UIKeijiban gobj;
	
	public void ThreadFunction()
	{
		boardData = new guildBoardDataObject();
		guildBoardRequestParam reqparam = new guildBoardRequestParam();
		reqparam.guild_id = guild_id;
		reqparam.action = "get";
		
		string ver = NativeAPI.GetBundleVersionName();
		// The _pf code is 1 by default and 2 when the app runs on iPhone.
		string pf = "1";
		
		if(Application.platform==RuntimePlatform.IPhonePlayer){
			pf = "2";
		}
		string param = "guild_id="+guild_id.ToString()+"&action=get&mtype="+1+"&engunMaxCost=8";
		param+="&_pf="+pf;
		param+="&_ver="+ver;
		string resultstr = NativeAPI.GetAsyncData (DataControl.api_base + "api/guild/board",param);
		
		OnFinished ();
	}
	
	protected void OnFinished()
	{
	}
}
