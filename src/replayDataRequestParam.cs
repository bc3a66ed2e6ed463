/*
 * Derives straight from DataRequestParam, so this class adds no member credential fields. It sends
 * only the attacking and defending member and guild ids as ints.
 */
using UnityEngine;

public class replayDataRequestParam : DataRequestParam {

	public int attack_member_id;
	public int attack_guild_id;
	public int defend_member_id;
	public int defend_guild_id;

	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("attack_member_id",this.attack_member_id);
		this.param.Add("attack_guild_id",this.attack_guild_id);
		this.param.Add("defend_member_id",this.defend_member_id);
		this.param.Add("defend_guild_id",this.defend_guild_id);
	}
}
