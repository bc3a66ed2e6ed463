/*
 * When party changing is on, tapping a slot opens the character list dialog for that slot. Picking
 * a character rebuilds the slot's card, and picking 0 empties the slot and fires onCardChanged.
 * SetIconIndex stays -1 while no dialog is pending, so further taps are ignored until the callback
 * resets it.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIEnhancePick : UICharCanvas {

	// Use this for initialization
	public override void Init () {
		base.Init();
	}

	public override void SetIcon(string inum){
		if(PartyChange == false)
			return;

		if(SetIconIndex == -1){
			SetIconIndex = int.Parse(inum);
			// CardCount grows to cover the tapped slot; for example, slot 4 with CardCount 3 makes
			// it 5.
			if(CardCount < SetIconIndex + 1){
				CardCount = SetIconIndex + 1;
			}
			CommonPopup popup = null;
			popup = ((UIScreen)(MenuMain.inst.curScreen)).OpenDialog("CharListDialog", delegate(int uniqueId){
				if(uniqueId > 0){
					if(Icons [SetIconIndex] != null) {
						foreach (Transform item in Icons[SetIconIndex].transform){
							Destroy(item.gameObject);
						}
						MakeCard(SetIconIndex, (uint)uniqueId, 1.2f, "card_base");
					}
				}else if(uniqueId == 0){
					if(Icons [SetIconIndex] != null) {
						Transform mm = Icons[SetIconIndex].transform;
						foreach (Transform item in mm){
							Destroy(item.gameObject);
						}
						cards[SetIconIndex] = null;
					}
					
					if(onCardChanged != null){
						onCardChanged(SetIconIndex);
					}
				}
				SetIconIndex = -1;
			}, delegate() {
				DLGCharList cscene = popup as DLGCharList;
				List<uint> current_set = GetCurrentSet();
				// The list hides characters already in the set, the one being enhanced, and locked
				// ones.
				current_set.Add(MenuMain.inst.selectedEnhanceCharUniqueID);
				cscene.FilterOutAllParty(current_set);
				cscene.FilterOutLocked();
			});

			DLGCharList cscene2 = popup as DLGCharList;
			if(cards[SetIconIndex] != null && cards[SetIconIndex].data != null)
				cscene2.AddRemover();
		}
	}
}
