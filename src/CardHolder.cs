/*
 * Runs the row of party cards at the bottom of the battle screen. Init reads the current party,
 * makes one card per party member found in the character list plus an optional friend card, and
 * lines them up from the right edge. On its first call, Proc moves each card's unit onto the grid
 * at a saved or default spot and spawns its troops through DeployTroopsInGrid. Tapping a card
 * selects its unit, and SetFlagSelected keeps the card, flag, overview map and home screen in
 * step. Init must run first, because it creates the lists every other method walks.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class CardHolder : MonoBehaviour {

	/// <summary>
	/// Set in Init and cleared in OnDestroy, so it is null before Init and after the object is
	/// destroyed.
	/// </summary>
	public static CardHolder instance;
	List<CardHolderCard> cards;
	/// <summary>
	/// Holds the switch of every card made by InitCard, so SwitchToCard can turn off all but one.
	/// </summary>
	List<xUISwitch> xtlist;

	Action<int, string> switchGUI;

	xUIButton friendButton;
	exSprite friendIcon;
	exSprite checkIcon;

	bool friendDeployed = false;

	bool gameStarted = false;

	float startCardX = -400;

	public exSpriteBorder holderui;

	/// <summary>
	/// Slots to lay out: the last party index found in charList plus one, plus one more when a
	/// friend is present.
	/// </summary>
	int nUseCards = 0;

	CardHolderCard friendCard;
	UnitObject currentSelectedUnit;

	void OnDestroy() {
		instance = null;
	}

	bool positionsLoaded = false;

	public void Init() {
		instance = this;
		cards = new List<CardHolderCard>();
		xtlist = new List<xUISwitch>();

		PlaceCards();
	}

	public leaderSkillObject GetLeaderSkill() {
		// The leader skill comes from the first card only; with no cards or no card data the
		// result is null.
		if (cards != null && cards.Count > 0 && cards[0].card != null && cards[0].card.data != null) {
			return DataMaster.instance.systemData.GetLeaderSkillById(cards[0].card.data.leader_skill_id);
		}
		return null;
	}

	void PlaceCards() {
		int partyID = GameCurrentData.partyID;
		if (partyID < 0) {
			return;
		}
		List<uint> party = DataMaster.instance.userData.charData.partyData[partyID];

		List<userCharData> clist = DataMaster.instance.userData.charData.charList;



		nUseCards = 0;
		// Only the highest matching index counts, so gaps still take a slot: for party [a, b, c]
		// where only a and c are owned, nUseCards is 3.
		for (int j = 0; j < party.Count; j++) {
			foreach (userCharData cdata in clist) {
				if (cdata.uniqueID == party[j]) {
					nUseCards = j + 1;
				}
			}
		}

		if (GameCurrentData.friendCharID > 0) {
			nUseCards++;
		}

		Debug.Log("nUseCards" + nUseCards);

		// Cards sit 85 apart and end near the right edge: with MarginAdd 0 and four slots,
		// startCardX is 800 - 340 = 460, so x is 460, 545, 630 and 715.
		startCardX = 800 + BaseMain.MarginAdd - (nUseCards * (85));

		// MakeCard adds a card only for uids found in charList, but i still sets the slot, so a
		// missing member leaves an empty gap.
		for (int i = 0; i < party.Count; i++) {
			MakeCard(i, party[i]);
		}

		SetFriend();
	}
	void LoadDefaultPositions() {

		int partyID = GameCurrentData.partyID;
		for (int i=0; i<cards.Count; i++) {
			// One saved position per party and card, stored as three floats under the X_, Y_ and
			// Z_ prefixes.
			string ppkey = "DEFAULT_PARTY_POS_" + partyID + "_" + (int)cards[i].card.uniqueID;
			CardHolderCard c = cards[i];

			Vector3 v= Vector3.zero;
			bool canUse = false;


			if (PlayerPrefs.HasKey("X_" + ppkey) && PlayerPrefs.HasKey("Y_" + ppkey) && PlayerPrefs.HasKey("Z_" + ppkey)) {
				v = new Vector3(
					PlayerPrefs.GetFloat("X_"+ppkey),
					PlayerPrefs.GetFloat("Y_"+ppkey),
					PlayerPrefs.GetFloat("Z_"+ppkey)
				);

				// A saved position with a negative x is replaced by the fallback (300, y, 700).
				if (v.x < 0) {
					v.z = 700;
					v.x = 300;
				}
			}
			else {
				// With nothing saved, the position is picked by card index; index 4 and above
				// share (550, 0, 500).
				switch (i) {
					case 0:
						v = new Vector3(550, 0, 400);
						break;
					case 1:
						v = new Vector3(550, 0, 650);
						break;
					case 2:
						v = new Vector3(350, 0, 500);
						break;
					case 3:
						v = new Vector3(300, 0, 250);
						break;
					default:
						v = new Vector3(550, 0, 500);
						break;
				}
			}



			c.unitddrop.dropArea.transform.position = v;
			canUse = GridManager.instance.CheckCanDrop(c.unitddrop.dropAreaMObj);
			// Steps z up by 200 until the drop area fits. Past 1000, z wraps to 200 and x moves
			// 200 left, and once x drops below 0 the search stops at (300, y, 700) whether it fits
			// or not. For example, (550, 0, 650) tries 850, then wraps to (350, 0, 200).
			while (!canUse) {
				v.z += 200;
				if (v.z > 1000) {
					v.z = 200;
					v.x -= 200;
					if (v.x < 0) {
						v.z = 700;
						v.x = 300;
						c.unitddrop.dropArea.transform.position = v;
						break;
					}
				}
				c.unitddrop.dropArea.transform.position = v;
				canUse = GridManager.instance.CheckCanDrop(c.unitddrop.dropAreaMObj);
			}

			c.ShowCard(false);
			c.unitddrop.dropArea.SetActive(true);
			// Spawns the troops at the chosen spot, then uses up one of the card's units; when
			// none are left, the card counts as deployed.
			DeployTroopsInGrid(c.unitddrop.dropAreaMObj, c.id, c.level, c.card.data, CHAR_SIDE.ATTACKER, c, HomeMain.home.stage_root.transform);
			c.units--;
			if (c.units == 0) {
				c.unitddrop.isDone = true;
			}

			// The hide marker follows the status the unit has right after spawning.
			if (c.unitddrop.dropAreaMObj.status == UNIT_STATUS.HIDING) {
				c.unitddrop.drag3d.hide.SetActive(true);
			}
			else {
				c.unitddrop.drag3d.hide.SetActive(false);
			}




			c.unitddrop.drag3d.lastTroopPostion = c.unitddrop.dropArea.transform.position;
			// Each card's move-in animation starts 0.03 s after the previous one.
			c.unitddrop.drag3d.SetAnimateMoveIn(0.5f, i * 0.03f, CHAR_SIDE.ATTACKER);
		}

	}

    void InitCard(CardHolderCard c, int i, uint uid) {
		c.go = Instantiate(Resources.Load("prefabs/util/game_card_base")) as GameObject;
		c.go.transform.parent = this.transform;
		c.go.name = "card" + uid;

		c.touchable = c.go.GetComponent<xUISwitch>();
		// The card index as text is what SwitchToCard compares to tell cards apart.
		c.touchable.actionProperty = i+"";

		c.exsprite = c.go.GetComponent<exSprite>();


		int cid = c.id;
		int clvl = c.level;


		xtlist.Add(c.touchable);

		// Taps stay off until ChangeGameMode(PLAY) turns them on.
		c.touchable.enabled = false;

		c.go.layer = 8;

		c.go.transform.localPosition = new Vector3(startCardX + (i * (85)), -270, -1);
		c.go.transform.localScale = Vector3.one;

		CardManager.SetIconTexture(cid, c.go);

		c.units = 1;

		c.unittouch = c.go.transform.Find("unittouch").gameObject;
		c.unitddrop = c.unittouch.GetComponent<UnitDragDrop>();
		c.unitddrop.uiCard = c;
		c.unitddrop.Init();

		// skill charge
		c.skillCharge = 0;
		c.skillTouchOn = false;
		c.skillReady = 0;


		// Status Icons
		c.STattack = c.go.transform.Find("ST/attack").gameObject;
		c.STwalk = c.go.transform.Find("ST/walk").gameObject;
		c.STdead = c.go.transform.Find("ST/dead").gameObject;
		c.STshield = c.go.transform.Find("ST/shield").gameObject;
		c.STmod = c.go.transform.Find("ST/mod").gameObject;
		c.STskill = c.go.transform.Find("ST/skill").gameObject;

		c.STskill.SetActive(false);
		// The shared material is copied so that setting this card's skill icon does not change
		// every other card.
		Material skmat = new Material(c.STskill.GetComponent<Renderer>().sharedMaterial);
		// The skill id is padded to four digits, e.g. 12 gives sk_0012.
		skmat.mainTexture = DownloadManager.LoadTexture("images/skill/icon/sk_" + c.card.data.skillID.ToString("D4"));
		c.STskill.GetComponent<Renderer>().material = skmat;


		// Taps do nothing once the unit is all dead. A tap on the unit that is already selected
		// opens the skill UI; any other tap selects it. Index 99, sent by SelectCardByUnit,
		// selects without moving the camera.
		c.touchable.doOnTap += (int index)=> {
			if (!c.unitddrop.dropAreaMObj.isAllDead) {
				if (currentSelectedUnit == c.unitddrop.dropAreaMObj) {
					HomeMain.home.OpenSkillUI(currentSelectedUnit);
				}
				else {
					SetFlagSelected(c.unitddrop.dropAreaMObj);
				}

				if (index < 99) {
					RTSCam3.instance.AnimateToFocusPosition(c.unitddrop.dropAreaMObj.centerObj.transform.position, 0.3f);
				}
			}
		};

		// Turning one card's switch on turns the others off.
		c.touchable.OnSwitch += (int gid, string prop) => {
			SwitchToCard(c, prop);
		};

		c.SetUnitStatus(UNIT_STATUS.IDLE);
		c.SetShield(false);
		c.SetSkill(false);
		c.SetMod(false);

		c.touchable.sprite.color = Color.white;

		c.ShowCard(false);

	}

	void MakeCard(int i, uint uid) {
		List<userCharData> clist = DataMaster.instance.userData.charData.charList;

		// Every charList entry with this uid makes a card, so cards come out in party order.
		foreach (userCharData cdata in clist) {
			if (cdata.uniqueID == uid) {
				CardHolderCard c = new CardHolderCard();

				c.uid = uid;
				c.id = cdata.cardID;
				c.level = cdata.level;  

				c.card = new CardManager();
				c.card.InitWithUniqueID(cdata.uniqueID);


				InitCard(c, i, uid);
				cards.Add(c);
			}
		}
	}

	public void SetFriend() {
		if (GameCurrentData.friendCharID > 0) {

			friendCard = new CardHolderCard();
			friendCard.id = GameCurrentData.friendCharID;
			friendCard.level = GameCurrentData.friendCharLvl;
			friendCard.card = new CardManager();
			friendCard.card.Init(friendCard.id, 0, friendCard.level);

			// The friend takes the last slot, nUseCards - 1; 9999 only appears in the object's
			// name.
			InitCard(friendCard, nUseCards-1, 9999);

			cards.Add(friendCard);
		}
	}


	public bool isAllDeployed() {
		foreach (CardHolderCard c in cards) {
			if (!c.unitddrop.isDone) {
				return false;
			}
		}
		if (friendCard != null && !friendCard.unitddrop.isDone) {
			return false;
		}
		return true;
	}


	/// <summary>
	/// Every switch that is on and whose property differs from prop is turned off; an empty prop
	/// turns all of them off.
	/// </summary>
	void SwitchToCard(CardHolderCard c, string prop) {

			foreach(xUISwitch s in xtlist) {

				if (!s.actionProperty.Equals(prop) && s.SwitchOn) {
					s.Switch();
				}
				
			}
	}

	public void SetCardUnitStatus(UnitObject uobj, UNIT_STATUS st) {
		if(uobj == null) {
			return;
		}
		for (int i=0; i<cards.Count; i++) {
			if (uobj.UnitId == cards[i].unitddrop.dropAreaMObj.UnitId) {
				cards[i].SetUnitStatus(st);
				break;
			}
		}
	}



	/// <summary>
	/// A null unit clears the whole selection. A dead or already selected unit is ignored;
	/// otherwise the matching card's tap runs with index 99, so selection takes the tap path
	/// without moving the camera.
	/// </summary>
	public void SelectCardByUnit(UnitObject uobj) {
		if (uobj == null) {
			SwitchToCard(null, string.Empty);
			SetFlagSelected(null);
			currentSelectedUnit = null;
			return;
		}
		if (uobj.isAllDead) {
			return;
		}
		if (currentSelectedUnit == uobj) {
			return;
		}
		bool found = false;
		for (int i=0; i<cards.Count; i++) {
			if (uobj.UnitId == cards[i].unitddrop.dropAreaMObj.UnitId) {
				cards[i].touchable.OnTap(99);
				found = true;
				break;
			}
		}
		// A unit with no card clears the current selection.
		if (!found) {
			currentSelectedUnit = null;
		}
	}

	/// <summary>
	/// Returns -1 when no card holds the unit; uobj must not be null.
	/// </summary>
	public int GetUnitCardIndex(UnitObject uobj) {
		for (int i = 0; i < cards.Count; i++) {
			if (uobj.UnitId == cards[i].unitddrop.dropAreaMObj.UnitId) {
				return i;
			}
		}
		return -1;
	}

	public void SetFlagSelected(UnitObject uobj) {
		currentSelectedUnit = uobj;
		OverviewMap.instance.selectUnit(uobj);


		for (int i=0; i<cards.Count; i++) {
			// Units without a flag are skipped; every other flag is set selected only if it
			// belongs to uobj.
			if (cards[i].unitddrop.dropAreaMObj.flag == null) {
				continue;
			}
			if (uobj != null && uobj.UnitId == cards[i].unitddrop.dropAreaMObj.UnitId) {
				cards[i].unitddrop.dropAreaMObj.flag.selected = true;
			}
			else {
				cards[i].unitddrop.dropAreaMObj.flag.selected = false;
			}
		}

		HomeMain.home.SetSelectedUnit(uobj);
	}

	public void ChangeGameMode(GAME_STATE st) {
		if (cards == null) return;
		switch(st) {
			case GAME_STATE.PLAY:

				foreach(CardHolderCard cc in cards) {
					cc.touchable.enabled = true;
					// Drag-and-drop handles are hidden once play starts, so units can no longer be
					// repositioned.
					cc.unitddrop.gameObject.SetActive(false);
				}

				if(friendCard != null) {
					friendCard.touchable.enabled = true;
					friendCard.unitddrop.gameObject.SetActive(false);
				}

				gameStarted = true;

				break;
			case GAME_STATE.RESULT:
				foreach (CardHolderCard cc in cards) {
					cc.touchable.enabled = false;
				}
				if (friendCard != null) {
					friendCard.touchable.enabled = false;
				}

				break;
		}
	}

	// Spawn
	public static void DeployTroopsInGrid(UnitObject unitManager, int char_id, int char_lvl, charCardDataObject cdata, CHAR_SIDE side, CardHolderCard cardUI, Transform stage_root) {

		// card grids
		List<GameObject> glist = unitManager.grids;

		// Scene 2 is treated as the tutorial when preparing and spawning characters.
		bool isTutorial = GameCurrentData.SceneID == 2;

		int cindex = DataMaster.instance.charData.GetCharIndex(char_id);
		GameObject cobj = CharManager.instance.PrepareChar(cindex, side, isTutorial);


		GameCharacter gchar = null;

		foreach (GameObject go in glist) {


			// The level picks the spawn layout, with char_lvl counted from 1. Type 4 spawns an
			// n-by-n block 25 apart, type 2 a row of n, and any other type a single unit at the
			// grid. With SUB_GRIDS 4, type 4 puts four units at offsets (-10,-10), (15,-10),
			// (-10,15) and (15,15).
			int type = cdata.gridn[char_lvl - 1];
					
			if (type == 4) {
				int n = GridManager.SUB_GRIDS / 2;
				for (int i = 0; i < n; i++) {
					for (int j = 0; j < n; j++) {
						Vector3 p = new Vector3(-10 + go.transform.position.x + (j * 25), 0, -10 + go.transform.position.z + (i * 25));
						gchar = CharManager.instance.SpawnAttacker(cdata, side, p, stage_root, CHAR_THINK.SPAWN, char_lvl, 0, isTutorial);
						gchar.cardUI = cardUI;
						unitManager.AddUnit(gchar, p);
					}
				}
			}
			else if (type == 2) {
				int n = GridManager.SUB_GRIDS/2;
				for (int i = 0; i < n; i++) {
					Vector3 p = new Vector3(-10 + go.transform.position.x + (i * 25), 0, go.transform.position.z);
					gchar = CharManager.instance.SpawnAttacker(cdata, side, p, stage_root, CHAR_THINK.SPAWN, char_lvl, 0, isTutorial);
					gchar.cardUI = cardUI;
					unitManager.AddUnit(gchar, p);
				}
			} else {
				Vector3 p = new Vector3(go.transform.position.x, 0, go.transform.position.z);

				gchar = CharManager.instance.SpawnAttacker(cdata, side, p, stage_root, CHAR_THINK.SPAWN, char_lvl, 0, isTutorial);

				gchar.cardUI = cardUI;
				unitManager.AddUnit(gchar, p);

			}
		}

		unitManager.SetLocalPositions();

		// For attackers, the cells under the unit are switched off before hiding is checked.
		if (side == CHAR_SIDE.ENEMY) {
			unitManager.CheckHiding();
		}
		else {
			GridManager.instance.ToggleCells(glist, false);
			unitManager.CheckHiding();
		}

		
		if(OverviewMap.instance != null) {
			OverviewMap.instance.AddUnit(unitManager);
		}


		// The flag is moved to the unit's centre after all units have been added.
		unitManager.flag.transform.localPosition = (unitManager.centerObj.transform.localPosition);


	}

	/// <summary>
	/// A disabled card is dimmed to 30% alpha; Commit applies the colour change to the sprite.
	/// </summary>
	public void EnableAll(bool v) {
		foreach(CardHolderCard c in cards) {
			c.touchable.enabled = v;

			Color col = c.exsprite.color;
			col.a = (v) ? 1 : 0.3f;
			c.exsprite.color = col;
			c.exsprite.Commit();
		}
	}


	/// <summary>
	/// Placement happens only on the first call, with grid trees opened just for the drop checks
	/// and closed afterwards.
	/// </summary>
	public void Proc() {
		if (!positionsLoaded) {
			positionsLoaded = true;
			HomeMain.home.OpenGridTrees(true);
			LoadDefaultPositions();
			HomeMain.home.OpenGridTrees(false);
		}
	}
}
