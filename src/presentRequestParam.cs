/*
 * Sends one member_present_id as a string, which is 0 unless set.
 */
using UnityEngine;

public class presentRequestParam : memberRequestParam {

	public int member_present_id = 0;

	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("member_present_id",member_present_id.ToString());
	}
}
