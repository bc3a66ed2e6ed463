/*
 * Sends one type string after the member credential fields.
 */
using UnityEngine;

public class termsRequestParam : memberRequestParam {

	public string type;

	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("type",type);
	}
}
