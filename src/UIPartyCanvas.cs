/*
 * Shows the selected party as cards and lets the user fill, replace or clear slots. MakeCards, run
 * from Init, builds one card for each unit id in partyData[PartyIndex] and puts a lock prefab over
 * slots past kuni_slots. SetIcon handles a tap on a slot. It opens the character list dialog, and
 * when the dialog closes it fills an empty slot, asks for confirmation before replacing a filled
 * one, or clears the slot. The MakeCard override sets each card's shown stats for its level. The
 * four Action hooks let the owning screen react as each step happens.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPartyCanvas : UICharCanvas
{
    /// <summary>
    /// Scale passed to every MakeCard call on this canvas.
    /// </summary>
    public float IconScale = 1;
    public bool isShort;
    /// <summary>
    /// When false, the lock loop starts at slot 0 instead of kuni_slots.
    /// </summary>
    public bool settable = true;

    public System.Action OnOpenIcon;
	public System.Action OnSelectReplaceChar;
    public System.Action OnConfirmReplace;
	public System.Action OnReplaceComplete;

    public shadowText totalCost;
    public shadowText totalHP;
    public shadowText totalAttack;
    public shadowText totalDef;

    public void MakeCards()
    {
        userCharDataObject o = DataMaster.instance.userData.charData;
        if (o !=null)
        {
            List<uint>[] p = o.partyData;
            // If PartyIndex is past the end of the array, no cards are built and CardCount is left
            // unchanged.
            if (PartyIndex < p.Length)
            {
                List<uint> selparty = p[PartyIndex];

                for (int i = 0; i < selparty.Count; i++)
                {
                    if (isShort)
                    {
                        MakeCard(i, selparty[i], IconScale, "card_base_short");
                    }
                    else
                    {

                        MakeCard(i, selparty[i], IconScale, "card_base_stat");
                    }
                }
                CardCount = selparty.Count;
            }
        }

        //キャラがいないスロットの前の穴を封鎖する
        int maxCount = settable? DataManager.inst.KuniPower.kuni_slots : 0;
        // Both values of maxCount lock the same slots, because the inner check skips any index
        // below kuni_slots. For example, with kuni_slots 3 and PARTY_UNIT_MAX 5, slots 3 and 4 get
        // a lock.
        GameObject go = Resources.Load("prefabs/util/slot_lock") as GameObject;
        for (int i = maxCount; i < DataManager.PARTY_UNIT_MAX;i++ )
        {
            if (i >= DataManager.inst.KuniPower.kuni_slots)
            {
                var st = GameObject.Instantiate(go) as GameObject;
                st.transform.parent = Icons[i].transform;
                // Placed one unit nearer than xUIOrigin, so the lock sits in front of the slot.
                st.transform.localPosition = new Vector3(0, 0, xUIOrigin + -1);
                st.transform.localScale = Vector3.one;
            }
        }
    }

    public override void Init()
    {
        base.Init();

        MakeCards();
    }

    public override void SetIcon(string inum)
    {
        // SetIconIndex of -1 means no pick is open. A tap while a pick is still open does nothing.
        if (PartyChange == false) return;

        if (SetIconIndex == -1)
        {
            SetIconIndex = int.Parse(inum);
			
			// Slots at or past kuni_slots show an error and do not open a pick.
			if (SetIconIndex >= DataManager.inst.KuniPower.kuni_slots)
			{
				UIScreen.ShowErrorMsg(LocalStrings.getText("RELEASED_EXPLAIN"),delegate(int uniqueId){});
                SetIconIndex = -1;
				return;
			}
 

            // CardCount grows to cover the tapped slot. Tapping slot 4 with 2 cards gives 5.
            if (CardCount < SetIconIndex + 1)
            {
                CardCount = SetIconIndex + 1;
            }

            CommonPopup popup = null;
            if (OnOpenIcon != null)
            {
                OnOpenIcon();
            }
            // The close result is a unit id when above 0, or a request to clear the slot when it
            // is 0. Any negative value skips both branches but still fires OnReplaceComplete and
            // resets SetIconIndex.
            popup = MenuMain.inst.curScreen.OpenDialog("CharListDialog",delegate(int uniqueId) {
                if (uniqueId > 0)
                {
                    //差し替えの場合
                    if (cards[SetIconIndex] != null && cards[SetIconIndex].data != null)
                    {
                        if (OnSelectReplaceChar != null)
                        {
							OnSelectReplaceChar();
                        }

						// The index is copied because SetIconIndex is reset to -1 at the end of
						// this callback, before the confirm popup closes.
						int setix = SetIconIndex;
						GameObject obj = ((GameObject)Instantiate(Resources.Load("gui/popup/DLGPartySwapConfirm")));

						if (obj != null)
						{
							DLGPartySwapConfirm tmp = obj.GetComponent<DLGPartySwapConfirm>();
							if (tmp != null)
							{
								tmp.zPosition = -1500;
								tmp.SetData(cards[SetIconIndex], uniqueId);
								// Only the confirm result 2 performs the replacement; any other
								// result leaves the slot unchanged.
								tmp.OnClose = delegate(int x) {
									//返事がYesだった場合にセットする
									if (x == 2)
									{
										//置き換え
										if (Icons[setix] != null)
										{
											foreach (Transform child in Icons[setix].transform)
											{
												Destroy(child.gameObject);
											}
											// The replacement card always uses the card_base_stat
											// prefab, whatever isShort is.
											MakeCard(setix, (uint)uniqueId, IconScale, "card_base_stat");
										}
										if (OnConfirmReplace != null)
										{
											OnConfirmReplace();
										}
									}
								};
							}
						}
                    }
                    //新規の場合
                    else
                    {
                        if (Icons[SetIconIndex] != null)
                        {
                            foreach (Transform child in Icons[SetIconIndex].transform)
                            {
                                Destroy(child.gameObject);
                            }
                            MakeCard(SetIconIndex, (uint)uniqueId, IconScale, "card_base_stat");
                        }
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

                        // Drops the hold handler so the emptied slot no longer reacts to a long
                        // press.
                        xUITouchable tchk = Icons[SetIconIndex].GetComponent<xUITouchable>();
                        if (tchk != null)
                        { 
                            tchk.doOnHeld = null;
                        }

                        cards[SetIconIndex] = null;
                    }
                    // Recomputes the total cost after the slot is emptied, before listeners are
                    // told.
                    RecalcCost();

                    if (onCardChanged != null)
                    {
                        onCardChanged(SetIconIndex);
                    }
                }
               
                if (OnReplaceComplete != null)
                {
                    OnReplaceComplete();
                }

                SetIconIndex = -1;
            }, delegate(){
                DLGCharList curPopup = popup as DLGCharList;
                int slotPlus = 0;

                if (cards[SetIconIndex] != null && cards[SetIconIndex].data != null)
                {
                    slotPlus = cards[SetIconIndex].data.leadership;
                }

                curPopup.SetCost(cost - slotPlus, DataManager.inst.KuniPower.kuni_cost);
                curPopup.FilterOutParty(GetCurrentSet(), DataManager.inst.KuniPower.kuni_cost - (cost - slotPlus), true);
            });
            popup.zPosition = -1200;
            DLGCharList obj = popup as DLGCharList;
            // The remove button is added only for a filled slot other than slot 0, so slot 0
            // cannot be cleared here.
            if (cards[SetIconIndex] != null && cards[SetIconIndex].data != null && SetIconIndex > 0)
            {
                //外すボタンを付ける
                obj.AddRemover();
            }
        }

    }

    protected override void  MakeCard(int i, uint _uid, float scale = 1,string prefabstr="card_base")
    {
        base.MakeCard(i, _uid, scale, prefabstr);

        //レベルに応じて数値を変動させる
        if (cards != null && cards[i] != null && cards[i].data !=null)
        {
            // Levels start at 1, while the stat arrays start at 0.
            int leveladj = cards[i].level - 1;
            // HP is scaled by ucount(level)/12; a ucount of 6 halves the shown HP.
            float hpRatio = cards[i].data.ucount(cards[i].level)/12f;

            cards[i].uicard.P_attack = (int)cards[i].data.attack[leveladj];
            cards[i].uicard.P_hp = (int)(cards[i].data.hp[leveladj] * hpRatio);
            cards[i].uicard.P_def = (int)cards[i].data.defense[leveladj];
            cards[i].uicard.P_cost = cards[i].data.leadership;
            cards[i].uicard.P_lvl = cards[i].level;


            raceDataObject race = DataMaster.instance.systemData.GetRaceObjectByID(cards[i].data.race);
            // Fallback race name used when GetRaceObjectByID returns null.
            string raceName = "エルフ";
            if (race != null)
            {
                raceName = race.name;
            }
            cards[i].uicard.P_race = raceName;
        }
    }
}
