/*
 * Lets the player type a nickname and, when allowed, a code through the on-screen keyboard, then
 * sends both to the server. keyboard_stat records which field the open keyboard edits: 0 for none,
 * 1 for the name, 2 for the code. Proc polls the keyboard each frame to preview, shorten and
 * commit the text. SendName posts through the shared allDataReciever, and SentNicknameOK either
 * shows the server's error or refreshes the header and closes.
 */
using UnityEngine;

public class DLGNickname : CommonPopup {
	private TouchScreenKeyboard tKeyboard;
	private int keyboard_stat;
	
	private string current_code_text = string.Empty;
	private string current_name_text = string.Empty;
	public TextMesh nameText;
	public TextMesh codeText;
	public float showDelay = 0f;
	
	public GameObject codeentry;
	
	public override void Init() {
		base.Init();
		keyboard_stat = 0;
		
		// The code entry shows only when hasFriendCodeEntry is 1 and outcomeDic has no invite_to
		// value equal to "1".
		bool should_hide = true;
		if (DataMaster.instance.systemData.hasFriendCodeEntry == 1) {
			should_hide = false;
			if (DataManager.inst.outcomeDic != null && DataManager.inst.outcomeDic.ContainsKey("invite_to")) {
				should_hide = DataManager.inst.outcomeDic["invite_to"].Equals("1");
			}
		}
		if (should_hide) {
			codeentry.SetActive(false);
		}
			
	}
	
	/// <summary>
	/// Trims both ends and removes every space character, so " Ab c " becomes "Abc".
	/// </summary>
	private string cleanText(string t) {
		t = t.Trim();
		t = t.Replace(" ","");
		return t;
	}
	public void EnterName() {
		keyboard_stat = 1; 
		tKeyboard = TouchScreenKeyboard.Open(current_name_text,TouchScreenKeyboardType.Default,false,false,false,false);
	}
	public void EnterCode() {
		keyboard_stat = 2; 
		tKeyboard = TouchScreenKeyboard.Open(current_code_text,TouchScreenKeyboardType.ASCIICapable,false,false,false,false);
	}
	
	public override void Proc() {
		// handle touchscreenkeyboard
		if (keyboard_stat == 1) {
			// While typing, names longer than 12 characters are cut back to 12.
			if (tKeyboard != null && tKeyboard.active == true && tKeyboard.text.Length > 12) {
				tKeyboard.text = tKeyboard.text.Substring(0,12);
				current_name_text = cleanText(tKeyboard.text);
			}
			// Done without cancel commits the cleaned text, and a cancel keeps the previous name.
			// Until then, the label previews the cleaned text live.
			if(tKeyboard.done == true && !tKeyboard.wasCanceled)
			{
				current_name_text = cleanText(tKeyboard.text);
				
				nameText.text = current_name_text;
				keyboard_stat = 0;
				tKeyboard = null;
			}
			else if (tKeyboard.done == true)
			{
				nameText.text = current_name_text;
				keyboard_stat = 0;
				tKeyboard = null;
			}
			else
			{
				nameText.text = cleanText(tKeyboard.text);
			}
		} else if (keyboard_stat == 2) {
			if (tKeyboard != null && tKeyboard.active == true && tKeyboard.text.Length > 12) {
				tKeyboard.text = tKeyboard.text.Substring(0,10);
				current_code_text = cleanText(tKeyboard.text);
			}
			if(tKeyboard.done == true && !tKeyboard.wasCanceled)
			{
				current_code_text = tKeyboard.text;
				
				codeText.text = current_code_text;
				keyboard_stat = 0;
			}
			else if (tKeyboard.wasCanceled)
			{
				codeText.text = current_code_text;
				keyboard_stat = 0;
			}
			else
			{
				codeText.text = tKeyboard.text;
			}
		}
	}
	
	public void SendName(string v) {
		// A name shorter than 3 characters after cleaning is not sent.
		if (current_name_text.Length < 3) {
			return;	
		}
		nicknameRequestParam greq = new nicknameRequestParam();
		greq.nickname = current_name_text;
		greq.scode = current_code_text;
       
        DataRequest dreq = new DataRequest(DataRequest.REQUEST_NAME.SEND_NICKNAME);
        dreq.SetParam(greq);
        dreq.dataObject = DataMaster.instance.allDataReciever;

        DataControl.inst.StartRequest(dreq, gameObject, "SentNicknameOK", null, null);
	}
	
	private void SentNicknameOK() {
		// A non-empty error string from the response is shown in a confirm popup, and this dialog
		// stays open.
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
		MenuMain.inst.Header.UpdateUser();
		Close();
	}
}
