/*
 * Sends the target, char_uid and evolve_id strings after the member fields, with unset ones as
 * null.
 */
using UnityEngine;

public class shinkaRequestParam : memberRequestParam {

	public string target;
	public string char_uid;
	public string evolve_id;


	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("target",this.target);
		this.param.Add("char_uid",this.char_uid);
		this.param.Add("evolve_id",this.evolve_id);
	}
}
