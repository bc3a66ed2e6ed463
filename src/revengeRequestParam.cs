/*
 * Sends revenge_member_id and mpgameid as strings after the member fields.
 */
using UnityEngine;

public class revengeRequestParam : memberRequestParam {

	public int revenge_member_id;
	public int mpgameid;

	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("revenge_member_id",this.revenge_member_id.ToString());
		this.param.Add("mpgameid",this.mpgameid.ToString());
	}
}
