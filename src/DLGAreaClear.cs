/*
 * Plays a timed area-clear reveal. After a delay it shows the clear text and the crystal bonus
 * text, then shows the crystal objects one by one with a sound, and then shows the button. Proc
 * runs every frame from CommonPopup.Update, so the timing starts on the first frame, even during
 * the open animation.
 */
using UnityEngine;

public class DLGAreaClear : CommonPopup
{
	public GameObject[] crytals;
	public shadowText boText;
	public GameObject cleartext;
	public GameObject button_prefab;

	private float elaptime;
	private float delay = 0.7f;
	private int nCrystalBonus = 5;
	private float crysdelay = 1.2f;

	public void SetBonus(int b)
	{
		nCrystalBonus = b;
		// The localized format string receives the bonus count as its first argument.
		boText.SetText(string.Format(LocalStrings.getText("CRYSTAL_ACQUISITION"),nCrystalBonus)+"！");
	}
	
	public override void Init()
	{
		base.Init();
	
		for(int i=0;i<crytals.Length;++i){
			crytals[i].SetActive(false);
		}

		cleartext.SetActive(false);
		boText.gameObject.SetActive(false);
		button_prefab.gameObject.SetActive(false);
	}

	public override void Proc()
	{
		if(delay>0){
			delay -= Time.deltaTime;
			if(delay<=0){
				cleartext.SetActive(true);
				boText.gameObject.SetActive(true);
			}
		} else {
			for(int i=0;i<crytals.Length;++i){
				// Crystal i appears once elaptime passes 1.2 + 0.2·i. With 3 crystals, they appear
				// at 1.2, 1.4 and 1.6 s after the text, and the button appears after 1.8 s.
				if(elaptime>crysdelay+i*0.2f && !crytals[i].activeSelf){
					crytals[i].SetActive(true);
					csound.SeReq (SOUND_ME.AREA_CLEAR_CRYSTAL);
				}
			}
			elaptime+=Time.deltaTime;
			if(elaptime>crysdelay+0.2f*crytals.Length && !button_prefab.activeSelf){
				button_prefab.SetActive(true);
			}
		}
	}


}
