/*
 * Sends the uuid and device strings after the member fields.
 */
using UnityEngine;

public class pushIdRequestParam : memberRequestParam {

	public string uuid;
	public string device;

	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("uuid",uuid);
		this.param.Add("device",device);
	}
}
