/*
 * Slot grid for picking characters to sell. Tapping a slot opens the character list, which is
 * filtered with the current picks passed to FilterOutAllParty and then with FilterOutLocked.
 * Closing the list fills or clears that slot.
 */
using UnityEngine;
using System.Collections.Generic;

public class UISellPick : UICharCanvas
{
	public override void Init()
	{
		base.Init();
	}

	public override void SetIcon(string inum)
	{
		if (PartyChange == false) return;

		// A tap is ignored while an earlier pick is still open.
		if (SetIconIndex == -1)
		{
			SetIconIndex = int.Parse(inum);

			if (CardCount < SetIconIndex + 1)
			{
				CardCount = SetIconIndex + 1;
			}

			CommonPopup popup = null;
			popup = MenuMain.inst.curScreen.OpenDialog("CharListDialog",delegate(int uniqueId) {
				if (uniqueId > 0)
				{
					if (Icons[SetIconIndex] != null)
					{
						foreach (Transform child in Icons[SetIconIndex].transform)
						{
							Destroy(child.gameObject);
						}
						// Uses MakeCard's default scale and prefab.
						MakeCard(SetIconIndex, (uint)uniqueId);
					}
				}
				
				else if (uniqueId == 0)
				{
					if (Icons[SetIconIndex] != null)
					{
						Transform tran = Icons[SetIconIndex].transform;
						foreach (Transform child in tran)
						{
							Destroy(child.gameObject);
						}
						cards[SetIconIndex] = null;
					}

					if (onCardChanged != null)
					{
						onCardChanged(SetIconIndex);
					}
				}
				
				// Reset after any result so that the next tap can open a pick.
				SetIconIndex = -1;
				
			}, delegate(){

				DLGCharList curPopup = popup as DLGCharList;

				List<uint> set = GetCurrentSet();

				//リスト中の編成を除外して表示
				curPopup.FilterOutAllParty(set, null, true);
				curPopup.FilterOutLocked();
			});

            DLGCharList obj = popup as DLGCharList;
            // The remove button is added for any filled slot, slot 0 included.
            if (cards[SetIconIndex] != null && cards[SetIconIndex].data != null)
            {
                //外すボタンを付ける
                obj.AddRemover();
            }
		}
	}
}
