/*
 * Sends pollcount, game_id, game_type and PartyID as strings, so each value goes out even when it
 * is zero.
 */
using UnityEngine;

public class pollRequestParam : memberRequestParam {

	public int pollcount;
	public int game_id;
	public int game_type;
	public int PartyID;
	
	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("pollcount",pollcount.ToString());
		this.param.Add("game_id",game_id.ToString());
		this.param.Add("game_type",game_type.ToString());
		this.param.Add("PartyID",PartyID.ToString());
	}
}
