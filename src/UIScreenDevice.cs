/*
 * Runs the data transfer screen. It shows this account's member id, transfer code and the code's
 * expiry, lets the player request a new code, and lets them type another account's code and id to
 * pull that account's data onto this device. EnterCode and EnterID open the on-screen keyboard and
 * set keyboard_stat, which Proc polls each frame to copy typed text into the labels. Server
 * replies arrive through CreateCodeOK and RequestCodeOK, which are passed to StartRequest by name.
 */
using System;
using UnityEngine;

public class UIScreenDevice : UIScreen
{
	public xUIScroll scrollView;

	private TouchScreenKeyboard tKeyboard;

	/// <summary>
	/// 0 when no keyboard is being read, 2 while the code is being edited, 3 while the id is being
	/// edited.
	/// </summary>
	private int keyboard_stat;

	public TextMesh codeText;

	public TextMesh idText;

	public float showDelay;

	public GameObject code_entry;

	public xUIButton code_send_button;

	public shadowText my_id;

	public shadowText my_code;

	public shadowText untilDate;

	/// <summary>
	/// Last confirmed entries; a cancelled edit restores the label to these.
	/// </summary>
	private string current_code_text = string.Empty;

	private string current_id_text = string.Empty;

	public override string GetTitleName()
	{
		return LocalStrings.getText("DATATRANSFERTITLE");
	}

	public override void Init()
	{
		name = LocalStrings.getText("DATATRANSFERTITLE");
		base.Init();
		scrollView.AdjustSize(MenuMain.MarginAdd * 2f, 0f);
		scrollView.Calc();
		// Called directly so the screen first shows whatever id and code are already stored.
		CreateCodeOK();
	}

	public override void Proc()
	{
		base.Proc();
		if (keyboard_stat == 2)
		{
			if (tKeyboard.done && !tKeyboard.wasCanceled)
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
				// While typing, the label follows the raw keyboard text, but current_code_text
				// keeps the last confirmed value.
				codeText.text = tKeyboard.text;
			}
		}
		else if (keyboard_stat == 3)
		{
			if (tKeyboard.done && !tKeyboard.wasCanceled)
			{
				current_id_text = tKeyboard.text;
				idText.text = current_id_text;
				keyboard_stat = 0;
			}
			else if (tKeyboard.wasCanceled)
			{
				idText.text = current_id_text;
				keyboard_stat = 0;
			}
			else
			{
				idText.text = tKeyboard.text;
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	public void EnterCode()
	{
		// The state is set before the keyboard opens so that the next Proc call reads it into the
		// code field.
		keyboard_stat = 2;
		tKeyboard = TouchScreenKeyboard.Open(current_code_text, TouchScreenKeyboardType.ASCIICapable, false, false, false, false);
	}

	public void EnterID()
	{
		keyboard_stat = 3;
		tKeyboard = TouchScreenKeyboard.Open(current_id_text, TouchScreenKeyboardType.ASCIICapable, false, false, false, false);
	}

	public void CreateCode(string v)
	{
		memberRequestParam param = new memberRequestParam();
		DataRequest dataRequest = new DataRequest(DataRequest.REQUEST_NAME.CREATE_TRANSFER);
		dataRequest.SetParam(param);
		dataRequest.dataObject = DataMaster.instance.allDataReciever;
		DataControl.inst.StartRequest(dataRequest, base.gameObject, "CreateCodeOK");
	}

	private void CreateCodeOK()
	{
		my_id.SetText(DataManager.inst.memberId.ToString());
		my_code.SetText(DataManager.inst.transfer_code);
		// With no code yet, the expiry line is left blank.
		if (DataManager.inst.transfer_code.Length == 0)
		{
			untilDate.SetText(string.Empty);
			return;
		}
		untilDate.SetText(LocalStrings.getText("EXPIRATION_DATE") + "：" + DataManager.inst.transfer_until);
	}

	public void SumbitCode(string v)
	{
		// Both fields must contain non-whitespace text before the confirm dialog appears.
		if (current_code_text.Trim().Length == 0 || current_id_text.Trim().Length == 0)
		{
			CommonPopup commonPopup = OpenDialog("DLGConfirm", delegate
			{
			});
			commonPopup.SetMessage(LocalStrings.getText("ENTER_ID_CODE"));
			return;
		}
		CommonPopup commonPopup2 = OpenDialog("DLGConfirmDeny", delegate(int x)
		{
			// Only choice 2 of the confirm/deny dialog sends the transfer request.
			if (x == 2)
			{
				transferRequestParam transferRequestParam = new transferRequestParam();
				transferRequestParam.code = current_code_text;
				transferRequestParam.tfid = current_id_text;
				DataRequest dataRequest = new DataRequest(DataRequest.REQUEST_NAME.REQUEST_TRANSFER);
				dataRequest.SetParam(transferRequestParam);
				dataRequest.dataObject = DataMaster.instance.allDataReciever;
				DataControl.inst.StartRequest(dataRequest, base.gameObject, "RequestCodeOK");
			}
		});
		commonPopup2.SetMessage(LocalStrings.getText("ASK_INHERIT_DATA_ON_DEVICE"));
	}

	private void RequestCodeOK()
	{
		if (DataMaster.instance.allDataReciever.error.Length == 0)
		{
			// On success, all locally stored PlayerPrefs are deleted, and the home screen loads
			// once the dialog is closed.
			PlayerPrefs.DeleteAll();
			CommonPopup commonPopup = OpenDialog("DLGConfirm", delegate
			{
				main.LoadScreen("ScreenHome");
			});
			commonPopup.SetMessage(LocalStrings.getText("INHERIT_DATA_DONE"));
		}
		else
		{
			CommonPopup commonPopup2 = OpenDialog("DLGConfirm", delegate
			{
			});
			commonPopup2.SetMessage(xUtil.ResolveTextSize(DataMaster.instance.allDataReciever.error, 18, 5, true, true, false));
		}
	}
}
