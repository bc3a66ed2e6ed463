/*
 * Runs the startup scene as a per-frame state machine: Update dispatches on the page state, and
 * each state handler steps a work counter that server callbacks and popup closes also advance, so
 * a request step idles in an empty case until its callback moves work on. The states run in order:
 * fade-in and splash, token login, resending a saved war result, fetching all data, an optional
 * resource download, splash fade-out, then close. Close either opens the first stage or loads the
 * Menu scene. Download progress is read from DownloadManager into a bar, a percentage and a
 * megabyte label, and can be paused.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;
using Pathfinding.Ionic.Zip;
using com.ootii.Messages;
using TapjoyUnity;

public class TopMain : xUIBase {

	#region work defines

	enum PAGE_STATE {
		INIT,
		FADEIN,
		LOGIN,
		DOWNLOAD,
		MAD,
		WARRESULT,
		TAPJOY,
		GETDATA,
		FADEOUT,
		CLOSE,
		
	}
	/// <summary>
	/// Step counter inside the current page state; the ps setter zeroes it, and callbacks such as
	/// SendWarResultOK, cbGetTokenOK and cbGetDataOK write it to release a waiting step.
	/// </summary>
	int				work;
	PAGE_STATE		_ps;
	
	bool			isLoading;
	
	float			elap;				//workタイマー（秒）
	
	#endregion
	/// <summary>
	/// Becomes true on every frame spent in CLOSE, after the scene change or stage request has been
	/// issued.
	/// </summary>
	public bool		isFinishedLoading;
	
	public exSpriteBorder	pfill;
	public GameObject		Progress;
	public shadowText		ppct;
	public shadowText		msg;
	public shadowText		progMB;
	/// <summary>
	/// Flipped by ToggleDownload; while true, DownloadGameData returns at once, so neither the
	/// download nor the bar advances.
	/// </summary>
	bool					pauseDownload;
	
	public exSprite	Splash;
	bool			soundPlayed;
	
	public GameObject	lanretec;
	Material			lanretecMat;
	public exSprite		gcfade;
	
	public shadowText pauseButtonText;
	public UIHints hint;
	
	tokenDataObject			tokenData;
	
	GameObject ErrorDialog;
	
	/// <summary>
	/// Only a default: cbGetDownloadDataOK replaces it with pfill's laid-out width before shrinking
	/// the bar, so progress scales against the real width.
	/// </summary>
	float fillFullWidth = 720.0f;
	
	/// <summary>
	/// The cover starts fully opaque and the splash fully transparent; FADEIN tweens both alphas
	/// from these values.
	/// </summary>
	Color fadeCol = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	Color splashCol = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	
	/// <summary>
	/// Cleared after the first CLOSE frame so the stage request or scene load is issued once while
	/// CLOSE keeps running.
	/// </summary>
	public bool isLoadMenu = true;
	
	/// <summary>
	/// Any assignment restarts the state, even the same value; cbGetTokenOK relies on this to rerun
	/// login from work 0 after the maintenance popup closes.
	/// </summary>
	TopMain.PAGE_STATE ps {
		get { return _ps; }
		set{
			elap = 0.0f;
			work = 0;
			_ps = value;
		}
	}

	void OnEnable() {
		SetupDelegates();
	}
	
	void SetupDelegates() {
        ChartboostSDK.Chartboost.didInitialize += didInitialize;
	}
    void didInitialize(bool status) {
		Debug.Log (string.Format("Chartboost didInitialize: {0}", status));
	}
	
	void Start () {
		bool init = (ChartboostSDK.Chartboost.isInitialized());
		
		GameCurrentData.SceneID = -1;
		
		elap = 0.0f;
		isFinishedLoading = false;
		EnableDrag();
		
		if(hint != null) {
			hint.Init();
		}
		UIHints.ShowHint(false);
		
		Progress.SetActive(false);
		
		if(Splash != null) {
			Splash.color = splashCol;
			Splash.Commit();
		}
		
		if(lanretec != null) {
			// Rendering through a private copy keeps the radius changes off the shared material;
			// OnDestroy destroys the copy.
			lanretecMat = new Material(lanretec.GetComponent<Renderer>().sharedMaterial);
			lanretec.GetComponent<Renderer>().material = lanretecMat;
			lanretecMat.SetFloat("radius", 30.0f);
			
			gcfade.color = fadeCol;
		}
		
		Tapjoy.OnConnectSuccess -= HandleConnectSuccess;
		Tapjoy.OnConnectFailure -= HandleConnectFailure;
	}
	
	//Tapjoy
	public void HandleConnectSuccess()
	{
	    Debug.Log("C#: Handle Connect Success");
	}

	public void HandleConnectFailure()
	{
	    Debug.Log("C#: Handle Connect Failure");
	}
	
	void Update () {
		switch(ps)
		{
		case PAGE_STATE.INIT:
			PageInit();
			break;
		case PAGE_STATE.FADEIN:
			// With lanretec present, the cover fades out and the radius shrinks from 30 to 0 over
			// 0.3 s, holds until 1.3 s, then both reverse over 0.5 s, so the step ends at 1.8 s.
			if(work == 0) {
				if(lanretec != null) {
					if(elap < 0.3f) {
						float t = Mathf.Clamp01(elap / 0.3f);
						fadeCol.a = TweenFunc.linear(1.0f, 0.0f, t);
						gcfade.color = fadeCol;
						gcfade.Commit();
						
						lanretecMat.SetFloat("radius", TweenFunc.linear(30.0f, 0.0f, t));
					} else if(elap > 1.3f) {
						float t = Mathf.Clamp01((elap - 1.3f) / 0.5f);
						fadeCol.a = TweenFunc.linear(0.0f, 1.0f, t);
						gcfade.color = fadeCol;
						gcfade.Commit();
						
						lanretecMat.SetFloat("radius", TweenFunc.linear(0.0f, 30.0f, t));
					} else {
						fadeCol.a = 0.0f;
						gcfade.color = fadeCol;
						gcfade.Commit();
						
						lanretecMat.SetFloat("radius", 0.0f);
					}
				} else {
					// Without lanretec the timer is jumped past 1.8 s so the splash step starts on
					// this same frame.
					elap = 2.0f;
				}
				
				if(elap >= 1.8f) {
					work = 1;
					elap = 0.0f;
					if(lanretec != null) {
						lanretec.SetActive(false);
					}
					if(Splash != null) {
						splashCol.a = 0.0f;
						Splash.color = splashCol;
						Splash.Commit();
						Splash.gameObject.SetActive(true);
					}
				}
			}
			// Splash alpha rises from 0 to 1 over 0.2 s (at elap 0.1 it is 0.5); login begins once
			// it is full, or at once with no splash.
			if(work == 1) {
				if(Splash != null) {
					float t = Mathf.Clamp01(elap / 0.2f);
					splashCol.a = TweenFunc.linear(0.0f, 1.0f, t);
					Splash.color = splashCol;
					Splash.Commit();
					if(t >= 1.0f) {
						splashCol.a = 1.0f;
						Splash.color = splashCol;
						Splash.Commit();
						ps = PAGE_STATE.LOGIN;
						work = 0;
						elap = 0f;
					}
				} else {
					ps = PAGE_STATE.LOGIN;
					work = 0;
					elap = 0f;
				}
			}
			break;
		case PAGE_STATE.LOGIN:
			PageLogin();
			break;
		case PAGE_STATE.MAD:
			break;
		case PAGE_STATE.TAPJOY:
			break;
		case PAGE_STATE.WARRESULT:
			SendWarResult();
			break;
		case PAGE_STATE.DOWNLOAD:
			GetDownloadData();
			break;
		case PAGE_STATE.GETDATA:
			GetAllData();
			break;
		// Splash alpha falls from 1 to 0 over 0.5 s (0.5 at 0.25 s); CLOSE follows at 0.5 s
		// whether or not a splash exists.
		case PAGE_STATE.FADEOUT:
			if(Splash != null) {
				float t = Mathf.Clamp01(elap / (0.5f));
				splashCol.a = TweenFunc.linear(1.0f, 0.0f, t);
				Splash.color = splashCol;
				Splash.Commit();
			}
			if(elap >= (0.5f)) {
				ps = PAGE_STATE.CLOSE;
			}
			break;
		case PAGE_STATE.CLOSE:
			if(isLoadMenu) {
				// A tutorial step of 0 requests opening the first stage of the first area with
				// party 1, and OnStageOpenOK then loads Game; any other step goes straight to
				// Menu.
				if(DataManager.inst.tutorial_step == 0) {
					DataRequest req = new DataRequest(DataRequest.REQUEST_NAME.STAGE_OPEN);
					stageOpenParam ap = new stageOpenParam();
					ap.AreaID = DataMaster.instance.userData.stageData.areas[0].id;
					ap.StageID = DataMaster.instance.userData.stageData.areas[0].stages[0].id;
					ap.PartyID = 1;
					gameDataObject reciever = new gameDataObject();
					req.SetParam(ap);
					req.dataObject = reciever;
					DataControl.inst.StartRequest(req, gameObject, "OnStageOpenOK");
				} else {
					Application.LoadLevel("Menu");
				}
				isLoadMenu = false;
				isLoading = true;
			}
			isFinishedLoading = true;
			break;
		}
		
		// The timer advances after the handler, so a timer reset inside a handler already holds
		// one frame's deltaTime when the next frame reads it.
		elap += Time.deltaTime;
	}
	
	/// <summary>
	/// Case 0 sends the saved request and waits in case 1 for SendWarResultOK; if SendSavedRequest
	/// returns false, work jumps straight to 2, which moves on to GETDATA.
	/// </summary>
	void SendWarResult() {
		switch(work) {
		case 0:
			work += 1;
			if(!DataRequestParam.SendSavedRequest(gameObject, "SendWarResultOK")) {
				work += 1;
			}
			break;
		case 1:
			break;
		case 2:
			ps = PAGE_STATE.GETDATA;
			break;
		}
	}
	/// <summary>
	/// Only bumps work from 1 to 2 after deleting the saved request; SendWarResult does the state
	/// change.
	/// </summary>
	void SendWarResultOK() {
		DataRequestParam.DeleteSavedRequest();
		work += 1;
	}
	void OnStageOpenOK() {
		GameCurrentData.StageIndex = 0;
		GameCurrentData.AreaIndex = 0;
		Application.LoadLevel("Game");
	}
	void PageInit()
	{
		ps = PAGE_STATE.FADEIN;
		elap = 0.0f;
	}
	
	/// <summary>
	/// Case 0 waits one frame, case 1 sends the token request, case 2 waits for cbGetTokenOK, and
	/// case 3 moves on to the war result step.
	/// </summary>
	void PageLogin() {
		switch(work) {
		case 0:
			work += 1;
			break;
		case 1:
			tokenRequestParam ap = new tokenRequestParam();
			ap.uuid = DataManager.inst.myUUIDStr;
			ap.init = "1";
			ap.password = string.Format ("PASSWORD_PREFIX{0}PASSWORD_MIDDLE{1}PASSWORD_SUFFIX", "PASSWORD_PART_1", "PASSWORD_PART_2");
			ap.identification = DataManager.inst.myIdentifier;
			// Sent empty when no TEMPFLAG preference has been stored.
			ap.tempid = PlayerPrefs.GetString("TEMPFLAG", string.Empty);
			byte[] data = null;
			if(data != null) {
            	string MD5Value = (BitConverter.ToString(data)).Replace ("-", string.Empty).ToLower ();
				ap.device = MD5Value;
			} else {
				ap.device = string.Empty;
			}
			
			DataRequest req = new DataRequest(DataRequest.REQUEST_NAME.GET_TOKEN);
			req.SetParam(ap);
			req.reqMode = REQUEST_MODE.FORM;
			tokenData = new tokenDataObject();
			req.dataObject = tokenData;
			DataControl.inst.StartRequest(req, gameObject, "cbGetTokenOK");
			work += 1;
			break;
		case 2:
			break;
		case 3:
			work = 0;
			ps = PAGE_STATE.WARRESULT;
			break;
		}
	}
	
	/// <summary>
	/// Step map: 1 requests the list, 2 waits for cbGetDownloadDataOK, 3 downloads each frame, 4
	/// shows the completion popup, 5 waits for it to close, 6 loads sounds, 8 finishes.
	/// </summary>
	void GetDownloadData() {
		switch(work) {
		case 0:
			int prev_ver = PlayerPrefs.GetInt("RESOURCE_DATA_VERSION", 0);
			// A stored version equal to the server's skips to sound loading; a first run reads 0,
			// so any nonzero server version triggers a download.
			if(prev_ver == DataMaster.instance.systemData.resourceDataVer) {
				work = 6;
			} else {
				work += 1;
				Caching.CleanCache();
			}
			break;
		case 1:
			memberRequestParam ap1 = new memberRequestParam();
			DataRequest downloadreq = new DataRequest(DataRequest.REQUEST_NAME.DOWNLOAD_LIST);
			downloadreq.SetParam(ap1);
			downloadreq.reqMode = REQUEST_MODE.FORM;
			DataMaster.instance.downloadData = new downloadDataObject();
			downloadreq.dataObject = DataMaster.instance.downloadData;
			DataControl.inst.StartRequest(downloadreq, gameObject, "cbGetDownloadDataOK");
			work += 1;
			break;
		case 3:
			DownloadGameData();
			break;
		case 4:
			GameObject gw = (GameObject)GameObject.Instantiate(Resources.Load("gui/popup/DLGConfirm"));
			if(gw != null) {
				gw.transform.parent = transform;
				CommonPopup cm = gw.GetComponent<CommonPopup>();
				if(cm != null) {
					cm.zPosition = -1800.0f;
					cm.SetMessage(LocalStrings.getText("DOWNLOAD_COMPLETED"));
					cm.OnClose += delegate(int ret) {
						work += 1;
					};
				}
			}
			work += 1;
			break;
		case 6:
			soundbank.Create(109, "game");
			work += 1;
			// Two increments skip case 7, so the next frame reaches case 8.
			work += 1;
			break;
		case 7:
			
			break;
		case 8:
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			Progress.SetActive(false);
			ps = PAGE_STATE.FADEOUT;
			break;
		}
	}
	
	/// <summary>
	/// Case 0 checks the deep link one frame before case 1 reads it; case 2 waits for cbGetDataOK,
	/// which sets work to 3.
	/// </summary>
	void GetAllData() {
		switch(work) {
		case 0:
			NativeAPIa.CheckDeepLink("serial");
			work += 1;
			break;
		case 1:
			memberRequestParam apdd = new memberRequestParam();
			apdd.deepLink = DataManager.deepLinkString;
			// Clearing the string after copying it means a deep link is sent with only one data
			// request.
			DataManager.deepLinkString = null;
			DataRequest allreq = new DataRequest(DataRequest.REQUEST_NAME.ALL_DATA);
			allreq.SetParam(apdd);
			allreq.reqMode = REQUEST_MODE.FORM;
			allreq.dataObject = DataMaster.instance.allDataReciever;;
			DataControl.inst.StartRequest(allreq, gameObject, "cbGetDataOK");
			work += 1;
			break;
		case 3:
			ps = PAGE_STATE.DOWNLOAD;
			break;
		}
	}
	
	/// <summary>
	/// Bar width is captured before being shrunk to 1, and the screen is kept awake until case 8
	/// restores the system setting; work 3 starts the per-frame download.
	/// </summary>
	public void cbGetDownloadDataOK() {
		Progress.SetActive(true);
		
		fillFullWidth = pfill.width;
		pfill.width = 1f;
		pfill.Commit();
		DownloadManager.Init();
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		work = 3;
		pauseButtonText.SetText(LocalStrings.getText("PAUSE"));
		msg.SetText(LocalStrings.getText("SYNCDATA"));
	}
	
	public void cbGetDataOK() {
		work = 3;
	}
	
	/// <summary>
	/// A maintenance message shows a popup whose close restarts login; an update message shows a
	/// popup and leaves work at 2, so startup stops there; otherwise work 3 continues login.
	/// </summary>
	public void cbGetTokenOK() {
		if(tokenData.maintenance_msg != null && tokenData.maintenance_msg.Length > 0) {
			GameObject gw = (GameObject)GameObject.Instantiate(Resources.Load("gui/popup/DLGMessage"));
			if(gw != null) {
				gw.transform.parent = transform;
				CommonPopup cm = gw.GetComponent<CommonPopup>();
				if(cm != null) {
					cm.zPosition = -1700.0f;
					cm.SetMessage(xUtil.ResolveTextSize(tokenData.maintenance_msg, 17, 5));
					cm.OnClose += delegate(int ret) {
						ps = PAGE_STATE.LOGIN;
					};
				}
			}
		}
		else if(tokenData.update_msg != null && tokenData.update_msg.Length > 0) {
			GameObject gw = (GameObject)GameObject.Instantiate(Resources.Load("gui/popup/DLGAppUpdate"));
			if(gw != null) {
				gw.transform.parent = transform;
				CommonPopup cm = gw.GetComponent<CommonPopup>();
				if(cm != null) {
					cm.zPosition = -1800.0f;
					cm.SetMessage(xUtil.ResolveTextSize(tokenData.update_msg, 17, 5));
					cm.OnClose += delegate(int ret) {
					};
				}
			}
		}
		else {
			work = 3;
		}
		
		// Runs after any of the three branches, but the MAD_INSTALL preference limits it to once
		// per install.
		if(DataManager.inst.t_promo == 1 && PlayerPrefs.GetInt("MAD_INSTALL", 0) == 0) {
			PlayerPrefs.SetInt("MAD_INSTALL", 1);
			NativeAPI.MadInstall(DataControl.MAD_INSTALL, SystemInfo.deviceUniqueIdentifier);
		}
	}

	#region Dispose 
	#endregion
	

	protected virtual void OnDestroy() {
		if(isDraggable) {
			DisableDrag();
		}
		
		//Force to unload unused asset(for debug)
		Resources.UnloadUnusedAssets();
		GC.Collect();
		if(lanretecMat != null) {
			Destroy(lanretecMat);
		}
	}
	
	/// <summary>
	/// Called once per frame from download step 3 until DownloadManager reports completion.
	/// </summary>
	void DownloadGameData() {
		if(pauseDownload)
	    {
	        return;
	    }
	    if(DownloadManager.HasError)
	    {
	    	// The ErrorDialog reference stops a second popup while one is open; closing it clears
	    	// the error so the next frame resumes downloading.
	    	if(ErrorDialog == null) {
				ErrorDialog = (GameObject)GameObject.Instantiate(Resources.Load("gui/popup/DLGConfirm"));
				if(ErrorDialog != null) {
					ErrorDialog.transform.parent = transform;
					CommonPopup cm = ErrorDialog.GetComponent<CommonPopup>();
					if(cm != null) {
						cm.zPosition = -1800.0f;
						cm.SetMessage(LocalStrings.getText("CONNECT_ERROR"));
						cm.OnClose += delegate(int ret) {
							ErrorDialog = null;
							DownloadManager.HasError = false;
						};
					}
				}
			}
	        return;
    	}

        if(DownloadManager.DownloadGameData(this))
        {
        	// Saving the server version makes the next launch skip the download in step 0.
        	PlayerPrefs.SetInt("RESOURCE_DATA_VERSION", DataMaster.instance.systemData.resourceDataVer);
        	PlayerPrefs.SetInt("RESOURCE_DATA_FORCE", 0);
            work += 1;
            
            float pprog = 1.0f;
            pfill.width = fillFullWidth * pprog;
			pfill.Commit();
			ppct.SetText(((int)(pprog * 100.0f)).ToString("") + "%");
			int total = (DownloadManager.readTotalFrom / 1048576);
			progMB.SetText("[" + total + "/" + total + "]MB");
        }
        else
        {
            // Progress is clamped to 1 so the bar never exceeds fillFullWidth.
            float pprog = DownloadManager.progress;
            if(pprog > 1.0f) {
            	pprog = 1.0f;
            }
            pfill.width = fillFullWidth * pprog;
			pfill.Commit();
			ppct.SetText(((int)(pprog * 100.0f)).ToString("") + "%");
			// Integer division floors whole megabytes: 52,428,800 read of 104,857,600 shows
			// [50/100]MB, and 1,000,000 bytes shows 0.
			int total = (DownloadManager.readTotalFrom / 1048576);
			int current = (DownloadManager.readTotal / 1048576);
			progMB.SetText("[" + current + "/" + total + "]MB");
        }
	}
	
	/// <summary>
	/// The argument is unused; the label shows the action the next press will perform.
	/// </summary>
	public void ToggleDownload(string v) {
		if(pauseDownload) {
			pauseButtonText.SetText(LocalStrings.getText("PAUSE"));
			pauseDownload = false;
		} else {
			pauseButtonText.SetText(LocalStrings.getText("RESUME"));
			pauseDownload = true;
		}
	}
}
