/*
 * Builds a token request on DataRequestParam without calling base.SetParams. It adds only uuid,
 * password, identification, init and device, and playid and tempid are not added here.
 */
using UnityEngine;

public class tokenRequestParam : DataRequestParam {
    
	public string device = string.Empty;
	public string uuid;
	public string password;
	public string identification;
	public string init;
	public string playid;
	public string tempid;

	public override void SetParams()
	{
		this.param.Add("uuid",this.uuid);
		this.param.Add("password",this.password);
		this.param.Add("identification",this.identification);
		this.param.Add("init",this.init);
        this.param.Add("device", this.device);
	}
}
