/*
 * Reports a finished stage after the member fields: its ids, party, multiplayer and war game ids,
 * stars, Result, bonuses, and game type and id, all as ints.
 */
using UnityEngine;

public class stageResultParam : memberRequestParam {

	public int AreaID ;
	public int StageID ;
	public int EventID ;
	public int EventArID ;
	public int PartyID ;
	public int multip_game_id ;
	public int war_game_id ;
	public int stars ;
	public int bonusGold ;
	public int bonusOre ;
	public int DefenseEngunLost;
	public int gametype ;
	public int gameid;
	
	/// <summary>
	/// Defines the outcome (or result) of the stage being attempted.
	/// </summary>
	public int		Result;

	public override void SetParams()
	{
		base.SetParams();
		// Every field is added unconditionally, so any value left unset goes out as 0. The key
		// order here differs from the field order and does not depend on it.
		this.param.Add("AreaID", this.AreaID);
		this.param.Add("StageID", this.StageID);
		this.param.Add("EventID", this.EventID);
		this.param.Add("EventArID", this.EventArID);
		this.param.Add("PartyID", this.PartyID);
		this.param.Add("multip_game_id", this.multip_game_id);
		this.param.Add("war_game_id", this.war_game_id);
		this.param.Add("DefenseEngunLost",this.DefenseEngunLost);
		this.param.Add("stars", this.stars);
		this.param.Add("Result", this.Result);
		this.param.Add("bonusGold", this.bonusGold);
		this.param.Add("bonusOre", this.bonusOre);
		this.param.Add("gametype", this.gametype);
		this.param.Add("gameid", this.gameid);
	}
}
