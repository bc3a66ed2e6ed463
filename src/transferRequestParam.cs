/*
 * Sends the tfid and code strings after the member fields.
 */
using UnityEngine;

public class transferRequestParam : memberRequestParam {

	public string	tfid;
	public string	code;

	public override void SetParams()
	{
		base.SetParams();

		this.param.Add("tfid",tfid);
		this.param.Add("code",code);
	}
}
