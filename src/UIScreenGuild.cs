/*
 * Shows the player's guild page, switching between a joined-guild panel and a no-guild panel that
 * lists pending join requests with cancel buttons. SetTopPage rebuilds the view from the shared
 * userData.guildData, and it runs again after dialogs, server responses and user updates. While no
 * guild is held, Proc watches the shared user data and asks for a refresh every 5 seconds. It
 * rebuilds the page when the data's time stamp changes or a guild id appears. Leave and cancel
 * send GUILD_UPDATE requests, and their response handlers, named by string, rebuild the page.
 */
using System.Collections.Generic;
using UnityEngine;
public class UIScreenGuild : UIScreen {
	/// <summary>
	/// Seconds left until the next user data refresh while no guild is held; it is set back to 5
	/// after each refresh.
	/// </summary>
	float poll_delay = 5;
	userGuildDataObject guildData;
	public int guild_id ;
	public exSprite guildIcon;
	public GameObject NoGuild;
	public GameObject HasGuild;

	/// <summary>
	/// Stops a second join or make dialog from opening while one is open; each dialog's close
	/// callback clears it.
	/// </summary>
	private bool isDialog;

	public shadowText 	gname;
	public shadowText[] V_attval;
	public shadowText 	V_trophyval;
	
	public xUIButton gedit;
	
	public GameObject	shinseiNow;
	public GameObject	noshinsei;
	
	public xUIScroll scrollMain;
	
	/// <summary>
	/// Rows built by AddShinseiGuilds; SetTopPage destroys them on every rebuild so old rows do not
	/// pile up.
	/// </summary>
	private List<GameObject> shinseiNowList;
	
	/// <summary>
	/// Last seen userData.time; Proc compares it with the shared value to detect refreshed user
	/// data.
	/// </summary>
	private float userDatTime;
	public DLGGuildDetail guildDetailWin;


	public override string GetTitleName(){return LocalStrings.getText("GUILD");}

	public override void Init(){
		base.Init();
		// guild情報の取得

		shinseiNowList = new List<GameObject>();

		// Read before the first SetTopPage so Proc does not rebuild again for data already shown.
		userDatTime = DataMaster.instance.userData.time;
		
		SetTopPage ();
		isDialog = false;
	}
	private void SetTopPage(){
		guildData = DataMaster.instance.userData.guildData;
		// guild_id 0 means no guild; Proc reads this field to decide whether to poll.
		guild_id = DataMaster.instance.userData.guildData.guild_id;

		foreach (GameObject go in shinseiNowList) {
			Destroy(go);
		}
		shinseiNowList.Clear();
		scrollMain.ResetCanvasScroll();

		if(  guild_id == 0){
			// ギルド持ってない時
			NoGuild.SetActive(true);
			HasGuild.SetActive(false);
			// 申請中の取得
			AddShinseiGuilds();
		}else{
			HasGuild.SetActive(true);
			NoGuild.SetActive(false);
			
			if( guildData.guildObject != null){
				gname.SetText(guildData.guildObject.gname);
				V_attval[0].SetText(guildData.guildObject.gtag); 
				// ginvtype 2 shows the open-joining text and any other value the approval text.
				// ginvmin 0 shows the none text, while 300 shows 300 followed by the cup text.
				V_attval[1].SetText(guildData.guildObject.ginvtype == 2 ? LocalStrings.getText("ANYONE_CAN_JOIN") : LocalStrings.getText("APPROVAL_SYSTEM"));
				V_attval[2].SetText(guildData.guildObject.ginvmin == 0 ? LocalStrings.getText("NONE2") : guildData.guildObject.ginvmin + LocalStrings.getText("CUP"));
				
				V_attval[3].SetText(guildData.guildObject.membercount.ToString());
				V_attval[4].SetText(GuildRankName(guildData.grank));
				
				V_trophyval.SetText(guildData.guildObject.ringtotal.ToString());

				// Ranks below 3, which GuildRankName names member or elder, hide the edit button.
				if (guildData.grank < 3) {
					gedit.gameObject.SetActive(false);
				}
				
				// Copying the shared material means the new symbol texture changes only this
				// renderer.
				Material  mt = new Material( guildIcon.GetComponent<Renderer>().sharedMaterial);
				Texture  tx = DownloadManager.LoadTexture("images/guild/guild_" + guildData.guildObject.gsymbol,1);
				mt.mainTexture = tx;
				guildIcon.GetComponent<Renderer>().material = mt;
			}
		}
		
		scrollMain.Calc();
		
	}
	
	
	// 申請中のギルド情報のリストとして表示する
	private void AddShinseiGuilds(){
		
		// Rows start at y -130 and step down 120 each, so the third row sits at -370.
		float	pary = -130;
		
		List<guildShinseiDataObject> shinseiList = DataMaster.instance.userData.guildData.shinseiList;
		if(  shinseiList != null){
			for(int i = 0; i < shinseiList.Count;++i){
				
				GameObject go = Instantiate(Resources.Load("prefabs/util/guild_status_list")) as GameObject;
				
				Transform gname = go.transform.Find("gname");
				Transform gicon = go.transform.Find("gicon");
				Transform istatus = go.transform.Find("istatus");
				Transform rem_btn = go.transform.Find("rem_btn");
				
				gname.GetComponent<shadowText>().SetText(shinseiList[i].gname);
				
				go.transform.parent = scrollMain.canvas.transform;
				go.transform.localPosition = new Vector3(-225, pary, -3);
				
				// ボタンアクションの設定
				xUIButton bt = rem_btn.GetComponent<xUIButton>();
				// This is copied to a local so each button cancels its own guild rather than the
				// one at the loop's final index.
				int i_tmp = shinseiList[i].guild_id;
				bt.doOnTap += (int x) => RequestCancel(i_tmp); 
				
				// アイコン差し替え テクスチャを乗せる
				Material  mt = new Material( gicon.GetComponent<Renderer>().sharedMaterial);
				Texture  tx = DownloadManager.LoadTexture("images/guild/guild_" + shinseiList[i].gsymbol,1);
				mt.mainTexture = tx;
				gicon.GetComponent<Renderer>().material = mt;
				
				
				shinseiNowList.Add (go);
				pary -= 120;
			}
			// noshinsei shows only when the list exists but is empty; a null list leaves it
			// unchanged.
			noshinsei.SetActive(shinseiList.Count == 0);
		}
	}
	
	/// <summary>
	/// Ranks 1 to 4 map to member, elder, sub-leader and leader; any other value falls back to
	/// member.
	/// </summary>
	public static string GuildRankName(int grank){	
		switch(grank){
		case 1:
			return LocalStrings.getText("MEMBER");
		case 2:
			return LocalStrings.getText("ELDER");
		case 3:
			return LocalStrings.getText("SUB_LEADER");
		case 4:
			return LocalStrings.getText("LEADER");
		default:
			return LocalStrings.getText("MEMBER");
		}
	}

	public override void UpdateUser(){
		SetTopPage();
		// When the refreshed data holds no guild, the keijiban board is cleared as well.
		if (DataMaster.instance.userData.guildData.guild_id == 0) {
			MenuMain.inst.keijiban.ClearBoard();
		}
	}
	public void OpenJoinGuild(){
		if(isDialog)
		{
			return;
		}
		isDialog = true;

		OpenDialog("DLGGuildJoin",delegate(int x) {
			// Result 5 rebuilds the page and starts the keijiban board; isDialog is cleared for
			// any result.
			if(x == 5 ){
				SetTopPage();
				MenuMain.inst.keijiban.SetRunning(true);
			}
			isDialog = false;
		});
	}
	
	public void GuildEdit(){
		// The current guild data is handed to the opened dialog so it can edit it; result 5
		// rebuilds the page.
		DLGGuildMake win = (DLGGuildMake)OpenDialog("DLGGuildMake",delegate(int x) {
			if(x == 5 ){
				SetTopPage();
			}
			isDialog = false;
		});
		win.guildData = guildData;
	}

	public void OpenMakeGuild(){
		if(isDialog)
		{
			return;
		}
		isDialog = true;
		
		OpenDialog("DLGGuildMake",delegate(int x) {
			if(x == 5 ){
				SetTopPage();
			}
			isDialog = false;
		});
	}
	
	
	/*
	 * ギルド画面からの退会処理
	 * 0.ボタンアクション
	 * 1.確認ダイアログ
	 * 2.リクエスト投げる
	 * 3.レスポンス受けてダイアログ出す
	 * 4.トップページ更新
	 * 
	 * */
	public void Leave(){
		CommonPopup win = OpenDialog("DLGConfirmDeny",delegate(int x) {
			// Only result 2 from the confirm dialog sends the leave request, and LeaveOK runs when
			// the response arrives.
			if(x == 2 ){
				//リクエスト投げる
				
				guildRequestParam param = new guildRequestParam();
				param.guild_id = guild_id;
				param.action = "leave";
				
				DataRequest request = new DataRequest(DataRequest.REQUEST_NAME.GUILD_UPDATE);
				request.SetParam(param);
				request.dataObject = DataMaster.instance.allDataReciever;
				DataControl.inst.StartRequest(request, this.gameObject, "LeaveOK");
				
			}
 			
		});
		win.SetMessage(LocalStrings.getText("ASK_FOR_LEAVE_GUILD"));
	}
	
	/*
	 * ギルド画面からの申請取り消し処理
	 * 0.ボタンアクション
	 * 1.確認ダイアログ
	 * 2.リクエスト投げる
	 * 3.レスポンス受けてダイアログ出す
	 * 4.トップページ更新
	 * 
	 * */
	
	public void CacnelShinseiOK(){
		CommonPopup win = OpenDialog("DLGConfirm",delegate(int x) {
			
		});
		win.SetMessage(LocalStrings.getText("CANCEL_APPLICATION"));
		
		// After the cancel response, the page is rebuilt from the current guildData and the
		// keijiban board is cleared.
		SetTopPage();
		MenuMain.inst.keijiban.ClearBoard();
	}
	
	public void LeaveOK(){

		CommonPopup win = OpenDialog("DLGConfirm",delegate(int x) {
			
		});
		win.SetMessage(LocalStrings.getText("GUILD_REMOVED"));
		
		SetTopPage();
		MenuMain.inst.keijiban.ClearBoard();
	}
	
	// 申請中の取り消し処理
	public void RequestCancel(int guild_id){
		guildRequestParam param = new guildRequestParam();
		param.guild_id = guild_id;
		// This is sent without a confirm dialog, and CacnelShinseiOK is called by name on the
		// response.
		param.action = "joincancel";
		
		DataRequest request = new DataRequest(DataRequest.REQUEST_NAME.GUILD_UPDATE);
		request.SetParam(param);
		request.dataObject = DataMaster.instance.allDataReciever;
		DataControl.inst.StartRequest(request, this.gameObject, "CacnelShinseiOK");
	}
	
	public void GuildInfo(){

		GameObject go = (GameObject)Instantiate(Resources.Load("gui/popup/DLGGuildDetail"));
		if( go != null )
		{
			guildDetailWin = go.GetComponent<DLGGuildDetail>();
			if( guildDetailWin != null ){
				// ギルドデータに現在のギルドデータをセットして解説表示を受け取る
				guildDetailWin.SetData(guildData.guildObject,DataMaster.instance.systemData.GUILD_MEMBER_MAX);
				guildDetailWin.zPosition = -1000;
				// Clearing the field on close leaves guildDetailWin null whenever no detail popup
				// is open.
				guildDetailWin.OnClose += delegate(int d){ guildDetailWin = null; };
			}
		}
	}

	public override void Proc(){
		base.Proc();
		float dTime = Time.deltaTime;
		// Polling runs only while this screen's guild_id is 0. If a guild id appears in the shared
		// data, the page is rebuilt and the keijiban board starts.
		if (guild_id == 0) {
			if (DataMaster.instance.userData.guildData.guild_id != 0) {
				SetTopPage();
				MenuMain.inst.keijiban.SetRunning(true);
			}else if(userDatTime != DataMaster.instance.userData.time){
				userDatTime = DataMaster.instance.userData.time;
				SetTopPage();
			}else{
				
				// For example, at about 60 frames a second the counter reaches 0 after about 300
				// frames; a refresh is then requested and the timer resets to 5.
				poll_delay -= dTime;
				
				if (poll_delay <= 0) {
					poll_delay = 5;
					RequestGuildStatuses();
				}
			}
		}
	}
	
	private void RequestGuildStatuses() {
		MenuMain.inst.RefreshUserData(true);
		
	}
	
	protected override void OnDestroy(){
		base.OnDestroy();
	}
}
