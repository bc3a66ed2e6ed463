/*
 * A button that opens a sort dialog under the screen object and applies the chosen sort type to a
 * UISortReciever.
 */
using UnityEngine;

public class UISortButton : xUIButton
{
    public GameObject screen;
    public UISortReciever SortReciever;
    public override void OnTap(int index, Vector2 p)
    {
        base.OnTap(index, p);

        // Both references are needed: screen is the parent of the dialog and SortReciever does the
        // sorting.
        if (screen!=null && SortReciever != null)
        {
            CommonPopup popup = null;
            popup = OpenDialog("DLGSortChar", delegate(int r)
            {
                // A positive result is cast to SORT_TYPE. A result of 0 or less leaves the list as
                // it is.
                if (r > 0)
                {
                    SortOn((SORT_TYPE)r);
                }
            });
        }
        else
        {
            DataControl.Log("Sort screen or list not set");
        }
    }

    //スレカを並び替える
    private void SortOn(SORT_TYPE st)
    {
        if (SortReciever == null || SortReciever.cards == null) return;

        // SetSortType also resets the order to -1 before the sort runs.
        SortReciever.SetSortType(st);
        SortReciever.ExecuteSort();
        SortReciever.LayoutCards();
    }

    public CommonPopup OpenDialog(string name, System.Action<int> onClose, System.Action onOpen = null)
    {
        // The prefab path is "gui/popup/" followed by the dialog name.
        GameObject obj = ((GameObject)Instantiate(Resources.Load("gui/popup/" + name)));
        CommonPopup tmp = null;
        if (obj != null)
        {
            // The dialog is attached under screen rather than under this button.
            obj.transform.parent = screen.transform;
            tmp = obj.GetComponent<CommonPopup>();
            if (tmp != null)
            {
                tmp.OnClose = onClose;
                tmp.OnOpen = onOpen;
            }
        }
        return tmp;
    }
}
