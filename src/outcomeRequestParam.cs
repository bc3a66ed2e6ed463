/*
 * Sends the key1 and key2 strings after the member credential fields.
 */
using UnityEngine;

public class outcomeRequestParam : memberRequestParam {

	public string key1;
	public string key2;
	
	public override void SetParams()
	{
		base.SetParams();

		this.param.Add("key1",key1);
		this.param.Add("key2",key2);
	}
}
