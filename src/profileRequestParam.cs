/*
 * Sends id and visit as strings, each 0 when left unset.
 */
using UnityEngine;

public class profileRequestParam : memberRequestParam {

	public int id = 0;
	public int visit = 0;
	
	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("id",id.ToString());
		this.param.Add("visit",visit.ToString());
	}
}
