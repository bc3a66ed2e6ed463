/*
 * Fills a player profile popup with name, rank, rings, league, guild and party cards, and decides
 * which guild buttons appear. SetKanri shows invite and management buttons. Their taps send
 * GUILD_UPDATE requests with action "invite", "kick" or "rank". Invite and kick first ask through
 * a DLGConfirmDeny popup and send only on result 2. Kick and rank replies reach EditGuildOK, which
 * closes the popup, refreshes keijiban and calls OnChangeProfile so the caller can reload.
 */
using UnityEngine;

public class DLGProfile : CommonPopup {

	public int member_id;
	public exSprite townhall_icon;
	public shadowText T_name;
	public shadowText V_rank;
	public shadowText V_league;

	public shadowText V_lastlogin;
	public shadowText V_ring;
	public exSprite league_icon;
	public exSprite guild_icon;
	public shadowText T_guildname;
	public shadowText T_guildrole;

	public GameObject[] party;

	public GameObject kanri;
	public xUIButton kick_btn;
	public xUIButton invite_btn;
	public xUIButton promote_btn;
	public xUIButton demote_btn;
	public xUIButton change_btn;

	public shadowText promote_btn_text;
	public shadowText demote_btn_text;

	/// <summary>
	/// Invoked after a successful kick or rank change.
	/// </summary>
	public System.Action OnChangeProfile = null;

	/// <summary>
	/// The change button needs an action member or invite id, and it is hidden in scene 3.
	/// Management needs isOn, myRank of at least 2 and a rank above the member's; otherwise only
	/// the invite button can appear. Handlers are attached with +=, so each call adds one more
	/// handler per button.
	/// </summary>
	public void SetKanri(bool isOn, int myRank, int memberRank,int act_member_id,bool canInvite,int invite_id) {
		if(act_member_id > 0 || invite_id > 0) {
			if( GameCurrentData.SceneID != 3) {
				change_btn.gameObject.SetActive(true);
			} else {
				change_btn.gameObject.SetActive(false);
			}
		} else {
			change_btn.gameObject.SetActive(false);
		}

		if(!isOn || myRank < 2 || myRank <= memberRank) {
			kanri.SetActive(false);
			if(canInvite) {
				invite_btn.gameObject.SetActive(true);
				invite_btn.doOnTap+= delegate(int x ) {
					InviteMember(invite_id);
				};
			} else {
				invite_btn.gameObject.SetActive(false);
			}
		} else {
			invite_btn.gameObject.SetActive(false);
			kanri.SetActive(true);

			// Labels show the rank a promote or demote would lead to. Rank 0 and any unlisted rank
			// offer only promotion to elder, with demote hidden; rank 2 goes to sub-leader or
			// member, rank 3 to leader or elder.
			switch(memberRank) {
			case 0:
			default:
				promote_btn_text.SetText(LocalStrings.getText("ELDER"));
				demote_btn.gameObject.SetActive(false);
				break;
			case 2:
				promote_btn_text.SetText(LocalStrings.getText("SUB_LEADER"));
				demote_btn_text.SetText(LocalStrings.getText("MEMBER"));
				break;
			case 3:
				promote_btn_text.SetText(LocalStrings.getText("LEADER"));
				demote_btn_text.SetText(LocalStrings.getText("ELDER"));
				break;
			}

			promote_btn.doOnTap += delegate(int x) {
				// EditGuildRank sends reply 1 to promote and 0 to demote.
				EditGuildRank(1,act_member_id);
			};

			demote_btn.doOnTap += delegate(int x) {
				EditGuildRank(0,act_member_id);
			};

			kick_btn.doOnTap += delegate(int x) {
				GuildKick(act_member_id);
			};
		}
	}

	public void InviteMember(int inviteMember) {
		GameObject msgObj = (GameObject)GameObject.Instantiate(Resources.Load("gui/popup/DLGConfirmDeny"));
		if(msgObj!=null) {
			CommonPopup dt = msgObj.GetComponent<CommonPopup>();
			if(dt!=null) {
				dt.SetMessage(LocalStrings.getText("ASK_INVITE_GUILD"));
				dt.OnClose += delegate(int ret2) {
					// Only a close result of 2 sends the invite; any other result just closes the
					// confirmation.
					if(ret2 == 2) {
						guildRequestParam param = new guildRequestParam();
						param.action = "invite";
						param.guild_id = DataMaster.instance.userData.guildData.guild_id;
						param.action_member_id = inviteMember;

						DataRequest req = new DataRequest( DataRequest.REQUEST_NAME.GUILD_UPDATE );
						req.SetParam(param);
						req.dataObject = DataMaster.instance.allDataReciever;
						DataControl.inst.StartRequest(req,this.gameObject,"OnInviteFinished");
					}
				};
				dt.zPosition = -1800;
			}
		}
	}

	/// <summary>
	/// Reply handler for the invite request; it only tells the user that the invite was sent.
	/// </summary>
	public void OnInviteFinished() {
		GameObject msgObj = (GameObject)GameObject.Instantiate(Resources.Load("gui/popup/DLGConfirm"));
		if(msgObj!=null) {
			CommonPopup dt = msgObj.GetComponent<CommonPopup>();
			if(dt!=null) {
				dt.SetMessage(LocalStrings.getText("INVITE_GUILD_SENT"));
				dt.zPosition = -1800;
			}
		}
	}

	public void SetData(profileDataObject pdat) {
		// Hides the change button on the player's own profile and in scene 3. int.Parse throws if
		// memberId is not numeric.
		if( pdat.member_id != int.Parse(DataManager.inst.memberId) && GameCurrentData.SceneID != 3) {
			change_btn.gameObject.SetActive(true);
		} else {
			change_btn.gameObject.SetActive(false);
		}
		member_id = pdat.member_id;
		T_name.SetText(pdat.nickname);
		V_rank.SetText(pdat.rank.ToString());
		V_ring.SetText(pdat.rings.ToString());
		leagueDataObject ldo = DataMaster.instance.systemData.GetLeagueByID(pdat.league);
		// If the league is unknown, the league label keeps its previous text.
		if(ldo!=null) {
			V_league.SetText(ldo.name);
		}
		T_guildname.SetText(pdat.guild_name);

		T_guildrole.SetText(UIScreenGuild.GuildRankName(pdat.guild_role));

		// Icons get a copy of the shared material so the texture change affects only this popup.
		Material gm_ = new Material(guild_icon.gameObject.GetComponent<Renderer>().sharedMaterial);
		Texture gt_ = DownloadManager.LoadTexture( "images/guild/guild_"+pdat.guild_symbol );
		gm_.mainTexture = gt_;
		guild_icon.gameObject.GetComponent<Renderer>().material = gm_;

		Material lm_ = new Material(league_icon.gameObject.GetComponent<Renderer>().sharedMaterial);
		// League ids are zero-padded to four digits, e.g. league 7 loads images/league/lea_0007.
		Texture lt_ = DownloadManager.LoadTexture( "images/league/lea_"+pdat.league.ToString("D4") );
		lm_.mainTexture = lt_;
		league_icon.gameObject.GetComponent<Renderer>().material = lm_;
	
		for(int i=0;i<party.Length;i++) {
			// Slots past char_ids or with an id of 0 or below stay unfilled. char_lvl is read at
			// the same index, so it needs at least as many entries.
			if( i < pdat.char_ids.Count && pdat.char_ids[i]>0) {
				CardManager cm = new CardManager();
				cm.Init(pdat.char_ids[i], 0, pdat.char_lvl[i]);
				cm.MakeAndShowCard(party[i],1.0f, "card_base" );
			}
		}
	}

	void GuildKick(int act_member_id) {
		GameObject msgObj = (GameObject)GameObject.Instantiate(Resources.Load("gui/popup/DLGConfirmDeny"));
		if(msgObj!=null) {
			CommonPopup dt = msgObj.GetComponent<CommonPopup>();
			if(dt!=null) {
				dt.SetMessage(LocalStrings.getText("ASK_FOR_REMOVE_GUILD_MEMBER"));
				// Only a close result of 2 sends the kick request.
				dt.OnClose += delegate(int ret2) {
					if(ret2 == 2) {
						guildRequestParam param = new guildRequestParam();
						param.action = "kick";
						param.guild_id = DataMaster.instance.userData.guildData.guild_id;
						param.action_member_id = act_member_id;

						DataRequest req = new DataRequest( DataRequest.REQUEST_NAME.GUILD_UPDATE );
						req.SetParam(param);
						req.dataObject = DataMaster.instance.allDataReciever;
						DataControl.inst.StartRequest(req,this.gameObject,"EditGuildOK");
					}
				};
				dt.zPosition = -1800;
			}
		}
	}

	void EditGuildRank(int promote, int act_member_id) {
		guildRequestParam param = new guildRequestParam();
		param.action = "rank";
		param.reply = promote;
		param.guild_id = DataMaster.instance.userData.guildData.guild_id;
		param.action_member_id = act_member_id;
		
		DataRequest req = new DataRequest( DataRequest.REQUEST_NAME.GUILD_UPDATE );
		req.SetParam(param);
		req.dataObject = DataMaster.instance.allDataReciever;
		DataControl.inst.StartRequest(req,this.gameObject,"EditGuildOK");	
	}

	public void EditGuildOK() {
		Close(string.Empty);
		MenuMain.inst.keijiban.RequestNow();
		if (OnChangeProfile != null) {
			OnChangeProfile();
		}
	}

	public void GoVillage() {
		// The member id is handed to the Visit scene through a static field before the level
		// loads.
		VisitMain.VisitMemberID = member_id;
		MenuMain.inst.LoadLevel("Visit");
	}

	public void ChangeName() {
		GameObject msgObj = (GameObject)GameObject.Instantiate(Resources.Load("gui/popup/DLGNickname"));
		if(msgObj!=null) {
			// Parented to this popup so it opens over the profile.
			msgObj.transform.parent = this.transform;
			CommonPopup dt = msgObj.GetComponent<CommonPopup>();
			if(dt!=null) {
				dt.zPosition = -1700;
				dt.OnClose += delegate(int x) {
					// Rereads the nickname on close, whether or not it changed.
					T_name.SetText(DataManager.inst.nickname);
				};

			}
		}
	}
}
