/*
 * Shows a paged leaderboard popup with four tabs: all-time players, all-time guilds, weekly
 * players and weekly guilds. Each Show method changes which controls are visible, colours its tab
 * and calls a Get method. The Get method builds a GET_LEADERBOARD request with a list type and a
 * start offset, attaches a fresh leaderboardDataObject, and passes the name of the handler that
 * DataControl calls on this gameObject on success. That handler reads the matching list from
 * leaderboardData, clears the scroll canvas and stacks one row prefab per entry downward. The
 * isRequesting flag is set by the Get methods and cleared at the end of each handler, so it blocks
 * a second request while one is pending.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DLGLeaderboard : CommonPopup
{
	public xUIScroll	lbScroll;
	float showDelay;
	bool isRequesting;
	float oldScrollPos = 0;
	/// <summary>
	/// Replaced by a new object before every request and handed to the request as its dataObject;
	/// the success handlers read the reply from this same field.
	/// </summary>
	leaderboardDataObject leaderboardData;
	
	/// <summary>
	/// Start offsets are kept separately per list, so each tab returns to its own page: frompos for
	/// all-time players, gfrompos for all-time guilds, and gwfrompos and pwfrompos for the weekly
	/// lists.
	/// </summary>
	int frompos = 0;
	int gfrompos = 0;
	/// <summary>
	/// List type of the last request that started: 0 players, 1 guilds, 200 weekly players, 100
	/// weekly guilds. NextSet, PrevSet and ShowRewards branch on it.
	/// </summary>
	int lbtype;
	int gwfrompos = 0;
	int pwfrompos = 0;
	
	public GameObject nextButton;
	public GameObject prevButton;
	public GameObject rewardButton;
	public GameObject rewardInfo;
	public GameObject fromToBG;
	public shadowText setrange;
	public exSpriteBorder[] Tabs;

	/// <summary>
	/// Starts on the all-time player tab (tab 0) and sets the range label to "1 - 50" before the
	/// first reply arrives.
	/// </summary>
	public override void Init()
	{
		base.Init();

		GetLeaders();
		
		fromToBG.SetActive(true);
		rewardButton.SetActive(false);
		rewardInfo.SetActive(false);
		setrange.SetText((gfrompos + 1) + " - " + (gfrompos + 50));
		ColorTabs(0);
	}
	
	/// <summary>
	/// Requests the all-time guild page from gfrompos with list type 1. The handler
	/// LeaderboardGuildOK is passed by name as a string, so renaming it breaks the callback. While
	/// another request is pending it returns at once and leaves lbtype unchanged.
	/// </summary>
	void GetGuilds()
	{
		if(isRequesting) return ;
		
		isRequesting = true;
		
		
		lbtype = 1;
		leaderboardRequestParam p = new leaderboardRequestParam();
		p.fromp = gfrompos;
		p.lbtype = 1;

		DataRequest dr = new DataRequest(DataRequest.REQUEST_NAME.GET_LEADERBOARD);
		dr.SetParam(p);
		leaderboardData = new leaderboardDataObject();
		dr.dataObject = leaderboardData;
		
		DataControl.inst.StartRequest(dr, gameObject, "LeaderboardGuildOK", null, null);
	}
	
	/// <summary>
	/// Requests the all-time player page from frompos with list type 0, handled by LeaderboardOK.
	/// It returns early while another request is pending.
	/// </summary>
	void GetLeaders()
	{
		if(isRequesting) return ;
		
		isRequesting = true;
		
		lbtype = 0;
		leaderboardRequestParam p = new leaderboardRequestParam();
		p.fromp = frompos;
		p.lbtype = 0;

		DataRequest dr = new DataRequest(DataRequest.REQUEST_NAME.GET_LEADERBOARD);
		dr.SetParam(p);
		leaderboardData = new leaderboardDataObject();
		dr.dataObject = leaderboardData;
		
		DataControl.inst.StartRequest(dr, gameObject, "LeaderboardOK", null, null);
	}

	/// <summary>
	/// Pages forward 50 entries in the list last requested. It only acts for lbtype 0 or 1, so it
	/// does nothing on the weekly tabs. Example: frompos 50 becomes 100, and the reply is shown as
	/// ranks 101 - 150.
	/// </summary>
	public void NextSet()
	{
		if (lbtype == 0) {
			frompos += 50;
			GetLeaders ();
		} else if(lbtype == 1){
			gfrompos += 50;
			GetGuilds ();		
		}
	}
	
	/// <summary>
	/// Pages back 50 entries only when at least 50 lie behind the current offset, so an offset
	/// never drops below 0. With frompos 0, nothing changes and no request is sent.
	/// </summary>
	public void PrevSet()
	{
		if (lbtype == 0) {
			if (frompos >= 50) {
				frompos -= 50;			
				GetLeaders ();
			}
		} else {
			if (gfrompos >= 50) {
				gfrompos -= 50;			
				GetGuilds ();
			}
		}
	}
	
	/// <summary>
	/// Success handler for GetGuilds. For each guild it fills a guild_list_base row with position,
	/// name, member count over the reply's member_max, join rule, ring total and ginvmin. It then
	/// recalculates the scroll and the range label.
	/// </summary>
	void LeaderboardGuildOK()
	{
		List<guildDataObject> guild_list = leaderboardData.guildData;
		
		lbScroll.ClearCanvasData();
		
		GameObject pb = (GameObject)Resources.Load("prefabs/util/guild_list_base");
		
		// Rows are stacked 140 units apart starting at -85: row 0 at y -85, row 1 at -225, row 2
		// at -365.
		float sizeh = -85;
		for (int i=0; i < guild_list.Count; i++) {
			GameObject base_item = (GameObject)GameObject.Instantiate (pb);
			Transform namet = base_item.transform.Find ("name");
			Transform membert = base_item.transform.Find ("member");
			Transform icont = base_item.transform.Find ("icon");
			Transform invitet = base_item.transform.Find ("invite");
			Transform restrVt = base_item.transform.Find ("restr_V");
			Transform ringst = base_item.transform.Find ("ringbg/rings");
			xUIButton itembutton = base_item.GetComponent<xUIButton> ();

			// The position number is offset plus index plus one, so on the page with gfrompos 50
			// the first row reads "51." followed by the guild name.
			namet.GetComponent<shadowText> ().SetText ((1+gfrompos+i).ToString() + "." +guild_list [i].gname);
			membert.GetComponent<shadowText> ().SetText (guild_list [i].membercount + "/" + leaderboardData.member_max);
			// A ginvtype of 2 shows the open-join text; every other value shows the approval text.
			invitet.GetComponent<shadowText> ().SetText (guild_list [i].ginvtype == 2?LocalStrings.getText("ANYONE_CAN_JOIN"):LocalStrings.getText("APPROVAL_SYSTEM"));
			ringst.GetComponent<shadowText> ().SetText (guild_list [i].ringtotal.ToString ());
			restrVt.GetComponent<shadowText> ().SetText (guild_list [i].ginvmin.ToString ());
			
			//load resource
			Material icoem = new Material(icont.GetComponent<Renderer> ().sharedMaterial);
			// The symbol goes onto a per-row copy of the prefab's shared material, so setting this
			// guild's texture does not change every other row that shares it.
			Texture icoto = DownloadManager.LoadTexture ("images/guild/guild_" + guild_list [i].gsymbol, 1, false);
			icoem.mainTexture = icoto;
			icont.GetComponent<Renderer> ().material = icoem;

			base_item.transform.parent = lbScroll.canvas.transform;
			base_item.transform.localPosition = new Vector3 (0f, sizeh, -5f);

			int guild_id = guild_list [i].guild_id;
			// The guild and member_max are copied into locals inside the loop so that each tap
			// delegate keeps its own row. The loop variable i is shared across iterations and
			// would hold its final value by tap time.
			guildDataObject gdobj = guild_list [i];
			int mmax = leaderboardData.member_max;
			itembutton.doOnTap += delegate (int obj) {
				ShowGuildInfo (gdobj, mmax);
			};

			sizeh -= 140;
		}
		// The flag is cleared only after every row is built, and Calc runs once the canvas holds
		// the new rows.
		isRequesting = false;
		lbScroll.Calc();
		
		// The label is derived from the offset alone: gfrompos 100 gives "101 - 150" however many
		// rows came back.
		setrange.SetText((gfrompos + 1) + " - " + (gfrompos + 50));
	}

	/// <summary>
	/// Success handler for GetLeaders. Each player gets a leaderboard_list_base row with position,
	/// rank text, rings and a league icon, plus a guild name and symbol when the player has a
	/// guild. Rows are 145 units apart, and each has info and visit buttons.
	/// </summary>
	void LeaderboardOK()
	{
		List<leaderboardDataItem> rank_list = leaderboardData.leaderData;
		lbScroll.ClearCanvasData();
		
		GameObject pb = (GameObject)Resources.Load("prefabs/util/leaderboard_list_base");
		
		float sizeh = -85;
		for (int i=0; i < rank_list.Count; i++) {
			GameObject base_item = (GameObject)GameObject.Instantiate (pb);
			Transform namet = base_item.transform.Find ("name");
			Transform rankt = base_item.transform.Find ("rank");
			Transform icont = base_item.transform.Find ("icon");
			Transform syt = base_item.transform.Find ("guildsymbol");
			Transform gnt = base_item.transform.Find ("guild");
			Transform ringst = base_item.transform.Find ("ringbg/rings");

			namet.GetComponent<shadowText> ().SetText ((1+frompos+i).ToString() + "." + rank_list [i].nickname);
			rankt.GetComponent<shadowText> ().SetText ("rank : " + rank_list [i].userRank);
			ringst.GetComponent<shadowText> ().SetText (rank_list [i].ring_has.ToString ());
			
			//load resource
			exSprite icex = icont.GetComponent<exSprite> ();
			Material icoem = new Material(icex.gameObject.GetComponent<Renderer> ().sharedMaterial);
			// mp_league is zero-padded to four digits for the file name, so 7 gives
			// images/league/lea_0007.
			Texture icoto = DownloadManager.LoadTexture ("images/league/lea_" + rank_list [i].mp_league.ToString ("D4"), 1, false);
			icoem.mainTexture = icoto;
			icont.GetComponent<Renderer> ().material = icoem;
			
			// A guild name that is null, empty or only whitespace counts as no guild. In that case
			// the guild text and symbol are hidden instead of keeping the prefab's defaults.
			if(rank_list [i].gname != null && rank_list [i].gname.Trim().Length  > 0){ 
				gnt.GetComponent<shadowText> ().SetText (rank_list [i].gname);
				exSprite syex = syt.GetComponent<exSprite> ();
				Material syem = new Material(syex.gameObject.GetComponent<Renderer> ().sharedMaterial);
				Texture syto = DownloadManager.LoadTexture ("images/guild/guild_" + rank_list [i].gsymbol.ToString (), 1, false);
				syem.mainTexture = syto;
				syt.GetComponent<Renderer> ().material = syem;
			}else{
				gnt.gameObject.SetActive(false);
				syt.gameObject.SetActive(false);
			}
			
			base_item.transform.parent = lbScroll.canvas.transform;
			base_item.transform.localPosition = new Vector3 (0f, sizeh, -5f);
			base_item.transform.localScale = Vector3.one;

			//to visitmain
			Transform itboxt = base_item.transform.Find("info_button");
			xUIButton itembox = itboxt.GetComponent<xUIButton> ();
			// member_id is copied per row so each button pair acts on its own player. Info opens
			// that player's profile; visit sets VisitMain.VisitMemberID before loading the Visit
			// level.
			int g_member_id = rank_list [i].member_id;
			itembox.doOnTap += delegate (int obj) {
				MenuMain.inst.OpenProfile(g_member_id);
			};

			Transform itbgbt = base_item.transform.Find("visit_button");
			xUIButton itbgbu= itbgbt.GetComponent<xUIButton>();
			itbgbu.doOnTap += delegate(int obj) {
				VisitMain.VisitMemberID = g_member_id;
				MenuMain.inst.LoadLevel("Visit");
			};

			sizeh -= 145;
		}
		isRequesting = false;
		lbScroll.Calc();
		
		setrange.SetText((frompos + 1) + " - " + (frompos + 50));
	}

	/// <summary>
	/// Colours tab onTab red and the others white, committing each sprite. It always walks indices
	/// 0 to 3, so Tabs must hold at least four entries in the order the Show methods pass: players,
	/// guilds, weekly players, weekly guilds.
	/// </summary>
	void ColorTabs(int onTab)
	{
		for(int i = 0; i < 4; i++)
		{
			if(i == onTab){
				Tabs[i].color = Color.red;
			}else{
				Tabs[i].color = Color.white;
			}
			Tabs[i].Commit ();
		}
	}

	/// <summary>
	/// The all-time tabs show the paging buttons and range background and hide the weekly reward
	/// controls; the weekly tabs below do the opposite.
	/// </summary>
	void ShowGuilds()
	{
		GetGuilds();

		nextButton.SetActive(true);
		prevButton.SetActive(true);
		fromToBG.SetActive(true);
		rewardButton.SetActive(false);
		rewardInfo.SetActive(false);
		ColorTabs(1);
	}

	void ShowPlayers()
	{
		GetLeaders();

		nextButton.SetActive(true);
		prevButton.SetActive(true);
		fromToBG.SetActive(true);
		rewardButton.SetActive(false);	
		rewardInfo.SetActive(false);
		ColorTabs(0);
	}

	/// <summary>
	/// Opens the weekly reward popup at z -1400 for the weekly list shown. Its close callback is
	/// empty, so this leaderboard stays open underneath.
	/// </summary>
	void ShowRewards()
	{
		GameObject rewardPopup = (GameObject) GameObject.Instantiate(Resources.Load("gui/popup/DLGWeeklyReward"));
		
		if(null != rewardPopup) {
			DLGWeeklyReward script = rewardPopup.GetComponent<DLGWeeklyReward>();
			
			if(null != script) {
				script.zPosition = -1400;
				// The popup reads 100 as the person ranking and 200 as the guild one.
				script.type = lbtype == 200 ? 100 : 200;
				script.OnClose = delegate(int x) {
				};
			}
		}
	}

	/// <summary>
	/// Opens the weekly explanation popup at z -1400; closing it leaves the leaderboard untouched.
	/// </summary>
	public void ShowWeeklyInfo()
	{
		GameObject infoPopup = (GameObject) GameObject.Instantiate(Resources.Load("gui/popup/DLGWeeklyStart"));
		
		if(null != infoPopup) {
			DLGWeeklyStart script = infoPopup.GetComponent<DLGWeeklyStart>();
			
			if(null != script) {
				script.zPosition = -1400;
				script.OnClose = delegate(int x) {
				};
			}
		}
	}

	/// <summary>
	/// Weekly tabs have no paging: next, prev and the range background are hidden, and the reward
	/// button and info are shown instead.
	/// </summary>
	void ShowPlayersWeekly()
	{
		GetPlayerWeekly();
		
		nextButton.SetActive(false);
		prevButton.SetActive(false);
		fromToBG.SetActive(false);
		rewardButton.SetActive(true);
		rewardInfo.SetActive(true);
		ColorTabs(2);
	}

	void ShowGuildsWeekly()
	{
		GetGuildWeekly();
		
		nextButton.SetActive(false);
		prevButton.SetActive(false);
		fromToBG.SetActive(false);
		rewardButton.SetActive(true);
		rewardInfo.SetActive(true);
		ColorTabs(3);
	}

	/// <summary>
	/// Requests the weekly player list with type 200 from pwfrompos, handled by
	/// LeaderboardPlayerWeeklyOK.
	/// </summary>
	void GetPlayerWeekly()
	{
		if(isRequesting) return ;
		
		isRequesting = true;
		
		lbtype = 200;
		leaderboardRequestParam p = new leaderboardRequestParam();
		p.fromp = pwfrompos;
		p.lbtype = 200;
		
		DataRequest dr = new DataRequest(DataRequest.REQUEST_NAME.GET_LEADERBOARD);
		dr.SetParam(p);
		leaderboardData = new leaderboardDataObject();
		dr.dataObject = leaderboardData;
		
		DataControl.inst.StartRequest(dr, gameObject, "LeaderboardPlayerWeeklyOK", null, null);
	}
	
	/// <summary>
	/// Builds rows like LeaderboardOK but from leaderboard_weekly_base. Each row also shows the
	/// player's weekly score and a caption from leaderboardData.column, which every row shares. It
	/// leaves the range label alone because the weekly tabs hide it.
	/// </summary>
	void LeaderboardPlayerWeeklyOK()
	{
		List<playerWeeklyLeaderboardObject> rank_list 
			= leaderboardData.playerWeeklyData;
		lbScroll.ClearCanvasData();
		
		GameObject pb = (GameObject)Resources.Load("prefabs/util/leaderboard_weekly_base");
		
		float sizeh = -85;
		for (int i=0; i < rank_list.Count; i++) {
			GameObject base_item = (GameObject)GameObject.Instantiate (pb);
			Transform namet = base_item.transform.Find ("name");
			Transform rankt = base_item.transform.Find ("rank");
			Transform icont = base_item.transform.Find ("icon");
			Transform syt = base_item.transform.Find ("guildsymbol");
			Transform gnt = base_item.transform.Find ("guild");
			Transform ringst = base_item.transform.Find ("ringbg/rings");
			Transform score = base_item.transform.Find("scorebg/score");
			Transform scoreText = base_item.transform.Find("scorebg/score_text");
			
			namet.GetComponent<shadowText> ().SetText ((1+pwfrompos+i).ToString() + "." + rank_list [i].nickname);
			rankt.GetComponent<shadowText> ().SetText ("rank : " + rank_list [i].userRank);
			Debug.Log ("score " + rank_list [i].score);
			ringst.GetComponent<shadowText> ().SetText (rank_list [i].ring_has.ToString ());
			score.GetComponent<shadowText>().SetText (rank_list [i].score.ToString ());
			scoreText.GetComponent<shadowText>().SetText ( leaderboardData.column);
			
			//load resource
			exSprite icex = icont.GetComponent<exSprite> ();
			Material icoem = new Material(icex.gameObject.GetComponent<Renderer> ().sharedMaterial);
			Texture icoto = DownloadManager.LoadTexture ("images/league/lea_" + rank_list [i].mp_league.ToString ("D4"), 1, false);
			icoem.mainTexture = icoto;
			icont.GetComponent<Renderer> ().material = icoem;
			
			if(rank_list [i].gname != null && rank_list [i].gname.Trim().Length  > 0){ 
				gnt.GetComponent<shadowText> ().SetText (rank_list [i].gname);
				exSprite syex = syt.GetComponent<exSprite> ();
				Material syem = new Material(syex.gameObject.GetComponent<Renderer> ().sharedMaterial);
				Texture syto = DownloadManager.LoadTexture ("images/guild/guild_" + rank_list [i].gsymbol.ToString (), 1, false);
				syem.mainTexture = syto;
				syt.GetComponent<Renderer> ().material = syem;
			}else{
				gnt.gameObject.SetActive(false);
				syt.gameObject.SetActive(false);
			}
			
			base_item.transform.parent = lbScroll.canvas.transform;
			base_item.transform.localPosition = new Vector3 (0f, sizeh, -5f);
			base_item.transform.localScale = Vector3.one;
			
			//to visitmain
			Transform itboxt = base_item.transform.Find("info_button");
			xUIButton itembox = itboxt.GetComponent<xUIButton> ();
			int g_member_id = rank_list [i].member_id;
			itembox.doOnTap += delegate (int obj) {
				MenuMain.inst.OpenProfile(g_member_id);
			};
			
			Transform itbgbt = base_item.transform.Find("visit_button");
			xUIButton itbgbu= itbgbt.GetComponent<xUIButton>();
			itbgbu.doOnTap += delegate(int obj) {
				VisitMain.VisitMemberID = g_member_id;
				MenuMain.inst.LoadLevel("Visit");
			};
			
			sizeh -= 145;
		}
		isRequesting = false;
		lbScroll.Calc();
	}

	/// <summary>
	/// Requests the weekly guild list with type 100 from gwfrompos, handled by
	/// LeaderboardGuildWeeklyOK.
	/// </summary>
	void GetGuildWeekly()
	{
		if(isRequesting) return ;
		
		isRequesting = true;
		
		lbtype = 100;
		leaderboardRequestParam p = new leaderboardRequestParam();
		p.fromp = gwfrompos;
		p.lbtype = 100;
		
		DataRequest dr = new DataRequest(DataRequest.REQUEST_NAME.GET_LEADERBOARD);
		dr.SetParam(p);
		leaderboardData = new leaderboardDataObject();
		dr.dataObject = leaderboardData;
		
		DataControl.inst.StartRequest(dr, gameObject, "LeaderboardGuildWeeklyOK", null, null);
	}
	
	/// <summary>
	/// Builds rows like LeaderboardGuildOK from guild_weekly_base. Here the rings field shows the
	/// guild's weekly score and score_text shows the shared column caption.
	/// </summary>
	void LeaderboardGuildWeeklyOK()
	{
		List<guildLeaderboardObject> guild_list = leaderboardData.guildWeeklyData;
		
		lbScroll.ClearCanvasData();
		
		GameObject pb = (GameObject)Resources.Load("prefabs/util/guild_weekly_base");

		Debug.Log ("guild_list.Count " + guild_list.Count);
		float sizeh = -85;
		for (int i=0; i < guild_list.Count; i++) {
			GameObject base_item = (GameObject)GameObject.Instantiate (pb);
			Transform namet = base_item.transform.Find ("name");
			Transform membert = base_item.transform.Find ("member");
			Transform icont = base_item.transform.Find ("icon");
			Transform invitet = base_item.transform.Find ("invite");
			Transform restrVt = base_item.transform.Find ("restr_V");
			Transform ringst = base_item.transform.Find ("ringbg/rings");
			Transform score = base_item.transform.Find("ringbg/score_text");
			xUIButton itembutton = base_item.GetComponent<xUIButton> ();

			namet.GetComponent<shadowText> ().SetText ((1+gwfrompos+i).ToString() + "." + guild_list [i].gname);
			membert.GetComponent<shadowText> ().SetText (guild_list [i].membercount + "/" + leaderboardData.member_max);
			invitet.GetComponent<shadowText> ().SetText (guild_list [i].ginvtype == 2?LocalStrings.getText("ANYONE_CAN_JOIN"):LocalStrings.getText("APPROVAL_SYSTEM"));
			ringst.GetComponent<shadowText> ().SetText (guild_list [i].score.ToString ());
			restrVt.GetComponent<shadowText> ().SetText (guild_list [i].ginvmin.ToString ());
			score.GetComponent<shadowText>().SetText (leaderboardData.column);
			
			//load resource
			Material icoem = new Material(icont.GetComponent<Renderer> ().sharedMaterial);
			Texture icoto = DownloadManager.LoadTexture ("images/guild/guild_" + guild_list [i].gsymbol, 1, false);
			icoem.mainTexture = icoto;
			icont.GetComponent<Renderer> ().material = icoem;
			
			base_item.transform.parent = lbScroll.canvas.transform;
			base_item.transform.localPosition = new Vector3 (0f, sizeh, -5f);
			
			int guild_id = guild_list [i].guild_id;
			// A guildLeaderboardObject entry is held as a guildDataObject, so tapping a weekly row
			// opens the same detail popup as the all-time list.
			guildDataObject gdobj = guild_list [i];
			int mmax = leaderboardData.member_max;
			itembutton.doOnTap += delegate(int ttt) {
				ShowGuildInfo (gdobj, mmax);
			};
			
			sizeh -= 140;
		}
		isRequesting = false;
		lbScroll.Calc();
	}

	/// <summary>
	/// Opens the guild detail popup at z -1400 for the tapped guild. If that popup closes with code
	/// 5, this leaderboard sets ret to 5 and closes too; any other code leaves it open.
	/// </summary>
	public void ShowGuildInfo(guildDataObject gdo, int member_max)
	{
		GameObject confirmPopup = (GameObject) GameObject.Instantiate(Resources.Load("gui/popup/DLGGuildDetail"));
		
		if(null != confirmPopup) {
			DLGGuildDetail script = confirmPopup.GetComponent<DLGGuildDetail>();
			
			if(null != script) {			
				script.SetData(gdo, member_max);
				script.zPosition = -1400;
				script.OnClose = delegate(int x) {
					if(x == 5) {
						ret = 5;
						Close();
					}				
				};
			}
		}
	}
}
