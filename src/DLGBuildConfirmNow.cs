/*
 * Offers to finish a building's timer at once for crystals. SetData works out the price. DoNow
 * either shows a not-enough-crystal notice or sends a BUILD_NOW request, and OnBuildNowFinish then
 * closes with ret 2.
 */
using UnityEngine;
using System;

public class DLGBuildConfirmNow : CommonPopup
{
	private	KuniGridBlock	selBlock;
	private bool isRequesting;
	private int takecrystal;
	
	public void DoNow()
	{
		if(isRequesting) return;
		
		if((long)(UInt64)DataManager.inst.crystals < takecrystal){
			GameObject prefab = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirm"));
			if (prefab != null) {
				CommonPopup popup = prefab.GetComponent<CommonPopup>();
				if (popup != null) {
					popup.msg_text.text = LocalStrings.getText("NOT_ENOUGH_CRYSTAL");
					popup.zPosition = -1800;
					// Closing the notice also closes this dialog, with ret left unchanged.
					popup.OnClose += delegate(int w) {
						Close(string.Empty);
					};
				}
			}	

		} else {
			isRequesting = true;
		
			buildSetRequestParam param = new buildSetRequestParam();
			param.member_build_id = (int)selBlock.build.userDat.uniqueID;
			param.build_id = selBlock.build.userDat.build_id;
		
			DataRequest req = new DataRequest(DataRequest.REQUEST_NAME.BUILD_NOW);
			req.SetParam(param);
			req.dataObject = DataMaster.instance.allDataReciever;
		
			DataControl.inst.StartRequest(req, gameObject, "OnBuildNowFinish", null, null, true);
		}
	}
	
	public void SetData(KuniGridBlock blk)
	{
		selBlock = blk;
		
		// The price is one crystal per started 3600 units of timer left, with a minimum of 1. For
		// example, 5400 left gives floor(1.5) + 1 = 2, and 0 left gives 1.
		takecrystal = (int)Mathf.Floor((selBlock.timer.MaxValue - selBlock.timer.GetValue()) / 3600.0f) + 1;
		msg_text.text = string.Format( LocalStrings.getText("ASK_FOR_SPEND_CRYSTAL"), takecrystal);
	}
	
	public override void Proc()
	{
	}

	public void Cancel()
	{
		ret = 1;
		Close(string.Empty);
	}
	
	public void OnBuildNowFinish()
	{
		ret = 2;
		Close(string.Empty);
	}
}
