/*
 * Holds request parameters as a string-keyed dictionary that subclasses fill in SetParams, and can
 * park one pending request in PlayerPrefs to send later. SaveParams stores the request number,
 * each parameter value as text under a prefixed key, and a comma-joined key list. SendSavedRequest
 * reads these back, rebuilds the dictionary and starts the request. DeleteSavedRequest resets the
 * marker so nothing counts as saved.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class DataRequestParam {

	public Dictionary<string,object> param = new Dictionary<string,object>();

	public DataRequestParam(){
	}

	public virtual void SetParams(){

	}

	public static string GetJSONString( object p ){
		return Json.Serialize (p);
	}

	// localにrequestパラメータを保管
	// すぐに送信できない場合用に保管しておくために使用
	public void SaveParams( int request  ){
		// -1 is the marker that both SendSavedRequest and DeleteSavedRequest treat as nothing
		// saved, so a request numbered -1 would read back as no request.
		PlayerPrefs.SetInt ("SERVER_SAVED_REQUEST", request );
		string keys = string.Empty;
		foreach(KeyValuePair<string,object> kv in param){
			// Values are stored through ToString, so every restored value comes back as a string
			// whatever its original type.
			PlayerPrefs.SetString("SERVER_SAVED_P_"+kv.Key, kv.Value.ToString() );
			// Each key gets a trailing comma, e.g. build_id and slot give "build_id,slot,"; the
			// reader drops the empty last piece with RemoveEmptyEntries.
			keys += kv.Key+",";
		}
		PlayerPrefs.SetString ("SERVER_SAVED_REQUEST_KEYS", keys);
	}

	public static void DeleteSavedRequest(){
		// Only the marker and key list are reset; the per-key values stay in PlayerPrefs but are
		// no longer reachable through the empty key list.
		PlayerPrefs.SetInt ("SERVER_SAVED_REQUEST", -1 );
		PlayerPrefs.SetString ("SERVER_SAVED_REQUEST_KEYS", string.Empty);
	}

	// 保管しているrequestパラメータで改めてrequest送信
	public static bool SendSavedRequest( GameObject go, string retfunc  ){
		int savRequest = PlayerPrefs.GetInt ("SERVER_SAVED_REQUEST",-1);
		if (savRequest != -1) {
			DataRequest request = new DataRequest( (DataRequest.REQUEST_NAME )savRequest );
			DataRequestParam param = new DataRequestParam();
			string keys = PlayerPrefs.GetString("SERVER_SAVED_REQUEST_KEYS", string.Empty );
			string[] splittedKeys = keys.Split(",".ToCharArray (), System.StringSplitOptions.RemoveEmptyEntries);
			for(int i=0;i<splittedKeys.Length;++i){
				if( splittedKeys[i].Equals("access_token") ){
					// access tokenは現段階のものを適用する
					param.param.Add ("access_token", DataManager.inst.tokenStr);
				}else{
					param.param.Add (splittedKeys[i], PlayerPrefs.GetString("SERVER_SAVED_P_"+splittedKeys[i],string.Empty));
				}
			}
			// send request
			request.SetParam (param);
			request.dataObject = new DataObject(); // dummy
			DataControl.inst.StartRequest( request, go, retfunc, null, null, true );
			// The saved entry is not cleared here; the result is true when a request was started
			// and false when nothing was saved.
			return true;
		}
		return false;
	}
}
