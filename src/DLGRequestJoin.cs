/*
 * Lets the player edit a message and send it as a guild join request. EnterName opens the
 * on-screen keyboard; Proc polls it while keyboard_stat is 1. Request sends the last committed
 * text with action "joinrequest".
 */
using UnityEngine;

public class DLGRequestJoin : CommonPopup {
	
	private TouchScreenKeyboard tKeyboard;
	/// <summary>
	/// Default message, kept when LANG is 0; Init replaces it with a localized string otherwise.
	/// </summary>
	private string current_name_text = "ギルドの参加をさせてください。";
	public int guild_id;
	/// <summary>
	/// 1 while the keyboard is open and Proc should poll it, 0 otherwise.
	/// </summary>
	int keyboard_stat = 0;
	public TextMesh nameText;
	
	public override void Init () {
		base.Init();
		keyboard_stat = 0;
		if(LocalStrings.LANG!=0) {
			current_name_text = LocalStrings.getText("INPUT_GUILD_NAME_HERE");
			nameText.text = current_name_text;
		}
	}
		
	public void EnterName() {
		keyboard_stat = 1;
		tKeyboard = TouchScreenKeyboard.Open(current_name_text, TouchScreenKeyboardType.Default, false, false, false, false);
	}
	
	public override void Proc() {
		if (keyboard_stat == 1) {
			// Finishing without cancel commits the typed text. Cancelling restores the last
			// committed text. While typing, only the label mirrors the keyboard.
			if (tKeyboard.done && !tKeyboard.wasCanceled) {
				current_name_text = tKeyboard.text;
				nameText.text = current_name_text;
				keyboard_stat = 0;
			} else if (tKeyboard.done || tKeyboard.wasCanceled) {
				nameText.text = current_name_text;
				keyboard_stat = 0;
			} else {
				nameText.text = tKeyboard.text;
			}
		}
	}
	
	
	public void Request() {
		guildRequestParam param = new guildRequestParam();
		param.guild_id = guild_id;
		param.action = "joinrequest";
		param.msg = current_name_text;

		DataRequest req = new DataRequest( DataRequest.REQUEST_NAME.GUILD_UPDATE );
		req.SetParam(param);
		req.dataObject = DataMaster.instance.allDataReciever;
		DataControl.inst.StartRequest(req,this.gameObject,"JoinRequestOK");
	}
	
	void JoinRequestOK() {
		Close(string.Empty);
	}
}
