/*
 * Opens DataControl.ANDROID_BUNDLE_ID on Android and DataControl.APPSTORE_ID on every other
 * platform.
 */
using UnityEngine;

public class DLGAppUpdate : CommonPopup
{
	public void GoUpdate()
	{
		if(Application.platform == RuntimePlatform.Android){
			Application.OpenURL(DataControl.ANDROID_BUNDLE_ID);
		} else {
			Application.OpenURL(DataControl.APPSTORE_ID);
		}
	}
}
