/*
 * Sends every area, event, stage, war stage, party, friend and multiplayer field as an int, with
 * unset ones as 0.
 */
using UnityEngine;

public class stageOpenParam : memberRequestParam {

	public int AreaID ;
	public int EventArID ;
	public int EventID ;
	public int StageID ;
	public int WarStageId ;
	public int PartyID ;
	public int FriendID ;
	public int FriendMonsterID ;
	public int MPMemberID ;
	public int MPRevenge ;
	/// <summary>
	/// UseEngun is the only field here with a nonzero default, so it is sent as 1 unless a caller
	/// sets it.
	/// </summary>
	public int UseEngun = 1;
	
	public override void SetParams()
	{
		base.SetParams();
		
		this.param.Add("AreaID",AreaID);
		this.param.Add("StageID",StageID);
		this.param.Add("EventArID",EventArID);
		this.param.Add("EventID",EventID);
		this.param.Add("WarStageId",WarStageId);
		this.param.Add("PartyID",PartyID);
		this.param.Add("FriendID",FriendID);
		this.param.Add("FriendMonsterID",FriendMonsterID);
		this.param.Add("MPMemberID",MPMemberID);
		this.param.Add("MPRevenge",MPRevenge);
		this.param.Add("UseEngun", UseEngun);
	}
}
