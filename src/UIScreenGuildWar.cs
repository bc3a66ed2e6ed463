/*
 * Shows one guild war as a scrolling list with one row per stage, and each row shows both guilds'
 * castles, stars and in-progress markers. Init picks the war from the user's guild data, and
 * LoadWarData requests its details. OnGetWarData then builds the rows and keeps them in warList.
 * While the war is running, Proc starts quiet refreshes through RefreshWarData, and
 * OnRefreshWarData updates those same rows by index, so the stage count must stay the same between
 * responses. SetWarStatus sets warstatus from the seconds remaining, and Proc uses it to choose
 * between a countdown and periodic refreshes. Tapping a castle opens a stage detail dialog, which
 * can lead to party selection.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Timers;
public class UIScreenGuildWar : UIScreen {
	public xUIScroll vsscroll;
	
	public guildWarObject wardata;

	public shadowText remain_time;

	/// <summary>
	/// Seconds in one day (86400). With fewer seconds left than this the war counts as running, and
	/// with more it is still in preparation.
	/// </summary>
	float oneday = 1 * 24 * 60 * 60;

	/// <summary>
	/// Stays -1 until SetWarStatus runs, then 0 while preparing, 1 while running and 2 when over.
	/// </summary>
	int warstatus = -1;
	public shadowText war_status;

	public GameObject guild_icon_a;
	public shadowText guild_name_a;
	public xUIGauge guild_gauge_a;
	public shadowText guild_stars_a;
	public shadowText guild_attacks_a;


	public GameObject guild_icon_b;
	public shadowText guild_name_b;
	public xUIGauge guild_gauge_b;
	public shadowText guild_stars_b;
	public shadowText guild_attacks_b;

	/// <summary>
	/// Two attacks per member, minus this member's attacks found on the opponent's stages, never
	/// below 0, and forced to 0 when the war is over or the member holds no stage.
	/// </summary>
	int remainingAttacks = 0;

	public shadowText myattacks;

	/// <summary>
	/// Set when a request starts and cleared in its callback, so a load or refresh is never issued
	/// while another is outstanding.
	/// </summary>
	bool isRequesting = false;
	bool isDialogOpen = false;
	/// <summary>
	/// Filled by the quiet refresh, then promoted to DataMaster.instance.warDetail once the rows
	/// are updated.
	/// </summary>
	warDetailDataObject refreshWar = null;

	/// <summary>
	/// Proc does nothing until OnGetWarData has built the rows.
	/// </summary>
	bool loadInit = false;

	/// <summary>
	/// Seconds left, taken from the server response and counted down locally only during
	/// preparation.
	/// </summary>
	float remain_timecount = 0f;
	/// <summary>
	/// Time until the remaining-time text is redrawn: 1 second the first time, then every 0.5
	/// seconds.
	/// </summary>
	float delay = 1f;

	float moveDelay = 10f;
	/// <summary>
	/// Delay before the first refresh once the war is running (5 seconds); after each refresh Proc
	/// resets it to 2 seconds.
	/// </summary>
	float refreshTimeout = 5f;

	/// <summary>
	/// Row objects in stage order; OnRefreshWarData reads warList[i] for stage i.
	/// </summary>
	List<GameObject> warList = new List<GameObject>();

    public override string GetTitleName()
    {
        return LocalStrings.getText("GUILDWARTITLE");
    }
	
	public override void Init() {
		
		name = LocalStrings.getText("GUILDWARTITLE");

		base.Init();

		// First looks for the war matching MenuMain.inst.WarHistoryStageId. If none matches, it
		// takes the first war whose status is below 2 and stores that war's start stamp in
		// PlayerPrefs.
		if (DataMaster.instance.userData.guildData.wars!=null 
		    && DataMaster.instance.userData.guildData.wars.Count>0) 
		{
			for (int i=0;i<DataMaster.instance.userData.guildData.wars.Count;i++) {
				if (MenuMain.inst.WarHistoryStageId==DataMaster.instance.userData.guildData.wars[i].guild_war_id) {
					wardata = DataMaster.instance.userData.guildData.wars[i];
					break;
				}
			}

			if (wardata==null) {
				for (int i=0;i<DataMaster.instance.userData.guildData.wars.Count;i++) {

					if (DataMaster.instance.userData.guildData.wars[i].status<2) {

						wardata = DataMaster.instance.userData.guildData.wars[i];
						PlayerPrefs.SetInt("GUILD_WAR_OPEN_STAMP", wardata.startstamp);
						break;
					}
				}
			}
		}


		// With no war found, the screen goes back home and no request is made.
		if (wardata==null) {
			main.LoadScreen("ScreenHome");
			return;
		}

		LoadWarData();
	}

	/// <summary>
	/// Replaces DataMaster.instance.warDetail with an empty object that the request fills.
	/// DataControl then calls OnGetWarData on this object by method name, so renaming that method
	/// breaks the callback.
	/// </summary>
	void LoadWarData() {
		if (isRequesting) return;
		isRequesting = true;

		warDetailRequestParam param = new warDetailRequestParam();
		param.guild_war_id = wardata.guild_war_id;
		
		DataMaster.instance.warDetail = new warDetailDataObject();
		DataRequest request = new DataRequest(DataRequest.REQUEST_NAME.GET_WAR_INFO);
		request.SetParam(param);
		request.dataObject = DataMaster.instance.warDetail;
		
		DataControl.inst.StartRequest(request, this.gameObject, "OnGetWarData");
	}


	/// <summary>
	/// Quiet request into a separate object, so warDetail stays usable by tap handlers and GoStage
	/// until the response arrives.
	/// </summary>
	void RefreshWarData() {

		if (isRequesting) return;
		isRequesting = true;
		
		refreshWar = new warDetailDataObject();
		warDetailRequestParam param = new warDetailRequestParam();
		param.guild_war_id = wardata.guild_war_id;
		
		DataRequest request = new DataRequest(DataRequest.REQUEST_NAME.GET_WAR_INFO);
		request.isQuiet = true;
		request.SetParam(param);
		request.dataObject = refreshWar;
		
		DataControl.inst.StartRequest(request, this.gameObject, "OnRefreshWarData");
	}



	void OnGetWarData() {

		isRequesting = false;
		guildDataObject guA;
		guildDataObject guB;

		userStageDataObjectArea stA;
		userStageDataObjectArea stB;
		// The stage count comes from guild_stages_a, and both stage lists are indexed up to it, so
		// both sides must have the same number of stages.
		int sCount = DataMaster.instance.warDetail.guild_stages_a.stages.Count;

		// Orients the data so the user's guild is always side A and the opponent is side B,
		// whichever slot the server put it in.
		if (DataMaster.instance.warDetail.guild_a.guild_id == DataMaster.instance.userData.guildData.guild_id) {
			guA = DataMaster.instance.warDetail.guild_a;
			guB = DataMaster.instance.warDetail.guild_b;
			stA = DataMaster.instance.warDetail.guild_stages_a;
			stB = DataMaster.instance.warDetail.guild_stages_b;
		}else {
			guA = DataMaster.instance.warDetail.guild_b;
			guB = DataMaster.instance.warDetail.guild_a;
			stA = DataMaster.instance.warDetail.guild_stages_b;
			stB = DataMaster.instance.warDetail.guild_stages_a;
		}



		guild_name_a.SetText(guA.gname);
		// Copying the shared material keeps the texture change on this renderer only, instead of
		// on every object sharing that material.
		Material mot = new Material(guild_icon_a.GetComponent<Renderer>().sharedMaterial);
		mot.mainTexture = DownloadManager.LoadTexture("images/guild/guild_"+guA.gsymbol, 1, false);
		guild_icon_a.GetComponent<Renderer>().material = mot;

		guild_name_b.SetText(guB.gname);
		Material mob = new Material(guild_icon_b.GetComponent<Renderer>().sharedMaterial);
		mob.mainTexture = DownloadManager.LoadTexture("images/guild/guild_"+guB.gsymbol, 1, false);
		guild_icon_b.GetComponent<Renderer>().material = mob;


		SetWarStatus();

		vsscroll.ClearCanvasData();
		
		float ypos = -80;
		GameObject objBG = Resources.Load("prefabs/util/war_list_base") as GameObject;
		

		// Each stage is worth 5 stars and 2 attacks, so 10 stages give a 50-star gauge and a
		// maximum of 20 attacks.
		int allStars = sCount * 5;
		int maxAttacks = sCount * 2;

		int attacks_a = 0;
		int attacks_b = 0;

		int stars_a = 0;
		int stars_b = 0;


		int myAttacks = 0;
		// Attacks by this member are found as history entries on the opponent's stages whose
		// attack_member_id equals the logged-in member id.
		for (int i=0;i<sCount;i++) {
			if (stB.stages[i].history !=null && stB.stages[i].history.Count>0) {
				for (int ii=0;ii<stB.stages[i].history.Count;ii++) {
					if (stB.stages[i].history[ii].attack_member_id == int.Parse(DataManager.inst.memberId)) {
						myAttacks++;
					}
				}
			}
		}
		

		
		int mID = int.Parse(DataManager.inst.memberId);
		bool bNotParticipatted = true;
		// A member takes part only if they own one of their guild's stages.
		for (int i=0;i<sCount;i++) {
			if (stA.stages[i].member_id == mID) {
				bNotParticipatted = false;
			}
		}

		// For example, 1 attack leaves 1 remaining, and 3 attacks give -1, which is clamped to 0.
		remainingAttacks = 2-myAttacks;
		if (remainingAttacks<0) remainingAttacks = 0;

	
		if (warstatus>1 || bNotParticipatted) {
			remainingAttacks = 0;
			myattacks.gameObject.SetActive(false);
		}else {
			myattacks.SetText(LocalStrings.getText("warmyattacksremain") + remainingAttacks.ToString());
		}

		for (int i=0;i<sCount;i++) {
			int idx = i+1;
			GameObject bg = Instantiate(objBG);
			Transform nameA = bg.transform.Find("castle_a/name");
			Transform arrowA = bg.transform.Find("castle_a/inprogress");
			Transform[] starsA = new Transform[5];
			for (int ii=0;ii<5;ii++) {
				starsA[ii] = bg.transform.Find("castle_a/stars/star"+(ii+1)).GetChild(0);
				// Lights the first N star children for a stage with N stars; for example, 3 stars
				// light star1 to star3.
				starsA[ii].gameObject.SetActive(ii<stA.stages[i].stars);
			}

			if (stA.stages[i].history !=null && stA.stages[i].history.Count>0) {
				// Only the first history entry's stars count toward the guild total, while every
				// history entry counts as one attack.
				stars_a += stA.stages[i].history[0].stars;

				for (int ii=0;ii<stA.stages[i].history.Count;ii++) {
					attacks_a++;
				}
			}

			arrowA.gameObject.SetActive (stA.stages[i].warstatus>0);
			// Attacking starts as possible only if the member has attacks left and the war is
			// running.
			bool bcanAttackStage = (remainingAttacks>0 && warstatus==1);

			Transform nameB = bg.transform.Find("castle_b/name");
			Transform arrowB = bg.transform.Find("castle_b/inprogress");
			Transform[] starsB = new Transform[5];
			for (int ii=0;ii<5;ii++) {
				starsB[ii] = bg.transform.Find("castle_b/stars/star"+(ii+1)).GetChild(0);
				starsB[ii].gameObject.SetActive(ii<stB.stages[i].stars);
			}

			if (stB.stages[i].history !=null && stB.stages[i].history.Count>0) {
				stars_b += stB.stages[i].history[0].stars;
				for (int ii=0;ii<stB.stages[i].history.Count;ii++) {
					// The member cannot attack a stage they have already attacked.
					if (stB.stages[i].history[ii].attack_member_id == int.Parse(DataManager.inst.memberId)) {
						bcanAttackStage = false;
					}
					attacks_b++;
				}
			}
			// The stage must also not be marked in progress (warstatus 0); the in-progress arrow
			// shows for any value above 0.
			if (bcanAttackStage) {
				bcanAttackStage = (stB.stages[i].warstatus==0);
			}

			arrowB.gameObject.SetActive (stB.stages[i].warstatus>0);

			nameA.GetComponent<shadowText>().SetText(idx+"."+stA.stages[i].name);

			nameB.GetComponent<shadowText>().SetText(idx+"."+stB.stages[i].name);

			bg.transform.parent = vsscroll.canvas.transform;
			// Rows are stacked 200 units apart from -80, so the first row sits at -80 and the
			// second at -280.
			bg.transform.localPosition = new Vector3(0, ypos, -5);

	
			Transform castleA = bg.transform.Find("castle_a");

			int castleNumberA = GetCastleNumber(DataMaster.instance.warDetail.GetStageByID(stA.stages[i].id));
		
			Material mA = new Material(castleA.gameObject.GetComponent<Renderer>().sharedMaterial);
			mA.mainTexture = DownloadManager.LoadTexture("images/war/warcastle_"+castleNumberA, 1, false);
			castleA.GetComponent<Renderer>().material = mA;

			xUIButton btn_a = castleA.GetComponent<xUIButton>();
			if (btn_a!=null) {
				// Per-iteration copies, so each tap handler keeps its own stage id and stars
				// rather than the last loop values.
				int curStars = stA.stages[i].stars;
				int warstageid = stA.stages[i].id;
				btn_a.doOnTap = (x) => {

					OpenWarStage(warstageid, curStars, idx, false);
				};
			}

			Transform castleB = bg.transform.Find("castle_b");
			int castleNumber = GetCastleNumber(DataMaster.instance.warDetail.GetStageByID(stB.stages[i].id));
			Material mB = new Material(castleB.gameObject.GetComponent<Renderer>().sharedMaterial);
			mB.mainTexture = DownloadManager.LoadTexture("images/war/warcastle_"+castleNumber, 1, false);
			castleB.GetComponent<Renderer>().material = mB;

			xUIButton btn_b = castleB.GetComponent<xUIButton>();
			if (btn_b!=null) {
				int warstageid = stB.stages[i].id;
				int curStars = stB.stages[i].stars;
				btn_b.doOnTap = (x) => {
					OpenWarStage(warstageid, curStars, idx, bcanAttackStage);
				};
			}			

			warList.Add(bg);
			ypos-=200;
		}

		loadInit = true;

		// Called once after all rows exist, so the scroll extent covers the whole list.
		vsscroll.Calc();


		// The user's header (A) shows attacks and stars counted from the opponent's stages, which
		// are what the user's guild earned; header B shows the reverse.
		guild_attacks_a.SetText(attacks_b+"/"+maxAttacks);
		guild_stars_a.SetText(stars_b.ToString());
		guild_gauge_a.Init(allStars);
		guild_gauge_a.InitValue(stars_b);

	
		guild_attacks_b.SetText(attacks_a+"/"+maxAttacks);
		guild_stars_b.SetText(stars_a.ToString());
		guild_gauge_b.Init(allStars);
		guild_gauge_b.InitValue(stars_a);

	}
	/// <summary>
	/// Art number 1 to 3 from the level of the stage's castle tower (tower_id 4): above 8 gives 3,
	/// 5 to 8 gives 2, and anything else or no castle tower gives 1. For example, level 6 gives 2.
	/// </summary>
	public static int GetCastleNumber(userStageDataObjectStage stageData) {
		
		int castleNo = 1;
		
		List<userStageDataObjectTower> towers = stageData.tower;
		for (int t=0;t<towers.Count;t++) {
			if (towers[t].tower_id == 4) { // castle
				if (towers[t].level>8) castleNo = 3;
				else if (towers[t].level>4) castleNo = 2;
			}
		}
		
		return castleNo;
	}

	/// <summary>
	/// Repeats the counting from OnGetWarData on the reused rows. It updates stars, in-progress
	/// markers, the attack counter and tap handlers, and names and castle textures stay from the
	/// first build.
	/// </summary>
	void OnRefreshWarData() {

		isRequesting = false;
		guildDataObject guA;
		guildDataObject guB;

		userStageDataObjectArea stA=null;
		userStageDataObjectArea stB=null;
		int sCount = refreshWar.guild_stages_a.stages.Count;

		// The side is decided from the previous warDetail, and warDetail is replaced only at the
		// end, so SetWarStatus below also reads the previous response's time.
		if (DataMaster.instance.warDetail.guild_a.guild_id == DataMaster.instance.userData.guildData.guild_id) {
			guA = refreshWar.guild_a;
			guB = refreshWar.guild_b;
			stA = refreshWar.guild_stages_a;
			stB = refreshWar.guild_stages_b;
		}else {
			guA = refreshWar.guild_b;
			guB = refreshWar.guild_a;
			stA = refreshWar.guild_stages_b;
			stB = refreshWar.guild_stages_a;
		}

		SetWarStatus();
		
		int allStars = sCount * 5;
		int maxAttacks = sCount * 2;
		
		int attacks_a = 0;
		int attacks_b = 0;
		
		int stars_a = 0;
		int stars_b = 0;
		
		int myAttacks = 0;
		
		for (int i=0;i<sCount;i++) {
			if (stB.stages[i].history !=null && stB.stages[i].history.Count>0) {
				for (int ii=0;ii<stB.stages[i].history.Count;ii++) {
					if (stB.stages[i].history[ii].attack_member_id == int.Parse(DataManager.inst.memberId)) {
						myAttacks++;
					}
				}
			}
		}
		
		remainingAttacks = 2-myAttacks;
		if (remainingAttacks<0) remainingAttacks = 0;
		
	
		int mID = int.Parse(DataManager.inst.memberId);
		bool bNotParticipatted = true;
		for (int i=0;i<sCount;i++) {
			if (stA.stages[i].member_id == mID) {
				bNotParticipatted = false;
			}
		}

		if (warstatus>1 || bNotParticipatted) {
			remainingAttacks = 0;
			myattacks.gameObject.SetActive(false);
		}else {
			myattacks.SetText(LocalStrings.getText("warmyattacksremain") + remainingAttacks.ToString());
		}
		
		for (int i=0;i<sCount;i++) {
			int idx = i+1;
			// Reuses the row built for this index, so a response with more stages than warList
			// would index past its end.
			GameObject bg = warList[i];
			
			Transform[] starsA = new Transform[5];
			Transform arrowA = bg.transform.Find("castle_a/inprogress");
			for (int ii=0;ii<5;ii++) {
				starsA[ii] = bg.transform.Find("castle_a/stars/star"+(ii+1)).GetChild(0);
				starsA[ii].gameObject.SetActive(ii<stA.stages[i].stars);
			}
			
			if (stA.stages[i].history !=null && stA.stages[i].history.Count>0) {
				stars_a += stA.stages[i].history[0].stars;
				for (int ii=0;ii<stA.stages[i].history.Count;ii++) {
					attacks_a++;
				}
			}


			Debug.Log ("leftStages.stages[u].warstatus " + stA.stages[i].warstatus);

			arrowA.gameObject.SetActive (stA.stages[i].warstatus>0);



			bool bcanAttackStage = (remainingAttacks>0 && warstatus==1);
			
			Transform arrowB = bg.transform.Find("castle_b/inprogress");
			Transform[] starsB = new Transform[5];
			for (int ii=0;ii<5;ii++) {
				starsB[ii] = bg.transform.Find("castle_b/stars/star"+(ii+1)).GetChild(0);
				starsB[ii].gameObject.SetActive(ii<stB.stages[i].stars);
			}
			
			if (stB.stages[i].history !=null && stB.stages[i].history.Count>0) {
				stars_b += stB.stages[i].history[0].stars;
				for (int ii=0;ii<stB.stages[i].history.Count;ii++) {
					if (stB.stages[i].history[ii].attack_member_id == int.Parse(DataManager.inst.memberId)) {
						bcanAttackStage = false;
					}
					attacks_b++;
				}
			}
			if (bcanAttackStage) {
				bcanAttackStage = (stB.stages[i].warstatus==0);
			}
			arrowB.gameObject.SetActive (stB.stages[i].warstatus>0);

			Debug.Log ("rightStages.stages[u].warstatus " + stB.stages[i].warstatus);

			Transform castleA = bg.transform.Find("castle_a");
			xUIButton btn_a = castleA.GetComponent<xUIButton>();
			if (btn_a!=null) {
				int curStars = stA.stages[i].stars;
				int warstageid = stA.stages[i].id;
				// Assigning with = replaces the earlier handler, so taps use the refreshed stars
				// and attack permission.
				btn_a.doOnTap = (x) => {
					
					OpenWarStage(warstageid, curStars, idx, false);
				};
			}		
			
			Transform castleB = bg.transform.Find("castle_b");
			xUIButton btn_b = castleB.GetComponent<xUIButton>();
			if (btn_b!=null) {
				int warstageid = stB.stages[i].id;
				int curStars = stB.stages[i].stars;
				btn_b.doOnTap = (x) => {
					OpenWarStage(warstageid, curStars, idx, bcanAttackStage);
				};
			}
			
		}

		// The refreshed data becomes current, so GoStage and the next side check use it.
		DataMaster.instance.warDetail = refreshWar;

	}

	/// <summary>
	/// Examples: 0 seconds or less gives 2 (over), 3600 gives 1 (running) and 90000 gives 0
	/// (preparing).
	/// </summary>
	void SetWarStatus() {
		remain_timecount = DataMaster.instance.warDetail.timeremain;
		remain_time.SetText(xUtil.GetTimeRemainString2(remain_timecount, true));

		if (remain_timecount<=0) {
			warstatus = 2;
			war_status.SetText(LocalStrings.getText("WAR_OVER"));

		}else if (remain_timecount<oneday) {
			warstatus = 1;
			war_status.SetText(LocalStrings.getText("WAR_STARTED"));

		}else {
			warstatus = 0;
			war_status.SetText(LocalStrings.getText("WAR_PREPARE"));
		}
	}


	void OpenWarStage(int warstageid, int stars, int num, bool canAttack) {

		GoStage(warstageid, stars, num, canAttack);
	}
	
	void GoStage(int warstageid, int stars, int num, bool canAttack) {

		// Looks the stage up in the current warDetail, which may have been replaced by a refresh
		// since the row was built.
		userStageDataObjectStage stageData = DataMaster.instance.warDetail.GetStageByID(warstageid);

		GameObject popup = (GameObject)(Instantiate(Resources.Load("gui/popup/DLGWarStageDetail")));
		if (popup!=null) {
			DLGWarStageDetail dlgConfirm = popup.GetComponent<DLGWarStageDetail>();
			dlgConfirm.SetWarDetail(stageData, stars, num, canAttack);
			if (dlgConfirm!=null) {
				dlgConfirm.zPosition = -1200;
				dlgConfirm.OnClose = (x)=>{
					// Close code 2 continues toward battle. If the stage already has stars, a
					// second confirmation (with a more negative zPosition) must also close with 2
					// before the war battle type and stage id are set and party selection loads.
					if (x==2) {
						
	
							
							if (stars>0) {
								GameObject popup2 = (GameObject)(Instantiate(Resources.Load("gui/popup/DLGConfirmDeny")));
								if (popup2!=null) {
									CommonPopup dlgConfirm2 = popup2.GetComponent<CommonPopup>();
									if (dlgConfirm2!=null) {
										dlgConfirm2.zPosition = -1500;
										dlgConfirm2.SetMessage(LocalStrings.getText("WAR_CONFIRM_ATTACKAGAIN"));
										dlgConfirm2.OnClose = (xx)=>{
											if (xx==2) {
												main.battle = BATTLE_TYPE.WAR;
												main.WarStageId = warstageid;
												main.LoadScreen("ScreenSelectParty");
											}
										};
									}
								}
								
							}else {
								main.battle = BATTLE_TYPE.WAR;
								main.WarStageId = warstageid;
								main.LoadScreen("ScreenSelectParty");
							}
						
					}
				};
			}
		}
	}
	
	
	
	
    public override void Proc() {
        base.Proc();

		// Nothing runs before the first load or while a history war is being viewed
		// (WarHistoryStageId not -1).
		if (!loadInit) return;

		if (MenuMain.inst.WarHistoryStageId != -1 ) return;

		delay-=Time.deltaTime;
		if (delay<0) {
			remain_time.SetText(xUtil.GetTimeRemainString2(remain_timecount, true));
			delay = 0.5f;
		}

		// During preparation the countdown is local, and once under one day the screen reloads
		// itself so Init and SetWarStatus rebuild it as running.
		if (warstatus == 0) {
			remain_timecount -= Time.deltaTime;
			if (remain_timecount < oneday) {
				main.LoadScreen("ScreenGuildWar");
			}
		}


		if (warstatus == 1) {

			// Refreshes pause while a dialog is open or a request is outstanding.
			if (!isDialogOpen && !isRequesting) {
				refreshTimeout-=Time.deltaTime;
				if (refreshTimeout<0) {
					RefreshWarData();
					refreshTimeout = 2;
				}
			}

		}



    }

	/// <summary>
	/// Refreshes stay paused until the history dialog's close callback runs.
	/// </summary>
	public void History() {
		isDialogOpen = true;
		OpenDialog("DLGGuildWarHistory", (s)=>{
			isDialogOpen= false;
		});
	}

	/// <summary>
	/// Parents the events popup under this screen, passes it the war id, and pauses refreshes until
	/// it closes.
	/// </summary>
	public void Events() {
		isDialogOpen = true;
		GameObject popup = (GameObject)(Instantiate(Resources.Load("gui/popup/DLGGuildWarEvents")));
		if (popup!=null) {
			popup.transform.parent = transform;
			DLGGuildWarEvents dlgConfirm = popup.GetComponent<DLGGuildWarEvents>();
			dlgConfirm.guild_war_id = wardata.guild_war_id;
			if (dlgConfirm!=null) {
				dlgConfirm.OnClose = (s)=>{
					isDialogOpen= false;
				};
			}
		}

	}
}
