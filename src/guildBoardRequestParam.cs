/*
 * Adds mtype and engunMaxCost after every guildRequestParam key. engunMaxCost is 8 unless changed.
 */
using UnityEngine;

public class guildBoardRequestParam : guildRequestParam {

	public int mtype = 0;
	public int engunMaxCost = 8 ;

	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("mtype",mtype.ToString());
		this.param.Add("engunMaxCost",engunMaxCost.ToString());
	}
}
