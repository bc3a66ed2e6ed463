/*
 * When the player belongs to a guild, the guild's members are requested. When the reply arrives,
 * one row is built per member other than the player, showing the member's leader monster icon,
 * level and rarity. Tapping a row calls PickFriend, which logs the leader id and loads party
 * selection. Without a guild, only noFriendText is shown, and NoFriendGo leads on to party
 * selection.
 */
using UnityEngine;
using System.Collections.Generic;
public class UIScreenSelectFriend : UIScreen {

    public xUIScroll	FriendList;

    private int guild_id;
	private guildMemberDataObject guildMembers;
	public GameObject noFriendText;

    public override string GetTitleName()
    {
        return LocalStrings.getText("FRIENDS_SELECT");
    }

    public override void Init () {
        base.Init();

        name = LocalStrings.getText("FRIENDS_SELECT");
        guild_id = DataMaster.instance.userData.guildData.guild_id;
        
        if (guild_id > 0)
        {
            noFriendText.SetActive(false);
            GetMembers();
        }
        else
        {
            noFriendText.SetActive(true);
        }
    }

    public override void Proc () {
        base.Proc();
    }

	protected override void OnDestroy() {
		base.OnDestroy();
	}

    public void PickFriend(userGuildDataObject member)
    {

        Debug.Log("PickFriend " + member.leader);

        main.LoadScreen("ScreenSelectParty");
    }
    void GetMembers()
    {
        guildRequestParam request = new guildRequestParam();
        request.guild_id = guild_id;
        DataRequest dqRequest = new DataRequest(DataRequest.REQUEST_NAME.GUILD_MEMBER);
        dqRequest.SetParam(request);
        // guildMembers is the object the request fills. GuildMembersLoaded is found by the
        // method-name string given to StartRequest, so renaming that method breaks the callback.
        guildMembers = new guildMemberDataObject();
        dqRequest.dataObject = guildMembers;
        DataControl.inst.StartRequest(dqRequest, gameObject, "GuildMembersLoaded", null);
    }

    public void NoFriendGo()
    {
        main.LoadScreen("ScreenSelectParty");
    }

    public void GuildMembersLoaded()
    {
        List<userGuildDataObject> members = guildMembers.members;
        FriendList.ClearCanvasData();
        GameObject fprefab = Resources.Load("prefabs/util/gldmember_list_base") as GameObject;

        float t = -65;
        // The text is shown only for an empty list. A list that contains only the player hides the
        // text but builds no rows.
        noFriendText.SetActive(members.Count == 0);
        for (int i = 0; i < members.Count; i++)
        {
            // memberId is parsed on every pass, and int.Parse throws if it is not numeric.
            if (members[i].member_id == int.Parse(DataManager.inst.memberId))
            {
                continue;
            }

            GameObject inst = Instantiate(fprefab) as GameObject;

            // cardTmp can be null; the rarity label is then left as it is in the prefab.
            charCardDataObject cardTmp = DataMaster.instance.charData.GetCardDataByID(members[i].leader);

            Transform name_tr = inst.transform.Find("name");
            Transform rank_tr = inst.transform.Find("rank");
            Transform icon_tr = inst.transform.Find("icon");
            Transform icon_lv_tr = inst.transform.Find("icon_lv");
            Transform rarity_tr = inst.transform.Find("rarity");
            xUIButton ui = inst.GetComponent<xUIButton>();

            // 이름
            name_tr.GetComponent<shadowText>().text = members[i].nickname;
            rank_tr.GetComponent<shadowText>().text = "rank : " + members[i].userRank;

            exSprite icon = icon_tr.GetComponent<exSprite>();
            Material mtrl = new Material(icon.gameObject.GetComponent<Renderer>().sharedMaterial);
            // The leader id is padded to seven digits, so id 42 loads ico_0000042.
            mtrl.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_" + members[i].leader.ToString("D7"), 1);
            
            icon_tr.GetComponent<Renderer>().material = mtrl;

            shadowText icon_lv_text = icon_lv_tr.GetComponent<shadowText>();
            if (icon_lv_text != null)
            {
                icon_lv_text.text = "LV" + members[i].leader_lv;
            }

            string rarityName = string.Empty;

            shadowText rarity_tr_text = rarity_tr.GetComponent<shadowText>();
            if (rarity_tr_text != null && cardTmp != null)
            {
                rarityDataObject rData = DataMaster.instance.systemData.GetRarityObjectByID(cardTmp.rarity);
                if(rData != null)
                    rarityName = rData.name;
                
                rarity_tr_text.text = rarityName;
            }

            
            inst.transform.parent = FriendList.canvas.transform;
            inst.transform.localPosition = new Vector3(0, t, -5);
            // The member is copied into a local variable so each delegate keeps its own member
            // rather than the shared loop index.
            userGuildDataObject temp = members[i];
            ui.doOnTap += delegate(int num)
            {
                PickFriend(temp);
                return;
            };

            // Rows sit 125 apart starting at y = -65. FriendList.Calc runs after all rows are
            // added.
            t -= 125;
        }
        
        FriendList.Calc();
    }
}
