/*
 * Fills one guild's summary from a dictionary, passed in directly or taken from a response's data
 * through Process. guild_id is required and read unconditionally. Every other field is optional
 * and keeps its previous value, and the name and tag start as empty strings.
 */
using System.Collections.Generic;

public class guildDataObject : DataObject
{
	public int guild_id;
	public int gsymbol;
	public int gstatus;
	public int ginvtype;
	public int ginvmin;
	public int membercount;
	public int ringtotal;
	public string created;
	public string gname = string.Empty;
	public string gtag = string.Empty;

	public guildDataObject()
	{
	}

	public override void Init()
	{
	}

	public override void DebugData()
	{
	}

	override public void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}

	override public void ProcessObject(object obj)
	{
		Dictionary< string, object> d = obj as Dictionary< string, object >;
		// A null or non-dictionary input leaves every field unchanged.
		if (d == null)
			return;
		
		// There is no presence check here: a dictionary without guild_id throws
		// KeyNotFoundException.
		guild_id = ToInt (d["guild_id"]);
		
		if(d.ContainsKey("gname")){
			gname = ToString (d["gname"]);
		}

		if(d.ContainsKey("gtag")){
			gtag = ToString (d["gtag"]);
		}
		
		if(d.ContainsKey("gsymbol")){
			gsymbol = ToInt (d["gsymbol"]);
		}
		
		if(d.ContainsKey("ringtotal")){
			ringtotal = ToInt (d["ringtotal"]);
		}
				
		if(d.ContainsKey("gstatus")){
			gstatus = ToInt (d["gstatus"]);
		}
		
		if(d.ContainsKey("ginvtype")){
			ginvtype = ToInt (d["ginvtype"]);
		}
		
		if(d.ContainsKey("ginvmin")){
			ginvmin = ToInt (d["ginvmin"]);
		}
		
		if(d.ContainsKey("created")){
			created = ToString (d["created"]);
		}
		
		
		
		if(d.ContainsKey("membercount")){
			membercount = ToInt (d["membercount"]);
		}
		
	}
}
