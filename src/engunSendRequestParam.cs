/*
 * Sends the target member, character, guild, game and stamp values as ints after the member
 * fields. Each one is added, even when left at 0.
 */
using UnityEngine;

public class engunSendRequestParam : memberRequestParam {

	public int to_member_id = 0;
	public int send_member_char_id = 0;
	public int guild_id = 0;
	public int stamp = 0;
	public int game_id = 0;

	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("to_member_id", to_member_id);
		this.param.Add("send_member_char_id", send_member_char_id);
		this.param.Add("guild_id", guild_id);
		this.param.Add("game_id", game_id);
		this.param.Add("stamp", stamp);
	}
}
