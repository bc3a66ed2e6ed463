/*
 * Confirmation popup before a battle. It binds the party-select scroll, starting it at the user's
 * default party, and on close reports 0 to start or 1 to cancel through OnClose.
 */
using UnityEngine;
using ex2D.Detail;


public class DLGConfirmBattle : CommonPopup
{
    xUIScroll ScrollPartySelect;

    protected override void StartChild(Transform child)
    {
        base.StartChild(child);

        switch (child.name)
        {
            // The scroll runs reversed and starts on the default party index without animation;
            // each tick change calls ChangePartyPanel.
            case "ScrollPartySelect":
                ScrollPartySelect = child.GetComponent<xUIScroll>();
                ScrollPartySelect.TickIsReverse = true;
                ScrollPartySelect.SetTickIndex(DataMaster.instance.userData.charData.defaultParty, false);
                ScrollPartySelect.OnTickChanged +=
                    (int tick) =>
                {
                    ChangePartyPanel();
                };
                break;
        }
    }

    private void ChangePartyPanel()
    {
    }

    public void StartBattle()
    {
        ret = 0;
        Close(string.Empty);
    }

    public void Cancel()
    {
        ret = 1;
        Close(string.Empty);
    }

    /// <summary>
    /// Logs ret, reports it through OnClose, then destroys the popup.
    /// </summary>
    public override void FinishClose()
    {
        Debug.Log("FinishClose " + ret);
        if (OnClose != null)
        {
            OnClose(ret);
        }

        Destroy(gameObject);
    }
}
