/*
 * Rank-up popup: SetNewRank hands the old and new ranks to the rank-up UI controller, and each
 * Proc frame advances a timer that plays sound 72 after 0.1 s and sound 73 after 0.9 s, reveals
 * the refill text after about one second and closes the popup after about three seconds.
 */
using UnityEngine;

public class DLGUserRankUp : CommonPopup {
	public RankUpUICtrl uicrtl;
	public shadowText refill;
	bool se_1=false;
	bool se_2=false;
	float showButtonTime;
	float showrefillTime;
	bool refillshow;
	bool buttonShow;
	float elap = 0.0f;

	public override void Init() {
		base.Init ();	
		showButtonTime=3.0f;
		showrefillTime=1.0f;
		refill.gameObject.SetActive(false);
	}
	public void SetNewRank(int oldRank,int newRank) {
		uicrtl.NewRank=newRank;
		uicrtl.Rank=oldRank;		
	}
	public override void Proc() {
		base.Proc ();
		elap += Time.deltaTime;
		// Each flag makes its step run once, because Proc keeps being called after the threshold
		// has passed.
		if (elap > 0.1f && !se_1) {
			se_1=true;
			csound.SeReq (72);
		}
		if (elap > 0.9f && !se_2) {
			se_2=true;
			csound.SeReq (73);
		}
		if (showrefillTime<0 && !refillshow) {
			refill.gameObject.SetActive(true);
			refillshow=true;
		}
		showrefillTime-=Time.deltaTime;
		showButtonTime -= Time.deltaTime;
		if (showButtonTime < 0 && !buttonShow) {
			Close(string.Empty);
			buttonShow=true;
		}
	}
}
