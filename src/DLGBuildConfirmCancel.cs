/*
 * Asks the server to cancel a building's construction. OnClose receives 1 when the dialog is
 * dismissed and 2 after the request finishes. SetData must supply the building before DoCancel is
 * called.
 */
using UnityEngine;

public class DLGBuildConfirmCancel : CommonPopup
{
	private KuniHomeBuild build;
	private bool isRequesting;

	public void DoCancel()
	{
		if(isRequesting) return;
		// Blocks repeat taps while the request is pending. The flag is not cleared here.
		isRequesting = true;

		buildSetRequestParam param = new buildSetRequestParam();
		param.member_build_id = (int)build.userDat.uniqueID;
		param.build_id = build.userDat.build_id;

		DataRequest req = new DataRequest(DataRequest.REQUEST_NAME.BUILD_CANCEL);
		req.SetParam(param);
		req.dataObject = DataMaster.instance.allDataReciever;
		
		// The request calls OnBuildCancelFinish by name on this object when it completes.
		DataControl.inst.StartRequest(req, gameObject, "OnBuildCancelFinish", null, null, true);
	}
	
	public void SetData(KuniHomeBuild bld)
	{
		build = bld;
	}
	
	public void Cancel()
	{
		ret = 1;
		Close(string.Empty);
	}
	
	public void OnBuildCancelFinish()
	{
		ret = 2;
		Close(string.Empty);
	}
}
