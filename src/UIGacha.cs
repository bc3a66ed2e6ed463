/*
 * Gacha button badge: Init shows count 1 when gachaNotice exceeds the saved GACHA_LAST_STAMP
 * (default 0); otherwise it hides the badge and its text.
 */
using UnityEngine;

public class UIGacha : xUIButton {
	public exSprite nbg;
	public shadowText postN;

	// Use this for initialization
	public void Init () {
		int laststamp = PlayerPrefs.GetInt("GACHA_LAST_STAMP", 0);
		int newMess = 0;
		if(DataMaster.instance.systemData.gachaNotice > laststamp){
			newMess ++;
		}
		SetNewMessageCount(newMess);
	}
	
	public void SetNewMessageCount(int nm){
		if(nm == 0){
			nbg.gameObject.SetActive(false);
			postN.text = string.Empty;
		}else{
			nbg.gameObject.SetActive(true);
			postN.text = nm.ToString();
		}
	}
}
