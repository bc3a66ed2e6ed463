/*
 * Screen that lists guilds the player's guild can fight and lets the player challenge one. Init
 * requests the list through DataControl, and the OnGetSearchData callback builds one row prefab
 * per guild in the scroll canvas. Tapping a row opens the detail popup, and the row's challenge
 * button opens a confirm dialog. Confirming sends the challenge, guarded by isRequesting, and
 * OnFinishChallenge shows a notice whose close returns to ScreenHome. Both requests write their
 * reply into a new searchResult, so later reads see the latest reply.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class UIScreenStartWar : UIScreen
{
	public xUIScroll guildScroll;
	guildSearchDataObject searchResult;

	/// <summary>
	/// Set while a challenge request is in flight, so a repeated confirm sends nothing;
	/// OnFinishChallenge clears it.
	/// </summary>
	bool isRequesting = false;
	
	public override string GetTitleName()
	{
		return LocalStrings.getText("STARTWAR");
	}

	public override void Init()
	{
		base.Init();

		name = LocalStrings.getText("STARTWAR");

		RequestStageData();
	}


	void RequestStageData()
	{
		guildRequestParam reqparam = new guildRequestParam();
		reqparam.guild_id = DataMaster.instance.userData.guildData.guild_id;
		reqparam.member_count = DataMaster.instance.userData.guildData.guildObject.membercount;

		// A guild id of 0 or less sends no request and leaves the current rows as they are.
		if (reqparam.guild_id > 0) {
			searchResult = new guildSearchDataObject();
			DataRequest dataRequest = new DataRequest (DataRequest.REQUEST_NAME.GET_WAR_GUILDS);
			dataRequest.SetParam (reqparam);
			dataRequest.dataObject = searchResult;
			// DataControl calls OnGetSearchData on this gameObject by name when the reply arrives,
			// so renaming that method breaks the callback.
			DataControl.inst.StartRequest (dataRequest, gameObject, "OnGetSearchData", null, null, true);
		}
	}


	void OnGetSearchData()
	{
		// Old rows are cleared first, so Reload does not stack duplicate rows.
		guildScroll.ClearCanvasData ();

		List<guildDataObject> glist = searchResult.guild_list;
		GameObject resobj = Resources.Load("prefabs/util/guild_list_war") as GameObject;
		// Rows start at y = -85 and move down 140 units each, so the third row sits at -365.
		float y = -85;
		for (int i=0; i<glist.Count; i++) {
			GameObject obj = (GameObject)Instantiate(resobj);
			Transform gname = obj.transform.Find("name");
			Transform gmember = obj.transform.Find("member");
			Transform gicon = obj.transform.Find("icon");
			Transform ginfotype = obj.transform.Find("invite");
			Transform gminvlevel = obj.transform.Find("restr_V");
			Transform gringtotal = obj.transform.Find("ringbg/rings");
			
			Transform challenge = obj.transform.Find("button_challenge");
			Transform ctext = obj.transform.Find("button_challenge/ctext");
			ctext.GetComponent<shadowText> ().SetText (LocalStrings.getText ("WAR_CHALLENGE"));

			xUIButton xbtn = obj.GetComponent<xUIButton>();
			gname.GetComponent<shadowText>().SetText(glist[i].gname);
			gmember.GetComponent<shadowText>().SetText(glist[i].membercount+"/"+searchResult.member_max);
			// A ginvtype of 2 shows the open-join label; any other value shows the approval label.
			ginfotype.GetComponent<shadowText>().SetText((glist[i].ginvtype==2)?LocalStrings.getText("ANYONE_CAN_JOIN"):LocalStrings.getText("APPROVAL_SYSTEM"));
			gringtotal.GetComponent<shadowText>().SetText(glist[i].ringtotal.ToString());
			gminvlevel.GetComponent<shadowText>().SetText(glist[i].ginvmin.ToString());
			
			// Each row gets its own material copy, so its icon can show its own guild symbol
			// without changing the shared material.
			Material m = new Material(gicon.GetComponent<Renderer>().sharedMaterial);
			Texture t = DownloadManager.LoadTexture("images/guild/guild_"+glist[i].gsymbol,1,false);
			m.mainTexture = t;
			gicon.GetComponent<Renderer>().material = m;

			obj.transform.parent = guildScroll.canvas.transform;
			obj.transform.localPosition = new Vector3(0, y, -5);
			
			// Copying into a per-iteration local makes each lambda capture its own guild rather
			// than the shared loop index.
			guildDataObject gdobj = glist[i];
			xbtn.doOnTap += (int e)=>{ ShowGuildInfo(gdobj);  };

			xUIButton crbtn = challenge.GetComponent<xUIButton>();
			if(crbtn!=null){
				crbtn.doOnTap += (int e)=>{ ChallengeGuildConfirm(gdobj); };
			}
			y -=140;
		}
		// Scroll extents are recalculated once, after all rows exist.
		guildScroll.Calc ();
	}

	public void ChallengeGuildConfirm(guildDataObject gdo)
	{
		GameObject res = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirmDeny"));
		if (res == null)
			return;
		CommonPopup diag = res.GetComponent<CommonPopup>();
		if (diag == null) {
			return;
		}

		diag.zPosition = -1400;
		
		diag.SetMessage(LocalStrings.getText("WAR_CHALLENGE_TEXT"));
		diag.OnClose = (int x) => {
			// Only dialog result 2 sends the challenge; any other result just closes the dialog.
			if(x==2){
				SendChallengeMessage(gdo);
			}
		};
	}

	public void SendChallengeMessage(guildDataObject gdo)
	{
		if(isRequesting) return;

		isRequesting = true;
		warChallengeRequestParam w = new warChallengeRequestParam ();
		w.guild_id = DataMaster.instance.userData.guildData.guild_id;
		w.challenge_guild_id = gdo.guild_id;
		searchResult = new guildSearchDataObject();
		DataRequest dataRequest = new DataRequest (DataRequest.REQUEST_NAME.SEND_WAR_CHALLENGE);
		dataRequest.SetParam (w);
		dataRequest.dataObject = searchResult;
		DataControl.inst.StartRequest (dataRequest, gameObject, "OnFinishChallenge", null, null, true);
	}

	public void OnFinishChallenge()
	{
		isRequesting = false;
		GameObject res = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirm"));
		if (res == null)
			return;
		CommonPopup diag = res.GetComponent<CommonPopup>();
		if (diag == null) {
			return;
		}
		
		diag.zPosition = -1400;
		
		diag.SetMessage(LocalStrings.getText("WAR_CHALLENGE_SENT"));
		diag.OnClose = (int x) => {
			// Any close of the notice leaves this screen for ScreenHome.
			main.LoadScreen("ScreenHome");
		};
	}

	public void ShowGuildInfo(guildDataObject gdo)
	{
		GameObject res = (GameObject)Instantiate(Resources.Load("gui/popup/DLGGuildDetail"));
		if (res == null)
			return;
		DLGGuildDetail diag = res.GetComponent<DLGGuildDetail>();
		if (diag == null) {
			return;
		}
		// member_max is read from searchResult as it stands when the row is tapped.
		diag.SetData(gdo,searchResult.member_max);
		diag.zPosition = -1400;

		diag.OnClose = (int x) => {
		};
	}

	public void Reload()
	{
		// Sends the list request again; the rows are rebuilt when OnGetSearchData runs.
		RequestStageData ();
	}

	public void History()
	{
		OpenDialog("DLGGuildWarHistory",(int s)=>{},null);
	}

	public override void Proc()
	{
		base.Proc();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
}
