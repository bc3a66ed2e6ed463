/*
 * Sells a 24-hour shield for crystals. BuyShield refuses with a message when crystals are short or
 * a shield is still running; otherwise it sends BUY_SHIELD with the configured cost. OnBuyShieldOK
 * refreshes the header and closes.
 */
using UnityEngine;

public class DLGPurchaseShield : CommonPopup {

	public shadowText shieldCost;
	
	public override void Init () {
		base.Init();
		shieldCost.SetText(DataMaster.instance.systemData.shieldCrystalCost1.ToString());
	}
	
	bool isRequesting = false;	
	public void BuyShield(string v) {
		if(isRequesting) {
			return;
		}
		
		// The check uses a fixed 10 crystals.
		if( DataManager.inst.crystals < 10 ) {
			GameObject msgObj = (GameObject)GameObject.Instantiate(Resources.Load("gui/popup/DLGConfirm"));
			if(msgObj!=null) {
				CommonPopup dt = msgObj.GetComponent<CommonPopup>();
				if(dt!=null) {
					dt.msg_text.text = LocalStrings.getText("NOT_ENOUGH_CRYSTAL");
					dt.zPosition = -1800;
					
					dt.OnClose += delegate(int w) {
						
					};
				}
			}
			return;
		}
		
		// Seconds of shield left: stored shield minus the time since userData.time, e.g. 3600 -
		// 1000 = 2600 > 0, so a shield is still active.
		int cdt = DataManager.inst.shield - (int)(Time.time - DataMaster.instance.userData.time);
		
		if(cdt>0) {
			GameObject msgObj = (GameObject)GameObject.Instantiate(Resources.Load("gui/popup/DLGConfirm"));
			if(msgObj!=null) {
				CommonPopup dt = msgObj.GetComponent<CommonPopup>();
				if(dt!=null) {
					dt.msg_text.text = LocalStrings.getText("SHIELD_ACTIVE");
					dt.zPosition = -1800;
					
					dt.OnClose += delegate(int w) {
						
					};
				}
			}
			return;
		}
		// Cleared only in OnBuyShieldOK; until then repeat taps do nothing.
		isRequesting = true;
		shieldRequestParam param = new shieldRequestParam();
		param.cost = DataMaster.instance.systemData.shieldCrystalCost1;
		param.span = 24;
		DataRequest req = new DataRequest( DataRequest.REQUEST_NAME.BUY_SHIELD );
		req.SetParam(param);
		req.dataObject = DataMaster.instance.allDataReciever;
		DataControl.inst.StartRequest(req,this.gameObject,"OnBuyShieldOK");
	}
	
	public void OnBuyShieldOK(string v) {
		isRequesting = false;
		MenuMain.inst.Header.UpdateUser();
		Close(string.Empty);
	}
}
