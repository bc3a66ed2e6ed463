/*
 * Collects a short comment and posts a replay to the player's guild. EnterName opens the keyboard,
 * and Proc polls it each frame to keep the label in step. SendReplay rejects blank comments and
 * sends the game id, game type and guild id. SentReplayOK shows any server error, or closes the
 * dialog.
 */
using UnityEngine;

public class DLGPostReplay : CommonPopup {
	private TouchScreenKeyboard tKeyboard;
	private int keyboard_stat;

	/// <summary>
	/// The default comment when LocalStrings.LANG is 0. For other languages, Init replaces it with
	/// the localized text.
	/// </summary>
	private string current_name_text = "面白い戦いがありました。";
	
	public TextMesh nameText;
	public float showDelay = 0f;
	public int GameID;
	public int GameType = 2;
	
	public override void Init() {
		base.Init();
		keyboard_stat = 0;
		if (LocalStrings.LANG != 0) {	// jp = 0
			current_name_text = LocalStrings.getText("INTERESTING_BATTLE");
			nameText.text = current_name_text;
		}
	}
	
	public void EnterName() {
		keyboard_stat = 1; 
		tKeyboard = TouchScreenKeyboard.Open(current_name_text,TouchScreenKeyboardType.Default,false,false,false,false);
	}
	
	public override void Proc() {
		// handle touchscreenkeyboard
		if (keyboard_stat == 1) {
			// Text longer than 18 characters is cut back while typing. In the stored comment,
			// colons become commas.
			if (tKeyboard != null && tKeyboard.active == true && tKeyboard.text.Length > 18) {
				tKeyboard.text = tKeyboard.text.Substring(0,18);
				current_name_text = tKeyboard.text.Replace(":",",");
			}
			// Done commits the text with colons replaced, and a cancel restores the previous
			// comment. Until then, the label shows the raw text.
			if(tKeyboard.done == true && !tKeyboard.wasCanceled)
			{
				current_name_text = tKeyboard.text.Replace(":",",");
				
				nameText.text = current_name_text;
				keyboard_stat = 0;
				tKeyboard = null;
			}
			else if (tKeyboard.wasCanceled)
			{
				nameText.text = current_name_text;
				keyboard_stat = 0;
				tKeyboard = null;
			}
			else
			{
				nameText.text = tKeyboard.text;
			}
		}
	}
	
	public void SendReplay(string v) {
		// An empty or whitespace-only comment shows the ENTER_COMMENT prompt instead of being
		// sent.
		if ((current_name_text.Length < 1)||(current_name_text.Trim().Length == 0)) {
			GameObject poopup = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirm"));
			if (poopup != null) {
				poopup.transform.parent = this.transform;
				CommonPopup commonP = poopup.GetComponent<CommonPopup>();
				if (commonP != null) {
					commonP.zPosition = -1900;
					commonP.OnClose += delegate(int x) {
					};
					commonP.SetMessage(LocalStrings.getText("ENTER_COMMENT"));
				}
			}
			return;
		}
		shareReplayRequestParam greq = new shareReplayRequestParam();
		greq.comment = current_name_text;
		greq.gameid = GameID;
		greq.gametype = GameType;
		greq.guild_id = DataMaster.instance.userData.guildData.guild_id;
       
        DataRequest dreq = new DataRequest(DataRequest.REQUEST_NAME.SEND_REPLAY);
        dreq.SetParam(greq);
        dreq.dataObject = DataMaster.instance.allDataReciever;

        DataControl.inst.StartRequest(dreq, gameObject, "SentReplayOK", null, null);
	}
	
	private void SentReplayOK() {
		// A non-empty error string keeps this dialog open and shows the message. Otherwise the
		// dialog closes.
		if (DataMaster.instance.allDataReciever.error != null && DataMaster.instance.allDataReciever.error.Length > 0)
		{
			GameObject poopup = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirm"));
			if (poopup != null) {
				poopup.transform.parent = this.transform;
				CommonPopup commonP = poopup.GetComponent<CommonPopup>();
				if (commonP != null) {
					commonP.zPosition = -1900;
					commonP.OnClose += delegate(int x) {
					};
					commonP.SetMessage(DataMaster.instance.allDataReciever.error);
				}
			}
			return;
		}
		Close();
	}
}
