/*
 * Asks the player to rate the game. Either answer sends SEND_RATING with resp 1 or 0, and a
 * positive answer then opens the store page for the running platform before closing.
 */
using UnityEngine;

public class DLGRateUs : CommonPopup {
	
	protected override void Start() {
		base.Start();
		// The server-provided message is run through ResolveTextSize before display.
		SetMessage( xUtil.ResolveTextSize(DataMaster.instance.systemData.rateUsMessage, 18, 8, true, true, false ) );
	}
	
	public void NoRate() {
		inboxRequestParam param = new inboxRequestParam();
		param.resp = 0;
		DataRequest req = new DataRequest( DataRequest.REQUEST_NAME.SEND_RATING );
		req.SetParam(param);
		req.dataObject = DataMaster.instance.allDataReciever;
		DataControl.inst.StartRequest(req,this.gameObject,"OnNoRating");		
	}
				
	public void Rate() {
		inboxRequestParam param = new inboxRequestParam();
		param.resp = 1;
		DataRequest req = new DataRequest( DataRequest.REQUEST_NAME.SEND_RATING );
		req.SetParam(param);
		req.dataObject = DataMaster.instance.allDataReciever;
		DataControl.inst.StartRequest(req,this.gameObject,"OnSendRating");		
	}

	void OnSendRating() {
		MenuMain.inst.Header.UpdateUser();
		// Android opens the bundle id; every other platform opens the App Store id.
		if(Application.platform==RuntimePlatform.Android) {
			Application.OpenURL(DataControl.ANDROID_BUNDLE_ID);
		} else {
			Application.OpenURL(DataControl.APPSTORE_ID);
		}
		Close(string.Empty);
	}
		
	public void OnNoRating() {
		Close(string.Empty);
	}
}
