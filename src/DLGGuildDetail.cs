/*
 * Shows one guild's details and member list, and lets the player try to join it. SetData fills the
 * labels and icon from the given guild object and then requests the members. GuildMembersLoaded is
 * named as the callback for that request; it builds one row per member and marks the guild full
 * when the count reaches the system maximum. Join runs a fixed chain of checks, each ending in a
 * DLGConfirm message, before it either opens a join application or sends a direct join request. A
 * direct join that succeeds reaches GuildUpdateOK, which closes the popup with ret 5.
 */
using UnityEngine;
using System.Collections.Generic;

public class DLGGuildDetail : CommonPopup
{
    /// <summary>
    /// Filled from the guild object in SetData and used as the guild id in the member and join
    /// requests.
    /// </summary>
    public int guild_id;
    public shadowText V_name;
    public shadowText[] V_attval;//0tag,1type,2limit,3count
    public shadowText V_trophy;
    public exSprite icon;
    guildDataObject guild_data;
    public xUIScroll memberScroll;
    guildMemberDataObject guildMembers;
    bool isRequesting = false;
    public xUIButton JoinButton;
    /// <summary>
    /// Set in GuildMembersLoaded and read by Join to refuse joining a full guild.
    /// </summary>
    bool memberFull;

    public int level = 1;
    /// <summary>
    /// Guards against opening a second application dialog; see Join.
    /// </summary>
    bool isPopup;

    public void SetData(guildDataObject gdo, int maxmembers)
    {
        guild_id = gdo.guild_id;
        guild_data = gdo;
        V_name.text = gdo.gname;
        V_attval[0].SetText(gdo.gtag);
        V_attval[1].SetText(gdo.ginvtype == 2 ? LocalStrings.getText("ANYONE_CAN_JOIN") : LocalStrings.getText("APPROVAL_SYSTEM"));
        // A minimum of 0 shows the "none" text; any other number is followed by the cup text, e.g.
        // 300 gives "300" plus that text.
        V_attval[2].SetText(gdo.ginvmin == 0 ? LocalStrings.getText("NONE2") : gdo.ginvmin + LocalStrings.getText("CUP"));
        // Count over capacity, e.g. 18 members with a cap of 30 reads "18/30".
        V_attval[3].SetText(gdo.membercount + "/" + maxmembers);
        V_trophy.SetText(gdo.ringtotal.ToString());

        Material m = new Material(icon.GetComponent<Renderer>().sharedMaterial);
        Texture tex = DownloadManager.LoadTexture("images/guild/guild_" + gdo.gsymbol);
        m.mainTexture = tex;
        icon.GetComponent<Renderer>().material = m;

        GetMembers();
        ret = 0;
    }
    public void GetMembers()
    {
        guildRequestParam getMemberParam = new guildRequestParam();
        getMemberParam.guild_id = guild_id;

        DataRequest memberRequest = new DataRequest(DataRequest.REQUEST_NAME.GUILD_MEMBER);
        memberRequest.SetParam(getMemberParam);
        // A fresh data object is handed to the request, and GuildMembersLoaded reads its members
        // list once the response has filled it.
        guildMembers = new guildMemberDataObject();
        memberRequest.dataObject = guildMembers;

        DataControl.inst.StartRequest(memberRequest, this.gameObject, "GuildMembersLoaded", null, null, true);
    }
    public void GuildMembersLoaded()
    {
        List<userGuildDataObject> members = guildMembers.members;
        memberScroll.ClearCanvasData();
        GameObject g_base = Resources.Load("prefabs/util/gldmember_list_base") as GameObject;

        float offsetY = -80f;
        for (int i = 0; i < members.Count; ++i)
        {
            GameObject g = GameObject.Instantiate(g_base);
            Transform user = g.transform.Find("name");
            Transform rank = g.transform.Find("rank");
            Transform guildIcon = g.transform.Find("icon");
            Transform iconLv = g.transform.Find("icon_lv");
            Transform iconRole = g.transform.Find("role");
            Transform ringText = g.transform.Find("ringbg/rings");
            Transform sentText = g.transform.Find("sentV");
            Transform getText = g.transform.Find("getV");


            user.GetComponent<shadowText>().SetText(members[i].nickname);
            rank.GetComponent<shadowText>().SetText(LocalStrings.getText("RANK") + "：" + members[i].userRank);
            iconRole.GetComponent<shadowText>().SetText(UIScreenGuild.GuildRankName(members[i].grank));
            ringText.GetComponent<shadowText>().SetText(members[i].rings.ToString());
            sentText.GetComponent<shadowText>().SetText(members[i].engun_sent.ToString());
            getText.GetComponent<shadowText>().SetText(members[i].engun_get.ToString());


            exSprite iconSpr = guildIcon.GetComponent<exSprite>();
            Material m = new Material(iconSpr.gameObject.GetComponent<Renderer>().sharedMaterial);
            // The league number is padded to four digits, so league 7 loads
            // "images/league/lea_0007".
            Texture tex = DownloadManager.LoadTexture("images/league/lea_" + members[i].league.ToString("D4"));
            m.mainTexture = tex;
            guildIcon.GetComponent<Renderer>().material = m;
            g.transform.parent = memberScroll.canvas.transform;
            g.transform.localPosition = new Vector3(0f, offsetY, -4f);
            g.transform.localScale = Vector3.one;

            Transform _member = g.transform.Find("info_button");
            xUIButton btn = _member.GetComponent<xUIButton>();
            // Copied into a loop-local variable so each row's profile and visit buttons keep that
            // row's member id rather than the loop index, which keeps changing.
            int g_member_id = members[i].member_id;
            btn.doOnTap += (x) => MenuMain.inst.OpenProfile(g_member_id);

            Transform _visit = g.transform.Find("visit_button");
            xUIButton vbtn = _visit.GetComponent<xUIButton>();
            vbtn.doOnTap += (x) =>
            {
                VisitMain.VisitMemberID = g_member_id;
                MenuMain.inst.LoadLevel("Visit");
            };

            // Rows start at y -80 and step down 160, so the third member sits at -400.
            offsetY -= 160f;
        }
        memberScroll.Calc();
        // Capacity here comes from system data, while the count label uses the maxmembers passed
        // to SetData.
        if (members.Count >= (int)DataMaster.instance.systemData.GUILD_MEMBER_MAX)
        {
            memberFull = true;
        }
    }
    public void Join(string s)
    {
        // A non-zero guild id means the player already belongs to a guild; the message differs by
        // whether it is this guild.
        if (DataMaster.instance.userData.guildData.guild_id != 0)
        {

            GameObject g = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirm"));

            if (g != null)
            {
                CommonPopup c = g.GetComponent<CommonPopup>();
                if (c != null)
                {
                    if (DataMaster.instance.userData.guildData.guild_id == this.guild_id)
                    {
                        c.SetMessage(LocalStrings.getText("ALREADY_PART_GUILD"));
                    }
                    else
                    {
                        c.SetMessage(LocalStrings.getText("ALREADY_PART_GUILD_LEAVE_GUILD"));
                    }
                    // Message popups are placed at -1700, a different depth from the -1400 that
                    // DLGGuildJoin gives this dialog.
                    c.zPosition = -1700f;
                }
            }
            return;
        }

        if (this.memberFull)
        {
            GameObject g = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirm"));
            if (g != null)
            {
                CommonPopup c = g.GetComponent<CommonPopup>();
                if (c != null)
                {
                    c.SetMessage(LocalStrings.getText("GUILD_CAPACITY_OVER"));
                    c.zPosition = -1700f;
                }
            }
            return;
        }

        // Joining needs at least the guild's minimum rings: a minimum of 500 with 480 rings shows
        // the mismatch message.
        if (this.guild_data.ginvmin > DataManager.inst.rings)
        {
            GameObject g = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirm"));
            if (g != null)
            {
                CommonPopup c = g.GetComponent<CommonPopup>();
                if (c != null)
                {
                    c.SetMessage(LocalStrings.getText("CUP_GUILD_NOT_MATCH"));
                    c.zPosition = -1700f;
                }
            }
            return;
        }

        // Only type 1 takes the application path; any other type, including 2 (shown as open to
        // anyone), falls through to a direct join.
        if (this.guild_data.ginvtype == 1)
        {
            //ititial check
            if (DataMaster.instance.userData.guildData.shinseiList != null && DataMaster.instance.userData.guildData.shinseiList.Count >= 3)
            {              
                GameObject g = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirm"));
                if (g != null)
                {
                    CommonPopup c = g.GetComponent<CommonPopup>();
                    if (c != null)
                    {
                        c.SetMessage(LocalStrings.getText("ALREADY_HAVE_GUILD_PENDING"));
                        c.zPosition = -1700f;
                    }
                }
                return;
            }

            // Reaching here means fewer than three pending applications, or no list at all;
            // isPopup stops a second application dialog from opening, and the dialog's OnClose
            // clears it.
            if (!isPopup)
            {
                GameObject g = (GameObject)Instantiate(Resources.Load("gui/popup/DLGRequestJoin"));
                isPopup = true;
                DLGRequestJoin join = g.GetComponent<DLGRequestJoin>();
                if (join != null)
                {
                    join.guild_id = this.guild_data.guild_id;
                    join.OnClose += (x) =>
                    {
                        isPopup = false;
                    };
                }
            }
            return;
        }

        //normal join
        guildRequestParam gmParam = new guildRequestParam();
        gmParam.guild_id = this.guild_id;
        gmParam.action = "join";

        DataRequest gmRequest = new DataRequest(DataRequest.REQUEST_NAME.GUILD_UPDATE);
        gmRequest.SetParam(gmParam);
        // The response fills allDataReciever, and GuildUpdateOK is named as the callback.
        gmRequest.dataObject = DataMaster.instance.allDataReciever;
        DataControl.inst.StartRequest(gmRequest, this.gameObject, "GuildUpdateOK", null, null, true);

    }

    public void GuildUpdateOK()
    {
        // ret 5 is the value DLGGuildJoin's OnClose handler checks for so that it closes as well.
        ret = 5;
        Close();
    }
}
