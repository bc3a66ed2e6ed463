/*
 * Runs the scene for visiting another member's home: Update calls Proc, which moves seq through
 * creating, fading in, showing, fading out and destroying screens. On START it requests the
 * profile of VisitMemberID; GotProfileOK advances work so the header is filled and ScreenVisitHome
 * loaded, while a failed request leaves for Menu. LoadScreen and LoadLevel both pass through
 * fade-out and destroy; a set level name makes destroy close the shutters and switch scenes
 * instead of building the next screen. Single taps the GUI did not handle raycast into the world
 * to select a block.
 */
using System;
using UnityEngine;

public class VisitMain : xUIBase {
	/// <summary>
	/// Set in Start and cleared in OnDestroy.
	/// </summary>
	public static VisitMain inst;
	
	/// <summary>
	/// Read once by LoadVisitorInfo as the profile id to request, so it must be set before this
	/// scene starts.
	/// </summary>
	public static int VisitMemberID = -1;
	
	/// <summary>
	/// The first fade-in opens the shutters instead of fading the screen.
	/// </summary>
	bool isFirstScreenLoad = true;
	GameObject cover1;
	GameObject cover2;
	
	public MENU_SEQ seq;
	
	int work;
	
	public static float MarginAdd = 0.0f;
	public float HalfYSize = 320.0f;
	
	public MB3_MeshBaker VBaker;					//メッシュベイカー
	public GameObject vbaked;						//メッシュベイク用オブジェクト
	public SkinnedMeshRenderer vSkinnedMesh;		//作業用メッシュ
	
	public MB3_MeshBaker ShBaker;					//メッシュベイカー
	public GameObject shbaked;						//メッシュベイク用オブジェクト
	public SkinnedMeshRenderer shSkinnedMesh;		//作業用メッシュ
	public GameObject shadow_inst;					//Shadow
	
	bool isRequesting = false;
	
	public GameObject kuni;
	
	public UIHeader Header;
	
	bool skipFade;
	
	/// <summary>
	/// Empty string means no screen is pending; loadedScreen remembers the last one built so
	/// loading it again skips the fades.
	/// </summary>
	string loadScreen;
	string loadedScreen;
	public xUIScreen curScreen;
	xUIScreen nextScreen;
	string lastScreen;
	bool isBackPage;
	bool isShowingDialog;
	
	/// <summary>
	/// Pause of 0.15 s before a fade-out starts; felap is zeroed when it runs out so the fade
	/// starts at time 0.
	/// </summary>
	float fade_wait;
	
	float elap;
	
	public profileDataObject profileData;
	
	public System.Action doOnPageLoad;
	
	string load_level_name;
	
	void Start () {
		GameCurrentData.SceneID = 3;
		DataMaster.Init();
		
		soundbank.Create(109, "game");
		
		inst = this;
		seq = MENU_SEQ.START;
		work = 0;

		adjustGUICam();
		
		isDraggable = false;
		isDragging = false;
		isDragOn = false;

		isRequesting = false;
		
		kuni.SetActive(false);
		
		EnableDrag();
		
		Header.profile_cont.transform.position -= Vector3.right * MarginAdd;
		Header.Tabs[0].transform.position -= Vector3.right * MarginAdd;
	}

	/// <summary>
	/// Only a single tap the GUI did not consume, on the visit home screen with the world camera on
	/// and no pinch, is tested: a grid hit selects that block, a miss clears any selection.
	/// </summary>
	protected override bool TouchUpGUI(int index, Vector2 pos, TapType ty) {
		//guicameraの処理で処理されていなかったばあい。
		bool ret = base.TouchUpGUI(index, pos, ty);
		if(ret) return ret;
		if(ty != TapType.SINGLE) return ret;
		UIScreenVisitHome cur = (curScreen as UIScreenVisitHome);
		if(cur == null) return ret;
		
		if(!RTSCam4.instance.enabled) return ret;
		
		if(isPinching) {
			return ret;
		}
		
		Ray MouseRay;
		MouseRay = RTSCam4.instance.GetComponent<Camera>().ScreenPointToRay (pos);
		RaycastHit hit;
		if(Physics.Raycast (MouseRay, out hit, Mathf.Infinity, MenuMain.MASK_KUNIGRID)) {
			cur.SelectBlockForInfo(hit.collider.gameObject);
		} else {
			if(cur.selBlock != null) {
				cur.ClearSelect();
			}
		}
		
		return ret;
	}
	
	public void OpenMyProfile() {
		if(profileData != null) {
			if(profileData.member_id > 0) {
				GameObject gw = (GameObject)GameObject.Instantiate(Resources.Load("gui/popup/DLGProfile"));
				DLGProfile cm = gw.GetComponent<DLGProfile>();
				if(cm != null) {
					cm.SetData(profileData);
					cm.SetKanri(false, 0, 0, 0, false, 0);
				}
			}
		}
	}
	
	public void ReturnToHome() {
		GameCurrentData.ReloadUserData = true;
		LoadLevel("Menu");
	}

	/// <summary>
	/// Goal aspect is 1.5. At 1024x768 (1.333) the ratio is 1.125, so a size of 320 grows to 360
	/// with no margin; at 1920x1080 (1.778) the size stays 320 and MarginAdd is 320×1.778−480 ≈ 89.
	/// </summary>
	void adjustGUICam() {
		Rect visibleRect = new Rect(0, 0, guicamera.pixelWidth, guicamera.pixelHeight);

		float screenAspect = visibleRect.width / visibleRect.height;
		float goalAspect = (1.5f);
		float ratio = goalAspect / screenAspect;
		if(ratio >= 1.0f) {
			guicamera.orthographicSize *= ratio;
			MarginAdd = 0.0f;
		} else {
			float newHalfWidth = guicamera.orthographicSize * screenAspect;
			MarginAdd = newHalfWidth - 480f;
		}
		
		HalfYSize = guicamera.orthographicSize;
	}
	protected virtual void OnDestroy()
	{
		if(isDraggable) {
			DisableDrag();
		}
		
		inst = null;
		
		if(VBaker != null) {
			VBaker.DestroyMesh();
			ShBaker.DestroyMesh();
		}
		
		//Force to unload unused asset(for debug)
		Resources.UnloadUnusedAssets();
		GC.Collect();
		var objs = FindObjectsOfType<Texture2D>();
		foreach (Texture2D obj in objs){    
		  Destroy(obj);
		}
			
		var gameObjects = FindObjectsOfType<GameObject>();
		foreach (GameObject go in gameObjects){
			Destroy(go);
		}
			
		var mats = FindObjectsOfType<Material>();
		foreach (Material mt in mats){
			  Destroy(mt);
		}
}
	public override void EnableDrag()
	{
		base.EnableDrag();
		isDraggable = true;
	}
	void Update () {
		dt = Time.deltaTime;
		
		csound.Prepare();
		
		dt = Time.deltaTime;
		elap += dt;
		 
		Proc();
		
		felap += dt;
	}
	
	void Proc() {
		switch(seq) {
		case MENU_SEQ.START:
			StartLoadMenu();
			break;
		case MENU_SEQ.LOAD_PAGE:
			if(loadScreen != string.Empty) {
				loadedScreen = loadScreen;
				nextScreen = xUIScreen.Create(loadScreen, transform);
				seq = MENU_SEQ.FADE_IN_PAGE;
				felap = 0f;
				isBackPage = false;
				loadScreen = string.Empty;
				
				if(nextScreen != null) {
					curScreen = nextScreen;
					// A repeat of the same screen starts without its fade.
					curScreen.InitFade = !skipFade;
					
					RTSCam4.instance.reciever = this;
					// The world camera is off for screens that draw their own background.
					RTSCam4.instance.enabled = !((UIScreen)curScreen).showBG;
					isDragOn = false;
					
					kuni.SetActive(((UIScreen)curScreen).showKuni);
				}
			}
			break;
		case MENU_SEQ.FADE_IN_PAGE:
			// Once the shutters finish opening, later frames fall through to the screen's own
			// FadeIn check.
			if(isFirstScreenLoad) {
				if(load_level_t == 0.0f) {
					UIHints.ShowHint(false);
				}
			
				TweenShutters(load_level_t, true, MarginAdd, SHUTTER_T);
				load_level_t += dt;
				if(load_level_t > SHUTTER_T) {
					shutters[0].SetActive(false);
					isFirstScreenLoad = false;
					load_level_t = 0.0f;
				}
				return;
			}
			if(skipFade || curScreen.FadeIn(felap)) {
				seq = MENU_SEQ.SHOWING_PAGE;
				OnPageLoaded();
			}
			break;
		case MENU_SEQ.SHOWING_PAGE:
			curScreen.Proc();
			break;
		case MENU_SEQ.FADE_OUT_PAGE:
			if(fade_wait > 0.0f) {
				fade_wait -= dt;
				if(fade_wait <= 0.0f) {
					felap = 0.0f;
				}
				return;
			}
			
			// A missing screen moves on at once; otherwise the fade must finish (or be skipped)
			// and BeforeDestory must return true.
			if(curScreen == null || ((skipFade || curScreen.FadeOut(felap)) && curScreen.BeforeDestory()) ) {
				seq = MENU_SEQ.DESTROY_PAGE;
			}
			break;
		case MENU_SEQ.DESTROY_PAGE:
			//リロードとか
			if(load_level_name != null) {
				// Shutters close over SHUTTER_T, are forced fully shut, then the scene loads and
				// QUIT stops all further steps.
				TweenShutters(load_level_t, false, MarginAdd, SHUTTER_T);
				load_level_t += dt;
				if(load_level_t > SHUTTER_T) {
					TweenShutters(1f, false, MarginAdd, SHUTTER_T);
					if(curScreen != null) {
						lastScreen = curScreen.gameObject.name;
						Destroy(curScreen.gameObject);
						UIHints.ShowHint(true, 0.0f);
					}
					seq = MENU_SEQ.QUIT;
					
					Application.LoadLevel(load_level_name);
				}
			} else {
				if(curScreen != null) {
					lastScreen = curScreen.gameObject.name;
					Destroy(curScreen.gameObject);
				}
				// LOAD_PAGE then builds the pending loadScreen.
				seq = MENU_SEQ.LOAD_PAGE;
			}
			break;
		case MENU_SEQ.QUIT:
			break;
		}
	}
	/// <summary>
	/// Case 0 requests the profile, case 1 waits for GotProfileOK, and case 2 leaves START through
	/// LoadScreen, so it runs once.
	/// </summary>
	void StartLoadMenu() {
		switch(work) {
		case 0:
			LoadVisitorInfo ();
			work++;
			break;
		case 1:
			break;
		case 2:
			Header.VisitUser(profileData);
			LoadScreen("ScreenVisitHome");
			break;
		}
	}

	public void LoadVisitorInfo() {
		profileRequestParam ap = new profileRequestParam();
		ap.id = VisitMemberID;
		ap.visit = 1;
		profileData = new profileDataObject();
		DataRequest req = new DataRequest(DataRequest.REQUEST_NAME.MEMBER_PROFILE);
		req.SetParam(ap);
		req.dataObject = profileData; 
		DataControl.inst.StartRequest(req, gameObject, "GotProfileOK", "GotProfileNG");
		isRequesting = true;
	}
	
	public void GotProfileOK() {
		work ++;
	}
	public void GotProfileNG() {
		// On failure the Menu scene is loaded.
		LoadLevel ("Menu");
	}

	/// <summary>
	/// Loading ScreenVisitHome while it is already loaded sets skipFade; with no current screen the
	/// fade-out is skipped and building starts next frame.
	/// </summary>
	public void LoadScreen(string name) {
		if(loadedScreen != null && loadedScreen.Equals(name)) {
			skipFade = true;
		} else {
			skipFade = false;
		}
		loadScreen = name;
		if(curScreen == null) {
			seq = MENU_SEQ.LOAD_PAGE;
		} else {
			fade_wait = 0.15f;
			seq = MENU_SEQ.FADE_OUT_PAGE;
			felap = 0;
		}
	}
	
	protected override void OnPinch(PinchInfo PI) {
		base.OnPinch(PI);
		
		if(RTSCam4.instance != null) {
			RTSCam4.instance.OnPinching(PI);
		}
	}
	
	private void OnPageLoaded() {
		skipFade = false;
		if(doOnPageLoad != null) {
			doOnPageLoad();
		}
	}
	
	
	
	/// <summary>
	/// Enabling the shutter and zeroing its timer lets DESTROY_PAGE tween it shut before the scene
	/// changes.
	/// </summary>
	public void LoadLevel(string lvlname) {
		load_level_t = 0.0f;
		load_level_name = lvlname;
		
		fade_wait = 0.15f;
		seq = MENU_SEQ.FADE_OUT_PAGE;
		felap = 0;
		shutters[0].SetActive(true);
	}
}
