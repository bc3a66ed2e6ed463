/*
 * Holds one weekly reward entry read by weeklyRewardData. ProcessObject copies each key that is
 * present and leaves absent ones unchanged, and Process runs response.data through it.
 */
using UnityEngine;
using System.Collections.Generic;

public class weeklyRewardDataItem : DataObject {

	public string title;
	public string desc;
	public string image;  //gift,ring,char,sozai,empire,(stage)
	public int week;
	public int junban;
	public int rankt;
	public int rankb;
	public int present;

	public override void Init(){
	}
	
	/// <summary>
	/// Process DataObject instance
	/// </summary>
	public override void ProcessObject (object obj)
	{
		// A null input returns early with every field at its prior value; a non-null input that is
		// not a dictionary throws at this cast.
		Dictionary<string,object> dict = (Dictionary<string,object>) obj;
		
		if (dict == null) {
			return;
		}

		if( dict.ContainsKey("title") ){
			this.title = DataObject.ToString(dict["title"]);
		}
		if( dict.ContainsKey("desc") ){
			this.desc = DataObject.ToString(dict["desc"]);
		}
		if( dict.ContainsKey("image") ){
			this.image = DataObject.ToString(dict["image"]);
		}
		if( dict.ContainsKey("week") ){
			this.week = DataObject.ToInt(dict["week"]);
		}
		if( dict.ContainsKey("rankt") ){
			this.rankt = DataObject.ToInt(dict["rankt"]);
		}
		if( dict.ContainsKey("rankb") ){
			this.rankb = DataObject.ToInt(dict["rankb"]);
		}
		if( dict.ContainsKey("present") ){
			this.present = DataObject.ToInt(dict["present"]);
		}
		if( dict.ContainsKey("junban") ){
			this.junban = DataObject.ToInt(dict["junban"]);
		}
	}


	/// <summary>
	/// Process webrequest response
	/// </summary>
	public override void Process (DataResponse response)
	{
		this.ProcessObject (response.data);
	}

}
