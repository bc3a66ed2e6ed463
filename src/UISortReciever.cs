/*
 * Holds a list of CardManager items and sorts it by one card stat in a chosen direction, updating
 * a title label and an arrow. Each time a sort type is set, it is saved to LAST_CHAR_SORT.
 * ascendingOrder is -1 or 1 and multiplies every comparison, so 1 keeps CompareTo's ascending
 * order and -1 reverses it. Callers set the type or order, then call ExecuteSort and then
 * LayoutCards, which is virtual and empty here.
 */
using UnityEngine;
using System.Collections.Generic;

public class UISortReciever : xUIScroll
{
    public SORT_TYPE sortType = SORT_TYPE.ENTER;
    /// <summary>
    /// The default of -1 puts the largest stat first for most sort types.
    /// </summary>
    public int ascendingOrder = -1;

    public List<CardManager> cards;

    public shadowText SortTitle;
    public GameObject orderTri;

    //リストを再ソートする
    public void SetSortType(SORT_TYPE st)
    {
        sortType = st;
        PlayerPrefs.SetInt("LAST_CHAR_SORT", (int)st);
        // Picking a new type always returns to the -1 order.
        SetOrder(-1);
    }

    //昇順か降順かを切り替える
    public void ToggleOrder()
    {
        // Toggling flips the order and re-sorts and lays out the list at once.
        if (ascendingOrder == -1)
        {
            SetOrder(1);
            ExecuteSort();
            LayoutCards();
        }
        else
        {
            SetOrder(-1);
            ExecuteSort();
            LayoutCards();
        }
    }

    public void SetOrder(int ord)
    {
        ascendingOrder = ord;

        // The arrow is at 90 degrees for -1 and at 270 for any other value.
        if (ascendingOrder == -1)
        {
            //通常
            if (orderTri != null) orderTri.transform.localEulerAngles = new Vector3(0, 0, 90);
        }
        else
        {
            //降順
            if (orderTri != null) orderTri.transform.localEulerAngles = new Vector3(0, 0, 270);
        }
    }

    public void ExecuteSort()
    {
        // A sort type with no case leaves both the list and the title unchanged. List.Sort is not
        // stable, so cards with equal keys may change places.
        switch (sortType)
        {
            case SORT_TYPE.ATTACK:
                {
                    // Stats are read at index level - 1, because levels start at 1.
                    cards.Sort((CardManager y, CardManager z) => y.data.attack[y.level - 1].CompareTo(z.data.attack[z.level - 1]) * ascendingOrder);
                    {
                        if (SortTitle != null) SortTitle.SetText("ATK");
                    }
                }
                break;
            case SORT_TYPE.ID:
                {
                    cards.Sort((CardManager y, CardManager z) => y.data.id.CompareTo(z.data.id) * ascendingOrder);
                    {
                        if (SortTitle != null) SortTitle.SetText("No.");
                    }
                }
                break;
            case SORT_TYPE.HP:
                {
                    cards.Sort((CardManager y, CardManager z) =>
                    {
                        // HP uses the same ucount(level)/12 scaling that UIPartyCanvas shows on
                        // its cards.
                        float diff1 = y.data.ucount(y.level)/12f;
                        float hp1 = y.data.hp[y.level - 1] * diff1;

                        float diff2 = z.data.ucount(z.level)/12f;
                        float hp2 = z.data.hp[z.level - 1] * diff2;

                        return hp1.CompareTo(hp2) * ascendingOrder;
                    });
                    {
                        if (SortTitle != null) SortTitle.SetText("HP");
                    }
                }
                break;
            case SORT_TYPE.LEVEL:
                {
                    cards.Sort((CardManager y, CardManager z) => y.level.CompareTo(z.level) * ascendingOrder);
                    {
                        if (SortTitle != null) SortTitle.SetText("Lv");
                    }
                }
                break;
            case SORT_TYPE.SPEED:
                {
                    cards.Sort((CardManager y, CardManager z) => y.data.speed[y.level - 1].CompareTo(z.data.speed[z.level - 1]) * ascendingOrder);
                    {
                        if (SortTitle != null) SortTitle.SetText("SPEED");
                    }
                }
                break;
            case SORT_TYPE.DEFENSE:
                {
                    cards.Sort((CardManager y, CardManager z) => y.data.defense[y.level - 1].CompareTo(z.data.defense[z.level - 1]) * ascendingOrder);
                    {
                        if (SortTitle != null) SortTitle.SetText("DEF");
                    }
                }
                break;
            case SORT_TYPE.COST:
                {
                    cards.Sort((CardManager y, CardManager z) => y.data.leadership.CompareTo(z.data.leadership) * ascendingOrder);
                    {
                        if (SortTitle != null) SortTitle.SetText("COST");
                    }
                }
                break;
            case SORT_TYPE.ENTER:
                {
                    // This case flips the multiplier, so the default -1 sorts uniqueID ascending;
                    // for example, ids 5, 2, 9 become 2, 5, 9.
                    cards.Sort((CardManager y, CardManager z) => y.uniqueID.CompareTo(z.uniqueID) * (ascendingOrder * -1));
                    {
                        if (SortTitle != null) SortTitle.SetText(LocalStrings.getText("GET_THE_ORDER"));
                    }
                }
                break;
            case SORT_TYPE.RARITY:
                {
                    cards.Sort((CardManager y, CardManager z) => y.data.rarity.CompareTo(z.data.rarity) * ascendingOrder);
                    {
                        if (SortTitle != null) SortTitle.SetText("RARITY");
                    }
                }
                break;
        }
    }

	public virtual void LayoutCards()
	{

	}
}
