/*
 * Shows a popup with three tabs over one scrolling list: attack history, defense history and inbox
 * messages. Each tab handler sets showtype and starts a server request that writes its result into
 * a field. The named callback then rebuilds the list rows from that field, and the history
 * callback filters rows by the showtype it reads when the response arrives. Rows wire buttons
 * through closures to open profiles, visits, replays, guild details, inbox replies and revenge
 * attacks. Unread markers compare counts saved in PlayerPrefs with live counts from DataManager,
 * and opening a tab saves the current count.
 */
using UnityEngine;
using System.Collections.Generic;

public class DLGMultiPlayerHistory : CommonPopup {
	
	public xUIScroll HistoryList;
	
	private bool isRequesting = false;
	/// <summary>
	/// Receives the GET_MP_HISTORY response. Each load replaces it with a new object, and
	/// OnGetHistoryData reads it.
	/// </summary>
	private multipHistoryDataObject mpStages;
	/// <summary>
	/// Receives both the GET_INBOX and the RESPOND_INBOX responses, so OnGetInboxData rebuilds from
	/// whichever of the two requests finished last.
	/// </summary>
	private inboxDataObject inbox;
	public GameObject no_hist;
	/// <summary>
	/// When false, tapping watch on a replay sets GameCurrentData.NextArena to 1 before starting
	/// the replay.
	/// </summary>
	public bool isFromMenu;
	
	// 0:attack 1:defense 2:inbox
	private int showtype=0;
	/// <summary>
	/// Indexed by tab number, the same as showtype. ColorTabs paints the selected tab red and the
	/// others white.
	/// </summary>
	public exSpriteBorder[] Tabs;
	public GameObject DefenseWarn;
	public GameObject InboxWarn;
	
	/// <summary>
	/// Receives the GET_REVENGE_DATA response that OnGetRevengeData reads.
	/// </summary>
	private multipStageDataObject mpRevengeStage;
	/// <summary>
	/// Set when a revenge request starts and cleared only when the DLGConfirmRevenge dialog closes,
	/// so extra taps on revenge buttons are ignored until then.
	/// </summary>
	private bool isLoadingRevenge;
	
	public override void Init() {
		base.Init();
		// Hidden before the first load, so it appears only when the history callback finds an
		// empty list.
		no_hist.gameObject.SetActive(false);
		// Starts on the attack tab, which also fires the first history request.
		ShowAttack();
		ColorTabs(0);
		
		// The defense marker shows when the saved count is below the current wins plus losses. For
		// example, a saved 4 against 3 wins and 2 losses (5) shows it. ShowDefense saves the sum
		// and hides the marker.
		int showbtl = PlayerPrefs.GetInt("HISTORY_LAST_COUNT",0);
		int iwant = DataManager.inst.mp_defend_win+DataManager.inst.mp_defend_loss;;
		DefenseWarn.SetActive(showbtl < iwant);		
		
		// The inbox marker works the same way against DataManager.inst.inboxlast, and ShowInbox
		// saves that value.
		int showibx = PlayerPrefs.GetInt("INBOX_LAST_COUNT",0);
		InboxWarn.SetActive(DataManager.inst.inboxlast > showibx);
	}
	
	private void ColorTabs(int onTab) {
		for(int i=0;i<Tabs.Length;i++) {
			if (i == onTab) {
				Tabs[i].color = Color.red;	
			} else {
				Tabs[i].color = Color.white;
			}
			Tabs[i].Commit();
		}		
	}
	
	private void LoadInbox() {
		memberRequestParam greq = new memberRequestParam();
		// Each load replaces inbox with a new empty object, which the request fills before
		// OnGetInboxData runs.
		inbox = new inboxDataObject();
       
        DataRequest dreq = new DataRequest(DataRequest.REQUEST_NAME.GET_INBOX);
        dreq.SetParam(greq);
        dreq.dataObject = inbox;

        // The callback is named by string on this gameObject, so it must match the method name
        // OnGetInboxData.
        DataControl.inst.StartRequest(dreq, gameObject, "OnGetInboxData", null, null);	
	}
	
	private void OnGetInboxData() {
		HistoryList.ClearCanvasData();
		// Rows start at y = -80 and step down 150 each, so the third row sits at -380.
		float nextypos = -80f;
		
		List<inboxDataObjectItem> stages = inbox.messages;
		no_hist.gameObject.SetActive(false);
		// A missing or empty list leaves the list cleared and no_hist hidden. The history view
		// behaves differently and shows no_hist for an empty list.
		if (stages == null || stages.Count == 0) {
			return;
		}
		// Walks the list backwards, so the last message is drawn at the top.
		for (int i=stages.Count-1;i>=0;i--)
		{
			GameObject base_element = (GameObject)Instantiate(Resources.Load("prefabs/util/mp_inbox_base")) as GameObject;
			base_element.transform.parent = HistoryList.canvas.transform;
			base_element.transform.localScale = Vector3.one;
			base_element.transform.localPosition = new Vector3(0,nextypos,-3);
			
			Transform t_name = base_element.transform.Find("name");
			Transform t_guild = base_element.transform.Find("guild");
			Transform t_icon = base_element.transform.Find("guildsymbol");
			Transform t_league = base_element.transform.Find("icon");
			Transform t_date = base_element.transform.Find("date");
			
			Transform t_accept = base_element.transform.Find("msgbg/accept_button");
			Transform t_reject = base_element.transform.Find("msgbg/reject_button");
			Transform t_detail = base_element.transform.Find("msgbg/detail_button");
			Transform t_message = base_element.transform.Find("msgbg/message");
			t_message.GetComponent<shadowText>().SetText(xUtil.ResolveTextSize(stages[i].message, 17, 3, true, true, false));

			Transform t_info_button = base_element.transform.Find("info_button");
			Transform t_visit_button = base_element.transform.Find("visit_button");
			Transform t_inbox_del = base_element.transform.Find("msgbg/delete_button");
			
			// Copied to a variable declared inside the loop, so each row's delegates capture their
			// own message.
			inboxDataObjectItem cargo = stages[i];
			
			// Type 1 rows get accept, reject and detail buttons and lose delete. Accept sends resp
			// 1 and reject sends resp 0.
			if (cargo.mtype == 1) { // guild inv
				xUIButton t_accept_b = t_accept.gameObject.GetComponent<xUIButton>();
				xUIButton t_reject_b = t_reject.gameObject.GetComponent<xUIButton>();
				xUIButton t_detail_b = t_detail.gameObject.GetComponent<xUIButton>();
				
				t_accept_b.doOnTap += delegate(int x) {
					InboxRespond(cargo,1);	
				};
				
				t_reject_b.doOnTap += delegate(int x) {
					InboxRespond(cargo,0);	
				};
				
				t_detail_b.doOnTap += delegate(int x) {
					guildDataObject getObj = cargo.guildData;
					ShowGuildInfo(getObj,40);	
				};
				
				t_inbox_del.gameObject.SetActive(false);
			} else {				
				t_accept.gameObject.SetActive(false);
				t_reject.gameObject.SetActive(false);
				t_detail.gameObject.SetActive(false);
				
				xUIButton t_inbox_del_b = t_inbox_del.GetComponent<xUIButton>();				
				t_inbox_del_b.doOnTap += delegate(int x) {
					InboxRespond(cargo,0);	
				};
			}
			
			t_name.GetComponent<shadowText>().SetText(stages[i].sender_name);
			t_date.GetComponent<shadowText>().SetText(stages[i].create_date);
			
			if (cargo.guildData != null) {
				t_guild.GetComponent<shadowText>().SetText(cargo.guildData.gname);
				
				exSprite icon = t_icon.GetComponent<exSprite>();
				// Copies the shared material before setting this row's texture, so other sprites
				// using that material keep their image.
				Material icon_bg = new Material(icon.gameObject.GetComponent<Renderer>().sharedMaterial);
				icon_bg.mainTexture = DownloadManager.LoadTexture("images/guild/guild_"+cargo.guildData.gsymbol,1,false);
				t_icon.GetComponent<Renderer>().material = icon_bg;
			} else {
				t_icon.gameObject.SetActive(false);
				t_guild.gameObject.SetActive(false);
			}
			
			exSprite league = t_league.GetComponent<exSprite>();
			Material league_bg = new Material(league.gameObject.GetComponent<Renderer>().sharedMaterial);
			// D4 pads the league number to four digits, so league 7 loads lea_0007.
			league_bg.mainTexture = DownloadManager.LoadTexture("images/league/lea_"+cargo.sender_league.ToString("D4"),1,false);
			t_league.GetComponent<Renderer>().material = league_bg;
			
			int g_member_id = cargo.sender_id;
			// A sender id of 0 gets no profile or visit buttons and no league icon. Any other id
			// wires both buttons to that member.
			if (cargo.sender_id == 0) {
				t_info_button.gameObject.SetActive(false);
				t_visit_button.gameObject.SetActive(false);
				t_league.gameObject.SetActive(false);
			} else {
				xUIButton t_info_button_b = t_info_button.GetComponent<xUIButton>();				
				t_info_button_b.doOnTap += delegate(int x) {
					MenuMain.inst.OpenProfile(g_member_id);
				};
				
				xUIButton t_visit_button_b = t_visit_button.GetComponent<xUIButton>();
				t_visit_button_b.doOnTap += delegate(int x) {
					VisitMain.VisitMemberID = g_member_id;
					MenuMain.inst.LoadLevel("Visit");
				};
			}
			nextypos -= 150f;
		}
		HistoryList.Calc();
	}
	
	/// <summary>
	/// Sends the reply for one message and points inbox at a new object. OnInboxRespond then
	/// redraws the list from the RESPOND_INBOX response.
	/// </summary>
	private void InboxRespond(inboxDataObjectItem msg, int resp) {
		inboxRequestParam greq = new inboxRequestParam();
		greq.resp = resp;
		greq.inbox_id = msg.inbox_id;
		inbox = new inboxDataObject();
       
        DataRequest dreq = new DataRequest(DataRequest.REQUEST_NAME.RESPOND_INBOX);
        dreq.SetParam(greq);
        dreq.dataObject = inbox;

        DataControl.inst.StartRequest(dreq, gameObject, "OnInboxRespond", null, null);			
	}
	
	public void OnInboxRespond() {
		OnGetInboxData();
	}
	
	private void LoadMPHist() {
		memberRequestParam greq = new memberRequestParam();
		mpStages = new multipHistoryDataObject();
       
        DataRequest dreq = new DataRequest(DataRequest.REQUEST_NAME.GET_MP_HISTORY);
        dreq.SetParam(greq);
        dreq.dataObject = mpStages;

        DataControl.inst.StartRequest(dreq, gameObject, "OnGetHistoryData", null, null);			
	}
	
	/// <summary>
	/// A null guild does nothing. If the detail dialog closes with code 5, this popup also closes
	/// with ret 5.
	/// </summary>
	public void ShowGuildInfo(guildDataObject gdo,int member_max) {
		if (gdo == null) {
			return;
		}
		GameObject p = (GameObject)Instantiate(Resources.Load("gui/popup/DLGGuildDetail"));
		if (p != null) {
			DLGGuildDetail pm = p.GetComponent<DLGGuildDetail>();
			if (pm != null) {
				pm.SetData(gdo,member_max);
				pm.zPosition = -1400f;
				pm.OnClose = delegate(int x) {
					if (x == 5) {
						ret = 5;	
						Close();
					}
				};
			}
		}
	}

	/// <summary>
	/// Does nothing while a revenge request is pending. Otherwise it stores the battle type, target
	/// member and game id on MenuMain before sending the request.
	/// </summary>
	private void LoadRevenge(int Rmember_id,int mpgameid) {
		if (isLoadingRevenge) {
			return;
		}
		MenuMain.inst.battle = BATTLE_TYPE.MULTIP;
		MenuMain.inst.MPMemberID = Rmember_id;
		MenuMain.inst.MPRevenge = mpgameid;
		isLoadingRevenge = true;
		revengeRequestParam greq = new revengeRequestParam();
		greq.revenge_member_id = Rmember_id;
		greq.mpgameid = mpgameid;
		
		mpRevengeStage = new multipStageDataObject();
	
        DataRequest dreq = new DataRequest(DataRequest.REQUEST_NAME.GET_REVENGE_DATA);
        dreq.SetParam(greq);
        dreq.dataObject = mpRevengeStage;

        DataControl.inst.StartRequest(dreq, gameObject, "OnGetRevengeData", null, null);	
	}
	
	public void ShowDefense() {
		// showtype is set before LoadMPHist because OnGetHistoryData filters rows by this value
		// when the response arrives.
		showtype = 1;
		LoadMPHist();
		ColorTabs(1);
		// Saves the current wins plus losses, so Init hides the defense marker until that count
		// grows.
		PlayerPrefs.SetInt("HISTORY_LAST_COUNT",DataManager.inst.mp_defend_win+DataManager.inst.mp_defend_loss);
		DefenseWarn.SetActive(false);
	}
	public void ShowAttack() {
		showtype = 0;
		LoadMPHist();
		ColorTabs(0);
	}
	public void ShowInbox() {
		showtype = 2;
		LoadInbox();
		ColorTabs(2);
		// Saves the current inboxlast, so Init hides the inbox marker until that value grows.
		PlayerPrefs.SetInt("INBOX_LAST_COUNT",DataManager.inst.inboxlast);
		InboxWarn.SetActive(false);
	}
	
	private void OnGetRevengeData() {
		// Only the first item of mpSearchItems is passed to the confirm dialog.
		List<multipStageDataItem> stages = mpRevengeStage.mpSearchItems;
		GameObject po = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirmRevenge"));
		if (po != null) {
			po.transform.parent = this.transform;
			DLGConfirmRevenge pm = po.GetComponent<DLGConfirmRevenge>();
			if (pm != null) {
				pm.shieldtime = mpRevengeStage.shieldtime;
				// Close code 2 opens party selection and closes this popup, and code 3 stacks a
				// shield message. Every close code clears isLoadingRevenge, so revenge can be
				// requested again.
				pm.OnClose = delegate(int g) {
					Debug.Log("g "+g);
					if (g == 2) {
						MenuMain.inst.LoadScreen("ScreenSelectParty");
						Close();	
					} else if (g == 3) {
						GameObject poooo = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirm"));
						if (poooo != null) {
							poooo.transform.parent = this.transform;
							CommonPopup pmz = poooo.GetComponent<CommonPopup>();
							pmz.SetMessage(LocalStrings.getText("FORT_ATTACHED_SHIELD"));
							pmz.zPosition = -1800f;
						}
					}
					isLoadingRevenge = false;
				};
				pm.zPosition = -1800f;
				pm.SetRevenge(stages[0]);
			}
		}
	}
	
	
	private void OnGetHistoryData() {
		HistoryList.ClearCanvasData();
		float nextypos = -80f;
		
		List<multipHistoryDataItem> stages = mpStages.mpHistory;
		// A null list returns at once and leaves no_hist unchanged. An empty list shows no_hist.
		if (stages == null) {
			return;
		}
		
		if (stages.Count == 0) {
			no_hist.gameObject.SetActive(true);
			return;
		}
		no_hist.gameObject.SetActive(false);
		// Walks the list backwards, so the last entry is on top.
		for (int i=stages.Count-1;i>=0;i--)
		{
			// Tab 0 keeps only rows whose gametype is "attack", and tab 1 keeps all others.
			// Skipped rows don't advance nextypos, so the shown rows stay packed together.
			if (showtype == 0 && stages[i].gametype != "attack") {
				continue;	
			}
			if (showtype == 1 && stages[i].gametype == "attack") {
				continue;	
			}
			
			GameObject base_element = (GameObject)Instantiate(Resources.Load("prefabs/util/mp_hist_base")) as GameObject;
			base_element.transform.parent = HistoryList.canvas.transform;
			base_element.transform.localScale = Vector3.one;
			base_element.transform.localPosition = new Vector3(0,nextypos,-3);

			Transform t_name = base_element.transform.Find ("name");
			Transform t_guild = base_element.transform.Find ("guild");
			Transform t_gicon = base_element.transform.Find ("guildsymbol");
			Transform t_micon = base_element.transform.Find ("icon");
			Transform t_gold = base_element.transform.Find ("coins");
			Transform t_ore = base_element.transform.Find ("ore");
			Transform t_rep = base_element.transform.Find ("rings");
			Transform t_att = base_element.transform.Find ("attack");
			Transform t_def = base_element.transform.Find ("defend");
			Transform t_rev = base_element.transform.Find ("revenge_button");
			Transform t_res = base_element.transform.Find ("result");
			
			Transform t_date = base_element.transform.Find ("date");
			Transform t_watch = base_element.transform.Find ("watch_button");
			Transform t_share = base_element.transform.Find ("share_button");
			// Watch and share appear only for rows with has_replay 1. Share also requires the
			// player's guild_id to be above 0.
			if (stages[i].has_replay == 1) {
				xUIButton t_watch_b = t_watch.GetComponent<xUIButton>();
				
				// Copied to a variable declared inside the loop, so each button's delegate keeps
				// its own game id.
				int multip_game_id = stages[i].multip_game_id;
				t_watch_b.doOnTap += delegate(int x) {
					if (!isFromMenu) {
						GameCurrentData.NextArena = 1;	
					}
					
					MenuMain.inst.WatchReplay(2,multip_game_id);
					Close();
				};
				
				if (DataMaster.instance.userData.guildData.guild_id > 0) {
					xUIButton t_share_b = t_share.GetComponent<xUIButton>();
					t_share_b.doOnTap += delegate(int x) {
						MenuMain.inst.ShareReplay(2,multip_game_id);
						Close();
					};
				} else {
					t_share.gameObject.SetActive(false);	
				}
			} else {
				t_watch.gameObject.SetActive(false);
				t_share.gameObject.SetActive(false);
			}
			t_name.GetComponent<shadowText>().SetText(stages[i].member_name);
			t_guild.GetComponent<shadowText>().SetText(stages[i].member_guild);
			t_date.GetComponent<shadowText>().SetText(stages[i].create_date);
			
			// Result 1 shows the rings gained in green. Any other result shows -ring_lose in red,
			// with gold and lumber also in red. The ore label displays the lumber value.
			if (stages[i].result == 1) {
				t_rep.GetComponent<shadowText>().SetText(stages[i].rings.ToString());
				
				t_rep.GetComponent<shadowText>().SetColor(Color.green,Color.black);
				
				t_gold.GetComponent<shadowText>().SetText(stages[i].gold.ToString());
				t_ore.GetComponent<shadowText>().SetText(stages[i].lumber.ToString());
				
				Renderer r_res = t_res.GetComponent<Renderer>();
				// The banner texture name joins win or lose, the tab number and the language
				// suffix, such as win1_loc plus the suffix on the defense tab. If no texture
				// loads, the prefab's image stays.
				Texture2D restex = Resources.Load("images/Localize/win"+showtype+"_loc"+LocalStrings.LANG_EXT) as Texture2D;
				if (restex != null) {
					r_res.material.mainTexture = restex;
				}
			} else {
				t_rep.GetComponent<shadowText>().SetText("-"+stages[i].ring_lose.ToString());
				
				t_rep.GetComponent<shadowText>().SetColor(Color.red,Color.black);
				
				t_gold.GetComponent<shadowText>().SetText(stages[i].gold.ToString());

				t_gold.GetComponent<shadowText>().SetColor(Color.red,Color.black);
				t_ore.GetComponent<shadowText>().SetText(stages[i].lumber.ToString());
				t_ore.GetComponent<shadowText>().SetColor(Color.red,Color.black);
				
				Renderer r_res = t_res.GetComponent<Renderer>();
				
				Texture2D restex = Resources.Load("images/Localize/lose"+showtype+"_loc"+LocalStrings.LANG_EXT) as Texture2D;
				if (restex != null) {
					r_res.material.mainTexture = restex;
				}
				
			}
			
			// A guild icon of 0 hides the symbol. Any other value loads guild_ followed by that
			// number.
			if (stages[i].member_guild_icon == 0) {
				t_gicon.gameObject.SetActive(false);			
			} else {
				exSprite icon = t_gicon.GetComponent<exSprite>();
				Material icon_bg = new Material(icon.gameObject.GetComponent<Renderer>().sharedMaterial);
				icon_bg.mainTexture = DownloadManager.LoadTexture("images/guild/guild_"+stages[i].member_guild_icon.ToString(),1,false);
				t_gicon.GetComponent<Renderer>().material = icon_bg;
			}

			exSprite micon = t_micon.GetComponent<exSprite>();
			Material micon_bg = new Material(micon.gameObject.GetComponent<Renderer>().sharedMaterial);
			micon_bg.mainTexture = DownloadManager.LoadTexture("images/league/lea_"+stages[i].member_league.ToString("D4"),1,false);
			t_micon.GetComponent<Renderer>().material = micon_bg;
			
			// The attack and defend markers are hidden on every row.
			t_def.gameObject.SetActive(false);
			t_att.gameObject.SetActive(false);
			
			// Revenge is offered only on the defense tab, and only for rows whose revenge value is
			// 0.
			if (showtype == 1) {
				if (stages[i].revenge == 0) {
					t_rev.gameObject.SetActive(true);
	
					xUIButton t_rev_b = t_rev.GetComponent<xUIButton>();
					int member_id = stages[i].attack_member_id;
					int mpgameid = stages[i].multip_game_id;
					t_rev_b.doOnTap += delegate(int x) {
						LoadRevenge(member_id,mpgameid);
					};
				} else {
					t_rev.gameObject.SetActive(false);
				}
			} else {
				t_rev.gameObject.SetActive(false);
			}
			
			// Child 0 of starN is hidden when N exceeds the row's stars. For example, 3 stars
			// hides the fill of star4 and star5.
			Transform t_stars = base_element.transform.Find("stars");
			int star_count = stages[i].stars;
			for(int si=1;si<=5;si++) {
				Transform mt_star = t_stars.Find ("star"+si);
				Transform t_star = mt_star.GetChild(0);
				if (stages[i].stars < si) {
					t_star.gameObject.SetActive(false);
				}
			}
			
			Transform t_info_button = base_element.transform.Find("info_button");
			xUIButton t_info_button_b = t_info_button.GetComponent<xUIButton>();
			// The profile and visit target is the defender on the attack tab and the attacker on
			// the defense tab.
			int g_member_id = showtype==0?stages[i].defend_member_id:stages[i].attack_member_id;
			t_info_button_b.doOnTap += delegate(int x) {
				MenuMain.inst.OpenProfile(g_member_id);
			};
			
			
			Transform t_visit_button = base_element.transform.Find("visit_button");
			xUIButton t_visit_button_b = t_visit_button.GetComponent<xUIButton>();
			t_visit_button_b.doOnTap += delegate(int x) {
				VisitMain.VisitMemberID = g_member_id;
				// Unlike the watch button, visit sets NextArena to 1 whatever isFromMenu is.
				GameCurrentData.NextArena = 1;
				MenuMain.inst.LoadLevel("Visit");
			};
			
			nextypos -= 150f;
		}
		
		HistoryList.Calc();
	}
}
