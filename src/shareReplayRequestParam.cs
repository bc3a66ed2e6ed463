/*
 * Sends the comment string plus gametype, gameid and guild_id as ints after the member fields.
 */
using UnityEngine;

public class shareReplayRequestParam : memberRequestParam {

	public string comment;
	public int gametype;
	public int gameid;
	public int guild_id;
	
	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("comment",comment);
		this.param.Add("gametype",gametype);
		this.param.Add("gameid",gameid);
		this.param.Add("guild_id",guild_id);
	}
}
