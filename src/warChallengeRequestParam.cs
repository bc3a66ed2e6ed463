/*
 * Sends guild_id and challenge_guild_id as ints after the member credential fields.
 */
using UnityEngine;

public class warChallengeRequestParam : memberRequestParam {

	public int guild_id;
	public int challenge_guild_id;

	public override void SetParams()
	{
		base.SetParams();

		this.param.Add("guild_id",guild_id);
		this.param.Add("challenge_guild_id",challenge_guild_id);
	}
}
