/*
 * Lists the gacha's obtained items as cards at each item's level, with uniqueID set to 0 and
 * sorted by ENTER. A tapped card is passed to OnTapIcon when that is set, and nothing is listed
 * without gacha data.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIGachaListScroll : UICharListScroll {

	// Use this for initialization
	protected override void InsertCanvasData(){
		gachaDataObject gacha = DataMaster.instance.gachaData;
		if(gacha == null)
			return;

		cards = new List<CardManager>();
		for(int i = 0; i < gacha.get_items.Count; i++){
			CardManager tmp = new CardManager();
			tmp.Init(gacha.get_items[i].char_id, 0, gacha.get_items[i].level);
			tmp.uniqueID = 0;
			if(tmp.id != -1){
				tmp.MakeAndShowCard(canvas, 1, "card_base");
			}
			
			CardManager thisCard = tmp;
			tmp.SetTap(delegate(int x){
				if(OnTapIcon != null){
					OnTapIcon(thisCard);
				}
			});
			cards.Add(tmp);
		}
		sortType = SORT_TYPE.ENTER;
		ExecuteSort();
		LayoutCards();
	}
}
