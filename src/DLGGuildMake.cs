/*
 * Creates a new guild or edits the player's current one; Init picks the mode by whether guildData
 * carries a guild object. The name comes from the on-screen keyboard, polled in Proc and cleaned
 * by cleanText. The symbol comes from a child DLGGuildSymbol popup, the join type from TypeSelect,
 * and the cup minimum from CupAdd and CupSub. Make checks the name length and, for a new guild,
 * the coin balance, then sends a GUILD_UPDATE request with action "make" or "edit". GuildMakeOK
 * calls the header's UpdateUser and closes with ret 5.
 */
using UnityEngine;
using System;

public class DLGGuildMake : CommonPopup
{
	public userGuildDataObject guildData;
    TouchScreenKeyboard tKeyboard;
    string current_name_text = string.Empty;
    public GameObject cost;
    int keyboard_stat = 0;	//0 none:1 search:2 name
    public TextMesh nameText;
    public exSprite gSymbol;
    int gsym;
    int gtype = 1;
    public exSprite gtype_entry_1;
    public exSprite gtype_entry_2;
    public TextMesh cupMinText;
    public int cupMin;
    /// <summary>
    /// True in edit mode, which hides the cost, skips the coin check and sends "edit" with the
    /// existing guild id.
    /// </summary>
    bool isEdit;
    /// <summary>
    /// Blocks repeated Make calls while a request is out; it is cleared after a failed check and in
    /// GuildMakeOK.
    /// </summary>
    bool isReq;

    public shadowText dlgtitle;
    public shadowText btntext;
    public override void Init()
    {
        base.Init();
        keyboard_stat = 0;
        gtype = 1;
        if (guildData != null && guildData.guildObject != null)
        {
            current_name_text = guildData.guildObject.gname;
            nameText.text = current_name_text;
            SetGuildSym(guildData.guildObject.gsymbol);
            TypeSelect(guildData.guildObject.ginvtype.ToString());
            cupMin = guildData.guildObject.ginvmin;
            cupMinText.text = cupMin.ToString();
            cost.SetActive(false);
            isEdit = true;
            dlgtitle.SetText(LocalStrings.getText("GUILD") + LocalStrings.getText("UPDATE"));
            btntext.SetText(LocalStrings.getText("UPDATE"));
        }
        else
        {
            SetGuildSym(0);
            // New guilds default to symbol 0, type 2 and no cup minimum.
            TypeSelect("2");
            cupMin = 0;
            cupMinText.text = cupMin.ToString();
        }
    }
    public void EnterName()
    {
        keyboard_stat = 1;
        tKeyboard = TouchScreenKeyboard.Open(current_name_text, TouchScreenKeyboardType.Default, false, false, false, false);
    }
    public void SelectSymbol()
    {
        GameObject g = (GameObject)(GameObject.Instantiate(Resources.Load("gui/popup/DLGGuildSymbol")));
        if (g != null)
        {
            g.transform.parent = this.transform;
            DLGSymbolList c = g.GetComponent<DLGSymbolList>();
            if (c != null)
            {
                c.OnClose = (int sym)=>
                {
                    // A negative value from the symbol list leaves the current symbol unchanged.
                    if(sym >= 0)
                    {
                        SetGuildSym(sym);
                    }
                };
            }
        }
    }
    void SetGuildSym(int sym)
    {
        Material m = new Material(this.gSymbol.GetComponent<Renderer>().sharedMaterial);
        Texture tex = DownloadManager.LoadTexture("images/guild/guild_"+sym);
        m.mainTexture = tex;
        gSymbol.GetComponent<Renderer>().material = m;
        // gsym keeps the chosen symbol number for the request that Make sends.
        gsym = sym;
    }
    public override void Proc()
    {
        if (keyboard_stat == 1)
        {
            if (tKeyboard.done)
            {
                // A cancelled keyboard keeps the previous name, which is put back in the label.
                if (!tKeyboard.wasCanceled) current_name_text = cleanText(tKeyboard.text);
                nameText.text = current_name_text;
                keyboard_stat = 0;
            }
            else
            {
                nameText.text = cleanText(tKeyboard.text);
            }
        }
    }
    string cleanText(string t,int maxlen = 18)
    {
        // Spaces are removed everywhere, not just at the ends, and the result is cut to maxlen; "
        // My Guild Name Is Long Here " becomes "MyGuildNameIsLongH" (18 characters).
        t = t.Trim();
        t = t.Replace(" ", string.Empty);
        if (t.Length > maxlen) t = t.Substring(0, maxlen);
        return t;
    }
    public void Make()
    {
        if (isReq) return;
        isReq = true;
        // The name is checked after cleaning, so "A B" is stored as "AB" and rejected for being
        // shorter than three characters.
        if(current_name_text.Length < 3)
        {
            GameObject g = (GameObject)(GameObject.Instantiate(Resources.Load("gui/popup/DLGConfirm")));
            if (g != null)
            {
                g.transform.parent = this.transform;
                CommonPopup c = g.GetComponent<CommonPopup>();
                if (c != null)
                {
                    c.OnClose = (int sym) =>
                    {
                    };
                    c.zPosition = -1500f;
                }
                c.SetMessage(LocalStrings.getText("CREATE_GUILD_MIN3"));
            }
            isReq = false;
            return;
        }
        // Creating a guild needs at least 5000 coins; editing skips this check.
        if(!isEdit && DataManager.inst.coins < 5000)
        {
            GameObject g = (GameObject)(GameObject.Instantiate(Resources.Load("gui/popup/DLGConfirm")));
            if (g != null)
            {
                g.transform.parent = this.transform;
                CommonPopup c = g.GetComponent<CommonPopup>();
                if (c != null)
                {
                    c.OnClose = (int sym) =>
                    {
                    };
                    c.zPosition = -1500f;
                }
                c.SetMessage(LocalStrings.getText("NOT_ENOUGH_GOLD_TO_CREATE_GUILD"));
            }
            isReq = false;
            return;
        }
		
		guildMakeParam gmParam = new guildMakeParam();
        
		if (isEdit) {
			gmParam.action = "edit";
			gmParam.guild_id = guildData.guild_id;
		} else {
			gmParam.action = "make";
        	// Guild id 0 is sent for a new guild.
        	gmParam.guild_id = 0;
		}
        gmParam.gname = current_name_text;
        gmParam.gtype = gtype.ToString();
        gmParam.gsymbol = gsym;
        gmParam.gmincup = cupMin;
		
        DataRequest gmRequest = new DataRequest(DataRequest.REQUEST_NAME.GUILD_UPDATE);
		gmRequest.SetParam(gmParam);
		gmRequest.dataObject = DataMaster.instance.allDataReciever;
        DataControl.inst.StartRequest(gmRequest, this.gameObject, "GuildMakeOK", null, null, true);
    }
	public void GuildMakeOK()
	{
        MenuMain.inst.Header.UpdateUser();
		ret = 5;
        isReq = false;
        Close();
	}

    public void TypeSelect(string ty)
    {
        // Any value other than "1" selects type 2.
        if (ty == "1")
        {
            gtype_entry_1.gameObject.SetActive(true);
            gtype_entry_2.gameObject.SetActive(false);
            gtype = 1;
        }
        else
        {
            gtype_entry_1.gameObject.SetActive(false);
            gtype_entry_2.gameObject.SetActive(true);
            gtype = 2;
        }
    }
    public void CupAdd(string v)
    {
        cupMin += 100;
        // Steps of 100 are clamped to the range 0 to 5000, so 4950 plus one step gives 5000.
        if (cupMin > 5000) cupMin = 5000;
        cupMinText.text = cupMin.ToString();
    }
    public void CupSub(string v)
    {
        cupMin -= 100;
        // Likewise, 50 minus one step gives 0.
        if (cupMin < 0) cupMin = 0;
        cupMinText.text = cupMin.ToString();
    }
}
