/*
 * Runs a queue of server requests one at a time, using a per-frame state machine in Update.
 * Callers add a request with callbacks, and Update takes the next one only in WAIT. A coroutine
 * sends it and parses the JSON reply, processData hands the reply to the request's data object,
 * and CLOSE reports back through an action or SendMessage. A failed request that cannot be dropped
 * shows a retry dialog that resends the same request. The same object keeps one popup at a time,
 * verifies store purchases through the queue, and passes native plugin messages into game state.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// One queued request with its callback target: the OK and fail method names for SendMessage, an
/// optional action used instead of the OK message, and impl, which when false skips the network and
/// completes the request after half a second.
/// </summary>
public class RequestQueueObject
{
	public DataRequest _request;
	public GameObject callbackGO;
	public string OKcallbackFunction;
	public string FAILcallbackFunction;
	public System.Action<string> callbackAction;
	public bool impl;
}




public class DataControl : MonoBehaviour {

	/// <summary>
	/// Only WAIT takes a request from the queue, so at most one request is in flight at any time.
	/// </summary>
	REQUEST_STATE rState;
	DataRequest request = null;
	DataResponse response = null;

	GameObject gobj;
	/// <summary>
	/// When set, CLOSE calls this with an empty string instead of sending the OK message. It still
	/// needs RequestCallbackGO and the OK name to be non-null, and it is cleared after the call.
	/// </summary>
	public System.Action<string> RequestCallbackAction;
	GameObject RequestCallbackGO = null;
	string RequestCallbackString = null;
	string RequestCallbackStringErr = null;
	string RequestErrorMessage = null;

	DataManager data_manager;
	
	public static bool LOG_ON = false;
	
	public static string server_base = "https://api.game-server.example/";
	
	public static int APP_ID = 0;
	
	public static string APPSTORE_ID = "itms://itunes.apple.com/jp/app/apple-store/idYOUR_APPSTORE_APP_ID?mt=8";
	public static string ANDROID_BUNDLE_ID = "market://details?id=jp.co.lanretec.lowm&hl=ja";	

	public static string APPSTORE_ID_HTTPS = "https://itunes.apple.com/jp/app/idYOUR_APPSTORE_APP_ID?mt=8";
	public static string ANDROID_BUNDLE_ID_HTTPS = "https://play.google.com/store/apps/details?id=jp.co.lanretec.lowm";


	public static string MAD_INSTALL = "YOUR_MAD_INSTALL_ID";
	public static string MAD_PAY = "YOUR_MAD_PAY_ID";
	public static string MAD_TUTORIAL = "YOUR_MAD_TUTORIAL_ID";

	public static string bundlestr = "lowm";

	/// <summary>
	/// Built once, when the static fields are initialized, so a later change to server_base does
	/// not reach api_base.
	/// </summary>
	public static string api_base = server_base + "";
	
	/// <summary>
	/// First-in first-out list created in Start, so StartRequest must not be called before this
	/// object's Start has run.
	/// </summary>
	List<RequestQueueObject> requestQueue;

	public static DataControl inst = null;
	GameObject PopupGameObject = null;
	CommonPopup PopupScript = null;
	
	string productId = "";
	/// <summary>
	/// Copied from the dequeued entry's impl flag; executeRequest reads it to choose between a real
	/// send and the delayed no-op path.
	/// </summary>
	bool implemented = true;

    int purchaseQuantity = 1;

	//---------------------------------
	void Start () {
		Application.targetFrameRate = 60;
        LocalStrings.Init();
        NativeAPI.Init("jp/co/lanretec/lowm");
		
		// Singleton guard: a second copy destroys itself, leaving inst pointing at the first one,
		// which survives scene loads.
		if(inst != null) {
			// ないはず…
			Destroy(this.gameObject);
			return;
		}
        NativeAPI.Init("AndroidPackage");

		inst = this;
		gobj = this.gameObject;
		DontDestroyOnLoad(gobj);
		rState = REQUEST_STATE.WAIT;



		// DataMaster has to exist before DataManager, because KuniPowerUp.Reset reads
		// DataMaster.instance.systemData.
		DataMaster.Init();
		data_manager = new DataManager();
		data_manager.Init();

		requestQueue = new List<RequestQueueObject>();

        // On platforms other than Android and iOS both tokens stay empty strings.
        if (Application.platform == RuntimePlatform.Android)
        {
            appToken = "YOUR_ANDROID_APP_TOKEN";
            shieldToken = "YOUR_ANDROID_SHIELD_TOKEN";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            appToken = "YOUR_IOS_APP_TOKEN";
            shieldToken = "YOUR_IOS_SHIELD_TOKEN";
        }
	}

	//---------------------------------------
	// Update is called once per frame
	void Update () 
	{

		// Moves at most one state per frame: WAIT, PREPARE, START, SENDING, RECIEVED, CLOSE,
		// CLEAN, then back to WAIT.
		switch(rState)
		{
		case REQUEST_STATE.WAIT:
			
			if(requestQueue.Count > 0)
			{
				SendQueuedRequest();
			}
			break;
		// Adds one frame between dequeuing, where the loading dialog opens, and starting the
		// coroutine.
		case REQUEST_STATE.PREPARE:
			rState = REQUEST_STATE.START;
			break;
		case REQUEST_STATE.START:
			Log("REQUEST_STATE.START ");
			
			// The state is switched before the coroutine starts so that the next frame does not
			// start a second send; executeRequest itself moves the state on to RECIEVED.
			rState = REQUEST_STATE.SENDING;
			StartCoroutine(executeRequest());
			
			break;
		case REQUEST_STATE.SENDING:
			break;
		case REQUEST_STATE.RECIEVED:
			Log("REQUEST_STATE.RECIEVED ");
			
			processData();
			
			break;
			
		case REQUEST_STATE.CLOSE:
			
			Log("REQUEST_STATE.CLOSE " + RequestErrorMessage);
			
			// The alert path in executeRequest nulls PopupScript, so this call closes the loading
			// dialog but leaves a server alert on screen.
			if(!request.isQuiet) CloseDialog();

			// The OK callback needs a target object and an OK name even when an action is
			// supplied. An error goes only to the fail name, so a request queued without one drops
			// its error silently.
			if(RequestErrorMessage == null && RequestCallbackGO != null && RequestCallbackString != null){
				if(RequestCallbackAction != null) {
                    RequestCallbackAction("");
                    RequestCallbackAction = null;
                }
                else {
                    RequestCallbackGO.SendMessage(RequestCallbackString, "", SendMessageOptions.DontRequireReceiver);
                }
			}
			else if(RequestErrorMessage != null && RequestCallbackGO != null && RequestCallbackStringErr != null)
			{
				//エラーはここで表示→２

				RequestCallbackGO.SendMessage(RequestCallbackStringErr, RequestErrorMessage, SendMessageOptions.DontRequireReceiver);
			}
			
			rState = REQUEST_STATE.CLEAN;
			
			break;

		case REQUEST_STATE.CLEAN:
			// An error on a request that may not be dropped keeps request and its callbacks in
			// place. The state is parked at SENDING so Update idles, and closing the dialog sets
			// START, which resends the same request. executeRequest clears the old error at its
			// start.
			if(RequestErrorMessage != null && !request.canDrop)
			{
				CommonPopup cd = OpenDialog("DLGConfirm"
					                        , delegate(int x)
				                            {
                                                rState = REQUEST_STATE.START;
                                            }
					                        );
                cd.SetMessage(LocalStrings.getText("CONNECT_FAILED_MSG"));
				rState = REQUEST_STATE.SENDING;
			}
			else
            {
                // RequestCallbackGO and RequestCallbackAction are not cleared here; the next
                // SendQueuedRequest overwrites them.
                RequestCallbackString = null;
                RequestCallbackStringErr = null;
                RequestErrorMessage = null;
                request = null;
                response = null;
				rState = REQUEST_STATE.WAIT;
            }
			break;

		}
	}

    public static string appToken = string.Empty;
    public static string shieldToken = string.Empty;

    //---------------------------------------
	public bool StartRequest(
		DataRequest _request, 
		GameObject callbackGO,
		string OKcallbackFunction, 
		string FAILcallbackFunction = null, 
		System.Action<string> action = null,
		bool impl = true)
	{
		string stackTrace = UnityEngine.StackTraceUtility.ExtractStackTrace();

		RequestQueueObject r = new RequestQueueObject();
		r._request = _request;
		r.callbackGO = callbackGO;
		r.OKcallbackFunction = OKcallbackFunction;
		r.FAILcallbackFunction =  FAILcallbackFunction;
		r.callbackAction = action;
		r.impl = impl;
		// Only enqueues and returns true; the send happens in a later Update once the machine is
		// back in WAIT.
		requestQueue.Add(r);
		
		return true;
	}

	void SendQueuedRequest()
	{
		if(requestQueue.Count > 0)
		{
			RequestQueueObject r = requestQueue[0];
			requestQueue.RemoveAt(0);
			
			RequestCallbackGO = r.callbackGO;
			RequestCallbackString = r.OKcallbackFunction;
			RequestCallbackStringErr = r.FAILcallbackFunction;
			RequestCallbackAction = r.callbackAction;
			
			request = r._request;
			response = null;

			implemented = r.impl;

			rState = REQUEST_STATE.PREPARE;

			// OpenDialog closes any popup it still tracks before opening the loading dialog.
			if(!request.isQuiet)
            {
                OpenDialog("LoadingDialog", null, null);
			}
		}
	}

	public IEnumerator onEnumPause(bool pause)
	{
		yield return null;
	}

	IEnumerator executeRequest() {

		RequestErrorMessage = null;

		// No network here: response stays null, so processData skips Process and the caller
		// receives the OK callback after the 0.5 second wait.
		if(!implemented)
		{
			// リクエストしない場合
			
			yield return new WaitForSeconds(0.5f);

			rState = REQUEST_STATE.RECIEVED;
			yield break;
		}
		else
		{
			if(request == null)
			{
				rState = REQUEST_STATE.WAIT;
				yield break;
			}
			else
			{
				WWW www = request.GetWWW();
				// Yielding on the WWW object suspends the coroutine until the download finishes or
				// fails.
				yield return www;

				Dictionary<string,object> dict;
				response = new DataResponse();

				Log("datasize:" + www.size + " " + www.url);
			
				// A transport error is stored both in the response and in RequestErrorMessage,
				// which routes CLOSE to the fail callback and CLEAN to the retry dialog.
				if(www.error != null)
				{
					//レスポンスで送られてくるエラー以外

					response.errorMsg = www.error;
					RequestErrorMessage = www.error;

				}
				else {
					// A reply may be a JSON object or an array. For "[1,2]" the cast to a
					// dictionary yields null, so the text is parsed again and dList gets two
					// items.
					dict = Json.Deserialize(www.text) as Dictionary<string, object>;
					response.data = dict;
					if(response.data == null)
					{
						List<object> _list = Json.Deserialize(www.text) as List<object>;
						response.dList = _list;
					}

					// A header named alert opens a confirm dialog whose close handler does
					// nothing. OpenDialog closes the loading dialog first, and the message is
					// passed through ResolveTextSize before it is shown.
					if(www.responseHeaders.ContainsKey("alert"))
					{
						CommonPopup cd = OpenDialog ("DLGConfirm",(int x) => {return;});
						cd.zPosition = -1900;
						string alertMsg = www.responseHeaders["alert"];
						alertMsg = xUtil.ResolveTextSize(alertMsg,12,4,true,true,false);
						cd.SetMessage(alertMsg);
						// The alert is not the loading dialog that the request's end closes.
						PopupScript = null;
					}
				}
				
				// Disposed only after the text and headers have been read.
				www.Dispose();
				rState = REQUEST_STATE.RECIEVED;
			}
		}
	}


	/// <summary>
	/// Exceptions from Process are logged and swallowed without setting an error, so the state
	/// still reaches CLOSE and the caller gets the OK callback.
	/// </summary>
	void processData()
	{
		
		try{
			Dictionary<string,object> resCheck = response != null ? response.data : null;

			if (resCheck != null) {
				// The gotop key sends the game to the Boot scene unless SceneID is -1; the reply
				// is still passed to Process afterwards.
				if(resCheck.ContainsKey("gotop") && GameCurrentData.SceneID != -1)
				{
					Application.LoadLevel("Boot");
				}
			}

			if(response != null)
			{
				request.dataObject.Process(response);
			}
		}
		catch(System.Exception e)
		{
			Debug.Log("Data Process Error " + e.Message +" " + e.StackTrace);
			
		}

		rState = REQUEST_STATE.CLOSE;

	}

	public static void Log(string s)
	{
		if(LOG_ON)
		{
			Debug.Log(s);
		}
	}


	/// <summary>
	/// Tracks one popup at a time in PopupScript, closing the previous one first. The prefab loads
	/// from Resources under gui/popup/ and is parented to this persistent object. On the home scene
	/// the popup's localX is set to -2000. The result is null when the prefab has no CommonPopup
	/// component.
	/// </summary>
	CommonPopup OpenDialog(string name,System.Action<int> onClose,System.Action onOpen =null)
	{

		if(PopupScript != null)
		{
			PopupScript.Close("");
			PopupScript = null;
		}
		
		PopupGameObject =  (GameObject)GameObject.Instantiate(Resources.Load("gui/popup/" + name));
		if(PopupGameObject != null)
		{
			PopupGameObject.transform.parent = this.transform;

			PopupScript = PopupGameObject.GetComponent<CommonPopup>();
			if(PopupScript != null)
			{
				if(GameCurrentData.SceneID == GMMAIN.GMID_HOME) PopupScript.localX = -2000;
				PopupScript.OnClose = onClose;
				PopupScript.OnOpen = onOpen;
			}
		}

		return PopupScript;
	}
	
	void CloseDialog()
	{
		
		if(PopupScript != null )
		{
			PopupScript.Close("");
			PopupScript = null;
			PopupGameObject = null;
		}
	}



	
	/// <summary>
	/// Unity passes true when the app goes to the background and false when it returns. The badge
	/// is removed on both transitions, and scene reactions run only on the true branch.
	/// </summary>
	void OnApplicationPause(bool focusStatus)
	{

		NativeAPI.RemoveBadge();
		if (focusStatus)
        {
            switch (GameCurrentData.SceneID)
            {
                case GMMAIN.GMID_MENU:
                    if (MenuMain.inst != null)
                        MenuMain.inst.SetReoladScreenAfter(0.1f);
                    break;
                case GMMAIN.GMID_HOME:
                    // The pause GUI action is skipped while a tutorial is opening on the home
                    // scene.
                    if (xUIBase.inst != null && !HomeMain.home.isOpeningTutorial)
                        HomeMain.home.GUIAction("pause");
                    break;
            }
		}
		else
        {
            switch (GameCurrentData.SceneID)
            {
                case GMMAIN.GMID_MENU:
                    break;
                case GMMAIN.GMID_HOME:
                    break;
            }
		}
	}

    public static string GetCacheFileName(string filename)
    {
        string p = AssetBunTool.GetDocumentsPath();
        return p + "/" + filename;
    }

    public static string GetCacheFileNameUrl(string filename)
    {
        return "file://" + GetCacheFileName(filename);
    }

    /// <summary>
    /// Needs the keys receipt, checksum and productId; the dictionary indexer throws if any is
    /// missing. Quantity is optional, and a value TryParse rejects, such as "abc", leaves
    /// purchaseQuantity at 0.
    /// </summary>
    public void VerifyPurchase(Dictionary<string, string> res) {
		pverifyRequestParam param = new pverifyRequestParam();
		param.receipt = res["receipt"];
		param.checksum= res["checksum"];
		productId = res["productId"];
        purchaseQuantity = 1;
        if (res.ContainsKey("quantity")) {
            int.TryParse(res["quantity"], out purchaseQuantity);
        }

		DataRequest req = new DataRequest(DataRequest.REQUEST_NAME.VERIFY_PURCHASE);
		req.SetParam(param);
		req.reqMode = REQUEST_MODE.FORM;
		req.dataObject = DataMaster.instance.allDataReciever;
		// The result comes back to this object by SendMessage, and the reply data goes to
		// DataMaster's allDataReciever.
		DataControl.inst.StartRequest(req, gameObject, "cbVerifyOK", "cbVerifyNG");
	}

	/// <summary>
	/// Looks up the listener by its root path and reports the stored productId with status "200",
	/// then refreshes the current screen.
	/// </summary>
	public void cbVerifyOK()
	{
		//状態を決済済みに変更
		GameObject go = GameObject.Find("/AppleIAPListener");
		if (go) {

			AppleIAPListener appleIAP = go.GetComponent<AppleIAPListener>();
			if (appleIAP) {
                appleIAP.OnReceiptPosted(productId, "200");
			}
		}
        afterPurchaseReload();

	}

    /// <summary>
    /// Refreshes whichever scene is showing. The MAD_PAY event is sent at most once per device,
    /// guarded by a PlayerPrefs flag, and only when t_promo is 3.
    /// </summary>
    void afterPurchaseReload()
    {
        switch (GameCurrentData.SceneID)
        {
            case GMMAIN.GMID_MENU:
                if (MenuMain.inst != null)
                {
                    MenuMain.inst.Header.UpdateUser();
                    if (GameCurrentData.SceneID == GMMAIN.GMID_MENU && MenuMain.inst != null)
                    {
                        MenuMain.inst.ReloadScreen(true);
                    }
                }
                break;
            case GMMAIN.GMID_HOME:
                if (HomeMain.home != null)
                {
                    HomeMain.home.FinishPurchase();
                }
                break;
        }

        if (DataManager.inst.t_promo == 3 && PlayerPrefs.GetInt("MAD_PURCHASE", 0) == 0)
        {
            PlayerPrefs.SetInt("MAD_PURCHASE", 1);
            NativeAPI.MadInstall(DataControl.MAD_PAY, SystemInfo.deviceUniqueIdentifier);
        }
    }

	/// <summary>
	/// Reports the stored productId to the listener with status "403"; the screen is not refreshed.
	/// </summary>
	public void cbVerifyNG()
	{
		Debug.Log("cbVerifyNG");
		GameObject go = GameObject.Find("/AppleIAPListener");
		if (go) {

			AppleIAPListener appleIAP = go.GetComponent<AppleIAPListener>();
			if (appleIAP) {
                appleIAP.OnReceiptFailedToPost(productId,"403");
			}
		}
	}

    public void VerifyPurchaseAndroid(Dictionary<string, string> res) {
        pverifyRequestParamAndroid param = new pverifyRequestParamAndroid();
        param.purchaseToken = res["purchaseToken"];
        param.orderId = res["orderId"];
        param.productId = res["productId"];
        param.checksum = GetAndroidChecksum(res);
        productId = res["productId"];

        DataRequest req = new DataRequest(DataRequest.REQUEST_NAME.VERIFY_ANDROID_PURCHASE);
        req.SetParam(param);
        req.reqMode = REQUEST_MODE.FORM;
        req.dataObject = DataMaster.instance.allDataReciever;
        DataControl.inst.StartRequest(req, gameObject, "cbVerifyAndroidOK", "cbVerifyAndroidNG");
    }

    /// <summary>
    /// Hashes productId + orderId + purchaseTime as UTF-8 with SHA-1 and writes each byte as two
    /// lowercase hex digits, so the 20-byte hash becomes 40 characters, with a byte of 0x0A written
    /// as "0a".
    /// </summary>
    string GetAndroidChecksum(Dictionary<string, string> res) {
        string s = res["productId"] + res["orderId"] + res["purchaseTime"];
        SHA1 sha1 = new SHA1CryptoServiceProvider();
        UTF8Encoding enc = new UTF8Encoding();
        byte[] srcBytes = enc.GetBytes(s);
        byte[] sha1HashBytes = sha1.ComputeHash(srcBytes);
        string checksum = string.Empty;
        foreach (byte b in sha1HashBytes){
            checksum += string.Format("{0,0:x2}", b);
        }
        return checksum;
    }

    public void cbVerifyAndroidOK()
    {
        //状態を決済済みに変更
        Dictionary<string, string> res = new Dictionary<string, string>();
        res.Add("result", "CONFIRMED");
        GameObject go = GameObject.Find("/AndroidApListener");
        if (go)
        {
            AndroidAPListen appleIAP = go.GetComponent<AndroidAPListen>();
            if (appleIAP)
            {
                appleIAP.OnReceiptPosted(productId, "200");
            }
        }
        afterPurchaseReload();
    }

    public void cbVerifyAndroidNG()
    {
        GameObject go = GameObject.Find("/AndroidApListener");
        if (go)
        {

            AndroidAPListen androidIAP = go.GetComponent<AndroidAPListen>();
            if (androidIAP)
            {
                androidIAP.OnReceiptFailedToPost(productId,"403");
            }
        }
    }

    /// <summary>
    /// Only stores the token in a static field on DataManager; nothing is sent from here.
    /// </summary>
    public void SendRegId(string regid) {
        DataManager.setDeviceToken = regid;

    }

    public void DeepLinkAction(string value) {
        DataManager.deepLinkString = value;
        Debug.Log("got deep link " + value);
    }

    /// <summary>
    /// Acts only on the menu scene. It parses the text as a JSON object or list the same way
    /// executeRequest does, logs any Process exception, and then passes the data object to the
    /// board regardless.
    /// </summary>
    public void SetKeiMessage(string textdata) {
        if (GameCurrentData.SceneID == GMMAIN.GMID_MENU) {
            guildBoardDataObject gdo = new guildBoardDataObject();
            DataResponse res = new DataResponse();
            Dictionary<string, object> dict = Json.Deserialize(textdata) as Dictionary<string, object>;
            res.data = dict;
            if (res.data == null) {
                List<object> _list = Json.Deserialize(textdata) as List<object>;
                res.dList = _list;
            }

            try{
                if (res != null) {
                    gdo.Process(res);
                }
            }catch(System.Exception e){
                Debug.Log("Data Process Error " + e.Message +" " + e.StackTrace);
            }
            MenuMain.inst.keijiban.GetMessageOK(gdo);
        }
    }
}
