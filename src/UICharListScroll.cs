/*
 * Fills a scrollable canvas with one tappable card per owned character, sorts the cards by the
 * last saved sort type and lays them out in a grid. Each card's tap forwards that card to
 * OnTapIcon. An optional remover tile can take the first grid cell. LayoutCards also writes a
 * label matching the sort key and places a filler object below the last row.
 */
using UnityEngine;
using System.Collections.Generic;

public class UICharListScroll : UISortReciever {
	
	public bool multiple;
	public float iconW = 100;
	public float margin = 10;
	public bool hasRemover;
	
	public System.Action<CardManager> OnTapIcon;
	public System.Action<CardManager> SetFilter;
	
	public CardManager rem_card;
	
	GameObject blank_fill;
	
    protected override void Awake()
    {
        // A single filler instance that is reparented to the canvas on every layout.
        blank_fill = (GameObject)Instantiate(Resources.Load("prefabs/util/blank_fill"));
        base.Awake();
    }
	
	protected override void InsertCanvasData(){
		if (doAdjustSize) {
			AdjustSize(MenuMain.MarginAdd * 2f, 0f);
		}
		userCharDataObject uobj = DataMaster.instance.userData.charData;
		if (uobj == null) {
			return;
		}
		if (uobj.charList == null || uobj.charList.Count <= 0) {
			return;
		}
		cards = new List<CardManager>();
		// Characters whose unique ID does not resolve (id -1) are skipped without a tap handler.
		for (int i = 0; i < uobj.charList.Count; i++) {
			CardManager card = new CardManager();
			card.InitWithUniqueID(uobj.charList[i].uniqueID);
			if (card.id != -1) {
				card.MakeAndShowCard(canvas);
			} else {
				continue;
			}
			CardManager thisCard = card;
			card.SetTap(delegate( int x){
				if (OnTapIcon != null) {
					OnTapIcon(thisCard);
				}
			});
			cards.Add(card);
		}
		// Sort type 5 is used when no preference has been stored.
		sortType = (SORT_TYPE)PlayerPrefs.GetInt("LAST_CHAR_SORT", 5);
		ExecuteSort();
		LayoutCards();
	}
	
	public void RunFilter() {
		if (SetFilter == null) {
			return;
		}
		for(int i=0;i<cards.Count;i++) {
			SetFilter(cards[i]);
		}
	}
	
	public override void LayoutCards(){
		// Columns = (int)(canvasWt / (iconW + margin)); for example, width 600 with 100 + 10 gives
		// 5 per row. The first centre sits half an icon plus a margin in from the left edge, and
		// each row steps down by iconW + margin.
		float curX = -canvasWt/2 + iconW/2 + margin;
		float lineX = curX;
		float curY = -margin - iconW/2;
		int xLimit = (int)(canvasWt / (iconW + margin));
		int count = 0;
		// The remover counts as the first cell of the first row.
		if (hasRemover && rem_card != null) {
			rem_card.card.transform.localPosition = new Vector3(lineX, curY, -5);
			rem_card.card.transform.localScale = Vector3.one * (iconW/100);
			lineX += iconW + margin;
			count++;
		}
		for(int i=0;i<cards.Count;i++){
			cards[i].card.transform.localPosition = new Vector3(lineX, curY, -5);
			// Scale is iconW/100, so the default iconW of 100 keeps a scale of 1.
			cards[i].card.transform.localScale = Vector3.one * (iconW/100);
			switch (sortType) {
			case SORT_TYPE.COST:
				cards[i].uicard.SetText(LocalStrings.getText("COST") + ":" + cards[i].data.leadership);
				break;
			case SORT_TYPE.ATTACK:
				// Stat arrays are indexed by level - 1, so level 1 reads element 0.
				cards[i].uicard.SetText(LocalStrings.getText("ATTACK") + ":" + cards[i].data.attack [cards [i].level-1]);
				break;
			case SORT_TYPE.DEFENSE:
				cards[i].uicard.SetText(LocalStrings.getText("DEFENSE") + ":" + cards[i].data.defense [cards [i].level-1]);
				break;
			case SORT_TYPE.HP:
				// The shown HP is the level's HP times ucount(level)/12, truncated by the int
				// cast. For example, a ucount of 6 halves it.
				float hprate = cards[i].data.ucount(cards[i].level)/12.0f;
				cards[i].uicard.SetText("HP:" + (int)(cards[i].data.hp [cards [i].level-1]*hprate));
				break;
			case SORT_TYPE.LEVEL:
				cards[i].uicard.SetText("Lv:" + cards[i].level);
				break;
			case SORT_TYPE.SPEED:
				cards[i].uicard.SetText(LocalStrings.getText("SPEED")+ ":" + cards[i].data.speed [cards [i].level-1]);
				break;
			case SORT_TYPE.RARITY:
				cards[i].uicard.SetText(string.Empty);
				break;
			case SORT_TYPE.ENTER:
				cards[i].uicard.SetText(string.Empty);
				break;
			}
			lineX += iconW + margin;
			count++;
			if (count >= xLimit) {
				count = 0;
				curY -= iconW + margin;
				lineX = curX;
			}
		}
		blank_fill.transform.parent = canvas.transform;
		// The filler is placed 100 units below the last row's centre.
		blank_fill.transform.localPosition = new Vector3(0,curY-100,0); 
	}
	
	public bool doAdjustSize = false;
	
	/// <summary>
	/// Creates the remove tile once, with id and uniqueID set to 0, then lays out and recalculates.
	/// A tap on it passes the tile to OnTapIcon, where id 0 tells it apart from real cards.
	/// </summary>
	public void AddRemover() {
		hasRemover = true;

		if (rem_card == null) {
			rem_card = new CardManager();
			rem_card.card = Instantiate(Resources.Load("prefabs/util/card_remove")) as GameObject;
			rem_card.id = 0;
			rem_card.uniqueID = 0;
			rem_card.card.transform.parent = canvas.transform;
			xUIButton btn = rem_card.card.GetComponent<xUIButton>();
			btn.doOnTap = delegate(int x) {
				OnTapIcon(rem_card);
			};
		}
		LayoutCards();
		this.Calc();
	}
}
