/*
 * Base class for menu screens. Init caches MenuMain from menuT. The helpers open popups from the
 * gui/popup prefabs and track the latest one for CloseDialog, show one-time mini tutorials keyed
 * in PlayerPrefs, and load other screens through SetPage.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class UIScreen : xUIScreen {
	
	protected bool isConnecting;
	
	public bool showBG=true;
	GameObject PopupGameObject;
	public CommonPopup PopupScript;
	protected MenuMain main;
	
	protected float LIST_ITEM_START = -80f;
	protected float LIST_ITEM_HT = 130f;
	
	public bool showKuni;	
	public bool effectOnly;	
	public bool needsPageReloadOnWake=true;
	
	public Action OnSetPage;
	public bool needsResetOnAwake;

	public override void Init() {	
		base.Init ();		
		isConnecting = false;		
	
		if (menuT != null) {
			this.main = menuT.GetComponent<MenuMain> ();
		}
	}
	
	/// <summary>
	/// Static, so any code can show it. The message is reflowed by ResolveTextSize and the confirm
	/// popup is placed at z -1800.
	/// </summary>
	public static void ShowErrorMsg(string emsg,System.Action<int> closeAct=null) {
		GameObject o;
		CommonPopup cp;
		o=(GameObject)Instantiate(Resources.Load ("gui/popup/DLGConfirm"));
		if (o != null) {
			cp = o.GetComponent<CommonPopup> ();
			if (cp != null) {
				emsg=xUtil.ResolveTextSize(emsg,14,5,true,true,false);
				cp.msg_text.text = emsg;
				cp.OnClose = closeAct;
				cp.zPosition=-1800;
			}
		}
	}
	/// <summary>
	/// Only the most recent popup is kept, so opening a second one replaces the reference that
	/// CloseDialog uses.
	/// </summary>
	public CommonPopup OpenDialog(string name,System.Action<int> onClose,System.Action onOpen=null) {
		PopupGameObject = (GameObject)Instantiate (Resources.Load ("gui/popup/"+name));
		if (PopupGameObject != null) {
			PopupGameObject.transform.parent = transform;
			PopupScript = PopupGameObject.GetComponent<CommonPopup>();
			if (PopupScript!=null) {
				PopupScript.OnClose=onClose;
				PopupScript.OnOpen=onOpen;
			}
		}
		return PopupScript;
	}
	
	public void MiniTutorial(string key,string message) {
		// The mini tutorial is skipped while the main tutorial controller exists.
		if (MenuMain.inst.tutorialControl == null) {
			StartCoroutine(OpenMiniTutorial(key,message));
		}
	}
	
	/// <summary>
	/// Closes any open mini tutorial and waits 0.5 s. The help is shown only while the key's
	/// PlayerPrefs value is 0, and storing 1 makes that key never show again.
	/// </summary>
	IEnumerator OpenMiniTutorial(string key,string message) {
		if (MenuMain.inst.miniTutorialControl != null) {
			MenuMain.inst.miniTutorialControl.Close(string.Empty);
		}
		yield return new WaitForSeconds(0.5f);
		if (PlayerPrefs.GetInt(key,0) == 0) {
			MenuMain.inst.miniTutorialControl =OpenDialog("DLGQuickHelp",(int u)=>{});
			MenuMain.inst.miniTutorialControl.SetMessage(message);
			PlayerPrefs.SetInt(key,1);
		}
	}
	
	public void CloseDialog() {
		if (PopupScript != null) {
			PopupScript.Close(string.Empty);
			PopupScript = null;
			PopupGameObject = null;
		}
	}
	
	public virtual void SetPage(string p) {
		// An empty page skips loading, but OnSetPage still fires.
		if (p != string.Empty) {
			main.LoadScreen (p);
		}	
		
		if (OnSetPage != null) {
			OnSetPage();
		}
	}
	
	protected virtual void OnDestroy() 
	{
		GC.Collect ();
	}
}
