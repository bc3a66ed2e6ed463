/*
 * Shows the event history of one guild war, given by guild_war_id, which must be set before Init
 * sends the GET_GWAR_EVENTS request. OnGetEventData is named as the callback; it shows the "no
 * history" object when the list is null or empty. Otherwise it builds one row per event with a
 * castle image, stars, names, elapsed time and a replay button. ShowReplay starts a replay for the
 * tapped event and closes the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class DLGGuildWarEvents : CommonPopup
{
	public xUIScroll HistoryList;
    public GameObject no_hist;
    bool isRequesting;

	public int guild_war_id;
    guildWarEventDataObject guildEvents;
    public override void Init()
    {
        base.Init();
        // Hidden until the response shows there are no events.
        no_hist.gameObject.SetActive(false);
        ShowEvents();
    }
    void ShowEvents()
    {
        warDetailRequestParam dtParam = new warDetailRequestParam();
        dtParam.guild_war_id = guild_war_id;
        guildEvents = new guildWarEventDataObject();
        DataRequest dtRequest = new DataRequest(DataRequest.REQUEST_NAME.GET_GWAR_EVENTS);
        dtRequest.SetParam(dtParam);
        dtRequest.dataObject = guildEvents;

        DataControl.inst.StartRequest(dtRequest, this.gameObject, "OnGetEventData", null, null, true);
    }
    void OnGetEventData()
    {
        HistoryList.ClearCanvasData();

        float offsetY = -80f;
        List<guildWarEventDataItem> evs = guildEvents.warEvents;
        no_hist.gameObject.SetActive(false);
        if (evs == null || evs.Count == 0)
        {
            no_hist.gameObject.SetActive(true);
            return;
        }

        GameObject g_base = Resources.Load("prefabs/util/war_event_base") as GameObject;
        // Walks the list from its last element to its first, so the last event received becomes
        // the top row; rows start at y -80 and step down 150.
        for (int i = evs.Count-1; i >= 0; --i)
        {
            GameObject g = GameObject.Instantiate(g_base);
            g.transform.parent = HistoryList.canvas.transform;
            g.transform.localScale = Vector3.one;
            g.transform.localPosition = new Vector3(0, offsetY, -3f);


            Transform _attNa = g.transform.Find("attacker/name");
            Transform _date = g.transform.Find("date");
            Transform _cName = g.transform.Find("castle_a/name");
            Transform _icon = g.transform.Find("castle_a");

            // The castle image number is looked up from the stage this event refers to in the
            // loaded war details.
            int cno = UIScreenGuildWar.GetCastleNumber(DataMaster.instance.warDetail.GetStageByID(evs[i].warstage_id));

            Material m = new Material(_icon.gameObject.GetComponent<Renderer>().sharedMaterial);
            m.mainTexture = DownloadManager.LoadTexture("images/war/warcastle_" + cno);
            _icon.GetComponent<Renderer>().material = m;
            
            Transform[] _stars = new Transform[5];
            for (int s = 0; s < 5; ++s)
            {
                _stars[s] = g.transform.Find("castle_a/stars/star" + (s + 1)).GetChild(0);
                // Each of the five star slots hides its first child from index stars onward, so 3
                // stars hides the children of star4 and star5.
                if (s >= evs[i].stars)
                {
                    _stars[s].gameObject.SetActive(false);
                }
            }

            _attNa.GetComponent<shadowText>().SetText(evs[i].attacker);
            _cName.GetComponent<shadowText>().SetText(evs[i].defender);
            // Elapsed time since the end, followed by the "ago" text.
            _date.GetComponent<shadowText>().SetText(xUtil.GetTimeRemainString2(evs[i].fromendseconds, true) + LocalStrings.getText("WAR_HIST_AGO"));

            Transform _logbtn = g.transform.Find("replay_button");
            Transform _logbtnt = g.transform.Find("replay_button/shadow_text");
            _logbtnt.GetComponent<shadowText>().SetText(LocalStrings.getText("REPLAY"));
            xUIButton btn = _logbtn.GetComponent<xUIButton>();
            if (btn != null)
            {
                // Copied per iteration so each replay button keeps its own game id.
                int game_id = evs[i].warstage_game_id;
                btn.doOnTap = (x) => ShowReplay(game_id);
            }
            offsetY -= 150f;
        }
        HistoryList.Calc();
	}

    void ShowReplay(int war_game_id)
    {
        GameCurrentData.NextArena = 2;
        // A game id of 0 or less plays no replay, but the popup still closes, and NextArena is set
        // either way.
        if (war_game_id > 0)
        {
            MenuMain.inst.WatchReplay(3, war_game_id);
        }
        Close();
    }
}
