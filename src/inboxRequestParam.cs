/*
 * Sends inbox_id and resp as ints after the member credential fields.
 */
using UnityEngine;

public class inboxRequestParam : memberRequestParam {

	public int inbox_id;
	public int resp;

	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("inbox_id",this.inbox_id);
		this.param.Add("resp",this.resp);
	}
}
