/*
 * Scrollable unit picker popup with single and multi-select modes, chosen by selectMax before
 * Init. In single mode a tap stores the unit's uniqueID in selectedChar and closes. In multi mode
 * taps build the ordered sel list, number each pick, and dim the remaining cards once selectMax is
 * reached. The Filter methods mark cards in charScroll as in use, over cost, locked or disabled,
 * and FilterOutAllParty can seed sel with earlier picks. The static instance is set in Init and
 * cleared in FinishClose, so other dialogs such as DLGCharDetail can close the list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class DLGCharList : CommonPopup
{
    /// <summary>
    /// Set in Init and cleared in FinishClose; null whenever no list is open.
    /// </summary>
    public static DLGCharList instance;

    public int selectMax = 1;
    /// <summary>
    /// In multi mode, holds picked uniqueIDs in pick order. Index i matches the card's pickNumber i
    /// + 1.
    /// </summary>
    public List<uint> sel;
    /// <summary>
    /// Cards dimmed only because the pick limit was reached, so they can be restored when a pick is
    /// removed.
    /// </summary>
    public List<uint> fullDim;
    /// <summary>
    /// Single mode: the tapped uniqueID, or -1 on cancel. Multi mode: 1 after SelectOK; the picks
    /// themselves are in sel.
    /// </summary>
    public int selectedChar;

    public UICharListScroll charScroll;
    public GameObject multiButtons;
    public GameObject closeButton;

    public bool hasRemover;

    public GameObject costGO;
    public shadowText costText;

    public Action onTapChar;

    public override void FinishClose()
    {
        if (OnClose != null)
        {
            OnClose(selectedChar);
        }

        Destroy(gameObject);

        instance = null;
    }

    /// <summary>
    /// Multi mode clears every pick number and sel; single mode reports -1.
    /// </summary>
    public void Cancel()
    {
        if (selectMax > 1)
        {
            ClearSelect();
        }
        else
        {
            selectedChar = -1;
        }
        Close(string.Empty);
    }

    /// <summary>
    /// Resets the numbers shown on cards along with sel; fullDim is left as it is.
    /// </summary>
    public void ClearSelect()
    {
        var cs = charScroll.cards;
        for (int i = 0; i < cs.Count; i++)
        {
            cs[i].uicard.pickNumber = 0;
        }
        sel.Clear();
    }

    public void SelectOK()
    {
        if (selectMax > 1)
        {
            selectedChar = 1;
        }
        Close(string.Empty);
    }

    public void AddRemover()
    {
        if (charScroll != null)
        {
            charScroll.AddRemover();
        }
    }

    public void SortOrder(string v)
    {
        charScroll.ToggleOrder();
    }

    public void SetCost(int cur, int max)
    {
        costGO.SetActive(true);
        costText.SetText("COST:" + cur + "/" + max);
    }

    /// <summary>
    /// sel and fullDim are recreated here, so filters that add to sel must run after Init.
    /// </summary>
    public override void Init()
    {
        instance = this;

        costGO.SetActive(false);

        sel = new List<uint>();
        fullDim = new List<uint>();

        closeButton.SetActive(true);

        base.Init();

        if (charScroll != null)
        {
            if (selectMax == 1)
            {
                multiButtons.SetActive(false);

                charScroll.OnTapIcon =
                    (card) =>
                    {
                        selectedChar = (int)card.uniqueID;
                        Close(string.Empty);
                    };
            }
            else
            {
                multiButtons.SetActive(true);

                charScroll.OnTapIcon =
                    (card) =>
                    {
                        if (onTapChar != null)
                        {
                            onTapChar();
                        }
                        int next_pick = sel.Count + 1;

                        // Tapping a picked card removes it. Example: sel [A, B, C], tap B (pick
                        // 2): sel becomes [A, C], limit-dimmed cards are restored, and A and C are
                        // renumbered 1 and 2.
                        if (card.uicard.pickNumber > 0)
                        {
                            sel.RemoveAt(card.uicard.pickNumber - 1);

                            var cs = charScroll.cards;

                            // Only cards in fullDim are re-enabled; cards dimmed by other filters
                            // stay dimmed.
                            for (int i = 0; i < fullDim.Count; i++)
                            {
                                for (int j = 0; j < cs.Count; j++)
                                {
                                    if (fullDim[i] == cs[j].uniqueID)
                                    {
                                        cs[j].uicard.enabled = true;
                                        cs[j].uicard.isDimmed = false;
                                    }
                                }
                            }
                            fullDim.Clear();

                            for (int i = 0; i < cs.Count; i++)
                            {
                                cs[i].uicard.pickNumber = 0;
                            }

                            for (int i = 0; i < sel.Count; i++)
                            {
                                for (int j = 0; j < cs.Count; j++)
                                {
                                    if (sel[i] == cs[j].uniqueID)
                                    {
                                        cs[j].uicard.pickNumber = i + 1;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            card.uicard.pickNumber = next_pick;
                            sel.Add(card.uniqueID);

                            // Reaching the limit disables every still-enabled unpicked card and
                            // records each one in fullDim.
                            if (next_pick >= selectMax)
                            {
                                var cs = charScroll.cards;

                                for (int i = 0; i < cs.Count; i++)
                                {
                                    if (cs[i].uicard.enabled == true)
                                    {
                                        if (sel.Contains(cs[i].uniqueID) == false)
                                        {
                                            fullDim.Add(cs[i].uniqueID);

                                            cs[i].uicard.enabled = false;
                                            cs[i].uicard.isDimmed = true;
                                        }
                                    }
                                }
                            }
                        }
                    };
            }
        }

        localizing();
    }

    /// <summary>
    /// Marks cards whose uniqueID is in uids as in use. Every other card with data is flagged over
    /// cost when its leadership exceeds remcost; for example, remcost 10 and leadership 12 sets
    /// isCostOver. With filterMuse, cards whose level-1 hp is 1 are also disabled and dimmed.
    /// </summary>
    public void FilterOutParty(List<uint> uids, int remcost, bool filterMuse)
    {
        var cs = charScroll.cards;

        foreach (var c in cs)
        {
            c.uicard.isUsing = false;
        }

        for (int i = 0; i < cs.Count; i++)
        {
            if (uids != null)
            {
                foreach (var id in uids)
                {
                    if (cs[i] != null && id == cs[i].uniqueID)
                    {
                        cs[i].uicard.isUsing = true;
                        break;
                    }
                }
            }

            if (cs[i].data != null && cs[i].uicard.isUsing == false)
            {
                if (cs[i].data.leadership > remcost)
                {
                    cs[i].uicard.isCostOver = true;
                }
                else
                {
                    cs[i].uicard.isCostOver = false;
                }
            }

            if (filterMuse && cs[i].data != null && cs[i].data.hp[0] == 1f)
            {
                cs[i].uicard.enabled = false;
                cs[i].uicard.isDimmed = true;
            }
        }
    }

    /// <summary>
    /// Marks cards as in use when they belong to any party or, with filterDefense, to any defender.
    /// Cards in uids are dimmed and disabled. Cards in picks get pickNumber index + 1.
    /// </summary>
    public void FilterOutAllParty(List<uint> uids, List<uint> picks = null, bool filterDefense = true)
    {
        var parties = DataMaster.instance.userData.charData.partyData;

        var cs = charScroll.cards;

        foreach (var c in cs)
        {
            c.uicard.isUsing = false;
        }

        for (int i = 0; i < cs.Count; i++)
        {
            for (int j = 0; j < parties.Length; j++)
            {
                var pc = parties[j];
                if (pc != null)
                {
                    for (int k = 0; k < pc.Count; k++)
                    {
                        if (pc[k] == cs[i].uniqueID)
                        {
                            cs[i].uicard.isUsing = true;
                            // Setting j to parties.Length also ends the outer party loop once a
                            // match is found.
                            j = parties.Length;
                            break;
                        }
                    }
                }
            }

            if (filterDefense)
            {
                // Set Defense Chars
                var df = DataMaster.instance.defenseData.defenders;

                for (int k = 0; k < df.Count; k++)
                {
                    if (cs[i].uniqueID == df[k].member_char_id)
                    {
                        cs[i].uicard.isUsing = true;
                    }
                }
            }

            if (uids != null)
            {
                for (int j = 0; j < uids.Count; j++)
                {
                    if (cs[i] != null && uids[j] == cs[i].uniqueID)
                    {
                        cs[i].uicard.isDimmed = true;
                        cs[i].uicard.enabled = false;
                        break;
                    }
                }
            }

            if (picks != null)
            {
                for (int j = 0; j < picks.Count; j++)
                {
                    if (cs[i] != null && picks[j] == cs[i].uniqueID)
                    {
                        cs[i].uicard.pickNumber = j + 1;
                        break;
                    }
                }
            }
        }

        // filter current
        if (picks != null)
        {
            // Earlier picks are appended to sel in order so multi-select continues from them; sel
            // is not cleared first.
            for (int i = 0; i < picks.Count; i++)
            {
                sel.Add(picks[i]);
            }
        }
    }

    public void ShowGauges(bool show)
    {
        var cs = charScroll.cards;
        for (int i = 0; i < cs.Count; i++)
        {
            cs[i].uicard.showGauge = show;
        }
    }

	/// <summary>
	/// Locked units are flagged, dimmed and made untappable.
	/// </summary>
	public void FilterOutLocked()
	{
		var cs = charScroll.cards;
		for(int i=0; i<cs.Count; ++i) {
			if(DataManager.inst.IsLockedUnit((int)cs[i].uniqueID)) {
				cs[i].uicard.isLocked = true;
                cs[i].uicard.isDimmed = true;
				cs[i].uicard.enabled = false;
			}
		}
	}
}
