/*
 * Confirmation screen for enhancing a card: it shows the selected base card, lets the user pick
 * material cards automatically or through a list dialog, previews the exp gained, the gold cost
 * and the stat gains, and sends a KYOUKA request. StartChild binds named child objects to fields,
 * and Init uses them to build the card display and the exp gauge for the current level. Each
 * change of materials runs EnhanceCalcExp, which updates the shared fields cost, addExpBar and the
 * show_* gains. Proc then alternates the stat texts between current values and predicted gains.
 * StartEnhance checks the preconditions against that cost before RequestEnhance sends the request,
 * and OnEnhanceOK moves on to the animation screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIScreenConfirmChooseMaterial : UIScreen
{
	CardManager card;
	GameObject base_icon;
	shadowText DV_hp;
	shadowText DV_attack;
	shadowText DV_defense;
	shadowText DV_level;
	
	shadowText DT_hp;
	shadowText DT_attack;
	shadowText DT_defense;
	shadowText DT_level;
	
	shadowText DV_expget;
	shadowText DV_needcoin;
	shadowText DV_charname;
	shadowText DV_needexp;
	shadowText DV_curexp;
	shadowText V_maxlevelReached;
	xUIGauge gauge_expnext;
	int totalExpBar;
	int nowExpBar;
	int addExpBar;

	/// <summary>
	/// Stays -1 until Init reads the card's element; materials of the same element get an exp bonus
	/// in EnhanceCalcExp.
	/// </summary>
	private int myElement = -1;
	private Color lvlcol = new Color (0.75f, 0.2f, 0.2f);

	public override string GetTitleName ()
	{
		return LocalStrings.getText ("REINFORCED_SYNTHETIC");
	}

	UIEnhancePick SozaiChoose;
	public System.Action OnOpenChoose;
	public System.Action OnFinishChoose;
	public System.Action OnFuseCommit;
	public System.Action OnFuseOK;

	bool isDialogOpen = false;
	public DLGCharList charDialog;

	public override void Init ()
	{
		base.Init ();
		name = LocalStrings.getText ("REINFORCED_SYNTHETIC");
		// Card setup runs only when menuT is set.
		if (menuT != null) {
			card = new CardManager ();
			card.InitWithUniqueID (main.selectedEnhanceCharUniqueID);
			card.MakeAndShowCard (base_icon, 1.2f, "card_base");
			myElement = card.data.element;
			
			card.uicard.showGauge = false;
			ResetStats ();
			
			DV_curexp.SetText (card.exp.ToString ());
			DV_needcoin.SetText ("0");
			DV_expget.SetText ("0");
			DV_charname.SetText (card.data.name);
			if (card.isMaxLevel) {
				gauge_expnext.gameObject.SetActive(false);
				SozaiChoose.gameObject.SetActive(false);
				V_maxlevelReached.gameObject.SetActive(true);
			} else {
				V_maxlevelReached.gameObject.SetActive(false);
				// The gauge shows progress within the current level only. With nextlevel[1]=100
				// and nextlevel[2]=250, a level-2 card with 160 exp shows 60 of 150, needing 90.
				// At level 1 the lower bound is 0.
				if (card.level <= 1) {
					nowExpBar = card.exp;
					totalExpBar = card.data.nextlevel [card.level];
				} else {
					nowExpBar = card.exp - card.data.nextlevel [card.level - 1];
					totalExpBar = card.data.nextlevel [card.level] - card.data.nextlevel [card.level - 1];
				}
				gauge_expnext.SetMaxValue (totalExpBar);
				gauge_expnext.InitValue (nowExpBar);
				int nowNeedExpBar = totalExpBar - nowExpBar;
				DV_curexp.SetText (card.exp.ToString ());
				DV_needexp.SetText (nowNeedExpBar.ToString ());
			}
		}
		// Any change in the material slots recomputes the preview.
		SozaiChoose.onCardChanged += (ix) => {
			EnhanceCalcExp ();	
		};
	}

	/// <summary>
	/// Called for each child and matched by exact name. Note that the children "DV_def" and
	/// "DV_lvl" fill DV_defense and DV_level.
	/// </summary>
	protected override void StartChild (Transform child)
	{
		base.StartChild (child);
		if (child.name == "DV_charname") {
			DV_charname = child.GetComponent<shadowText> ();
		} else if (child.name == "DV_hp") {
			DV_hp = child.GetComponent<shadowText> ();
		} else if (child.name == "DV_attack") {
			DV_attack = child.GetComponent<shadowText> ();
		} else if (child.name == "DV_def") {
			DV_defense = child.GetComponent<shadowText> ();
		} else if (child.name == "DV_lvl") {
			DV_level = child.GetComponent<shadowText> ();
		} else if (child.name == "DT_hp") {
			DT_hp = child.GetComponent<shadowText> ();
		} else if (child.name == "DT_attack") {
			DT_attack = child.GetComponent<shadowText> ();
		} else if (child.name == "DT_def") {
			DT_defense = child.GetComponent<shadowText> ();
		} else if (child.name == "DT_lvl") {
			DT_level = child.GetComponent<shadowText> ();
		} else if (child.name == "DV_expget") {
			DV_expget = child.GetComponent<shadowText> ();
		} else if (child.name == "DV_needcoin") {
			DV_needcoin = child.GetComponent<shadowText> ();
		} else if (child.name == "gauge_expnext") {
			gauge_expnext = child.GetComponent<xUIGauge> ();
		} else if (child.name == "base_icon") {
			base_icon = child.gameObject;
		} else if (child.name == "DV_needexp") {
			DV_needexp = child.GetComponent<shadowText> ();
		} else if (child.name == "DV_curexp") {
			DV_curexp = child.GetComponent<shadowText> ();
		} else if (child.name == "SozaiChoose") {
			SozaiChoose = child.GetComponent<UIEnhancePick> ();
		} else if (child.name == "V_maxlevelReached") {
			V_maxlevelReached = child.GetComponent<shadowText> ();
		}
	}

	/// <summary>
	/// Replaces the material set with every owned card of rarity 80 that is not the base card and
	/// is not in any party, on defense or locked. Nothing happens if the user has no cards.
	/// </summary>
	public void AutoPick ()
	{
		userCharDataObject ud = DataMaster.instance.userData.charData;
		if (ud == null || ud.charList == null || ud.charList.Count <= 0) {
			return;
		}

		List<uint> autoSozai = new List<uint> ();
		for (int j = 0; j < ud.charList.Count; j++) {
			charCardDataObject ccd = DataMaster.instance.charData.GetCardDataByID (ud.charList [j].cardID);
			if (ccd.rarity == 80 && !checkAllParty (ud.charList [j].uniqueID) && card.uniqueID != ud.charList [j].uniqueID) {
				autoSozai.Add (ud.charList [j].uniqueID);
			}
		}
		SozaiChoose.SetMultiIcons (autoSozai, 0.8f);
		EnhanceCalcExp ();
	}

	/// <summary>
	/// Returns true when the unit is in any party list, among the defenders, or locked, in that
	/// order of checks.
	/// </summary>
	private bool checkAllParty (uint uid)
	{
		foreach (List<uint> party in DataMaster.instance.userData.charData.partyData) {
			if (party != null)
				for (int i = 0; i < party.Count; i++) {
					if (party[i] == uid) {
						return true;
					}
				}
		}

		List<defenseCharDataObject> defenseData = DataMaster.instance.defenseData.defenders;
		for (int i = 0; i < defenseData.Count; i++) {
			if (uid == defenseData [i].member_char_id) {
				return true;
			}
		}

		if ( DataManager.inst.IsLockedUnit( (int)uid ) ) {
			return true;	
		}
		return false;
	}


	/// <summary>
	/// OnOpenChoose fires before the open-dialog guard, so it runs even when a dialog is already
	/// showing. The first callback replaces the materials with the dialog's selection only for a
	/// positive id, but clears isDialogOpen on every close. The second callback filters the list
	/// using the base card and the current materials, and removes locked units.
	/// </summary>
	public void MutliPick ()
	{
		if (card.isMaxLevel) {
			return;
		}

		CommonPopup popup = null;
		if (OnOpenChoose != null) {
			OnOpenChoose.Invoke ();
		}
		if (isDialogOpen) {
			return;
		}

		isDialogOpen = true;
		popup = ((UIScreen)MenuMain.inst.curScreen).OpenDialog ("CharListDialog", (int uniqueId) => {
			DLGCharList charList = (popup as DLGCharList);
			if (uniqueId > 0) {

				SozaiChoose.SetMultiIcons (charList.sel, 0.8f);
				EnhanceCalcExp ();
				if (OnFinishChoose != null) {
					OnFinishChoose.Invoke ();
				}
			}
			isDialogOpen = false;
		}, () => {
			DLGCharList charList = (popup as DLGCharList);
			List<uint> sozai = SozaiChoose.GetCurrentSet();
			List<uint> its = new List<uint>();
			its.Add(MenuMain.inst.selectedEnhanceCharUniqueID);
			charList.FilterOutAllParty(its, sozai, true);
			charList.FilterOutLocked();
		});

		charDialog = (popup as DLGCharList);
		charDialog.selectMax = 10;
	}
	
	int cost;

	public void EnhanceCalcExp ()
	{
		//Clac Price
		int len = DataMaster.instance.systemData.enhanceCostPerLevel.Length;
		// Cost is per base-card level, indexed by level minus one; levels past the table use its
		// last entry. For example, with 5 entries a level-7 card pays entry 4.
		cost = DataMaster.instance.systemData.enhanceCostPerLevel [len - 1];
		if (card.level - 1 < len) {
			cost = DataMaster.instance.systemData.enhanceCostPerLevel [card.level - 1];
		}
		//Calc AddExp
		int count = 0;
		addExpBar = 0;
		foreach (CardManager local_card in SozaiChoose.cards) {
			if (local_card != null) {
				local_card.uicard.showGauge = false;
				// Each material gives the exp value for its own level. A matching element adds the
				// PowerUpElementPct fraction, truncated: 200 exp with 0.5 becomes 300.
				int ce = local_card.data.exp [local_card.level - 1];
				if (myElement == local_card.data.element) {
					ce += (int)(ce * DataMaster.instance.systemData.PowerUpElementPct);
				}
				addExpBar += ce;
				count ++;
			}
		}
		
		//culc star factor
		rarityDataObject rDat = DataMaster.instance.systemData.GetRarityObjectByID (card.data.rarity);
		int starCount = 1;
		int.TryParse (rDat.rdesc, out starCount);
		// Rarity scales the cost by 0.75 per star: 4 stars turn 1000 into 3000, while 1 star
		// leaves it unchanged.
		if (starCount > 1) {
			float factor = starCount * 0.75f;
			cost = (int)(cost * factor);
		}
		
		//culc Same star factor
		int same_star = count - 1;
		if (same_star > 0) {
			float factorByStar = cost * 0.1f;
			cost = (int)(cost + (same_star * factorByStar));
		}

		//Set Value;
		float BarValue = (float)addExpBar + nowExpBar;
		// The gauge is clamped to the current level's span, so it stops full even when several
		// levels would be gained.
		if (BarValue > totalExpBar) {
			BarValue = totalExpBar;
		}
		DV_expget.SetText (addExpBar.ToString ());
		DV_needcoin.SetText (cost.ToString ());
		
		//Calc Next Level
		gauge_expnext.SetValue2 ( BarValue);

		// Predicts the level by walking the ascending nextlevel thresholds while the total exp
		// reaches them. With thresholds 0, 100, 250, 450 and a total of 280, indices 0 to 2 pass,
		// giving level 3, and index 3 stops the loop.
		int nextLvl = card.exp + addExpBar;
		int nxtLvl = card.level;
		for (int i = 0; i < card.data.nextlevel.Length; i++) {
			if (nextLvl >= card.data.nextlevel [i]) {
				if (i + 1 > nxtLvl) {
					nxtLvl = i + 1;
				}
			} else {
				break;
			}
		}
		if (nxtLvl > card.level) {
			// The gains are differences from the current level. HP is scaled by ucount(level)/12
			// as in ResetStats, while attack and defense are not. Setting blink_lvl to 2 makes the
			// next Proc frame show the gains at once.
			float pct = card.data.ucount (card.level) / 12f;
			show_hp2 = Mathf.RoundToInt ((card.data.hp [nxtLvl - 1] - card.data.hp [card.level - 1]) * pct);
			show_attack2 = Mathf.RoundToInt (card.data.attack [nxtLvl - 1] - card.data.attack [card.level - 1]);
			show_def2 = Mathf.RoundToInt (card.data.defense [nxtLvl - 1] - card.data.defense [card.level - 1]);
			show_lvl2 = nxtLvl - card.level;
			doBlinkLvl = 1;
			blink_lvl = 2;
			ResetStats ();
		} else {
			doBlinkLvl = 0;
			ResetStats ();
		}
	}
	int doBlinkLvl = 0;
	float blink_lvl = 0;
	float dt;
	int show_hp2;
	int show_attack2;
	int show_def2;
	int show_lvl2;
	/// <summary>
	/// While doBlinkLvl is above zero, every 2 seconds it switches between state 1, which shows the
	/// "+" gains in lvlcol, and state 2, which restores the current stats.
	/// </summary>
	public override void Proc ()
	{
		base.Proc ();
		dt = Time.deltaTime;
		if (doBlinkLvl > 0) {
			blink_lvl += dt;
			if (blink_lvl > 2) {
				blink_lvl = 0;
				if (doBlinkLvl == 1) {
					DV_level.SetText (show_lvl2.ToString ());
					DV_hp.SetText (show_hp2.ToString ());
					DV_attack.SetText (show_attack2.ToString ());
					DV_defense.SetText (show_def2.ToString ());

					DV_level.SetColor(lvlcol,Color.black);
					DV_hp.SetColor(lvlcol,Color.black);
					DV_attack.SetColor(lvlcol,Color.black);
					DV_defense.SetColor(lvlcol,Color.black);
					
					DT_level.SetText ("+");
					DT_hp.SetText ("+");
					DT_attack.SetText ("+");
					DT_defense.SetText ("+");
					
					DT_level.SetColor(lvlcol,Color.black);
					DT_hp.SetColor(lvlcol,Color.black);
					DT_attack.SetColor(lvlcol,Color.black);
					DT_defense.SetColor(lvlcol,Color.black);
					doBlinkLvl = 2;
				} else {
					ResetStats ();
					doBlinkLvl = 1;
				}
			}
		}
	}

	/// <summary>
	/// Shows the current level's stats and restores the default labels and white color. HP is
	/// scaled by ucount(level)/12 and truncated to an int.
	/// </summary>
	void ResetStats ()
	{
		float lvPct = card.data.ucount (card.level) / 12f;
		DV_level.SetText (card.level.ToString ());
		DV_hp.SetText (((int)(card.data.hp [card.level - 1] * lvPct)).ToString ());
		DV_attack.SetText (card.data.attack [card.level - 1].ToString ());
		DV_defense.SetText (card.data.defense [card.level - 1].ToString ());
		
		DV_level.SetColor(Color.white,Color.black);
		DV_hp.SetColor(Color.white,Color.black);
		DV_attack.SetColor(Color.white,Color.black);
		DV_defense.SetColor(Color.white,Color.black);
		
		DT_level.SetText ("Lv：");
		DT_hp.SetText ("HP：");
		DT_attack.SetText ("ATK：");
		DT_defense.SetText ("DEF：");
		
		DT_level.SetColor(Color.white,Color.black);
		DT_hp.SetColor(Color.white,Color.black);
		DT_attack.SetColor(Color.white,Color.black);
		DT_defense.SetColor(Color.white,Color.black);
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();
	}

	/// <summary>
	/// Checks run in this order: max level, no materials, coins below the cost from the last
	/// EnhanceCalcExp, then a confirm prompt when any material has rarity 82 or above. Only dialog
	/// result 2 goes ahead.
	/// </summary>
	public void StartEnhance ()
	{
		if (card.isMaxLevel) {
			CommonPopup popup_confirm = OpenDialog ("DLGConfirm");
			popup_confirm.SetMessage (LocalStrings.getText ("TROOPS_LEVEL_REACH_UPPER_LIMIT"));
			return;
		}
		List<uint> sozai = SozaiChoose.GetCurrentSet ();
		if (sozai.Count == 0) {
			CommonPopup popup_confirm = OpenDialog ("DLGConfirm");
			popup_confirm.SetMessage (LocalStrings.getText ("SELECT_MATERIAL"));
			return;
		}

		if (DataManager.inst.coins < cost) {
			CommonPopup popup_confirm = OpenDialog ("DLGConfirm");
			string msg = string.Format (LocalStrings.getText ("NOT_ENOUGH_GOLD_NEED_GOT"), cost, DataManager.inst.coins);
			popup_confirm.SetMessage (msg);
			return;
		}

		bool isCheck = false;
		foreach (CardManager local_card in SozaiChoose.cards) {
			if (local_card != null) {
				if (local_card.data.rarity >= 82) {
					isCheck = true;
					break;
				}
			}
		}
		if (isCheck) {
			CommonPopup popup_confirm = OpenDialog ("DLGConfirmDeny", (x) => {
				if (x==2) {
					RequestEnhance();
				}
			});
			popup_confirm.SetMessage (LocalStrings.getText ("ASK_FOR_COMBINE_TROOPS"));
		} else {
			RequestEnhance ();
		}
	}

	void RequestEnhance() {
		if (OnFuseCommit != null) {
			OnFuseCommit.Invoke ();
		}
		List<uint> sozai = SozaiChoose.GetCurrentSet ();
		// This local main holds the base card's unique id and hides the main member used elsewhere
		// in the class.
		uint main = MenuMain.inst.selectedEnhanceCharUniqueID;
		DataRequest req = new DataRequest (DataRequest.REQUEST_NAME.KYOUKA);
		kyoukaRequestParam kp = new kyoukaRequestParam ();
		kp.target = main.ToString ();
		Dictionary<string,object> jarray = new Dictionary<string, object> ();
		jarray.Add ("ids", sozai);
		// The material ids are sent as a JSON object under "ids".
		kp.json_char_ids = DataRequestParam.GetJSONString (jarray);
		req.SetParam (kp);
		
		// kyoukaData is replaced with a fresh object that serves as the response target, which
		// OnEnhanceOK then reads.
		DataMaster.instance.kyoukaData = new kyoukaDataObject ();
		req.dataObject = DataMaster.instance.kyoukaData;
		
		DataControl.inst.StartRequest (req, this.gameObject, "OnEnhanceOK");
	}

	public void OnEnhanceOK ()
	{
		if (OnFuseOK != null) {
			OnFuseOK.Invoke ();
		}
		// Only a positive updexp refreshes the header and loads the animation screen; otherwise
		// this screen stays open.
		if (DataMaster.instance.kyoukaData.updexp > 0) {
			main.Header.UpdateUser ();
			main.LoadScreen ("ScreenEnhanceAnimate");
		}
	}
}
