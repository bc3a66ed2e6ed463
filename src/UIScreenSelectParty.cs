/*
 * Lets the player pick one of several parties, shows that party's attack, HP and defense with
 * KuniPower bonuses, and sends the request that opens the battle. Init chooses the stage record
 * from main.battle, builds one party canvas per scroll tick and links tick changes to
 * GameCurrentData.partyID and ChangePartyPanel. Proc runs each frame: the first call sets up the
 * default party, and every call runs the troop-request countdown and the stamina display flip.
 * StartBattle refreshes needStamina and needChar, then StageStart runs its checks, each able to
 * open a dialog and stop, before sending the request. Its callback, OnStageOpenOK, copies the
 * selection into GameCurrentData and loads the Game level.
 */
using System;
using UnityEngine;

public class UIScreenSelectParty : UIScreen
{
	/// <summary>
	/// Cached by StartChild from the child named ScrollPartySelect; Init reads it, so it must be
	/// set by then.
	/// </summary>
	xUIScroll ScrollPartySelect;

	public xUIButton BringEngunCheck;
	public xUIButton RequestButton;
	public GameObject button_join_guild;
	public GameObject f_icon;
	/// <summary>
	/// Init writes one canvas per party, so the array needs at least DataManager.PARTY_MAX slots.
	/// </summary>
	public UIPartyCanvas[] pCanvases;

	public shadowText req_wait;

	gameDataObject	gameData;
	/// <summary>
	/// Count of cards in the chosen party whose charged stamina is below the stage cost;
	/// ChangePartyPanel sets it and StageStart opens the charge dialog while it is above zero.
	/// </summary>
	int				needStamina;
	/// <summary>
	/// Stays true when ChangePartyPanel finds no card with a uicard, including a null or empty
	/// canvas; StageStart will not start the battle while it is true.
	/// </summary>
	bool			needChar;
	/// <summary>
	/// While true, DoRequestTimer returns at once; RequestTroopsQuick clears it to restart the
	/// countdown.
	/// </summary>
	bool noTroopButton = false;

	shadowText V_attack;
	shadowText V_hp;
	shadowText V_def;

	shadowText KV_attack;
	shadowText KV_hp;
	shadowText KV_def;

	public exSprite[]	tickson;
	public AlphaBlink[]	arrows;

	public System.Action OnStartBattle;

	public shadowText friendName;
	public shadowText friendText;

	userStageDataObjectStage stageDat;
	
	//stamina				
	float stamTake = 360f;
	/// <summary>
	/// Seconds left before ShowStaminaChange flips the card display; stamView 0 means the next flip
	/// shows stamina after the stage cost.
	/// </summary>
	float stamChangeTimer = 2f;
	int stamView = 0;

	/// <summary>
	/// Set just before the open request is sent; it blocks StartBattle and freezes the stamina
	/// flip, and nothing in this class sets it back.
	/// </summary>
	bool requestingBattle = false;


	/// <summary>
	/// Makes Proc run ChangePartyPanel for the default party only on its first call.
	/// </summary>
	bool defaultPartyChecked = false;
	/// <summary>
	/// Set once the player accepts the shield warning, so the StageStart call made from that dialog
	/// skips the warning.
	/// </summary>
	bool loseShieldOK = false;

	/// <summary>
	/// 1 counts the sent character in the stats and sends it with the battle request; 0 leaves it
	/// out. ToggleBringEngun flips it.
	/// </summary>
	int UseEngun = 1;


	public override string GetTitleName()
	{
		return LocalStrings.getText("ORGANIZE_SELECTION");
	}

	public override void Init()
	{
		base.Init();
		name = LocalStrings.getText("ORGANIZE_SELECTION");

		// The scroll is set to the same default index below, so partyID and the shown tick match
		// from the start.
		GameCurrentData.partyID = DataMaster.instance.userData.charData.defaultParty;

		// stageDat's usestamina becomes stamTake and the threshold in ChangePartyPanel;
		// multiplayer has no stage record, so a blank one carries only the area stamina cost.
		if (main.battle == BATTLE_TYPE.EVENT)
		{
			stageDat = DataMaster.instance.userData.eventData.GetEventByID(main.EventId);
		}
		else if (main.battle == BATTLE_TYPE.MULTIP)
		{
			stageDat = new userStageDataObjectStage();
			stageDat.usestamina = DataMaster.instance.systemData.areaStaminaCost;
		}
		else if (main.battle == BATTLE_TYPE.WAR)
		{
			stageDat = DataMaster.instance.warDetail.GetStageByID(main.WarStageId);
		}
		else { 
			stageDat = DataMaster.instance.userData.stageData.areas[main.AreaId].stages[main.StageId];
		}

		// Canvases sit one tick apart, starting half a tick in: with tickSize 200, parties land at
		// 100, 300, 500 and so on.
		float odist = ScrollPartySelect.tickSize;
		float dist = odist / 2;

		ScrollPartySelect.ClearCanvasData();
		ScrollPartySelect.TickIsReverse = true;

		GameObject partyCanvasObj = Resources.Load("prefabs/util/party_base_short") as GameObject;
		for (int i = 0; i < DataManager.PARTY_MAX; i++)
		{
			GameObject newCanvasP = UnityEngine.Object.Instantiate(partyCanvasObj) as GameObject;
			newCanvasP.transform.parent = ScrollPartySelect.canvas.transform;
			newCanvasP.transform.localScale = Vector3.one;
			newCanvasP.transform.localPosition = new Vector3(dist, -5, -2);

			Transform tPartyId = newCanvasP.transform.Find("title");
			if (tPartyId != null)
			{
				// The title is the CORPS text plus a one-based number, so party index 0 shows as
				// 1.
				tPartyId.GetComponent<shadowText>().SetText(LocalStrings.getText("CORPS") + (i + 1));
			}

			pCanvases[i] = newCanvasP.GetComponent<UIPartyCanvas>();
			pCanvases[i].PartyIndex = i;
			pCanvases[i].IconScale = 1;
			pCanvases[i].settable = false;
			pCanvases[i].PartyChange = false;
			dist += odist;
		}

		for (int i = 0; i < tickson.Length; i++)
		{
			// All markers start hidden; ChangePartyPanel later shows only the one for the chosen
			// party.
			tickson[i].gameObject.SetActive(false);
		}

		// The default tick is set before OnTickChanged gets its handler, so that first set cannot
		// reach the handler; Proc covers the default party instead.
		ScrollPartySelect.Calc();
		ScrollPartySelect.SetTickIndex(DataMaster.instance.userData.charData.defaultParty, false);
		ScrollPartySelect.OnTickChanged += (tick) =>
		{
			GameCurrentData.partyID = tick;
			ChangePartyPanel(tick);
		};

		stamTake = stageDat.usestamina;

		req_wait.gameObject.SetActive(false);
		button_join_guild.SetActive(false);
		RequestButton.gameObject.SetActive(false);

		// A sent character shows the friend card and toggle; with no guild the join button shows
		// and the countdown is switched off; in a guild without one, the request button and
		// countdown run.
		if (DataMaster.instance.userData.guildData != null && DataMaster.instance.userData.guildData.sendChars != null && DataMaster.instance.userData.guildData.sendChars.Count > 0)
		{
			SetEngunIcon(); 
			friendName.gameObject.SetActive(true);
			friendText.gameObject.SetActive(true);
			BringEngunCheck.gameObject.SetActive(true);
		}else{
			friendName.gameObject.SetActive(false);
			friendText.gameObject.SetActive(false);
			BringEngunCheck.gameObject.SetActive(false);
			// A missing guildData is treated the same as having no guild.
			if(DataMaster.instance.userData.guildData == null || DataMaster.instance.userData.guildData.guild_id == 0) {
				button_join_guild.SetActive(true);
				noTroopButton = true;
			} else { 
				RequestButton.gameObject.SetActive(true);
				DoRequestTimer();
			}
		}

		for (int i = 0; i < arrows.Length; i++)
            arrows[i].gameObject.SetActive(false);
	}


	public override void InitFadeOut()
	{
		for (int i = 0; i < arrows.Length; i++)
        {
            arrows[i].gameObject.SetActive(false);
        }
	}

	public override void OnFadeInComplete()
	{
		for (int i = 0; i < arrows.Length; i++)
		{
			arrows[i].gameObject.SetActive(true);
		}
	}

	void SetEngunIcon()
	{
		// Only the first sent character is used. main.sendCharDataObject is then read by
		// CalcParty, StageStart and OnStageOpenOK. Setting noTroopButton stops further
		// DoRequestTimer work, and CalcParty is rerun so the stats include this card.
		main.sendCharDataObject = DataMaster.instance.userData.guildData.sendChars[0];	

		CardManager cman = new CardManager();
        cman.Init(main.sendCharDataObject.char_id, 0, main.sendCharDataObject.level);
        cman.MakeAndShowCard(f_icon,1,"card_base");
		noTroopButton = true;
        friendName.SetText(DataMaster.instance.userData.guildData.sendChars[0].nickname);
        req_wait.gameObject.SetActive(false);
		CalcParty(GameCurrentData.partyID);

	}
	void DoRequestTimer()
	{
		
		if (noTroopButton)
			return ;

		if(MenuMain.inst.keijiban != null)
			MenuMain.inst.keijiban.Poll();


		// Checked every frame, so once a sent character appears the request UI is swapped for the
		// friend card.
		if (DataMaster.instance.userData.guildData != null && DataMaster.instance.userData.guildData.sendChars != null && DataMaster.instance.userData.guildData.sendChars.Count > 0)
		{
			button_join_guild.SetActive(false);
			RequestButton.gameObject.SetActive(false);

			f_icon.SetActive(true);

			SetEngunIcon();
			friendName.gameObject.SetActive(true);
			friendText.gameObject.SetActive(true);
			BringEngunCheck.gameObject.SetActive(true);
			return;
		}

		// Seconds since the last troop request. RequestTroopsQuick stores minus the elapsed time,
		// so the value starts at 0: request at elapsed 100 stores -100, and at elapsed 220 this
		// gives 120.
		int endTime = DataMaster.instance.userData.guildData.lastrequestval + (int)(Time.time - DataMaster.instance.userData.time);

		if (DataMaster.instance.userData.guildData != null && DataMaster.instance.userData.guildData.sendChars != null)
		{
			// Within 300 seconds of a request the button is greyed and disabled, its label hidden
			// and the wait text shows the time left.
			if (endTime < 300)     //5分
			{
				RequestButton.enabled = false;
				RequestButton.SetColor(new Color(0.5f, 0.5f, 0.5f, 1f));
				req_wait.gameObject.SetActive(true);
				RequestButton.GetComponentsInChildren<shadowText>(true)[0].gameObject.SetActive(false);

				if (endTime < 300)
				{
					// With endTime 120, remain is 180, giving 3 minutes and 0 seconds; under a
					// minute only seconds are shown.
					int remain = 300 - endTime;
					int min = remain / 60;
					remain -= min * 60;
					if (min > 0)
					{
						req_wait.SetText("" + min + LocalStrings.unit_min[LocalStrings.LANG] + remain + LocalStrings.unit_sec[LocalStrings.LANG]);
					}
					else
					{
						req_wait.SetText("" + remain + LocalStrings.unit_sec[LocalStrings.LANG]);
					}
				}
			}
			else
			{
				// Once the wait is over the button is enabled again and noTroopButton stops
				// further updates until the next request.
				RequestButton.enabled = true;
				RequestButton.GetComponentsInChildren<shadowText>(true)[0].gameObject.SetActive(true);
				RequestButton.SetColor(Color.white);
				req_wait.gameObject.SetActive(false);
				noTroopButton = true;
			}
		}
	}

	/// <summary>
	/// dir is a step given as text, such as "1" or "-1"; int.Parse throws if it is not a number.
	/// Taps are ignored while the scroll moves, and the result must stay in 0 to 4.
	/// </summary>
	public void ScrollParty(string dir)
	{
		if (!ScrollPartySelect.isScrollIdle())
		{
			return;
		}

		int delta = int.Parse(dir);
		int newp = ScrollPartySelect.GetTickIndex() + delta;
		if (newp >= 0 && newp < 5)
		{
			ScrollPartySelect.SetTickIndex(newp, true);
		}
	}

	/// <summary>
	/// Children are matched by exact name; the bonus labels are the lowercase kv_ names.
	/// </summary>
	protected override void StartChild(Transform child)
	{
		base.StartChild(child);

		if(child.name == "ScrollPartySelect")
		{
			ScrollPartySelect = child.GetComponent<xUIScroll>();
		}
		else if (child.name == "V_attack")
		{
			V_attack = child.GetComponent<shadowText>();
		}
		else if (child.name == "V_hp")
		{
			V_hp = child.GetComponent<shadowText>();
		}
		else if (child.name == "V_def")
		{
			V_def = child.GetComponent<shadowText>();
		}
		else if (child.name == "kv_attack")
		{
			KV_attack = child.GetComponent<shadowText>();
		}
		else if (child.name == "kv_hp")
		{
			KV_hp = child.GetComponent<shadowText>();
		}
		else if (child.name == "kv_def")
		{
			KV_def = child.GetComponent<shadowText>();
		}
	}

	/// <summary>
	/// Reloads each card of each party by its uniqueID, so values changed elsewhere, such as
	/// stamina after a charge, are seen by ChangePartyPanel.
	/// </summary>
	void RefreshCards()
	{
		for (int i = 0; i < pCanvases.Length; i++)
		{
			if (pCanvases[i] != null) {
				CardManager[] cs = pCanvases[i].cards;
				for (int j = 0; j < cs.Length; j++)
				{
					if(cs[j]==null)continue;
					cs[j].OnReloadData(cs[j].uniqueID);
				}
			}
		}
	}
	
	/// <summary>
	/// needChar and needStamina are reset before the guard, so a null or empty canvas leaves
	/// needChar true, and the markers and stats are not updated.
	/// </summary>
	void ChangePartyPanel(int party_id)
	{
		UIPartyCanvas canvas = pCanvases[party_id];

		//char check
		needChar = true;
		needStamina = 0;

		if(canvas==null || canvas.cards==null || canvas.cards.Length==0){
			return;
		}

		for (int i = 0; i < tickson.Length; i++)
		{
			tickson[i].gameObject.SetActive(i == party_id);
		}
	
		int stam = stageDat.usestamina;
		
		for (int i = 0; i < canvas.cards.Length; i++)
		{
			if (canvas.cards[i] == null || canvas.cards[i].uicard == null) { continue; }
			needChar = false;

			//stam charge
			int now_stam = canvas.cards[i].userData.stamina + (int)(Time.time - DataMaster.instance.userData.time);
			if (now_stam > DataManager.inst.KuniPower.maxStam)
			{
				now_stam = DataManager.inst.KuniPower.maxStam;
			}
			if (now_stam < stam)
			{
				needStamina++;
			}
 		}
		CalcParty(party_id);
		
	}

	/// <summary>
	/// Out-of-range indexes zero the base labels only; the bonus labels keep their old text. Card
	/// stats are arrays indexed by level minus one, so levels are one-based.
	/// </summary>
	void CalcParty(int party_id)
	{
		if (party_id < 0 || party_id >= pCanvases.Length)
		{
			V_attack.SetText("0");
			V_hp.SetText("0");
			V_def.SetText("0");
			return;
		}

		UIPartyCanvas canvas = pCanvases[party_id];

		//国力による増減
		float attack = 0, hp = 0, defend = 0;
		float kuniAtk = 0, kuniDef = 0, kuniHP = 0;

		int CarScoreTotal = 0;

		if (canvas != null)
		{
			// cost is rebuilt here as the sum of the cards' leadership.
			canvas.cost = 0;

			for (int i = 0; i < canvas.CardCount; i++)
			{
				if (canvas.cards != null && canvas.cards[i]!=null && canvas.cards[i].data != null)
				{
					// HP is scaled by ucount(level)/12: a ucount of 6 gives 0.5, so 1000 HP adds
					// 500.
					float mag = canvas.cards[i].data.ucount(canvas.cards[i].level) / 12f;

					canvas.cards[i].uicard.P_lvl = canvas.cards[i].level;

					attack   += canvas.cards[i].data.attack[canvas.cards[i].level - 1];
					CarScoreTotal  += canvas.cards[i].data.leadership;
					canvas.cost  += canvas.cards[i].data.leadership;
					// Base HP is truncated per card, while kuniHP keeps the fraction until the
					// final cast.
					hp       += (int)(canvas.cards[i].data.hp[canvas.cards[i].level - 1]     * mag);
					defend   += canvas.cards[i].data.defense[canvas.cards[i].level - 1];

					int race = canvas.cards[i].data.race;
					kuniAtk += canvas.cards[i].data.attack[canvas.cards[i].level -1] * DataManager.inst.KuniPower.KuniRace[race].attack;
					kuniDef += canvas.cards[i].data.defense[canvas.cards[i].level -1] * DataManager.inst.KuniPower.KuniRace[race].defend;
					kuniHP += canvas.cards[i].data.hp[canvas.cards[i].level -1] * mag * DataManager.inst.KuniPower.KuniRace[race].hp;
				}
			}
		}

		// The sent character counts only while UseEngun is 1, using its own level and the card
		// data looked up by its char_id.
		if (main.sendCharDataObject != null && UseEngun == 1)
		{
			int id = main.sendCharDataObject.char_id;
			int lvl = main.sendCharDataObject.level;
			charCardDataObject cardData = DataMaster.instance.charData.GetCardDataByID(id);
			float mag = cardData.ucount(lvl) / 12f;
			attack += cardData.attack[lvl - 1];
			hp += cardData.hp[lvl - 1] * mag;
			defend += cardData.defense[lvl - 1];

			int race = cardData.race;
			kuniAtk += cardData.attack[lvl -1] * DataManager.inst.KuniPower.KuniRace[race].attack;
			kuniDef += cardData.defense[lvl -1] * DataManager.inst.KuniPower.KuniRace[race].defend;
			kuniHP += cardData.hp[lvl -1] * mag * DataManager.inst.KuniPower.KuniRace[race].hp;
		}

		// Bonus = base times the KuniAll multiplier plus the per-race sums, each truncated: attack
		// 1000, multiplier 0.1 and kuniAtk 50.7 give +150, and the shown attack becomes 1150.
		int totalatk = (int)(attack * DataManager.inst.KuniPower.KuniAll.attack);		//国力による増加
		int totalhp = (int)(hp * DataManager.inst.KuniPower.KuniAll.hp);
		int totaldef = (int)(defend * DataManager.inst.KuniPower.KuniAll.defend);

		totalatk += (int)kuniAtk;
		totalhp += (int)kuniHP;
		totaldef += (int)kuniDef;

		attack += totalatk;
		hp += totalhp;
		defend += totaldef;

		KV_attack.SetText("+" + totalatk);
		KV_hp.SetText("+" + totalhp);
		KV_def.SetText("+" + totaldef);

		V_attack.SetText(""+(int)attack);

		V_hp.SetText(""+(int)hp);
		
		V_def.SetText(""+(int)defend);

	}

	public override void Proc()
	{
		base.Proc();
		
		// Init does not call ChangePartyPanel, so this first frame fills needChar, needStamina,
		// the marker and the stats for the default party.
		if (!defaultPartyChecked)
		{
			defaultPartyChecked = true;
			ChangePartyPanel(DataMaster.instance.userData.charData.defaultParty);
		}

		DoRequestTimer();
		ShowStaminaChange();

	}

	/// <summary>
	/// Every 2 seconds, alternates the current party's cards between stamina after the stage cost
	/// and current stamina. The timer and phase carry over when the party changes.
	/// </summary>
	void ShowStaminaChange()
	{
		if (requestingBattle)
		{
			return;
		}

		int party_id = ScrollPartySelect.GetTickIndex();
		stamChangeTimer -= Time.deltaTime;
		if (stamChangeTimer < 0f)
		{
			if (stamView == 0)
			{
				for (int i = 0; i < pCanvases[party_id].cards.Length; i++)
				{
					if (pCanvases[party_id].cards[i] != null && pCanvases[party_id].cards[i].uicard != null)
					{
						pCanvases[party_id].cards[i].uicard.ShowTakenStamina(pCanvases[party_id].cards[i].userData, stamTake);
					}
				}
				stamView = 1;
			}
			else
			{
				for (int i = 0; i < pCanvases[party_id].cards.Length; i++)
				{
					if (pCanvases[party_id].cards[i] != null && pCanvases[party_id].cards[i].uicard != null)
					{
						pCanvases[party_id].cards[i].uicard.ShowCurrentStamina(pCanvases[party_id].cards[i].userData);
					}
				}
				stamView = 0;
			}
			stamChangeTimer = 2f;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	/// <summary>
	/// Recomputes the current party first, so StageStart sees fresh needStamina and needChar.
	/// </summary>
	public void StartBattle()
	{
		if (requestingBattle)
		{
			return;
		}
		ChangePartyPanel(ScrollPartySelect.GetTickIndex());

		if (OnStartBattle != null)
		{
			OnStartBattle();
		}

		StageStart("");
	}

	/// <summary>
	/// Checks run in order: stamina cost above the maximum, the multiplayer shield, stamina short,
	/// then an empty party. Each opens a dialog and returns, and the dialogs that allow it call
	/// this method again.
	/// </summary>
	public void StageStart(string v)
	{
		if (DataManager.inst.KuniPower.maxStam < stamTake)
		{
			CommonPopup mes = (CommonPopup)OpenDialog("DLGConfirm");
			mes.SetMessage(LocalStrings.getText("NOT_ENOUGH_STAMINA"));
			return;
		}

		if (main.battle == BATTLE_TYPE.MULTIP)
		{
			// Shield seconds left: the stored shield minus the time passed. Above 5 the player
			// must confirm, and only result 2 goes on.
			int shield = DataManager.inst.shield - (int)(Time.time - DataMaster.instance.userData.time);
			if (shield > 5 && !loseShieldOK)
			{
				CommonPopup mes = OpenDialog("DLGConfirmDeny", (r) =>
				{
					if (r == 2)
					{
						loseShieldOK = true;
						StageStart(v);
					}
				});

				mes.SetMessage(LocalStrings.getText("ASK_CONFIRM_ATTACK"));
				return;
			}
		}

		if (needStamina > 0)
		{
			// Result 2 reloads the cards, recomputes and retries; result 3 opens the crystal shop;
			// other results just close the dialog.
			DLGStaminaCharge stamc = (DLGStaminaCharge)OpenDialog("DLGStaminaCharge", (x) =>
			{
				switch (x)
				{
					case 2:
						RefreshCards();
						ChangePartyPanel(ScrollPartySelect.GetTickIndex());
						main.Header.UpdateUser();
						StageStart("");
						break;
					case 3:
						main.ShopTypeId = 0;
						main.LoadScreen("ScreenShopCrystal");
						break;
				}
			});

			stamc.need = needStamina;
			if (main.battle == BATTLE_TYPE.EVENT)
			{
				stamc.eventID = main.EventId;
			}
			else if (main.battle == BATTLE_TYPE.MULTIP)
			{
				stamc.multiplayer = 1;
			}
			else 
			{
				// The stage whose cost was checked: a war castle's id in a war.
				stamc.stageID = stageDat.id;
			}
			// The server side takes the party number one-based, as in PartyID below.
			stamc.party = ScrollPartySelect.GetTickIndex() + 1;
			return;
		}

		if (needChar)
		{
			CommonPopup mes = OpenDialog("DLGConfirm");
			mes.SetMessage(LocalStrings.getText("PUT_TROOPS_ON_PARTY"));
			return;
		}

		stageOpenParam param = new stageOpenParam();
		
        if (main.sendCharDataObject != null && UseEngun == 1)
        {
            param.FriendID = main.sendCharDataObject.sender_id;
            param.FriendMonsterID = main.sendCharDataObject.char_id;
        }
        else
        {
            param.FriendID = 0;
            param.FriendMonsterID = 0;
        }

        param.PartyID = ScrollPartySelect.GetTickIndex() + 1;
		
		DataRequest request = null;
		// Each battle type picks a request name and the object the response is written into. The
		// war and multiplayer objects live on DataMaster, where OnStageOpenOK reads their error
		// field.
		if (main.battle == BATTLE_TYPE.EVENT)
		{
			param.EventID = main.EventId;
			param.EventArID = DataMaster.instance.userData.eventData.evareas[main.EventAreaIndex].id;
			request = new DataRequest(DataRequest.REQUEST_NAME.EVENT_OPEN);
			gameData = new gameDataObject();
			request.dataObject = gameData; 
		}
		else if (main.battle == BATTLE_TYPE.MULTIP)
		{
			request = new DataRequest(DataRequest.REQUEST_NAME.MULTIP_OPEN);
			param.MPMemberID = main.MPMemberID;
			param.MPRevenge = main.MPRevenge;
			DataMaster.instance.multipData = new multipDataObject();
			request.dataObject = DataMaster.instance.multipData;
		}
		else if (main.battle == BATTLE_TYPE.WAR)
		{
			request = new DataRequest(DataRequest.REQUEST_NAME.WARATTACK_OPEN);
			param.WarStageId = main.WarStageId;
			DataMaster.instance.warData = new warGameDataObject();
			request.dataObject = DataMaster.instance.warData;
		}
		else
		{
			param.AreaID = DataMaster.instance.userData.stageData.areas[main.AreaId].id;
			param.StageID = DataMaster.instance.userData.stageData.areas[main.AreaId].stages[main.StageId].id;
			request = new DataRequest(DataRequest.REQUEST_NAME.STAGE_OPEN);
			gameData = new gameDataObject();
			request.dataObject = gameData;
		}

		int party_id = ScrollPartySelect.GetTickIndex();

		float maxRecTime = 0;

		// Each card is shown with its stamina after the stage cost before the request goes out.
		for (int i = 0; i < pCanvases[party_id].cards.Length; i++)
		{
			if (pCanvases[party_id].cards[i] != null && pCanvases[party_id].cards[i].uicard != null)
			{
				pCanvases[party_id].cards[i].uicard.ShowBattleStartStamina(pCanvases[party_id].cards[i].userData, stamTake);
				float recharge = pCanvases[party_id].cards[i].uicard.CalcRecharge(pCanvases[party_id].cards[i].userData,stamTake);
				if (recharge > maxRecTime)
				{
					maxRecTime = recharge;
				}
			}
		}

		// Set before sending, so repeat taps and the stamina flip stop; the request names
		// OnStageOpenOK on this object as its callback.
		requestingBattle = true;
		request.SetParam(param);
		DataControl.inst.StartRequest(request, gameObject, "OnStageOpenOK");
	}

	public void RequestTroopsQuick()
	{
		if(MenuMain.inst.keijiban != null)
		{
			MenuMain.inst.keijiban.SendKeiMessage(LocalStrings.getText("QUICK_ASK_TROOPS"),1);
        	// Storing minus the elapsed time makes endTime in DoRequestTimer start at 0, and
        	// clearing noTroopButton restarts the countdown.
        	DataMaster.instance.userData.guildData.lastrequestval = -(int)(Time.time - DataMaster.instance.userData.time);
			noTroopButton = false;
		}     
	}

	public void JoinGuild()
	{
		main.LoadScreen("ScreenGuild");
		return ;
	}

	/// <summary>
	/// Only war and multiplayer responses are checked for an error; a non-empty one shows a dialog
	/// that goes back on close.
	/// </summary>
	public void OnStageOpenOK()
	{
		string mes = "";
		if(main.battle == BATTLE_TYPE.WAR) {
			if (DataMaster.instance.warData.error!=null && DataMaster.instance.warData.error.Length>0)
			{
				mes = DataMaster.instance.warData.error;
			}
		}else if(main.battle == BATTLE_TYPE.MULTIP) {
			if (DataMaster.instance.multipData.error!=null && DataMaster.instance.multipData.error.Length>0)
			{
				mes = DataMaster.instance.multipData.error;
			}
		}

		if (mes.Length>0)
		{
			CommonPopup p = OpenDialog("DLGConfirm",(r)=>
			{
				main.GoBack("");
			});
			p.SetMessage(mes);
			return;
		}

		//一応データ渡しとく
		GameCurrentData.EventID = main.EventId;
		GameCurrentData.EventArIndex = main.EventAreaIndex;
		GameCurrentData.StageIndex = main.StageId;
		GameCurrentData.AreaIndex = main.AreaId;
		GameCurrentData.battle = main.battle;
		GameCurrentData.WarStageID = main.WarStageId;
		

        // Friend fields are zeroed when no sent character is brought, matching the request
        // parameters.
        if (main.sendCharDataObject != null && UseEngun == 1)
        {
            GameCurrentData.friendID = main.sendCharDataObject.sender_id;
            GameCurrentData.friendCharID = main.sendCharDataObject.char_id;
            GameCurrentData.friendCharLvl = main.sendCharDataObject.level;
        }
        else
        {
            GameCurrentData.friendID = 0;
            GameCurrentData.friendCharID = 0;
            GameCurrentData.friendCharLvl = 0;
        }

		main.LoadLevel("Game");
	}

    /// <summary>
    /// Flips UseEngun and the check mark, then reruns CalcParty so the shown stats include or drop
    /// the sent character.
    /// </summary>
    public void ToggleBringEngun(string q)
    {
		if (UseEngun == 1)
        {
            BringEngunCheck.transform.Find("check").gameObject.SetActive(false);
            BringEngunCheck.transform.Find("bringtext").GetComponent<shadowText>().SetText(LocalStrings.getText("BRING_RIENFORCE"));
            UseEngun = 0;
			CalcParty(GameCurrentData.partyID);
        }
        else
        {
            BringEngunCheck.transform.Find("check").gameObject.SetActive(true);
            BringEngunCheck.transform.Find("bringtext").GetComponent<shadowText>().SetText(LocalStrings.getText("BRING_RIENFORCE"));
            UseEngun = 1;
			CalcParty(GameCurrentData.partyID);
        }
	}
}
