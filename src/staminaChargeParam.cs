/*
 * Sends partyindex, need, stageID, eventID and multiplayer as ints. None is checked first, so zero
 * values are sent as they are.
 */
using UnityEngine;

public class staminaChargeParam : memberRequestParam {

	public int partyindex;
	public int need;
	public int stageID;
	public int eventID;
	public int multiplayer;
	
	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("partyindex",this.partyindex);
		this.param.Add("need",this.need);
		this.param.Add("stageID",this.stageID);
		this.param.Add("eventID",this.eventID);
		this.param.Add("multiplayer",this.multiplayer);
	}
}
