/*
 * Sends the nickname and scode strings as set, which is null if they are left unassigned.
 */
using UnityEngine;

public class nicknameRequestParam : memberRequestParam {

	public string nickname;
	public string scode;

	public override void SetParams()
	{
		base.SetParams();

		this.param.Add("nickname",nickname);
		this.param.Add("scode",scode);
	}
}
