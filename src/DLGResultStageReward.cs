/*
 * Plays the stage reward stamp animation. Init sets the crystal texts and hides the stamp, sparks
 * and button. Proc bounces the stamp to full size over one second. After 0.3 s it straightens the
 * stamp and, once only, starts sparks and a sound and shows the button.
 */
using UnityEngine;

public class DLGResultStageReward : CommonPopup {

	public shadowText getText;
	public int getCrystal = 0;
	public int nextCrystal = 0;

	int countCrystal = 0;
	public ParticleSystem sparks;

	public shadowText nextStar;
	public GameObject getStamp;
	public xUIButton getbtn;
	float telap=0;
	bool effectPlayed=false;
	
	public override void Init () {
		base.Init();
		getText.SetText(getCrystal.ToString()+LocalStrings.getText("INDIVIDUAL"));
		getbtn.gameObject.SetActive(false);
		telap = 0;
		sparks.gameObject.SetActive(false);
		getStamp.transform.localScale = Vector3.zero;
		nextStar.SetText(nextCrystal.ToString());
	}
	
	
	public override void Proc() {
		base.Proc();
		telap+=Time.deltaTime;
		// ctl runs 0 to 1 over the first second, then stays at 1.
		float ctl = Mathf.Clamp01(telap/1.0f);
		getStamp.transform.localScale = Vector3.one*TweenFunc.easeOutBounce(5, 1.0f, ctl );
		if(telap>0.3f) {
			if(!effectPlayed) {
				getStamp.transform.localEulerAngles = new Vector3(0,0,0);
				effectPlayed=true;
				sparks.gameObject.SetActive(true);
				csound.SeReq(88);
				getbtn.gameObject.SetActive(true);
			}
		} else {
			// The tilt shrinks as ctl grows, e.g. 25° at t = 0 and 10° at t = 0.3 s.
			getStamp.transform.localEulerAngles = new Vector3(0,0,(0.5f-ctl)*50);
		}
	}
}
