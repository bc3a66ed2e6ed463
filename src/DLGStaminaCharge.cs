/*
 * Asks the player to spend crystals on a party charge. Init shows owned and needed crystals, and
 * hides ask1 when the player has too few or ask2 otherwise. Accept closes with ret 3 when crystals
 * fall short. Otherwise it sends a PARTY_CHARGE request carrying party, need, stage, event and
 * multiplayer values, and its handler, named by the string "OnRequestChargeOK", closes with ret 2.
 */
using UnityEngine;

public class DLGStaminaCharge : CommonPopup
{
	public shadowText crs_hasV;

	public shadowText crs_needV;

	public int need;

	public int party;

	public int stageID;

	public int eventID;

	public int multiplayer;

	public GameObject ask1;

	public GameObject ask2;

	public DLGStaminaCharge()
	{
	}

	public override void Init()
	{
		base.Init();
		this.crs_hasV.SetText(DataManager.inst.crystals.ToString());
		this.crs_needV.SetText(this.need.ToString());
		if ((long)DataManager.inst.crystals < this.need)
		{
			this.ask1.SetActive(false);
		}
		else
		{
			this.ask2.SetActive(false);
		}
	}

	public void Accept(string v)
	{
		if ((long)DataManager.inst.crystals < this.need)
		{
			this.ret = 3;
			this.Close(string.Empty);
		}
		else
		{
			this.RequestCharge();
		}
	}

	private void RequestCharge()
	{
		staminaChargeParam staminaChargeParam = new staminaChargeParam();
		staminaChargeParam.partyindex = this.party;
		staminaChargeParam.need = this.need;
		staminaChargeParam.stageID = this.stageID;
		staminaChargeParam.eventID = this.eventID;
		staminaChargeParam.multiplayer = this.multiplayer;
		DataRequest dataRequest = new DataRequest(DataRequest.REQUEST_NAME.PARTY_CHARGE);
		dataRequest.SetParam(staminaChargeParam);
		// The response is written into DataMaster's shared allDataReciever rather than a
		// per-dialog object.
		dataRequest.dataObject = DataMaster.instance.allDataReciever;
		DataControl.inst.StartRequest(dataRequest, base.gameObject, "OnRequestChargeOK", null, null, true);
	}

	public void OnRequestChargeOK()
	{
		this.ret = 2;
		this.Close(string.Empty);
	}
}
