/*
 * A pause popup that ties two sliders to music and sound-effect levels and two check buttons to
 * saved display flags. Slider values reach soundbgm or soundbank while dragging, but go to
 * PlayerPrefs only on release. Start restores saved values and check states, and Retreat or Return
 * set ret before closing.
 */
using UnityEngine;

public class DLGGamePause : CommonPopup {
	public xUISlider slider_bgm;
	public xUISlider slider_se;
	public GameObject IconShowButton;
	public GameObject SkillShowButton;

	protected override void Start () {
		base.Start ();
		// While dragging, the level is applied but not saved, so PlayerPrefs is written once per
		// drag, in OnSliderUp.
		slider_bgm.OnSliderChanged += (float v) => {
			soundbgm.SetLevel(v);
		};
		slider_bgm.OnSliderUp += (float v) => {
			PlayerPrefs.SetFloat ("GAME_SETTING_BGM", v);
			soundbgm.SetLevel(v);
		};

		slider_se.OnSliderChanged += (float v) => {
			soundbank.SetLevel(v);
		};
		slider_se.OnSliderUp += (float v) => {
			PlayerPrefs.SetFloat ("GAME_SETTING_SE", v);
			soundbank.SetLevel(v);
		};

		// When no value is saved yet, the sliders start at 50 for music and 80 for effects.
		float bgm = PlayerPrefs.GetFloat ("GAME_SETTING_BGM", 50f);
		float se = PlayerPrefs.GetFloat ("GAME_SETTING_SE", 80f);		
		slider_bgm.InitValue (bgm);
		slider_se.InitValue (se);

		//キャラクターアイコン表示ボタン		
		int iconshow = PlayerPrefs.GetInt ("GAME_SETTING_UNITICON_SHOW", 1);
		// A stored 1 means shown, and a missing key defaults to 1, so the check mark is visible on
		// first run.
		IconShowButton.transform.Find("check").gameObject.SetActive(iconshow == 1);

		//スキル発動中ウィンドウ表示ボタン
		int skillshow = PlayerPrefs.GetInt ("GAME_SETTING_SKILLINTRO_SHOW", 1);
		SkillShowButton.transform.Find("check").gameObject.SetActive(skillshow == 1);

	}

	void Retreat() {
		GameObject g = (GameObject)Instantiate(Resources.Load ("gui/popup/DLGConfirmDeny"));
		CommonPopup d = null;
		if (g != null) {
			g.transform.parent = transform;
			d = g.GetComponent<CommonPopup>();
			if (d != null) {
				// Only result 2 from the confirm dialog closes this popup, with ret 2. Other
				// results leave the pause open.
				d.OnClose = (int r) => {
					Debug.Log ("r" + r);
					if (r == 2) {
						ret = 2;
						Close ("");
					}
				};
				d.OnOpen = null;
			}
		}
		d.msg_text.text = LocalStrings.getText ("ASK_ABOUT_WITHDRAW");
	}

	void Return() {
		// ret 1 marks a plain resume, apart from the withdraw result 2.
		ret = 1;
		Close ("");
	}

	void BGMToggle() {


	}

	void SoundToggle() {

	}

	/// <summary>
	/// n is "icon" or "skill". Each call flips the stored flag between 1 and 0 and keeps the check
	/// mark in step, and other strings do nothing.
	/// </summary>
	public void NotifSwitch(string n) {
		switch (n) {
		case "icon":
		{
			int iconshow = PlayerPrefs.GetInt ("GAME_SETTING_UNITICON_SHOW", 1);
			if (iconshow == 1) {
				

				PlayerPrefs.SetInt ("GAME_SETTING_UNITICON_SHOW", 0);
				IconShowButton.transform.Find ("check").gameObject.SetActive (false);
			} else {

				PlayerPrefs.SetInt ("GAME_SETTING_UNITICON_SHOW", 1);
				IconShowButton.transform.Find ("check").gameObject.SetActive (true);
			}

		}
			break;
		case "skill":
			{

				int skillshow = PlayerPrefs.GetInt ("GAME_SETTING_SKILLINTRO_SHOW", 1);
				if (skillshow == 1) {
					PlayerPrefs.SetInt ("GAME_SETTING_SKILLINTRO_SHOW", 0);
					SkillShowButton.transform.Find ("check").gameObject.SetActive (false);
				} else {
					PlayerPrefs.SetInt ("GAME_SETTING_SKILLINTRO_SHOW", 1);
					SkillShowButton.transform.Find ("check").gameObject.SetActive (true);
				}
			}
			break;
		}
	}
}
