/*
 * Parses a guild search response into guildDataObject entries plus the reported count and member
 * cap.
 */
using System.Collections.Generic;

public class guildSearchDataObject : DataObject
{
	
	public List<guildDataObject> guild_list;
	public int gcount;
	public int member_max;
	
	public guildSearchDataObject()
	{
	}
	
	override public void Process(DataResponse response)
	{
		gcount = 0;
		guild_list = new List<guildDataObject>();
		Dictionary< string, object > d = response.data;
		
		// glist is read only when gcount is present, and then without a check, so both keys must
		// come together. gcount is the server's value, not the list length.
		if(d.ContainsKey("gcount")){
			gcount = ToInt (d["gcount"]);
		
			List<object> list = d["glist"] as List <object>;
			
			for(var i=0;i < list.Count;i++ ){
				guildDataObject guild = new guildDataObject();
				guild.ProcessObject(list[i]);
				guild_list.Add(guild);
							
			}
		}
		
		if(d.ContainsKey("membermax")){
			member_max = ToInt (d["membermax"]);
		}
		
	}
}
