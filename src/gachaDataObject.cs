/*
 * Reads a gacha result: an error string, a putPresentBox count, the characters obtained with their
 * levels, and, when present, a nested user record that is handed to the shared user data.
 */
using System.Collections.Generic;
using UnityEngine;

public class gachaDataItem
{
	public int char_id = 0;
	public int level = 0;

	// Use this for initialization
	public gachaDataItem()
	{

	}
}
public class gachaDataObject : DataObject
{
	public List<gachaDataItem> get_items;
	public int putPresentBox = 0;
	
	override public void Process(DataResponse response){
		Dictionary< string, object > d = response.data;
		error = string.Empty;
		
		if(d.ContainsKey("error")){
			error = ToString(d["error"]);
		}

		if(d.ContainsKey("putPresentBox")){
			putPresentBox = ToInt (d["putPresentBox"]);
		}
		
		// Rebuilt on every call; with no get key it stays empty.
		get_items = new List<gachaDataItem>();
		if(d.ContainsKey("get")){
			List<object> plist = d["get"] as List <object>;
			
			for(var i=0;i < plist.Count;i++ ){
				Dictionary<string , string> sd = ToDictionary(plist[i]);
				gachaDataItem gd = new gachaDataItem();
				// Each entry becomes a string dictionary and is parsed with Int32.Parse, so a
				// missing char_id or level key or a non-numeric value throws.
				gd.char_id = System.Int32.Parse(sd["char_id"]);
				gd.level = System.Int32.Parse(sd["level"]);
				get_items.Add(gd);
			}
		}
		
		if(d.ContainsKey("user")){					
			Debug.Log("has user data");
			DataMaster.instance.userData.ProcessObject(d["user"]);
		}
	}
}
