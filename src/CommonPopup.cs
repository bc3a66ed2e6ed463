/*
 * Runs a popup's open and close life cycle, which the DLG popup classes build on. Start sets the
 * popup to zero scale, attaches it under the /GUI object and places it at the set position, and
 * Update then moves through the states INIT, OPEN, SHOW, CLOSE and DESTROY. Each move into OPEN or
 * CLOSE starts a timed tween, and when a tween ends the popup calls FinishPopup or FinishClose.
 * FinishClose calls OnClose with ret and then destroys the popup. Subclasses can override the
 * Update hooks and Proc, which runs every frame, and they close the popup through Close or
 * DoConfirm.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CommonPopup : xUICanvas 
{		
	public float zPosition = -1000;
	public float fadePct = 0.7f;
	public float xPosition;
	public float yPosition;
	
	public System.Action<int>	OnClose;
	public System.Action		OnOpen;

	/// <summary>
	/// Optional child sprite named "fade" that dims the screen behind the popup. It starts fully
	/// transparent and reaches fadePct alpha when the popup is fully open.
	/// </summary>
	protected exSprite fade;
	protected float ANIM_SET_TIME_OPEN  = 0.25f;
	protected float ANIM_SET_TIME_CLOSE = 0.2f;
	public float localX;

	public int ret;
	public shadowText msg_text;
	
	public bool doFadeAnimation = true;

	/// <summary>
	/// _elap counts seconds since the current tween began, and anim_time is that tween's length.
	/// </summary>
	private float _elap, anim_time;
	private bool isAnimating;
	private int animType; //0:open, 1:close
	public bool noAnim, enableSound;
	
    enum POPUP_STATE
	{
		INIT,
		OPEN,
		SHOW,
		CLOSE,
		DESTROY,
	}
	
	POPUP_STATE state;
	
	/// <summary>
	/// Stores the original alpha of each GUI object, filled in Start and used to scale alpha during
	/// fades. It is only filled when noAnim is false and doFadeAnimation is true.
	/// </summary>
	Dictionary<GameObject,float> saveAlphas = new Dictionary<GameObject, float>();
	
	
	public virtual void SetMessage(string m)
	{
		if(msg_text != null){
			msg_text.SetText(m); 
		}
	}


	/// <summary>
	/// Runs before the first Update, so a caller that sets xPosition, yPosition or zPosition right
	/// after Instantiate still has those values applied here.
	/// </summary>
	protected override void  Start()
	{
		base.Start();	
		
		state = POPUP_STATE.INIT;
		
		transform.localScale    = Vector3.zero;
		transform.parent        = GameObject.Find("/GUI").transform;
		transform.localPosition = new Vector3(xPosition,yPosition,zPosition);
		
		Transform fadetf        = transform.Find("fade");
		if(fadetf != null){
			 fade  = fadetf.gameObject.GetComponent<exSprite>();
			 fade.color = new Color(1,1,1,0);
		}
		
		if(!noAnim && doFadeAnimation){
			xUtil.SetInitGUIColors(gameObject,ref saveAlphas);
		}
	}



	void OpenTween()
	{
		if(enableSound) csound.SeReq(SOUND_ME.DLG_OPEN);
		isAnimating = true; anim_time = ANIM_SET_TIME_OPEN;
		animType = 0;
		_elap = 0;	
	}
	
	void CloseTween()
	{
		if(enableSound) csound.SeReq(SOUND_ME.DLG_CLOSE);
		isAnimating = true; anim_time = ANIM_SET_TIME_CLOSE;
		animType = 1;
		_elap = 0;	
	}
	
	public virtual void  UpdateOpen(float v)
	{
		if(!noAnim && doFadeAnimation){
			xUtil.SetExAlpha(gameObject,v,saveAlphas);
		}
		// The scale follows the spring curve from 1.2 to 1 as v goes from 0 to 1. Start set the
		// scale to zero, so the popup is invisible until the first call.
		gameObject.transform.localScale = Vector3.one * TweenFunc.spring(1.2f,1,v);
		
		if(fade != null){
			// With the default fadePct of 0.7, v = 0.5 gives a backdrop alpha of 0.35.
			fade.color = new Color(1,1,1,v * fadePct);
			fade.Commit();
		}
	}
	
	public virtual void  UpdateClose(float v)
	{
		if(!noAnim && doFadeAnimation){
			xUtil.SetExAlpha(gameObject,1.0f - v,saveAlphas);
		}
		// The close tween grows the popup from 1 to 1.2 over the first 70% of the time and then
		// shrinks it from 1.2 to 0.9 over the last 30%. For example, v = 0.85 gives vv = (0.85 -
		// 0.7) / 0.3 = 0.5 in the second phase.
		if(v <= 0.7f){
			float vv = v / 0.7f;
			gameObject.transform.localScale = Vector3.one * TweenFunc.easeOutCirc(1,1.2f,vv);
		}
		else {
			float vv = (v - 0.7f) / 0.3f;
			gameObject.transform.localScale = Vector3.one * TweenFunc.easeInSine(1.2f,0.9f,vv);
		}
		
		if(fade != null){
			fade.color = new Color(1,1,1,(1-v) * fadePct);
			fade.Commit();
		}

	}
	
	public virtual void FinishPopup()
	{
		state = POPUP_STATE.SHOW;
		if(OnOpen != null){
			OnOpen();
		}
	}
	
	public virtual void FinishClose()
	{
		if(OnClose != null){
			OnClose(ret);
		}
		Destroy(gameObject);
	}

	
	/// <summary>
	/// Only sets the state, and the next Update starts the close tween. If this is called while the
	/// popup is still opening, the close tween replaces the open tween, so FinishPopup and OnOpen
	/// never run.
	/// </summary>
	public virtual void Close(string x)
	{
		state = POPUP_STATE.CLOSE;
	}
	
	public virtual void DoConfirm(string v)
	{
		// A string that does not parse leaves ret at 0, which is the value OnClose then receives.
		int.TryParse(v, out ret);
		state = POPUP_STATE.CLOSE;
	}
	
	public virtual void Proc()
	{
		
	}
	
	protected virtual void OnDestroy()
	{
		
	}
	
	/**
	 * 
	 * static function
	 * 
	 */
	public static void ShowErrorMsg(string emsg, System.Action<int> closeAct = null)
	{
		// Used like a static helper: the new instance's Start and Update then run the usual open
		// and close cycle. The message is wrapped by ResolveTextSize before it is shown, and any
		// OnClose set by the prefab is replaced.
		GameObject prefab = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirm"));
		if (prefab != null) {
			CommonPopup popup = prefab.GetComponent<CommonPopup>();
			if (popup != null) {
				emsg = xUtil.ResolveTextSize(emsg, 14, 5, true, true, false);
				popup.msg_text.text = emsg;
				popup.OnClose = closeAct;
				popup.zPosition = -1800;
			}
		}	
	}
	 

	void Update()
	{
		// The state check comes before the tween step, so a tween starts in the same frame with
		// rate 0, because _elap is only increased afterwards.
		switch(state){
		case POPUP_STATE.INIT: 
			OpenTween();
			state = POPUP_STATE.OPEN;
			break;
		case POPUP_STATE.OPEN: break;
		case POPUP_STATE.SHOW: break;
		case POPUP_STATE.CLOSE: 
			CloseTween();
			state = POPUP_STATE.DESTROY;
			break;
		}

		float dt = Time.deltaTime;
		// When deltaTime is zero or negative, a fixed 0.02 s step is used, so tweens still reach
		// their end.
		if(dt <= 0) dt = 0.02f;
		if(isAnimating){
			bool fin = false;
			// For example, the open tween of 0.25 s reaches rate 1 after about 15 frames at 60
			// fps. With noAnim set, rate is forced to 1, so each tween finishes in its first
			// frame.
			float rate = Mathf.Clamp01(_elap / anim_time);
			if(noAnim){
				rate = 1;
			}
			switch(animType){
			case 0: 
				if(rate >= 1){ 
					fin = true;
					isAnimating = false;
				}
				// The final update runs with rate 1 before the finish call, so the end pose is
				// always applied.
				UpdateOpen(rate);
				if(fin){ FinishPopup(); }
				break;
			case 1: 
				if(rate >= 1){ 
					fin = true;
					isAnimating = false;
				}
				UpdateClose(rate);
				if(fin){ FinishClose(); }
				break;
			}
		}

		_elap += dt;
		
		Proc();
	}
}
