/*
 * Sends a guild search: sword goes as set and both guild ids go as strings. suggest is the string
 * "NO" unless changed.
 */
using UnityEngine;

public class guildSearchRequestParam : memberRequestParam {

	public string sword;
	public int guild_id;
	public int challenge_guild_id;
	public string suggest = "NO";

	public override void SetParams()
	{
		base.SetParams();

		this.param.Add("sword",sword);
		this.param.Add("guild_id",guild_id.ToString());
		this.param.Add("challenge_guild_id",challenge_guild_id.ToString());
		this.param.Add("suggest", suggest);
	}
}
