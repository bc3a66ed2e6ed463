/*
 * Holds up to 50 card slots on a canvas. StartChild maps children named "slot<N>" to Icons[N], and
 * MakeCard builds a card into a slot, recomputes the total leadership cost and fires
 * onCardChanged. SetIcon opens a character picker for one slot and replaces its card with the
 * pick. The slot being edited is kept in SetIconIndex (-1 when idle), and GetCurrentSet leaves
 * that slot out.
 */
using System.Collections.Generic;
using UnityEngine;

public class UICharCanvas : xUICanvas {
	protected GameObject[] Icons = new GameObject[50];
	public CardManager[] cards = new CardManager[50];
	protected int SetIconIndex = -1;
	public int PartyIndex;
	public int cost = 0;
	public int CardCount =0;
	public bool PartyChange = true;
    public System.Action<int> onCardChanged;

    protected override void Start()
    {
        base.Start();
    }

	/// <summary>
	/// Sums leadership over all filled slots. Empty or data-less slots add nothing.
	/// </summary>
	public void RecalcCost(){
		cost = 0;
		for (int i =0;i< cards.Length;i++) {
			if (cards[i] != null && cards[i].data != null) {
				cost += cards[i].data.leadership;
			}
		}
	}
	
	/// <summary>
	/// The visual is built only when the unique ID resolves (id != -1) and the slot has an anchor.
	/// The cards entry is stored either way, but it adds no cost without data. The spawned card's
	/// UICard component is disabled.
	/// </summary>
	protected virtual void MakeCard(int i, uint _uid, float scale = 1, string prefabstr = "card_base") {
		cards[i] = new CardManager();
		cards[i].InitWithUniqueID(_uid);
		if (cards[i].id != -1 && Icons[i] != null) {
			cards[i].MakeAndShowCard(Icons[i],scale, prefabstr);
			if (cards[i].uicard != null) {
                cards[i].uicard.enabled = false;
			}
		}
		RecalcCost();
        if (onCardChanged != null)
        {
            onCardChanged(i);
        }
	}

    protected override void StartChild(Transform child)
    {
        base.StartChild(child);
        // Example: "slot12" maps to index 12. A name like "slotA" makes int.Parse throw, and N
        // must stay below 50.
        if (child.name.Length > 4 && child.name.Substring(0, 4) == "slot")
        {
            string s = child.name.Substring(4);
            int n = int.Parse(s);
            Icons[n] = child.gameObject;
        }
    }
	
	public virtual void SetIcon(string inum) {
		if (!PartyChange) {
			return;
		}
		// A new pick is ignored while another is pending. The dialog callback resets the index to
		// -1 on any result, and a uniqueId of 0 or less leaves the slot unchanged.
		if (SetIconIndex == -1) {
			SetIconIndex = int.Parse(inum);
			if (CardCount < (SetIconIndex+1)) {
				CardCount = (SetIconIndex+1);
			}
			((UIScreen)MenuMain.inst.curScreen).OpenDialog("CharListDialog", delegate(int uniqueId) {
				if (uniqueId > 0) {
					if (Icons[SetIconIndex] != null) {
						// 前のカード消して‥
						foreach (Transform obj in Icons[SetIconIndex].transform) {
							GameObject.Destroy(obj.gameObject);
						}
						MakeCard(SetIconIndex, (uint)uniqueId);
					}
				}
				SetIconIndex = -1;
			}, null);
		}
	}

	public List<uint> GetCurrentSet(){
		List<uint> ids = new List<uint>();
		for (int i = 0;i<cards.Length;i++) {
			if (SetIconIndex != i) {
				if (cards[i] != null) {
					ids.Add(cards[i].uniqueID);
				}
			}
		}
		return ids;
	}
	
	/// <summary>
	/// Sums each card's sell value at its level.
	/// </summary>
	public int GetCurrentCoin(){
		int totalcoin = 0;
		for (int i = 0;i<cards.Length;i++) {
			if (cards[i] != null && cards[i].data != null) {
				totalcoin += cards[i].data.sell[cards[i].level];
			}
		}
		return totalcoin;
	}
	
	public void SetMultiIcons(List<uint> sel, float scale = 1) {
		Clear();
		for (int i = 0; i < sel.Count; i++) {
			if (Icons[i] != null) {
				MakeCard(i, sel[i], scale);
			}
		}
	}
	
	/// <summary>
	/// Destroys the anchors' children and empties those slots, but leaves cost and CardCount as
	/// they were.
	/// </summary>
	public void Clear() {
		for (int i =0;i<Icons.Length;i++) {
			if (Icons[i] != null) {
				foreach(Transform obj in Icons[i].transform) {
					GameObject.Destroy(obj.gameObject);
				}
				cards[i] = null;
			}
		}
	}
}
