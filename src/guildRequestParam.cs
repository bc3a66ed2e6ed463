/*
 * Shared base for guild requests. It adds guild_id and action as they are set, and sends reply,
 * msg, stamp, member_count and action_member_id as strings. Subclasses call it through
 * base.SetParams, so these keys come before theirs.
 */
using UnityEngine;

public class guildRequestParam : memberRequestParam {

	public int guild_id;
	public string action;
	public int reply = 0;
    public int member_count = 0;
    public string msg = string.Empty;
	public int stamp;
	public int action_member_id = 0;

	public override void SetParams()
	{
		base.SetParams();

		this.param.Add("guild_id",guild_id);
		this.param.Add("action",action);
		this.param.Add("reply",this.reply.ToString());
		this.param.Add("msg",this.msg);
		this.param.Add("stamp",stamp.ToString());
		this.param.Add("member_count",member_count.ToString());
		this.param.Add("action_member_id",action_member_id.ToString());
	}
}
