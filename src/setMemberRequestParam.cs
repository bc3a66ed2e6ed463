/*
 * Partial member update: each numeric field starts at -1, and only fields changed from -1 are
 * added, so one request can update just the values given. A real value of -1 can never be sent,
 * because it reads as unset.
 */
using UnityEngine;

public class setMemberRequestParam : memberRequestParam {
	
	// set default values so we can ignore undefined
	public int coin_has = -1; 
	public int crystal_has = -1; 
	public int push_enable = -1; 
	public int exp = -1;
	public int userRank = -1;
	public int defaultParty = -1;
    public int starterPurchased = -1;
	
	
	public override void SetParams() {
		base.SetParams();

		if (this.coin_has != -1) this.param.Add("coin_has", this.coin_has);
        if(this.starterPurchased != -1) this.param.Add("starterPurchased", this.starterPurchased);
		if (this.crystal_has != -1) this.param.Add("crystal_has", this.crystal_has);
		if (this.push_enable != -1) this.param.Add("push_enable", this.push_enable);
		if (this.exp != -1) this.param.Add("exp", this.exp);
		if (this.userRank != -1) this.param.Add("userRank", this.userRank);
		if (this.defaultParty != -1) this.param.Add("defaultParty", this.defaultParty);
		// action is always added as update, so a request with every field left at -1 still carries
		// it.
		this.param.Add("action", "update");
	}
}
