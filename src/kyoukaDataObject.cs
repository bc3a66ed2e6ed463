/*
 * Reads a kyouka result. It first forwards any nested user record to the shared user data, then
 * stores lvup, updexp and the integers under use as sozai_items.
 */
using System.Collections.Generic;
using UnityEngine;

public class kyoukaDataObject : DataObject
{
	public int lvup = 0;
	public int updexp = 0;
	public List<int> sozai_items;
	
	// Use this for initialization
	public kyoukaDataObject()
	{

	}
	
	override public void Process(DataResponse response){
		
		Dictionary< string, object > d = response.data;
		
		if(d.ContainsKey("user")){					
			Debug.Log("has user data");
			DataMaster.instance.userData.ProcessObject(d["user"]);
		}
		
		if(d.ContainsKey("lvup")){
			lvup = ToInt (d["lvup"]);
		}
				
		if(d.ContainsKey("updexp")){
			updexp = ToInt (d["updexp"]);
		}
						
		// Rebuilt on every call. A use key must hold a list, and each element is converted with
		// ToInt.
		sozai_items = new List<int>();
		if(d.ContainsKey("use")){
			List<object> plist = d["use"] as List <object>;
			
			for(var i=0;i < plist.Count;i++ ){
				sozai_items.Add(ToInt(plist[i]));
			}
		}

	}	
}
