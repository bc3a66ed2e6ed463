/*
 * Runs a slide-in guild message board popup: it builds one scrollable row per board message, lets
 * the user type a post through the on-screen keyboard, and sends guild actions such as join
 * replies, war answers and reinforcements. ShowMessages turns the board data held by
 * MenuMain.inst.keijiban into rows, choosing a prefab per message type and wiring each row's
 * buttons to the request methods below. Proc is the per-tick driver: it follows the keyboard,
 * rebuilds the list when the board reports new messages, and restores the scroll position two
 * ticks after a rebuild. The war and guild-info requests share the isRequesting flag and the
 * searchResult object, and the flag is cleared only in their OK callbacks.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class DLGKeijiban : CommonPopup
{
	/// <summary>
	/// Draft post text; EnterMsg seeds the keyboard with it, Proc fills it, and SendMsg hands it to
	/// the confirm dialog.
	/// </summary>
	string current_msg_text = string.Empty;
	public xUIScroll msgScroll;

	TouchScreenKeyboard tKeyboard;
	/// <summary>
	/// 1 while a keyboard session opened by EnterMsg is being followed in Proc, 0 otherwise.
	/// </summary>
	int keyboard_stat;

	public TextMesh sendText;

	/// <summary>
	/// Countdown in seconds; when it drops below zero Proc checks for new messages and resets it to
	/// 2.
	/// </summary>
	public float showDelay;

	private guildSearchDataObject searchResult;

	private bool isRequesting;

	/// <summary>
	/// Scroll offset saved before a rebuild so the list can return to it after the canvas is
	/// recalculated.
	/// </summary>
	private float oldScrollPos;

	/// <summary>
	/// Tick countdown set to 2 by ShowMessages; Proc recalculates and rescrolls only when it
	/// reaches 0, so the new rows get two ticks to settle first.
	/// </summary>
	private int doRecalcScroll;

	private Vector3 hidePos;
	private Vector3 origPos;

	/// <summary>
	/// Longest draft allowed; Proc trims keyboard text past this many characters.
	/// </summary>
	public static int MAX_MSG_LEN = 104;

	public override void Init()
	{
		base.Init();

		keyboard_stat = 0;

		// Each open rebuilds the list, so the board is current whenever the popup is shown.
		this.OnOpen = () =>
		{
			ShowMessages();
		};

		// Shown and hidden x positions differ by 505 units; both move left by MenuMain.MarginAdd,
		// and the popup starts hidden.
		origPos = new Vector3(-225 - MenuMain.MarginAdd,0f,-800f);
		hidePos = new Vector3(-730 - MenuMain.MarginAdd,0f,-800f);

		transform.localPosition = this.hidePos;

		ANIM_SET_TIME_OPEN = 0.35f;
		ANIM_SET_TIME_CLOSE = 0.35f;

	}

	public void EnterMsg()
	{
		keyboard_stat = 1;
		// Opens the keyboard with the current draft so editing continues from it; Proc picks up
		// the result.
		tKeyboard = TouchScreenKeyboard.Open(current_msg_text, TouchScreenKeyboardType.Default, false, false, false, false);		
	}

	public void SendMsg(string v)
	{
		if(MenuMain.inst.keijiban != null)
		{
			// An empty draft opens no dialog.
			if(current_msg_text.Length > 0)
			{
				GameObject post_dlg = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirmPost"));
				if(post_dlg != null)
				{
					// The confirm dialog is parented under this popup, so it lives and goes with
					// it.
					post_dlg.transform.parent = this.transform;
					
					DLGConfirmPost post_script = post_dlg.GetComponent<DLGConfirmPost>();
					if(post_script != null)
					{
						post_script.post_message = current_msg_text;
						post_script.OnClose = (int r)=>
						{
							// A close result of 2 clears both the draft and its display; any other
							// result keeps the draft for another try.
							if(r == 2)
							{
								current_msg_text = string.Empty;
								sendText.text = string.Empty;
							}
						};
					}
				}
			}
		}
	}

	public void ShowMessages()
	{
		int my_rank = DataMaster.instance.userData.guildData.grank;

		if(MenuMain.inst.keijiban != null)
		{
			if(MenuMain.inst.keijiban.boardData != null)
			{
				if(MenuMain.inst.keijiban.boardData.bmessages != null)
				{
					// Opening the board counts its messages as read.
					MenuMain.inst.keijiban.SetNewMessageCount(0);

					guildBoardDataObject bd = MenuMain.inst.keijiban.boardData;
					if(bd.bmessages.Count > 0)
					{
						// Stores the sentstamp of the first message, index 0, as the last stamp
						// seen.
						PlayerPrefs.SetInt("BOARD_LAST_STAMP", bd.bmessages[0].sentstamp);
					}

					GameObject baseobj = Resources.Load("prefabs/util/board_msg_base") as GameObject;
					GameObject baseobj2 = Resources.Load("prefabs/util/board_msg_base2") as GameObject;
					GameObject baseobj3 = Resources.Load("prefabs/util/board_msg_base3") as GameObject;
					GameObject baseobj4 = Resources.Load("prefabs/util/board_msg_base4") as GameObject;
					GameObject baseobj5 = Resources.Load("prefabs/util/board_msg_base5") as GameObject;
					GameObject baseobj6 = Resources.Load("prefabs/util/board_msg_base6") as GameObject;
					GameObject baseobj7 = Resources.Load("prefabs/util/board_msg_base7") as GameObject;

					// Saved before ClearCanvasData so Proc can scroll back to it once the rebuild
					// is measured.
					oldScrollPos = msgScroll.scrollMoved;

					msgScroll.ClearCanvasData();

					// Rows are stacked downward from y = -15; each row lowers base_y by its height
					// plus a 15-unit gap.
					float base_y = -15;

					for(int i = 0; i < bd.bmessages.Count; ++i)
					{
						guildBoardMessage msg = bd.bmessages[i];

						GameObject new_item = null;

						if(msg.mtype == (int)guildBoardMessage.msgtype.JOIN_REQUEST)
						{
							new_item = (GameObject)GameObject.Instantiate(baseobj2);
						}
						else if(msg.mtype == (int)guildBoardMessage.msgtype.JOIN_CHALLENGE)
						{
							new_item = (GameObject)GameObject.Instantiate(baseobj3);
						}
						else if(msg.mtype == (int)guildBoardMessage.msgtype.JOIN_CHALLENGE_YOU_LOSE)
						{
							new_item = (GameObject)GameObject.Instantiate(baseobj4);
						}
						else if(msg.mtype == (int)guildBoardMessage.msgtype.JOIN_REQUEST_GUEST)
						{
							new_item = (GameObject)GameObject.Instantiate(baseobj5);
						}
						else if(msg.mtype == (int)guildBoardMessage.msgtype.WAR_DECLARATION)
						{
							new_item = (GameObject)GameObject.Instantiate(baseobj6);
						}
						else if(msg.mtype >= (int)guildBoardMessage.msgtype.WAR_REJECT && msg.mtype <= (int)guildBoardMessage.msgtype.WAR_CONFIRM_SENT)
						{
							new_item = (GameObject)GameObject.Instantiate(baseobj7);
						}
						else
						{	
							new_item = (GameObject)GameObject.Instantiate(baseobj);
						}

						// Parts missing from a prefab come back null; the code checks some of them
						// for null before use and uses others directly.
						Transform boxname = new_item.transform.Find("name");
						Transform icon = new_item.transform.Find("leagueicon");
						Transform txt = new_item.transform.Find("msg");
						Transform rank = new_item.transform.Find("rank");
						Transform sent = new_item.transform.Find("sent");
						Transform info_button = new_item.transform.Find("info_button");
						Transform accept_request = new_item.transform.Find("accept_btn");
						Transform deny_request = new_item.transform.Find("deny_btn");
						Transform play_button = new_item.transform.Find("play_btn");
						Transform acceptWar = new_item.transform.Find("acceptWar");
						Transform declineWar = new_item.transform.Find("declineWar");
						Transform bg = new_item.transform.Find("guildinfo");
						Transform line = new_item.transform.Find("line");
						xUIButton touch = new_item.GetComponent<xUIButton>();

						if(msg.mtype != (int)guildBoardMessage.msgtype.WAR_DECLARATION && msg.mtype != (int)guildBoardMessage.msgtype.WAR_REJECT && msg.mtype != (int)guildBoardMessage.msgtype.WAR_CONFIRM)
						{
							exSprite sp = icon.GetComponent<exSprite>();
							// Clones the shared material so setting this row's league texture
							// leaves other rows untouched; for example league 7 loads
							// "images/league/lea_0007".
							Material new_mat = new Material(icon.GetComponent<Renderer>().sharedMaterial);
							new_mat.mainTexture = DownloadManager.LoadTexture("images/league/lea_" + msg.mp_league.ToString("D4"),1,false);
							icon.GetComponent<Renderer>().material = new_mat;
						}
						else
						{
							icon.gameObject.SetActive(false);
						}


						exSpriteBorder border = new_item.GetComponent<exSpriteBorder>();

						string msg_text = msg.msg;
						int game_type = 0;
						int game_id = 0;

						if(msg.mtype == (int)guildBoardMessage.msgtype.JOIN_CHALLENGE_YOU_LOSE)
						{
							// The text has the form "message:gameType:gameId"; with fewer than
							// three parts only the message is kept and game_type and game_id stay
							// 0, so the replay button gets 0 and 0.
							string[] tokens = msg_text.Split(":".ToCharArray());
							msg_text = tokens[0];
							if(tokens.Length >= 3)
							{
								int.TryParse(tokens[1],out game_type);
								int.TryParse(tokens[2],out game_id);
							}
						}
						else if(msg.mtype == (int)guildBoardMessage.msgtype.WAR_DECLARATION || msg.mtype == (int)guildBoardMessage.msgtype.WAR_REJECT || msg.mtype == (int)guildBoardMessage.msgtype.WAR_CONFIRM)
						{
							// War messages carry "guildId:league:guildName"; the name is placed
							// into a localized template and also shown as the row's title.
							string[] tokens = msg_text.Split(":".ToCharArray());
							string chl_guild_id			= tokens[0];
							string chl_guild_league		= tokens[1];
							string chl_guild_name		= tokens[2];

							if(msg.mtype == (int)guildBoardMessage.msgtype.WAR_DECLARATION)
							{
								msg_text		= string.Format(LocalStrings.getText("GUILD_WAR_BOARD"),chl_guild_name);
							}
							else if(msg.mtype == (int)guildBoardMessage.msgtype.WAR_REJECT)
							{
								msg_text		= string.Format(LocalStrings.getText("GUILD_WAR_REJECT"),chl_guild_name);
							}
							else if(msg.mtype == (int)guildBoardMessage.msgtype.WAR_CONFIRM)
							{
								msg_text		= string.Format(LocalStrings.getText("GUILD_WAR_ACCEPT"),chl_guild_name);
							}

							exSprite sp = icon.GetComponent<exSprite>();
							Material new_mat = new Material(icon.GetComponent<Renderer>().sharedMaterial);
							new_mat.mainTexture = DownloadManager.LoadTexture("images/guild/guild_" + chl_guild_league,1,false);
							icon.GetComponent<Renderer>().material = new_mat;
							icon.gameObject.SetActive(true);

							boxname.GetComponent<TextMesh>().text = chl_guild_name;

							if(acceptWar != null)
							{
								// Only a guild rank of 3 or more can accept or decline a war;
								// lower ranks have both buttons hidden.
								if(DataMaster.instance.userData.guildData.grank >= 3)
								{
									xUIButton btn = acceptWar.GetComponent<xUIButton>();
									if(btn != null)
									{
										btn.doOnTap += (e)=>
										{
											// chl_guild_id is declared inside the loop, so each
											// row's handler keeps its own guild id.
											AcceptWar(chl_guild_id);
										};
									}
								}
								else
								{
									acceptWar.gameObject.SetActive(false);
								}
							}					

							if(declineWar != null)
							{
								if(DataMaster.instance.userData.guildData.grank >= 3)
								{
									xUIButton btn = declineWar.GetComponent<xUIButton>();
									if(btn != null)
									{
										btn.doOnTap += (e)=>
										{
											DeclineWar(chl_guild_id);
										};
									}
								}
								else
								{
									declineWar.gameObject.SetActive(false);
								}
							}

							if(bg != null)
							{
								xUIButton btn = bg.GetComponent<xUIButton>();
								if(btn != null)
								{
									btn.doOnTap += (e)=>
									{
										ShowGuildInfo(chl_guild_id);
									};
								}
							}
						}
						else if(msg.mtype == (int)guildBoardMessage.msgtype.WAR_DECLARATION_SENT || msg.mtype == (int)guildBoardMessage.msgtype.WAR_CONFIRM_SENT)
						{
							// Sent war notices parse the same three parts, but the row's title
							// stays the sender's nickname and the icon is left as set above.
							string[] tokens = msg_text.Split(":".ToCharArray());
							string chl_guild_id			= tokens[0];
							string chl_guild_league		= tokens[1];
							string chl_guild_name		= tokens[2];

							if(msg.mtype == (int)guildBoardMessage.msgtype.WAR_DECLARATION_SENT)
							{
								msg_text		= string.Format(LocalStrings.getText("GUILD_WAR_REJECT_SENT"),chl_guild_name);
							}
							else if(msg.mtype == (int)guildBoardMessage.msgtype.WAR_CONFIRM_SENT)
							{
								msg_text		= string.Format(LocalStrings.getText("GUILD_WAR_ACCEPT_SENT"),chl_guild_name);
							}

							boxname.GetComponent<TextMesh>().text = msg.nickname;
						}
						else
						{
							boxname.GetComponent<TextMesh>().text = msg.nickname;
						}

						// Fitted text is measured for its line count, which later sets how tall
						// the row is.
						msg_text = xUtil.ResolveTextSize(msg_text,26,20,true,true);
						int num_lines = xUtil.CountLines(msg_text);

						txt.GetComponent<TextMesh>().text = msg_text;

						// A rank of 0 shows as a blank label.
						if(msg.userRank == 0)
						{
							rank.GetComponent<TextMesh>().text = string.Empty;
						}
						else
						{
							rank.GetComponent<TextMesh>().text = msg.userRank.ToString();
						}

						// Age in seconds, sentval plus the time since userData.time was recorded;
						// the constants below are in seconds, so sec is 60, min 3600, hour 86400,
						// day 604800, month 2592000, year 31104000.
						int tm_stamp = msg.sentval + (int)(Time.time - DataMaster.instance.userData.time);
						int sec = 60;
						int min = sec * 60;
						int hour = min * 24;
						int day = hour * 7;
						int month = hour * 30;
						int year = month * 12;

						// Tested from largest to smallest, so tm_stamp 7200 passes min (3600) and
						// shows 2 with HOURS_AGO, while 60 or less shows EARLIER.
						if(tm_stamp > year)
						{
							sent.GetComponent<TextMesh>().text = ((int)(tm_stamp / year)) + LocalStrings.getText("YEARS_AGO");
						}
						else if(tm_stamp > month)
						{
							sent.GetComponent<TextMesh>().text = ((int)(tm_stamp / month)) + LocalStrings.getText("MONTHS_AGO");
						}
						else if(tm_stamp > day)
						{
							sent.GetComponent<TextMesh>().text = ((int)(tm_stamp / day)) + LocalStrings.getText("WEEKS_AGO");
						}
						else if(tm_stamp > hour)
						{
							sent.GetComponent<TextMesh>().text = ((int)(tm_stamp / hour)) + LocalStrings.getText("DAYS_AGO");
						}
						else if(tm_stamp > min)
						{
							sent.GetComponent<TextMesh>().text = ((int)(tm_stamp / min)) + LocalStrings.getText("HOURS_AGO");
						}
						else if(tm_stamp > sec)
						{
							sent.GetComponent<TextMesh>().text = ((int)(tm_stamp / sec)) + LocalStrings.getText("MINUTES_AGO");
						}
						else
						{
							sent.GetComponent<TextMesh>().text = LocalStrings.getText("EARLIER");
						}

						new_item.transform.parent = msgScroll.canvas.transform;
						new_item.transform.localPosition = new Vector3(0f,base_y,-5f);
						new_item.transform.localScale = Vector3.one;

						// Height comes from the prefab's border and grows only for text of more
						// than one line.
						int height = (int)border.height;
						int my_height = height;

						if(num_lines > 1)
						{
							// Each extra line adds 25 units: a border of 80 with 3 lines gives
							// 130, and the next row then starts 145 lower.
							my_height = height + ((num_lines - 1) * 25);

							border.height = my_height;

							// The separator line, sent label and collider are moved or resized by
							// the same amount so the row's layout matches its new height.
							line.transform.localPosition = new Vector3(line.transform.localPosition.x,-my_height - 2,line.transform.localPosition.z);
							sent.position += Vector3.down * ((num_lines - 1) * 25);

							border.Commit();

							BoxCollider col = new_item.GetComponent<BoxCollider>();
							if(col != null)
							{
								col.size = new Vector3(col.size.x,my_height,col.size.z);
								// Collider centered at half the height downward, because rows
								// extend down from their origin; the int division makes 130 give
								// -65.
								col.center = new Vector3(col.center.x,-(my_height / 2),col.center.z);
							}
						}

						touch.enabled = false;
						touch.doOnTap += (p)=>
						{

						};

						// The profile button stays only when the message has a positive member id
						// and a non-empty nickname; otherwise it is hidden.
						if(msg.member_id > 0)
						{
							if(msg.nickname != null)
							{
								if(msg.nickname.Length > 0)
								{
									xUIButton ib = info_button.GetComponent<xUIButton>();
									// Copied into a local so the handler opens this row's profile.
									int m_id = msg.member_id;
									ib.doOnTap += (p)=>
									{
										MenuMain.inst.OpenProfile(m_id);
									};
								}
								else
								{
									info_button.gameObject.SetActive(false);
								}
							}
							else
							{
								info_button.gameObject.SetActive(false);
							}							
						}
						else
						{
							info_button.gameObject.SetActive(false);
						}

						if(play_button != null)
						{
							xUIButton ib = play_button.GetComponent<xUIButton>();
							if(ib != null)
							{
								ib.doOnTap += (p)=>
								{
									MenuMain.inst.WatchReplay(game_type,game_id);
								};
							}
						}

						if(accept_request != null)
						{
							// Join requests can be answered only by a rank of 2 or more; my_rank
							// is read once at the start of the rebuild.
							if(my_rank >= 2)
							{
								xUIButton ib = accept_request.GetComponent<xUIButton>();
								if(ib != null)
								{
									ib.doOnTap += (p)=>
									{
										// 1 accepts and 0 denies; the reply is sent with the
										// message's sentstamp.
										ReplyToRequest(msg,1);
									};
								}
							}
							else
							{
								accept_request.gameObject.SetActive(false);
							}
						}

						if(deny_request != null)
						{
							if(my_rank >= 2)
							{
								xUIButton ib = deny_request.GetComponent<xUIButton>();
								if(ib != null)
								{
									ib.doOnTap += (p)=>
									{
										ReplyToRequest(msg,0);
									};
								}
							}
							else
							{
								deny_request.gameObject.SetActive(false);
							}
						}

						if(bd.bmessages[i].mtype == (int)guildBoardMessage.msgtype.JOIN_REQUEST
						||	bd.bmessages[i].mtype == (int)guildBoardMessage.msgtype.JOIN_REQUEST_GUEST)
						{
							int send_to_member = bd.bmessages[i].member_id;
							int send_max_cost = bd.bmessages[i].engunMaxCost;
							// The message's sentstamp is passed along as the stamp that names the
							// request being answered.
							int message_id = bd.bmessages[i].sentstamp;

							GameObject sendMembers = new_item.transform.Find("sendTroops").gameObject;
							GameObject sendSelf = new_item.transform.Find("sendSelf").gameObject;

							xUIButton ibTroops = sendMembers.GetComponent<xUIButton>();
							if(ibTroops != null)
							{
								int _game_id = bd.bmessages[i].game_id;

								// On another member's request the troop button opens the send
								// dialog and sendSelf is hidden; on the user's own request the
								// troop button is hidden and sendSelf is shown instead.
								if(int.Parse(DataManager.inst.memberId) != send_to_member)
								{
									sendSelf.SetActive(false);
									ibTroops.doOnTap += (p)=>
									{
										OpenSendTroopDialog(send_to_member,send_max_cost,message_id,_game_id);
									};
								}
								else
								{
									ibTroops.gameObject.SetActive(false);
									sendSelf.SetActive(true);
								}
							}
						}

						base_y -= (my_height + 15);
					}

					// Deferred recalculation, handled in Proc.
					doRecalcScroll = 2;
				}
			}
		}
	}

	void ShowGuildInfo(string guild_id_str)
	{
		// Ignores taps while any guarded request is pending; the flag is cleared in GuildInfoOK,
		// DenyWarOK or AcceptWarOK.
		if(isRequesting)
		{
			return;
		}

		isRequesting = true;

		guildSearchRequestParam param = new guildSearchRequestParam();
		param.guild_id = (int.Parse(guild_id_str));
		param.sword = "none";

		// Fresh result object that the request fills before GuildInfoOK reads it.
		searchResult = new guildSearchDataObject();

		DataRequest dr = new DataRequest(DataRequest.REQUEST_NAME.GUILD_SEARCH);
		dr.dataObject = searchResult;
		dr.SetParam(param);
		// The callback name is given as a string and resolved on this GameObject when the request
		// succeeds.
		DataControl.inst.StartRequest(dr,base.gameObject,"GuildInfoOK",null,null,true);
	}

	void GuildInfoOK()
	{
		isRequesting = false;

		List<guildDataObject> data = searchResult.guild_list;

		GameObject post_dlg = (GameObject)Instantiate(Resources.Load("gui/popup/DLGGuildDetail"));
		if(post_dlg != null)
		{
			DLGGuildDetail post_script = post_dlg.GetComponent<DLGGuildDetail>();
			if(post_script != null)
			{			
				// Shows the first guild in the result list together with its member limit.
				post_script.SetData(data[0],searchResult.member_max);

				// Placed in front of the board in depth.
				post_script.zPosition = -1400f;

				post_script.OnClose = (int x)=>{};
			}
		}
	}

	void DeclineWar(string guild_id_str)
	{
		if(isRequesting)
		{
			return;
		}

		isRequesting = true;

		guildSearchRequestParam param = new guildSearchRequestParam();
		// The request carries both the user's guild and the challenger's guild id.
		param.guild_id = (DataMaster.instance.userData.guildData.guild_id);
		param.challenge_guild_id = (int.Parse(guild_id_str));

		searchResult = new guildSearchDataObject();

		DataRequest dr = new DataRequest(DataRequest.REQUEST_NAME.DENY_WAR_CHALLENGE);
		dr.dataObject = DataMaster.instance.allDataReciever;
		dr.SetParam(param);
		DataControl.inst.StartRequest(dr,base.gameObject,"DenyWarOK",null,null,true);
	}

	void DenyWarOK()
	{
		isRequesting = false;

		// Sets the board's running flag and marks it updated so the next showDelay tick in Proc
		// rebuilds the list.
		MenuMain.inst.keijiban.running = true;
		MenuMain.inst.keijiban.msgUpdated = true;
	}

	void AcceptWar(string guild_id_str)
	{
		if(isRequesting)
		{
			return;
		}

		isRequesting = true;

		guildSearchRequestParam param = new guildSearchRequestParam();
		param.guild_id = (DataMaster.instance.userData.guildData.guild_id);
		param.challenge_guild_id = (int.Parse(guild_id_str));

		searchResult = new guildSearchDataObject();

		DataRequest dr = new DataRequest(DataRequest.REQUEST_NAME.ACCEPT_WAR_CHALLENGE);
		dr.dataObject = DataMaster.instance.allDataReciever;
		dr.SetParam(param);
		DataControl.inst.StartRequest(dr,base.gameObject,"AcceptWarOK",null,null,true);
	}

	void AcceptWarOK()
	{
		isRequesting = false;

		// Same follow-up as DenyWarOK: the board is marked updated and the list is rebuilt on the
		// next check.
		MenuMain.inst.keijiban.running = true;
		MenuMain.inst.keijiban.msgUpdated = true;
	}

	void ReplyToRequest(guildBoardMessage msg,int reply)
	{
		guildRequestParam param = new guildRequestParam();

		param.guild_id = (DataMaster.instance.userData.guildData.guild_id);
		param.action = ("joinreply");
		param.reply = (reply);
		param.stamp = (msg.sentstamp);

		DataRequest dr = new DataRequest(DataRequest.REQUEST_NAME.GUILD_UPDATE);
		dr.SetParam(param);
		dr.dataObject = DataMaster.instance.allDataReciever;
		// JoinReplyOK does nothing, so the list changes only when the board later marks itself
		// updated.
		DataControl.inst.StartRequest(dr,base.gameObject,"JoinReplyOK",null,null,true);

	}

	void JoinReplyOK()
	{
	}

	public override void Proc()
	{
		if(keyboard_stat == 1)
		{
			if(tKeyboard != null)
			{
				if(tKeyboard.active)
				{
					// Trims text typed past MAX_MSG_LEN; for example 110 characters are cut to
					// 104, both on the keyboard and in the draft.
					if(tKeyboard.text.Length > MAX_MSG_LEN)
					{
						tKeyboard.text = tKeyboard.text.Substring(0,MAX_MSG_LEN);
						current_msg_text = tKeyboard.text;
					}
				}
			}

			if(tKeyboard == null)
			{
				keyboard_stat = 0;
			}
			else if(tKeyboard.done || tKeyboard.wasCanceled)
			{
				if(!tKeyboard.wasCanceled)
				{
					current_msg_text = tKeyboard.text;
				}
				sendText.text = current_msg_text;
				keyboard_stat = 0;
				tKeyboard = null;
			}
			else
			{
				// While typing, the label mirrors the live keyboard text.
				sendText.text = tKeyboard.text;
			}
		}

		// New messages are checked at most once every 2 seconds, whatever keijiban.msgUpdated is
		// set to between checks.
		showDelay -= Time.deltaTime;
		if(showDelay < 0)
		{
			if(MenuMain.inst.keijiban.msgUpdated)
			{
				ShowMessages();
				MenuMain.inst.keijiban.msgUpdated = false;
			}

			showDelay = 2f;
		}

		if(doRecalcScroll > 0)
		{
			--doRecalcScroll;
			// Runs on the second tick after ShowMessages, so Calc measures the new rows before the
			// old offset is restored.
			if(doRecalcScroll <= 0)
			{
				msgScroll.Calc();
				msgScroll.ScrollTo(oldScrollPos);
			}
		}
	}

	void OpenSendTroopDialog(int send_to_id,int max_cost,int stamp,int game_id)
	{
		GameObject post_dlg = (GameObject)Instantiate(Resources.Load("gui/popup/DLGSendTroops"));
		
		if(post_dlg != null)
		{
			// The board's running flag is cleared while the troop dialog is open; it is set again
			// at once on cancel, or in OnSendEngunOK after a send.
			MenuMain.inst.keijiban.running = false;

			post_dlg.transform.parent = this.transform;

			DLGSendTroops post_script = post_dlg.GetComponent<DLGSendTroops>();

			if(post_script != null)
			{
				// Passes max_cost, the request's engunMaxCost, to the dialog's FilterOutParty.
				post_script.FilterOutParty(max_cost);

				post_script.OnClose = (r)=>
				{
					// A selectedChar of 0 or less means nothing was chosen.
					if(post_script.selectedChar > 0)
					{						
						SendReinforcements(post_script.selectedChar,send_to_id,stamp,game_id);
					}
					else
					{
						MenuMain.inst.keijiban.running = true;
					}
				};				
			}
		}
	}

	void SendReinforcements(int m_char_id,int to_member,int stamp,int game_id)
	{
		DataRequest dr = new DataRequest(DataRequest.REQUEST_NAME.SEND_ENGUN);
		engunSendRequestParam param = new engunSendRequestParam();

		param.send_member_char_id = m_char_id;
		param.to_member_id = to_member;
		param.guild_id = DataMaster.instance.userData.guildData.guild_id;
		// The stamp and game id tie the reinforcement to the join request it answers.
		param.stamp = stamp;
		param.game_id = game_id;

		dr.dataObject = DataMaster.instance.allDataReciever;
		dr.SetParam(param);
		DataControl.inst.StartRequest(dr,gameObject, "OnSendEngunOK",null,null, true);		
	}

	public void OnSendEngunOK()
	{
		// Turns the board's running flag back on after a send, ending the pause begun in
		// OpenSendTroopDialog.
		MenuMain.inst.keijiban.running = true;
	}

	public override void UpdateOpen(float v)
	{
		transform.localScale = Vector3.one;

		// v runs from 0 to 1 and is eased, sliding the popup from hidden to shown; UpdateClose
		// runs the same path in reverse.
		this.gameObject.transform.localPosition = Vector3.Lerp(hidePos,origPos,TweenFunc.easeInOutSine(0f,1f,v));
	}

	public override void UpdateClose(float v)
	{
		this.gameObject.transform.localPosition = Vector3.Lerp(origPos,hidePos, TweenFunc.easeInOutSine(0f,1f,v));
	}
}
