/*
 * Lets the player search for guilds by text, or ask for suggestions, and pick one from the
 * results. EnterSearch opens the on-screen keyboard and Proc polls it: typed text is previewed,
 * and it is committed only when input is done and not cancelled. DoSearch and DoSuggest both fill
 * a fresh result object through a GUILD_SEARCH request with SearchOK as the callback, and SearchOK
 * lists each guild as a tappable row. Tapping a row opens DLGGuildDetail, and if that closes with
 * 5 after a join, this popup closes with 5 too.
 */
using UnityEngine;
using System.Collections.Generic;

public class DLGGuildJoin : CommonPopup
{
	public xUIScroll guildScroll;

    TouchScreenKeyboard tKeyboard;
    /// <summary>
    /// Holds the committed search text; the label may show uncommitted keyboard text in the
    /// meantime, and DoSearch uses only this value.
    /// </summary>
    string current_search_text = string.Empty;
    int keyboard_stat = 0;	//0 none:1 search:2 name
    public TextMesh searchText;
    guildSearchDataObject searchResult;
    public override void Init()
    {
        base.Init();
        keyboard_stat = 0;
    }
    public void EnterSearch()
    {
        keyboard_stat = 1;
        tKeyboard = TouchScreenKeyboard.Open(current_search_text, TouchScreenKeyboardType.Default, false, false, false, false);
    }
    public override void Proc()
    {
        if (keyboard_stat == 1)
        {
            // Done and not cancelled commits the text; cancelled puts the last committed text back
            // in the label; otherwise the label shows what is being typed.
            if (tKeyboard.done && !tKeyboard.wasCanceled)
            {
                current_search_text = tKeyboard.text;
                searchText.text = current_search_text;
                keyboard_stat = 0;
            }
            else if (tKeyboard.wasCanceled)
            {
                searchText.text = current_search_text;
                keyboard_stat = 0;
            }
            else
            {
                searchText.text = tKeyboard.text;
            }
        }
    }
    public void DoSearch(string v)
    {
        // An empty committed text sends no request.
        if (current_search_text.Length == 0) return;
        guildSearchRequestParam gsParam = new guildSearchRequestParam();
        gsParam.sword = current_search_text;
        searchResult = new guildSearchDataObject();
        DataRequest gsRequest = new DataRequest(DataRequest.REQUEST_NAME.GUILD_SEARCH);
        gsRequest.dataObject = searchResult;
        gsRequest.SetParam(gsParam);
        DataControl.inst.StartRequest(gsRequest, this.gameObject, "SearchOK", null, null, true);
    }
    public void SearchOK()
    {
        guildScroll.ClearCanvasData();
        GameObject g_base = Resources.Load("prefabs/util/guild_list_base") as GameObject;

		// Rows start at y -85 and step down 140 per guild.
		float offsetY = -85f;
		List<guildDataObject> items = searchResult.guild_list;
        for (int i=0; i<items.Count; ++i)
        {
			GameObject g = GameObject.Instantiate(g_base);
			Transform _name = g.transform.Find("name");
			Transform _covers = g.transform.Find("member");
			Transform _icon = g.transform.Find("icon");
            Transform _invite = g.transform.Find("invite");
            Transform _restr = g.transform.Find("restr_V");
            Transform _ring = g.transform.Find("ringbg/rings");
            xUIButton selectBtn = g.GetComponent<xUIButton>();
			_name.GetComponent<shadowText>().SetText(items[i].gname);
			// Capacity is the member_max from the search result, shared by all rows.
			_covers.GetComponent<shadowText>().SetText(items[i].membercount+ "/"+searchResult.member_max);
            _invite.GetComponent<shadowText>().SetText(items[i].ginvtype == 2 ? LocalStrings.getText("ANYONE_CAN_JOIN") : LocalStrings.getText("APPROVAL_SYSTEM"));
            _ring.GetComponent<shadowText>().SetText(items[i].ringtotal.ToString());
            _restr.GetComponent<shadowText>().SetText(items[i].ginvmin.ToString());
			
			Material m = new Material(_icon.GetComponent<Renderer>().sharedMaterial);
            Texture tex = DownloadManager.LoadTexture("images/guild/guild_"+items[i].gsymbol);
			m.mainTexture = tex;
			_icon.GetComponent<Renderer>().material = m;
			g.transform.parent = guildScroll.canvas.transform;
			g.transform.localPosition = new Vector3(0f, offsetY, -5f);

            int g_id = items[i].guild_id;
            // Copied per iteration so each row's tap opens its own guild.
            guildDataObject gdobj = items[i];
            selectBtn.doOnTap += (x) => ShowGuildInfo(gdobj);
            offsetY -= 140f;
        }
        guildScroll.Calc();
    }

    public void ShowGuildInfo(guildDataObject gdo)
    {
        GameObject g = (GameObject)(GameObject.Instantiate(Resources.Load("gui/popup/DLGGuildDetail")));
        if (g != null)
        {
            DLGGuildDetail detail = g.GetComponent<DLGGuildDetail>();
            if (detail != null)
            {
                // The detail dialog gets the same capacity figure shown in the list.
                detail.SetData(gdo, searchResult.member_max);
                detail.zPosition = -1400f;
                detail.OnClose = (x) =>
                {
                    if (x == 5)
                    {
                        ret = 5;
                        Close(string.Empty);
                    }
                };
            }
        }
    }
    public void DoSuggest(string v)
    {
        guildSearchRequestParam gsParam = new guildSearchRequestParam();
        // Suggestions send an empty search word with suggest set, and reuse SearchOK to show the
        // results.
        gsParam.sword = string.Empty;
        gsParam.suggest = "YES";
        searchResult = new guildSearchDataObject();
        DataRequest gsRequest = new DataRequest(DataRequest.REQUEST_NAME.GUILD_SEARCH);
        gsRequest.dataObject = searchResult;
        gsRequest.SetParam(gsParam);
        DataControl.inst.StartRequest(gsRequest, this.gameObject, "SearchOK", null, null, true);
    }
}
