/*
 * Adds gname, gtype, gsymbol and gmincup after every guildRequestParam key. The last two are sent
 * as ints, not strings.
 */
using UnityEngine;

public class guildMakeParam : guildRequestParam {

	public string gname;
	public string gtype;
	public int gsymbol;
	public int gmincup;
	
	public override void SetParams () {
		base.SetParams ();
		
		this.param.Add("gname",gname);
		this.param.Add("gtype",gtype);
		this.param.Add("gsymbol",gsymbol);
		this.param.Add("gmincup",gmincup);
	}
}
