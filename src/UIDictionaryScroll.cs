/*
 * Builds the dictionary grid with one card per master card entry, sorted by ascending ID and laid
 * out left to right in rows. An optional remover card takes the first slot, and a blank filler is
 * placed below the last row. Every half second, Update loads icon textures for owned cards that
 * are visible. It also clears the hold handler on cards the user does not own, so those cards lose
 * their long-press action.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UIDictionaryScroll : UISortReciever {
	public float iconW = 100;
	public bool multiple = false;
	public float margin = 10;

	private float checkIconLoad = 0.5f;

	public bool hasRemover = false;
	public Action<CardManager> OnTapIcon;
	public Action<CardManager> SetFilter;

	public shadowText dic_numbers = null;
	public CardManager rem_card = null;

	GameObject blank_fill;
	// Use this for initialization
	protected override void Awake () {
		blank_fill = (GameObject)Instantiate(Resources.Load("prefabs/util/blank_fill"));
		base.Awake();
		if(dic_numbers != null){
			// Shows owned dictionary entries over total master cards; for example, 12 owned out of
			// 200 gives 12/200.
			dic_numbers.SetText(DataMaster.instance.userData.charData.dicList.Count + "/" + DataMaster.instance.charData.cardData.Count);
		}
	}

	protected override void InsertCanvasData(){
		base.AdjustSize(MenuMain.MarginAdd*2, 0);
		List<charCardDataObject> cardData = DataMaster.instance.charData.cardData;
		if(cardData == null || cardData.Count <= 0)
			return;

		cards = new List<CardManager>();
		for(int i = 0; i < cardData.Count; i++){
			CardManager tmp = new CardManager();
			tmp.Init(cardData[i].id, 0, 1);
			if(tmp.id != -1){
				tmp.MakeAndShowCardDict(canvas, 1);
			}
			
			// Taps get an empty handler, so tapping a dictionary card does nothing.
			tmp.SetTap(delegate(int x){
			});
			cards.Add(tmp);
		}
		ascendingOrder = 1;
		sortType = SORT_TYPE.ID;
		ExecuteSort();
		LayoutCards();
	}
	
	public void RunFilter(){
		if(SetFilter == null)
			return;

		Debug.Log("RunFilter not null " + cards.Count);
		for(int i = 0; i < cards.Count; i++){
			SetFilter(cards[i]);
		}
	}

	public override void LayoutCards(){
		float sx = -canvasWt/2 + iconW/2+margin;
		float x = sx;
		
		float y = -margin-iconW/2;
		
		// Cards per row is the width divided by one icon plus margin, truncated. Width 600, icon
		// 100 and margin 10 give 5 per row, and the first centre x is -300+50+10 = -240.
		int ctPerLine = (int)(canvasWt / (iconW + margin));
		int ct = 0;
		
		// The remover counts toward ct, so it uses the first slot of the first row and shifts
		// every card one place along.
		if(hasRemover && rem_card != null){
			rem_card.card.transform.localPosition = new Vector3(x, y, -5);
			rem_card.card.transform.localScale = Vector3.one*iconW/100;
			x += iconW + margin;
			ct ++;
		}

		
		for(int i = 0; i < cards.Count; i++){
			cards[i].card.transform.localPosition = new Vector3(x, y, -5);
			cards[i].card.transform.localScale = Vector3.one*iconW/100;
			x += iconW + margin;
			ct ++;
			
			if(ct >= ctPerLine){
				ct = 0;
				y -= (iconW + margin);
				x = sx;
			}
		}
		blank_fill.transform.parent = canvas.transform;
		blank_fill.transform.localPosition = new Vector3(0, y - 100, 0);
	}

	public void AddRemover(){
		hasRemover = true;

		if(rem_card == null){
			rem_card = new CardManager();
			rem_card.card = Instantiate(Resources.Load("prefabs/util/card_remove")) as GameObject;
			rem_card.id = 0;
			rem_card.uniqueID = 0;
			rem_card.card.transform.parent = canvas.transform;
			
			xUIButton touch = rem_card.card.GetComponent<xUIButton>();
			touch.doOnTap = delegate(int x){
				// Passes the remover card, whose id and uniqueID are 0, to OnTapIcon.
				OnTapIcon(rem_card);
			};
		}
		LayoutCards();
		Calc();
	}
	
	protected override void Update(){
		base.Update();

		checkIconLoad -= Time.deltaTime;
		if(checkIconLoad < 0){
			checkIconLoad = 0.5f;

			userCharDataObject udat = DataMaster.instance.userData.charData;
			for(int i = 0; i < cards.Count; i++){
				if(udat.dicList.Contains(cards[i].id) && itemIsVisible(cards[i].card)){
					cards[i].SetIconTextureFromData();
				}else if(!udat.dicList.Contains(cards[i].id)){
					xUITouchable t = cards[i].card.transform.GetComponent<xUITouchable>();
					t.doOnHeld = null;
				}
			}
		}
	}

}
