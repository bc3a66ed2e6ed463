/*
 * Drives the main menu as a per-frame state machine in seq. It creates one xUIScreen at a time,
 * fades it in, runs it, fades it out and destroys it, then creates the next. LoadScreen and
 * LoadLevel only record the target and switch seq, and Proc, called from Update, does the work
 * over later frames. A stack of screen names in history backs GoBack, and screens read selection
 * fields such as AreaId and StageId through the static inst. Server calls go through DataControl
 * with a callback method name, and most are guarded by isRequesting. Popups are instantiated from
 * Resources, and their OnClose handlers restore camera and dialog state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuMain : xUIBase
{
	public const int LAYER_KUNIGRID = 18;
	/// <summary>
	/// Bit mask for layer 18 (1 &lt;&lt; 18 = 262144), passed to Physics.Raycast in TouchUpGUI so
	/// only colliders on that layer can be hit.
	/// </summary>
	public const int MASK_KUNIGRID = 1 << LAYER_KUNIGRID;
	/// <summary>
	/// When set, GoBack calls this instead of using the history stack at all.
	/// </summary>
	public Action CustomBackAction = null;
	/// <summary>
	/// Extra horizontal half-width in GUI units beyond 480, computed by adjustGUICam; Start pushes
	/// edge widgets outward by this amount.
	/// </summary>
	public static float MarginAdd = 0f;
	public MENU_SEQ seq = MENU_SEQ.START;

	/// <summary>
	/// True when LoadScreen is asked for the screen that is already loaded; fades then complete at
	/// once and no history entry is pushed. OnPageLoaded clears it.
	/// </summary>
	bool skipFade = false;
	/// <summary>
	/// loadScreen is the pending name and is emptied once LOAD_PAGE creates it; loadedScreen keeps
	/// the last created name for same-screen checks and reloads.
	/// </summary>
	string loadScreen = null, loadedScreen = null;

	public xUIScreen curScreen;
	xUIScreen nextScreen;
	/// <summary>
	/// Name of the last destroyed screen object, pushed onto history by LOAD_PAGE when the next
	/// screen allows going back.
	/// </summary>
	string lastScreen;
	List<string> history;
	/// <summary>
	/// Set by GoBack so the page it loads does not push the previous screen back onto history.
	/// </summary>
	bool isBackPage;
	/// <summary>
	/// Blocks the Open* dialog methods while any of their dialogs is open; each dialog's OnClose
	/// clears it.
	/// </summary>
	bool isShowingDialog;

	GameObject cover1, cover2;

	public UIHeader Header;
	public GameObject Footer;
	public GameObject[] monbg;
	public GameObject monbgEffect;
	public GameObject LeftMenu;
	Material[] monbgMat;
	/// <summary>
	/// Single color shared by every background material; only its alpha changes, to fade the
	/// backgrounds.
	/// </summary>
	Color mbgCol = new Color(0.1f, 0.1f, 0.1f, 1f);
	/// <summary>
	/// Rest positions captured at the end of Start; ProcTopMenuAnimation slides the bars away from
	/// and back to these.
	/// </summary>
	Vector3 HeaderV;
	Vector3 FooterV;
	Vector3 LeftMenuV;

	[HideInInspector]
	public UIKeijiban keijiban;
	public UIPresent presents;
	public UIAnnounce announce;
	public UIGacha bgacha;
	public GameObject leaderboard;

	public GameObject kuni;
	public GameObject hometabs;

	public float HalfYSize = 320f;
	public static MenuMain inst = null;

	/// <summary>
	/// Sub-step of StartLoadMenu; value 2 has no case, so the start sequence idles there until
	/// cbGetDataOK sets it to 3.
	/// </summary>
	int work;
	/// <summary>
	/// Pause before a fade-out starts, counted down in FADE_OUT_PAGE.
	/// </summary>
	float fade_wait;

	public int AreaId = -1;
	public int StageId = -1;
	public int EventAreaIndex = -1;
	public int EventId = -1;
	public int FriendId = -1;
	public int WarStageId = -1;
	public int WarHistoryStageId = -1;
	public int GuildWarId = -1;
	public int MPMemberID = -1;
	public int ShopTypeId = -1;
	public BATTLE_TYPE battle = BATTLE_TYPE.NORMAL;
	public int MPRevenge = -1;
	public guildSendCharDataObject sendCharDataObject;
	public uint selectedEnhanceCharUniqueID;
	public int selectedEnhanceCharLevel = 1;
	public int selectedEnhanceCharExp = 0;
	public uint selectedEvolveCharUniqueID;

	public MB3_MeshBaker VBaker;
	public GameObject vbaked;
	public SkinnedMeshRenderer vSkinnedMesh;
	public MB3_MeshBaker ShBaker;
	public GameObject shbaked;
	public SkinnedMeshRenderer shSkinnedMesh;
	public GameObject shadow_inst;

	bool isRequesting = false;
	/// <summary>
	/// The first page opens with the shutter tween instead of the normal fade; cleared once the
	/// tween ends.
	/// </summary>
	bool isFirstScreenLoad = true;
	/// <summary>
	/// Countdown in seconds; when it drops to zero, Update calls ReloadScreen.
	/// </summary>
	float retryReload = 0f;

	public bool openStageSelect = false;

	public SELECT_CHAR_MODE selCharMode;

	/// <summary>
	/// Chosen by LoadScreen; when true, the header fades together with the page.
	/// </summary>
	bool fadeHeader = false;
	float elap;

	/// <summary>
	/// Explicit cast of curScreen, so it throws InvalidCastException if the current screen is not a
	/// UIScreen.
	/// </summary>
	public UIScreen Screen {
		get {
			if (curScreen != null) {
				return (UIScreen)curScreen;
			}
			return null;
		}
	}

	// Use this for initialization
	void Start()
	{
		GameCurrentData.SceneID = 0;
		DataMaster.Init();

		soundbank.Create(109, "game");

		// Must be set before any screen is created, since screens and popups reach this object
		// through inst.
		inst = this;
		seq = MENU_SEQ.START;
		work = 0;
		// Runs before the shifts below because it computes MarginAdd.
		adjustGUICam();
		isDraggable = false;
		isDragging = false;
		isDragOn = false;
		history = new List<string>();
		isBackPage = false;
		isRequesting = false;
		kuni.SetActive(false);

		// Each background gets its own copy of the shared material, so alpha and texture changes
		// don't alter the asset; alpha starts at 0 (hidden).
		monbgMat = new Material[monbg.Length];
		for (int i = 0; i < monbg.Length; i++) {
			monbgMat[i] = new Material(monbg[i].GetComponent<Renderer>().sharedMaterial);
			mbgCol.a = 0f;
			monbgMat[i].color = mbgCol;
			monbg[i].GetComponent<Renderer>().material = monbgMat[i];
		}

		EnableDrag();

		AreaId = -1;
		StageId = -1;

		load_level_t = 0f;

		// Moves widgets left or right by MarginAdd so they stay at the screen edges on displays
		// wider than 3:2.
		announce.transform.position += Vector3.right * MarginAdd;
		presents.transform.position -= Vector3.right * MarginAdd;
		keijiban.transform.position -= Vector3.right * MarginAdd;

		Header.title_back.transform.position -= Vector3.right * MarginAdd;
		Header.profile_cont.transform.position -= Vector3.right * MarginAdd;

		Header.Tabs[0].transform.position -= Vector3.right * MarginAdd;
		Header.Tabs[1].transform.position += Vector3.right * MarginAdd;
		Header.Tabs[2].transform.position += Vector3.right * MarginAdd;
		Header.Tabs[4].transform.position -= Vector3.right * MarginAdd;

		Header.Tabs[3].transform.position += Vector3.right * MarginAdd;
		Header.Tabs[5].transform.position += Vector3.right * MarginAdd;
		Header.Tabs[6].transform.position += Vector3.right * MarginAdd;
		Header.Tabs[7].transform.position += Vector3.right * MarginAdd;

		Header.Tabs[8].transform.position -= Vector3.right * MarginAdd;
		Header.Tabs[8].SetActive(false);

		// Border stretches by the margin on both sides, e.g. MarginAdd 100 gives 980 + 200 = 1180.
		Header.menuheader_border.width = 980 + MarginAdd * 2f;
		Header.menuheader_border.Commit();

		StartCoroutine(StartKeijiban());

		// Captured after the margin shifts so the slide animation returns widgets to their
		// adjusted places.
		HeaderV = Header.transform.localPosition;
		FooterV = Footer.transform.localPosition;
		LeftMenuV = LeftMenu.transform.localPosition;

		Header.SetHeaderMode(MOD.NORMAL);
	}

	IEnumerator StartKeijiban()
	{
		int guild_id = DataMaster.instance.userData.guildData.guild_id;
		// The board starts running only after a 2 second delay.
		yield return new WaitForSeconds(2f);
		keijiban.SetRunning(true);
	}

	// Update is called once per frame
	protected override void Update()
	{
		dt = Time.deltaTime;
		csound.Prepare();
		dt = Time.deltaTime;
		elap += dt;
		// Proc runs before the background and top-menu steps, so a state change this frame is
		// visible to them.
		Proc();
		ScrollAndCycleBg();
		ProcTopMenuAnimation();
		if (retryReload > 0f) {
			retryReload -= Time.deltaTime;
			if (retryReload <= 0f) {
				ReloadScreen();
			}
		}

		// felap advances after Proc, so a phase that resets felap sees 0 on its first frame.
		felap += dt;

		UIHints.MoveHint(0f);
	}

	void Proc()
	{
		switch (seq) {
		case MENU_SEQ.START:
			StartLoadMenu();
			break;
		case MENU_SEQ.LOAD_PAGE:
			// An empty pending name leaves LOAD_PAGE waiting without creating anything.
			if (loadScreen != string.Empty) {
				loadedScreen = loadScreen;
				nextScreen = xUIScreen.Create(loadScreen, transform);
				seq = MENU_SEQ.FADE_IN_PAGE;
				felap = 0f;
				// Pushes the previous screen only on forward navigation that is not a same-screen
				// reload, and only if the new screen can go back; a screen that cannot go back
				// empties the stack. E.g. Home then Map with CanGoBack pushes "ScreenHome".
				if (isBackPage == false && lastScreen != null && lastScreen.Length > 0) {
					if (nextScreen.CanGoBack) {
						if (skipFade == false) {
							history.Add(lastScreen);
						}
					} else {
						history.Clear();
					}
				}
				isBackPage = false;
				loadScreen = string.Empty;
				if (nextScreen != null) {
					curScreen = nextScreen;
					curScreen.InitFade = !skipFade;

					RTSCam4.instance.reciever = this;
					// The camera runs only for screens without a background; otherwise the
					// background planes and effect are shown, the header switches to HOME mode and
					// any open board dialog is closed.
					RTSCam4.instance.enabled = !Screen.showBG;
					isDragOn = false;
					if (RTSCam4.instance.enabled == false) {
						for (int i = 0; i < monbg.Length; i++) {
							monbg[i].SetActive(true);
						}
						monbgEffect.SetActive(true);
						Header.SetHeaderMode(MOD.HOME);
						hometabs.SetActive(false);
						SetBgImage(curScreen.bgIndex);
						if (keijiban.dialog != null){
							keijiban.dialog.Close(string.Empty);
						}
					} else {
						monbgEffect.SetActive(false);
						if (Screen.showKuni) {
							Header.SetHeaderMode(MOD.NORMAL);
							hometabs.SetActive(true);
						} else {
							Header.SetHeaderMode(MOD.CLOSE);
							hometabs.SetActive(false);
						}
					}
					kuni.SetActive(Screen.showKuni);
					Header.UpdateHeader(curScreen.GetTitleName(), curScreen.CanGoBack);
				}
			}
			break;
		case MENU_SEQ.FADE_IN_PAGE:
			// The first page waits for the shutters to open over SHUTTER_T seconds, then turns
			// shutter 0 off and switches to normal fades.
			if (isFirstScreenLoad) {
				if (load_level_t == 0f) {
					UIHints.ShowHint(false, 0f);
				}

				if (RTSCam4.instance.enabled) {
					RTSCam4.instance.AnimateFromToCam(RTSCam4.instance._tf.position,
					                                  RTSCam4.instance._tf.position,
					                                  new Vector3(-0.0007324219f, 6127.355f, 6127.355f),
					                                  new Vector3(0.0004882813f, -7787.371f, -7787.371f),
					                                  45f, 0.7f, 13766.25f);
				}
				TweenShutters(load_level_t, true, MarginAdd, SHUTTER_T);
				load_level_t += dt;
				if (load_level_t > SHUTTER_T) {
					shutters[0].SetActive(false);
					isFirstScreenLoad = false;
					load_level_t = 0f;
				}
			} else {
				// Background alpha falls as 1 - felap / fadeInTime, e.g. fadeInTime 0.5 and felap
				// 0.25 give 0.5; this stops once alpha is 0.
				if (RTSCam4.instance.enabled || curScreen.effectOnly) {
					if (mbgCol.a != 0f) {
						mbgCol.a = 1f - felap / curScreen.fadeInTime;
						for (int i = 0; i < monbg.Length; i++) {
							monbgMat[i].color = mbgCol;
						}
					}
				}
				if (skipFade == false) {
					if (fadeHeader) {
						Header.Fade(1 , felap , curScreen.fadeInTime);
					}
				}
				// FadeIn returns true when the screen's fade is complete; skipFade skips straight
				// to showing.
				if (skipFade == true || curScreen.FadeIn(felap)) {
					seq = MENU_SEQ.SHOWING_PAGE;
					OnPageLoaded();

					if (RTSCam4.instance.enabled) {
						for (int i = 0; i < monbg.Length; i++) {
							monbg[i].SetActive(false);
						}
					}
					// Alpha ends at 0 when the camera view is used and at 1 when the background
					// stays visible.
					mbgCol.a = (RTSCam4.instance.enabled ? 0 : 1);
				}
			}
			break;
		case MENU_SEQ.SHOWING_PAGE:
			curScreen.Proc();
			break;
		case MENU_SEQ.FADE_OUT_PAGE:
			// felap is reset when the wait ends, so the fade-out starts from 0.
			if (fade_wait > 0f) {
				fade_wait -= dt;
				if (fade_wait <= 0f) {
					felap = 0f;
				}
			} else {
				if (RTSCam4.instance.enabled || curScreen.effectOnly) {
					for (int i = 0; i < monbg.Length; i++) {
						if (monbg[i].activeSelf == false) {
							monbg[i].SetActive(true);
							monbgEffect.SetActive(false);
						}
						// Backgrounds are turned back on and fade in as the page fades out: alpha
						// = felap / fadeInTime.
						mbgCol.a = felap / curScreen.fadeInTime;
						monbgMat[i].color = mbgCol;
					}
				}
				if (skipFade == false) {
					if (fadeHeader) {
						Header.Fade(-1 , felap , curScreen.fadeOutTime);
					}
				}
				// The page is destroyed only after its fade-out finishes and BeforeDestory agrees;
				// a null screen goes straight to destruction.
				if (curScreen == null || ((skipFade == true || curScreen.FadeOut(felap))
					&& curScreen.BeforeDestory()
				   )) {
					seq = MENU_SEQ.DESTROY_PAGE;
				}
			}
			break;
		case MENU_SEQ.DESTROY_PAGE:
			// Set by LoadLevel: the shutters close over SHUTTER_T, then the scene loads and seq
			// becomes QUIT so no other state runs.
			if (load_level_name != null) {
				TweenShutters(load_level_t, false, MarginAdd, SHUTTER_T);
				load_level_t += dt;
				if (load_level_t > SHUTTER_T) {
					TweenShutters(1f, false, MarginAdd, SHUTTER_T);
					if (curScreen != null) {
						lastScreen = curScreen.gameObject.name;
						Destroy(curScreen.gameObject);
						UIHints.ShowHint(true, 0f);
					}
					seq = MENU_SEQ.QUIT;
					Application.LoadLevel(load_level_name);
				}
			} else {
				// Records the screen name for the history push in LOAD_PAGE, then loads the
				// pending screen.
				if (curScreen != null) {
					lastScreen = curScreen.gameObject.name;
					Destroy(curScreen.gameObject);
				}
				seq = MENU_SEQ.LOAD_PAGE;
			}
			break;
		case MENU_SEQ.QUIT:
			break;
		}
	}

	/// <summary>
	/// Runs after every completed fade-in; doOnPageLoad is not cleared, so it runs on each page
	/// load, and the daily popup chain is checked each time.
	/// </summary>
	void OnPageLoaded()
	{
		skipFade = false;
		if (doOnPageLoad != null) {
			doOnPageLoad();
		}
		CheckDaily();
	}

	/// <summary>
	/// Ignored while any request is running; the pending deep link is taken and cleared so it is
	/// sent only once. The reply goes to cbGetDataOK, which moves StartLoadMenu to step 3.
	/// </summary>
	public void RefreshUserData(bool quiet = false)
	{
		if (isRequesting) {
			return;
		}
		memberRequestParam param = new memberRequestParam();
		param.deepLink = DataManager.deepLinkString;
		DataManager.deepLinkString = null;

		DataRequest req = new DataRequest(DataRequest.REQUEST_NAME.ALL_DATA);
		req.SetParam(param);
		req.isQuiet = quiet;
		req.reqMode = REQUEST_MODE.FORM;
		req.dataObject = DataMaster.instance.allDataReciever;
		isRequesting = true;
		DataControl.inst.StartRequest(req, gameObject, "cbGetDataOK", null, null, true);
		GameCurrentData.ReloadUserData = false;
	}

	/// <summary>
	/// Steps: 0 clears history; 1 either starts a data refresh (step 2, waiting for cbGetDataOK) or
	/// skips to 3; 3 picks the first screen; 4 does nothing. The LoadScreen calls in step 3 move
	/// seq to LOAD_PAGE.
	/// </summary>
	void StartLoadMenu()
	{
		switch (work) {
		case 0:
			history.Clear();
			work++;
			break;
		case 1:
			if (GameCurrentData.ReloadUserData) {
				RefreshUserData(false);
				work++;
			} else {
				Header.UpdateUser();
				work = 3;
			}
			break;
		case 3:
			// Server ids are turned into list indexes, e.g. an area id found at list position 0
			// sets AreaId to 0; if no stage matches, StageId stays -1 and Home opens.
			if (GameCurrentData.NextArea != 0 && GameCurrentData.NextStage != 0) {
				List<userStageDataObjectArea> areaList = DataMaster.instance.userData.stageData.areas;
				for (int i = 0; i < areaList.Count; ++i) {
					if (areaList[i].id == GameCurrentData.NextArea) {
						AreaId = i;
						List<userStageDataObjectStage> stageList = areaList[AreaId].stages;
						for (int i2 = 0; i2 < stageList.Count; ++i2) {
							if (stageList[i2].id == GameCurrentData.NextStage) {
								StageId = i2;
								openStageSelect = true;
								LoadScreen("ScreenMap");
								mbgCol.a = 1f;
								for (int x = 0; x < monbg.Length; x++) {
									monbgMat[x].color = mbgCol;
								}

								break;
							}
						}
					}
				}

				if (StageId == -1) {
					LoadScreen("ScreenHome");
				}
			} else if (GameCurrentData.NextArea != 0) {
				List<userStageDataObjectArea> areaList = DataMaster.instance.userData.stageData.areas;
				for (int i = 0; i < areaList.Count; ++i) {
					if (areaList[i].id == GameCurrentData.NextArea) {
						AreaId = i;
						break;
					}
				}

				if (AreaId != -1) {
					openStageSelect = true;
					LoadScreen("ScreenMap");
					mbgCol.a = 1f;
					for (int x = 0; x < monbg.Length; x++) {
						monbgMat[x].color = mbgCol;
					}
				} else {
					LoadScreen("ScreenHome");
				}
			} else if (GameCurrentData.NextEvent != 0 && GameCurrentData.NextEventAr != 0) {
				var evareaList = DataMaster.instance.userData.eventData.evareas;
				for(int i = 0; i < evareaList.Count; i++) {
					if (evareaList[i].id == GameCurrentData.NextEventAr) {
						EventAreaIndex = i;
						var evstageList = evareaList[EventAreaIndex].stages;
						for (int j = 0; j < evstageList.Count; j++) {
							if (evstageList[j].id == GameCurrentData.NextEvent) {
								EventId = evstageList[j].id;
								// Seeds history with the map so going back from event selection
								// returns there.
								history.Add("ScreenMap");
								LoadScreen("ScreenSelectEvent");
								mbgCol.a = 1f;
								for (int x = 0; x < monbg.Length; x++) {
									monbgMat[x].color = mbgCol;
								}

								break;
							}
						}
					}
				}

				if (EventId == -1) {
					LoadScreen("ScreenHome");
				}
			} else if (GameCurrentData.NextArena != 0) {
				if (GameCurrentData.NextArena == 1) {
					battle = BATTLE_TYPE.MULTIP;
					mbgCol.a = 1f;
					for (int x = 0; x < monbg.Length; x++) {
						monbgMat[x].color = mbgCol;
					}
					history.Add("ScreenMap");
					LoadScreen("ScreenSelectMultiPlayer");
				} else if (GameCurrentData.NextArena == 2) {
					battle = BATTLE_TYPE.WAR;
					mbgCol.a = 1f;
					for (int x = 0; x < monbg.Length; x++) {
						monbgMat[x].color = mbgCol;
					}
					LoadScreen("ScreenGuildWar");
				}
				// The arena request is consumed so it does not fire again on the next menu start.
				GameCurrentData.NextArena = 0;
			} else {
				LoadScreen("ScreenHome");
			}
			// Tutorial steps 1 and 5 lock the camera; OpenTutorial's OnClose unlocks it.
			if (DataManager.inst.tutorial_step == 1) {
				RTSCam4.instance.locked = true;
				EnterNicknameTutorial();
			}
			if (DataManager.inst.tutorial_step == 5) {
				RTSCam4.instance.locked = true;
				FuseTutorial();
			}

			// Clears the Next* requests read above so they apply only once.
			GameCurrentData.ResetMenuParams();

			work++;

			break;
		case 4:
			break;
		}
	}

	/// <summary>
	/// Shows the tutorial only if the user has at least 1000 coins, at least 8 characters with the
	/// one at index 5 still level 1 or below, and rank 2 or less; otherwise step 5 is advanced to
	/// 6, skipping it.
	/// </summary>
	public void FuseTutorial()
	{
		bool elemental = true;
		if (DataManager.inst.coins < 1000) {
			elemental = false;
		}

		List<userCharData> charList = DataMaster.instance.userData.charData.charList;
		if (charList.Count < 8) {
			elemental = false;
		} else {
			if (charList[5].level > 1) {
				elemental = false;
			}
		}

		if (DataManager.inst.userRank > 2) {
			elemental = false;
		}

		if (elemental) {
			OpenTutorial();
		} else {
			if (DataManager.inst.tutorial_step == 5) {
				DataManager.inst.tutorial_step++;
			}
		}
	}

	/// <summary>
	/// Chains popups: the contract dialog's close opens the nickname dialog, whose close opens the
	/// tutorial; both sit at z -1700.
	/// </summary>
	public void EnterNicknameTutorial()
	{
		GameObject ggg = Instantiate(Resources.Load("gui/popup/DLGContractAgree")) as GameObject;
		if (ggg != null) {
			ggg.transform.parent = transform;
			CommonPopup cp = ggg.GetComponent<CommonPopup>();
			if (cp != null) {
				cp.zPosition = -1700f;
				cp.OnClose += (__x) => {
					GameObject ggg2 = Instantiate(Resources.Load("gui/popup/DLGNickname")) as GameObject;
					if (ggg2 != null) {
						ggg2.transform.parent = transform;
						CommonPopup cp2 = ggg2.GetComponent<CommonPopup>();
						if (cp2 != null) {
							cp2.zPosition = -1700f;
							cp2.OnClose += (x) => {
								OpenTutorial();
							};
						}
					}
				};
			}
		}
	}

	/// <summary>
	/// Resumes the start sequence at step 3 now that user data is fresh, and refreshes the header
	/// and current screen.
	/// </summary>
	public void cbGetDataOK()
	{
		work = 3;
		isRequesting = false;
		Header.UpdateUser();
		if (curScreen != null) {
			curScreen.UpdateUser();
		}
	}

	/// <summary>
	/// Arms the countdown that Update checks; a value of 0 or less disarms it.
	/// </summary>
	public void SetReoladScreenAfter(float seconds)
	{
		retryReload = seconds;
	}

	/// <summary>
	/// Skipped while a tutorial is open; if a request is running, it retries after 2 seconds. With
	/// getUserDat false, it reloads the page without fetching data.
	/// </summary>
	public void ReloadScreen(bool getUserDat = true)
	{
		if (tutorialControl != null){
			return;
		}

		if (isRequesting) {
			retryReload = 2f;
			return;
		}

		if (getUserDat) {
			isRequesting = true;
			memberRequestParam param = new memberRequestParam();
			param.deepLink = DataManager.deepLinkString;
			DataManager.deepLinkString = null;

			DataRequest req = new DataRequest(DataRequest.REQUEST_NAME.ALL_DATA);
			req.SetParam(param);
			req.reqMode = REQUEST_MODE.FORM;
			req.dataObject = DataMaster.instance.allDataReciever;
			DataControl.inst.StartRequest(req, gameObject, "cbReloadGetDataOK", null, null, true);
		} else {
			_Reload();
		}
	}

	public void cbReloadGetDataOK()
	{
		isRequesting = false;
		_Reload();
	}

	/// <summary>
	/// Reloading the same name makes LoadScreen set skipFade, so the page is replaced instantly
	/// with no history push. With no screen loaded yet, Home is used.
	/// </summary>
	void _Reload()
	{
		if (tutorialControl != null){
			return;
		}

		keijiban.SetRunning(true);

		UIScreen screen = Screen;
		//animation of next screen may be conflict with current view's animation
		if (screen != null && screen.needsPageReloadOnWake == false) {
			return;
		}

		string reload_screen = "ScreenHome";
		if (loadedScreen != null && loadedScreen.Length > 0) {
			reload_screen = loadedScreen;
		}
		LoadScreen(reload_screen);
	}

	/// <summary>
	/// With no current screen it goes straight to LOAD_PAGE; otherwise it fades out after 0.15 s.
	/// The header fades when leaving Home or entering Home from another screen: Home to Map true,
	/// Map to Monster false, Map to Home true.
	/// </summary>
	public void LoadScreen(string name)
	{
		if (loadedScreen != null && loadedScreen.Equals(name)) {
			skipFade = true;
		} else {
			skipFade = false;
		}
		loadScreen = name;
		if (curScreen == null) {
			seq = MENU_SEQ.LOAD_PAGE;
		} else {
			fade_wait = 0.15f;
			seq = MENU_SEQ.FADE_OUT_PAGE;
			felap = 0f;
			Header.title_text.SetText(string.Empty);
			if (loadedScreen == "ScreenHome" || (loadScreen == "ScreenHome" && loadedScreen.Equals(loadScreen) == false)) {
				fadeHeader = true;
			} else {
				fadeHeader = false;
			}
			if (loadedScreen == "ScreenHome") {
				SetBgImage(0);
			}
		}
	}

	/// <summary>
	/// Shutter 0 is shown here and DESTROY_PAGE tweens it shut before loading the scene.
	/// </summary>
	public void LoadLevel(string lvlname)
	{
		load_level_t = 0f;
		load_level_name = lvlname;
		fade_wait = 0.15f;
		seq = MENU_SEQ.FADE_OUT_PAGE;
		felap = 0f;
		shutters[0].SetActive(true);
	}

	/// <summary>
	/// Cancels a running fade-out by fading the same screen back in; it does nothing in any other
	/// state.
	/// </summary>
	public void FailFadeOut()
	{
		if (seq == MENU_SEQ.FADE_OUT_PAGE) {
			nextScreen = curScreen;
			seq = MENU_SEQ.FADE_IN_PAGE;
		}
	}

	/// <summary>
	/// Only acts while a page is fully showing. It pops the last history name, or goes Home when
	/// history is empty and the current page is not Home.
	/// </summary>
	public void GoBack(string bnum)
	{
		if (CustomBackAction != null) {
			CustomBackAction();
		} else {
			if (seq == MENU_SEQ.SHOWING_PAGE) {
				if (history.Count > 0) {
					string bscr = history[history.Count - 1];
					history.RemoveAt(history.Count - 1);
					LoadScreen(bscr);
					isBackPage = true;
				} else {
					if (loadedScreen.Equals("ScreenHome") == false) {
						LoadScreen("ScreenHome");
					}
				}
			}
		}
	}

	/// <summary>
	/// Base layout is 3:2. At 4:3 the ratio is 1.5 / 1.333 = 1.125, so the ortho size grows (320 to
	/// 360) and there is no margin. At 16:9 it is 0.84: the ortho size stays and the half width 320
	/// * 1.778 = 569 gives MarginAdd 89, since 480 is the half width at 3:2 with size 320.
	/// </summary>
	void adjustGUICam()
	{
		Rect rect = new Rect(0, 0, guicamera.pixelWidth, guicamera.pixelHeight);
		float aspectRealistic = rect.width / rect.height;
		float aspectBase = 3f / 2f; //横 : 縦
		float aspectHensa = aspectBase / aspectRealistic;
		if (aspectHensa >= 1f) {
			guicamera.orthographicSize *= aspectHensa;
			MarginAdd = 0f;
		} else {
			float xsize = guicamera.orthographicSize * aspectRealistic;
			MarginAdd = xsize - 480f;
		}
		HalfYSize = guicamera.orthographicSize;
	}

	/// <summary>
	/// Only one tutorial at a time; a mini tutorial is closed first. Closing unlocks the camera
	/// that StartLoadMenu locked.
	/// </summary>
	public void OpenTutorial()
	{
		if (tutorialControl != null) { // Stop making multiple tutorial pop-ups.
			return;
		}
		if (inst.miniTutorialControl != null) {
			inst.miniTutorialControl.Close(string.Empty);
		}
		GameObject ggg = Instantiate(Resources.Load("gui/popup/DLGTutorial")) as GameObject;
		if (ggg != null) {
			isShowingDialog = true;
			ggg.transform.parent = transform;
			tutorialControl = ggg.GetComponent<DLGTutorial>();
			tutorialControl.OnClose = (d) => {
				isShowingDialog = false;
				tutorialControl = null;
				RTSCam4.instance.locked = false;
			};
		}
	}

	public CommonPopup miniTutorialControl;
	public DLGTutorial tutorialControl;
	public DLGLoginBonus loginBonus;
	public DLGWeeklyStart weeklyOpen;
	public DLGRateUs rateusdlg;

	/// <summary>
	/// Remembers whether the camera was running, disables it while the dialog is open so touches
	/// don't move it, and restores it on close; the other Open* dialog methods use the same
	/// pattern.
	/// </summary>
	public void OpenMPHistory(string v)
	{
		if (isShowingDialog){
			return;
		}

		GameObject ggg = Instantiate(Resources.Load("gui/popup/DLGMultiPlayerHistory")) as GameObject;
		bool resetCam = RTSCam4.instance.enabled;
		if (ggg != null) {
			isShowingDialog = true;
			RTSCam4.instance.enabled = false;
			ggg.transform.parent = transform;
			DLGMultiPlayerHistory dialog = ggg.GetComponent<DLGMultiPlayerHistory>();
			dialog.isFromMenu = true;
			dialog.OnClose = (d) => {
				isShowingDialog = false;
				RTSCam4.instance.enabled = resetCam;
			};
		}
	}

	public void OpenLeader(string v)
	{
		if (isShowingDialog){
			return;
		}

		GameObject ggg = Instantiate(Resources.Load("gui/popup/DLGLeaderboard")) as GameObject;
		bool resetCam = RTSCam4.instance.enabled;
		if (ggg != null) {
			isShowingDialog = true;
			RTSCam4.instance.enabled = false;
			ggg.transform.parent = transform;
			DLGLeaderboard dialog = ggg.GetComponent<DLGLeaderboard>();
			dialog.OnClose = (d) => {
				isShowingDialog = false;
				RTSCam4.instance.enabled = resetCam;
			};
		}
	}

	public void OpenAnnounce(string v)
	{
		if (isShowingDialog){
			return;
		}

		GameObject ggg = Instantiate(Resources.Load("gui/popup/DLGAnnounceList")) as GameObject;
		bool resetCam = RTSCam4.instance.enabled;
		if (ggg != null) {
			isShowingDialog = true;
			RTSCam4.instance.enabled = false;
			ggg.transform.parent = transform;
			DLGAnnounceList dialog = ggg.GetComponent<DLGAnnounceList>();
			dialog.OnClose = (d) => {
				isShowingDialog = false;
				RTSCam4.instance.enabled = resetCam;
			};
		}
	}

	public void OpenPresents(string v)
	{
		if (isShowingDialog){
			return;
		}

		GameObject ggg = Instantiate(Resources.Load("gui/popup/DLGPresents")) as GameObject;
		bool resetCam = RTSCam4.instance.enabled;
		if (ggg != null) {
			isShowingDialog = true;
			RTSCam4.instance.enabled = false;
			ggg.transform.parent = transform;
			DLGPresents dialog = ggg.GetComponent<DLGPresents>();
			dialog.OnClose = (d) => {
				isShowingDialog = false;
				RTSCam4.instance.enabled = resetCam;
			};
		}
	}
	/// <summary>
	/// Popup chain, in order: login bonus, then weekly ranking, then rate us, then push token registration. It runs only
	/// after tutorial step 6 and when no tutorial is open. An outcome value of "0" means show the
	/// popup.
	/// </summary>
	public void CheckDaily()
	{
		if (DataManager.inst.tutorial_step < 6) { return; }
		if (tutorialControl != null){ return; }
		if (DataManager.inst.outcomeDic.ContainsKey("daily")) {
			if (DataManager.inst.outcomeDic["daily"].Equals("0")) {
				// A non-null loginBonus means the popup is already open, so no duplicate is made;
				// the chain goes on to CheckWeekly when it closes. A missing "daily" key ends the
				// chain here.
				if (loginBonus == null) {
					GameObject ggg = Instantiate(Resources.Load("gui/popup/DLGLoginBonus")) as GameObject;
					loginBonus = ggg.GetComponent<DLGLoginBonus>();
					if (loginBonus != null) {
						loginBonus.OnClose = (w) => {
							loginBonus = null;
							// The PlayerPrefs flag makes this native call happen only while the
							// flag is still 0, so it runs once.
							if (DataManager.inst.t_promo == 2 &&
							    PlayerPrefs.GetInt("MAD_TUTORIAL_END", 0) == 0) {
								PlayerPrefs.SetInt("MAD_TUTORIAL_END", 1);
								NativeAPI.MadInstall(DataControl.MAD_TUTORIAL, SystemInfo.deviceUniqueIdentifier);
							}
							CheckWeekly();
						};
					}
				}
			} else {
				CheckWeekly();
			}
		}
	}

	/// <summary>
	/// Second link of the chain; a missing "ranking" key stops it before rate-us.
	/// </summary>
	public void CheckWeekly()
	{
		if (DataManager.inst.tutorial_step < 6) { return; }
		if (tutorialControl != null){ return; }
		if (DataManager.inst.outcomeDic.ContainsKey("ranking")) {
			if (DataManager.inst.outcomeDic["ranking"].Equals("0")) {
				if (weeklyOpen == null) {
					GameObject ggg = Instantiate(Resources.Load("gui/popup/DLGWeeklyStart")) as GameObject;
					weeklyOpen = ggg.GetComponent<DLGWeeklyStart>();
					if (weeklyOpen != null) {
						weeklyOpen.zPosition = -1500f;
						weeklyOpen.OnClose = (w) => {
							weeklyOpen = null;
							CheckRateUs();
						};
					}
				}
			} else {
				CheckRateUs();
			}
		}
	}

	/// <summary>
	/// Third link; the rate-us popup is skipped in review mode, and a missing key stops the chain
	/// before the token send.
	/// </summary>
	public void CheckRateUs()
	{
		if (DataManager.inst.tutorial_step < 6) {
			return;
		}
		if (tutorialControl != null) {
			return;
		}
		string appver = NativeAPI.GetBundleVersionName();
		if (DataManager.inst.outcomeDic.ContainsKey("rateus")) {
			if (DataManager.inst.outcomeDic["rateus"].Equals("0") && !DataManager.inst.inReview) {
				GameObject ggg = Instantiate(Resources.Load("gui/popup/DLGRateUs")) as GameObject;
				rateusdlg = ggg.GetComponent<DLGRateUs>();
				if (rateusdlg != null) {
					rateusdlg.zPosition = -1500f;
					rateusdlg.OnClose = (w) => {
						rateusdlg = null;
						SendDeviceToken();
					};
				}
			} else {
				SendDeviceToken();
			}
		}
	}

	string load_level_name;
	public Action doOnPageLoad;

	/// <summary>
	/// Besides the usual camera handling, it stores the dialog in keijiban.dialog so LOAD_PAGE can
	/// close it when a background screen opens.
	/// </summary>
	public void OpenKeijiban(string v)
	{
		if (isShowingDialog){
			return;
		}

		GameObject ggg = Instantiate(Resources.Load("gui/popup/DLGKeijiban")) as GameObject;
		bool resetCam = RTSCam4.instance.enabled;
		if (ggg != null) {
			isShowingDialog = true;
			RTSCam4.instance.enabled = false;
			ggg.transform.parent = transform;
			DLGKeijiban dialog = ggg.GetComponent<DLGKeijiban>();
			keijiban.dialog = dialog;
			dialog.OnClose = (d) => {
				isShowingDialog = false;
				RTSCam4.instance.enabled = resetCam;
				keijiban.dialog = null;
			};
		}
	}

	public Action<string> OnChageTab;

	/// <summary>
	/// OnChageTab is told first about every action, even unknown ones. Tabs t1 to t7 load screens,
	/// t8 opens an external community page chosen by language, review mode and platform, and t9
	/// starts a war data refresh. Only "TopStart" returns true.
	/// </summary>
	public bool GUIAction(string property)
	{
		if (OnChageTab != null) {
			OnChageTab(property);
		}
		switch (property) {
		case "t1":
			LoadScreen("ScreenHome");
			break;
		case "t2":
			LoadScreen("ScreenMap");
			break;
		case "t3":
			LoadScreen("ScreenMonster");
			break;
		case "t4":
			LoadScreen("ScreenGacha");
			break;
		case "t5":
			ShopTypeId = 0;
			LoadScreen("ScreenShopCrystal");
			break;
		case "t6":
			LoadScreen("ScreenGuild");
			break;
		case "t7":
			LoadScreen("ScreenOther");
			break;
		case "t8":
			if (LocalStrings.LANG == 0) {
				NativeAPI.OpenLobiCommunity("legend_of_war");
			} else if (DataManager.inst.inReview){
				Application.OpenURL("https://social.example/game_account");
			} else if (Application.platform == RuntimePlatform.Android) {
				Application.OpenURL("https://community.example/android/chats");
			} else {
				Application.OpenURL("https://community.example/android/chats");
			}
			break;
		case "t9":
			RefreshWarData();
			break;
		case "TopStart":
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same full data request as RefreshUserData, but with no deep link; the reply goes to
	/// cbRefreshWarOK.
	/// </summary>
	void RefreshWarData()
	{
		if (isRequesting) {
			return;
		}
		memberRequestParam param = new memberRequestParam();
		
		DataRequest req = new DataRequest(DataRequest.REQUEST_NAME.ALL_DATA);
		req.SetParam(param);
		req.reqMode = REQUEST_MODE.FORM;
		req.dataObject = DataMaster.instance.allDataReciever;
		isRequesting = true;
		DataControl.inst.StartRequest(req, gameObject, "cbRefreshWarOK", null, null, true);
	}

	/// <summary>
	/// For a guild member (guild_id &gt; 0): any war with status 1 opens the war screen, grank 2 or
	/// higher opens the start-war screen, and lower ranks get a message. A user without a guild
	/// gets a different message.
	/// </summary>
	void cbRefreshWarOK()
	{
		isRequesting = false;
		if (DataMaster.instance.userData.guildData.guild_id > 0) {
			bool hasWar = false;
			if (DataMaster.instance.userData.guildData.wars != null &&
			    DataMaster.instance.userData.guildData.wars.Count > 0) {
				for(int i=0; i<DataMaster.instance.userData.guildData.wars.Count; i++) {
					if (DataMaster.instance.userData.guildData.wars[i].status == 1) {
						hasWar = true;
						break;
					}
				}
			}
			if (hasWar) {
				inst.WarHistoryStageId = -1;
				LoadScreen("ScreenGuildWar");
			} else if (DataMaster.instance.userData.guildData.grank >= 2) {
				LoadScreen("ScreenStartWar");
			} else {
				GameObject ggg = Instantiate(Resources.Load("gui/popup/DLGConfirm")) as GameObject;
				if (ggg != null) {
					ggg.transform.parent = transform;
					CommonPopup cp = ggg.GetComponent<CommonPopup>();
					if (cp != null) {
						cp.zPosition = -1900f;
						cp.OnClose += (x) => {	
						};
						cp.SetMessage(LocalStrings.getText("GUILD_WAR_ASK_LEADER"));
					}
				}
			}
		} else {
			GameObject ggg = Instantiate(Resources.Load("gui/popup/DLGConfirm")) as GameObject;
			if (ggg != null) {
				ggg.transform.parent = transform;
				CommonPopup cp = ggg.GetComponent<CommonPopup>();
				if (cp != null) {
					cp.zPosition = -1900f;
					cp.OnClose += (x) => {	
					};
					cp.SetMessage(LocalStrings.getText("GUILD_CANT_WAR"));
				}
			}
		}
	}

	/// <summary>
	/// Last applied background index; -1 forces the first SetBgImage call to apply.
	/// </summary>
	int curbgix = -1;

	/// <summary>
	/// Index 1 selects the map thumbnail; every other index selects the menu back image. An
	/// unchanged index does nothing.
	/// </summary>
	void SetBgImage(int ix)
	{
		if (ix != curbgix) {
			for (int i = 0; i < monbg.Length; i++) {
				if (ix == 1) {
					monbgMat[i].mainTexture = Resources.Load("images/map/map_thumb") as Texture;
				} else {
					monbgMat[i].mainTexture = Resources.Load("images/map/menuback") as Texture;
				}
				monbg[i].GetComponent<Renderer>().material = monbgMat[i];
			}
			curbgix = ix;
		}
	}

	void ScrollAndCycleBg()
	{
	}

	profileDataObject profileData;

	public void OpenMyProfile()
	{
		OpenProfile(int.Parse(DataManager.inst.memberId));
	}

	/// <summary>
	/// The reply fills profileData and goes to GotProfileOK or GotProfileNG, both of which clear
	/// isRequesting.
	/// </summary>
	public void OpenProfile(int member_id)
	{
		if (isRequesting){
			return;
		}
		profileRequestParam param = new profileRequestParam();

		param.id = member_id;

		profileData = new profileDataObject();
		DataRequest req = new DataRequest(DataRequest.REQUEST_NAME.MEMBER_PROFILE);
		req.SetParam(param);
		req.dataObject = profileData;
		DataControl.inst.StartRequest(req, gameObject, "GotProfileOK", "GotProfileNG", null, true);
		isRequesting = true;
	}

	float topAnimTotal = 0f;
	float topAnimTime = 0f;
	int topAnimDir = 0;

	/// <summary>
	/// Starts a slide over tim seconds, played by ProcTopMenuAnimation; true slides the bars in,
	/// false slides them out.
	/// </summary>
	public void ShowTopMenuItems(bool isShow, float tim)
	{
		topAnimTotal = tim;
		topAnimTime = 0f;
		topAnimDir = isShow ? 1 : -1;
	}

	/// <summary>
	/// Passes the replay ids through static fields, then closes the menu with the shutters and
	/// loads the "replay" scene.
	/// </summary>
	public void WatchReplay (int gtype, int gamid)
	{
		ReplayMain.GameType = gtype;
		ReplayMain.GameID = gamid;
		LoadLevel("replay");
	}

	public void ShareReplay (int gtype, int gamid)
	{
		isShowingDialog = true;
		GameObject ggg = Instantiate(Resources.Load("gui/popup/DLGPostReplay")) as GameObject;
		DLGPostReplay cp = ggg.GetComponent<DLGPostReplay>();
		if (cp != null) {
			cp.GameID = gamid;
			cp.GameType = gtype;
			cp.zPosition = -1500f;
			cp.OnClose = (d) => {
				isShowingDialog = false;
				tutorialControl = null;
			};
		}
	}

	/// <summary>
	/// ratio runs from 0 to 1 and is flipped when hiding. The hidden offsets are header 150 up,
	/// footer 200 down and left menu 150 left, e.g. tim 0.5 at 0.25 s puts the header 75 above its
	/// rest. The animation stops on the frame after the time passes the total.
	/// </summary>
	public void ProcTopMenuAnimation()
	{
		if (topAnimDir != 0) {
			float ratio  = Mathf.Clamp01(topAnimTime / topAnimTotal);
			if (topAnimDir == -1) {
				ratio = 1f - ratio;
			}

			Header.transform.localPosition = Vector3.Lerp(HeaderV + Vector3.up * 150f, HeaderV, ratio);
			Footer.transform.localPosition = Vector3.Lerp(FooterV - Vector3.up * 200f, FooterV, ratio);
			LeftMenu.transform.localPosition = Vector3.Lerp(LeftMenuV - Vector3.right * 150f, LeftMenuV, ratio);
			if (topAnimTime > topAnimTotal) {
				topAnimDir = 0;
			}
		}
		topAnimTime += dt;
	}

	public void GotProfileNG()
	{
		isRequesting = false;
	}

	/// <summary>
	/// Nothing opens unless member_id &gt; 0. Another member of the user's own guild gets a dialog
	/// with guild ranks and, on the guild screen, a member list refresh on change. Anyone else gets
	/// a view-only dialog whose fifth flag is true only for another user while the viewer is in a
	/// guild with grank 2 or higher; pid is 0 for the user's own profile.
	/// </summary>
	public void GotProfileOK()
	{
		isRequesting = false;
		if (profileData != null && profileData.member_id > 0) {
			GameObject ggg = Instantiate(Resources.Load("gui/popup/DLGProfile")) as GameObject;
			DLGProfile dialog = ggg.GetComponent<DLGProfile>();
			if (dialog != null) {
				dialog.SetData(profileData);
				if (profileData.member_id != int.Parse(DataManager.inst.memberId)
				    && DataMaster.instance.userData.guildData.guild_id == profileData.guild_id
				    && DataMaster.instance.userData.guildData.guild_id > 0) {
					dialog.SetKanri(true,
					                DataMaster.instance.userData.guildData.grank,
					                profileData.guild_role,
					                profileData.member_id, false, 0);
					var guildScreen = curScreen as UIScreenGuild;
					if (guildScreen != null && guildScreen.guildDetailWin != null) {
						dialog.OnChangeProfile += () => {
							guildScreen.guildDetailWin.GetMembers();
						};
					}
				} else {
					int pid = profileData.member_id;
					if (pid == int.Parse(DataManager.inst.memberId)) {
						pid = 0;
					}
					dialog.SetKanri(false, 0, 0, 0,
					                profileData.member_id != int.Parse(DataManager.inst.memberId)
					                && DataMaster.instance.userData.guildData.guild_id > 0
					                && DataMaster.instance.userData.guildData.grank >= 2,
					                pid
					);
				}
			}
		}
	}

	protected override bool TouchDownGUI(Ray guiray, int index, Vector2 pos)
	{
		if (base.TouchDownGUI(guiray, index, pos)) {
			return true;
		}
		return false;
	}

	protected override void ChargingGUI(ChargedInfo cInfo, int state, float time, float dragdist)
	{
		base.ChargingGUI(cInfo, state, time, dragdist);
	}

	protected override void OnDraggingStart(DragInfo dragInfo)
	{
		base.OnDraggingStart(dragInfo);
	}

	protected override void OnDragging(DragInfo dragInfo)
	{
		base.OnDragging(dragInfo);
	}
	/// <summary>
	/// Only a single tap the GUI did not handle, on the home screen, with the camera running and no
	/// pinch, reaches the raycast. A hit selects that block; a miss clears any selection.
	/// </summary>
	protected override bool TouchUpGUI(int index, Vector2 pos, TapType ty)
	{
		bool hit = base.TouchUpGUI(index, pos, ty);
		if (hit) {
			return hit;
		}
		if (ty != TapType.SINGLE) {
			return hit;
		}

		UIScreenHome home = curScreen as UIScreenHome;
		if (home == null)
			return hit;

		if (RTSCam4.instance.enabled == false)
			return hit;

		if (isPinching)
			return hit;


		Ray ray = RTSCam4.instance.GetComponent<Camera>().ScreenPointToRay(pos);
		RaycastHit h;
		if (Physics.Raycast(ray, out h, Mathf.Infinity, MASK_KUNIGRID)) {
			home.SelectBlock(h.collider.gameObject);
		} else {
			if (home.selBlock != null) {
				home.ClearSelect();
			}
		}
		return hit;
	}

	/// <summary>
	/// Clears the static instance, then unloads unused assets and destroys every Texture2D,
	/// GameObject and Material it can find.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (isDraggable) {
			DisableDrag();
		}
		if (VBaker != null) {
			VBaker.DestroyMesh();
			ShBaker.DestroyMesh();
		}
		inst = null;

		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		Texture2D[] texarray = FindObjectsOfType<Texture2D>();
		foreach (Texture2D objt in texarray) {
			Destroy(objt);
		}

		GameObject[] goarray = FindObjectsOfType<GameObject>();
		foreach (GameObject obj in goarray) {
			Destroy(obj);
		}

		Material[] matarray = FindObjectsOfType<Material>();
		foreach (Material mat in matarray) {
			Destroy(mat);
		}
	}

	/// <summary>
	/// Records that drag is on so OnDestroy knows to call DisableDrag.
	/// </summary>
	public override void EnableDrag()
	{
		base.EnableDrag();
		isDraggable = true;
	}

	protected override void OnPinch(PinchInfo PI)
	{
		base.OnPinch(PI);
		if (RTSCam4.instance != null) {
			RTSCam4.instance.OnPinching(PI);
		}
	}

	/// <summary>
	/// Static, so it stays set across scene reloads and the token is sent at most once while the
	/// app runs.
	/// </summary>
	static bool tokenSent = false;
	float sendTokenDelay = 1f;

	private void SendDeviceToken()
	{
		if (tokenSent) {
			return;
		}
		// On the iPhone player the request is sent even with an empty token; on other platforms
		// only when a token is present. This is the last link of the CheckDaily chain.
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
		    (DataManager.setDeviceToken != null && DataManager.setDeviceToken.Length > 0)) {
			pushIdRequestParam param = new pushIdRequestParam();
			param.uuid = DataManager.inst.myUUIDStr;
			param.device = DataManager.setDeviceToken;
			Debug.Log("TokenReceived");
			tokenSent = true;

			DataRequest req = new DataRequest(DataRequest.REQUEST_NAME.GET_PUSHID_SEND);
			req.SetParam(param);
			req.reqMode = REQUEST_MODE.FORM;
			pushSendDataObject set = new pushSendDataObject();
			req.dataObject = set;
			DataControl.inst.StartRequest( req, gameObject, "cbSendPushIdOK", null, null, true);
		}
	}

	void cbSendPushIdOK(string v)
	{
		Debug.Log("push token OK");
	}
}
