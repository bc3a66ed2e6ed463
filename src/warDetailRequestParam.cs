/*
 * Sends one guild_war_id as an int after the member fields.
 */
using UnityEngine;

public class warDetailRequestParam : memberRequestParam {

	public int guild_war_id;

	public override void SetParams()
	{
		base.SetParams();

		this.param.Add("guild_war_id",guild_war_id);
	}
}
