/*
 * Plays the intro sequence shown before a battle and then hands control back to the game. Update
 * drives a step counter: step 0 fades the screen to white, step 1 switches to this component's
 * camera and dollies it onto the game start position while the title letters and the
 * clear-condition panel animate in, step 2 animates them out and restores the game camera, and
 * step 3 resets the time scale, sets the game state to PLAY and destroys this object. Boss
 * (ASSASINATE) battles use boss_text with their own timing, and other modes use bst_text. elapsed
 * is the per-step clock shared by every animation method and reset by NextStep.
 */
using UnityEngine;

public class BattleStart : MonoBehaviour {

	public exSprite[] boss_text;
	public GameObject boss_effect;
	public exSprite[] bst_text;
	/// <summary>
	/// Per-letter colours for whichever letter array is active. Only alpha is animated, and each
	/// sprite is committed after its colour is reassigned.
	/// </summary>
	Color[] bst_col;
	/// <summary>
	/// Rest position of the first active letter. BattleText uses it as the origin of the fly-in
	/// row.
	/// </summary>
	Vector3 bst_sv;
	public shadowText area_V;
	public shadowText stage_V;
	public shadowText[] joken;
	/// <summary>
	/// Per-letter flags that are set once a letter's fade has begun. They are cleared when step 1
	/// ends so that the exit animations can set them again.
	/// </summary>
	bool[] seFlag;

	public GameObject HitEffect;
	public GameObject BossHitEffect;

	public shadowText clearcond;
	public GameObject cleart1;
	public shadowText[] Localize_st;
	public string[] Localize_keys;

	/// <summary>
	/// On-screen position of the cleart1 panel. c1start and c1end below are 480 units lower.
	/// </summary>
	Vector3 c1orig;
	Vector3 c1start;
	Vector3 c1end;

	public exSprite fade;

	/// <summary>
	/// Seconds since the current step began. Update advances it and NextStep resets it to zero.
	/// </summary>
	float elapsed;

	public Vector3[] camera_trail;

	public Vector3 start_euler;

	Vector3 ltorig;
	Vector3 rtorig;
	Vector3 ltlow;
	Vector3 rtlow;
	Vector3 ltlow2;
	Vector3 rtlow2;

	Vector3 ltend;
	Vector3 rtend;

	private float m_accel = 5.0f;
	private float m_decel = 50.0f;
	private float m_maxspd = 300.0f;
	bool effectOn;
	bool done;
	bool brakes;

	public Camera cam;
	Vector3 camOrig;
	Vector3 camEuler;

	float m_speed;
	int m_waypoint;
	Vector3 m_dir;
	bool m_moving;

	float fadeOut1;
	Color fadeCol;

	/// <summary>
	/// Sequence stage from 0 to 3, read by Update and advanced only through NextStep.
	/// </summary>
	int step;
	bool isBossBattle;
	/// <summary>
	/// Makes sure that the boss sound request is made only once.
	/// </summary>
	bool bossSePlayed;

	float dt;

	// Use this for initialization
	void Start () {

		// The sequence always restarts at step 0 with a zeroed clock.
		step = 0;
		elapsed = 0;

		done = false;
		brakes = false;

		// Two-point trail running from the game camera's current position to the game start
		// position.
		camera_trail = new Vector3[2];
		camera_trail[0] = RTSCam3.instance._camtf.position;
		camera_trail[1] = RTSCam3.instance.gameStartPosition;
		cam.fieldOfView = RTSCam3.instance.PRE_fov;

		// The panel starts 480 units below its authored position and slides up during step 1.
		c1orig = cleart1.transform.localPosition;
		c1start = cleart1.transform.localPosition - Vector3.up * 480;
		c1end = cleart1.transform.localPosition - Vector3.up * 480;
		cleart1.transform.localPosition = c1start;

		effectOn = false;
		
		// The intro camera stays off until NextStep enables it on entering step 1.
		cam.enabled = false;
		
		camOrig = cam.transform.localPosition;
		camEuler = cam.transform.localEulerAngles;
		
		cam.transform.position = camera_trail[0];
		cam.transform.eulerAngles = RTSCam3.instance._tf.localEulerAngles;
		
		m_moving = true;
		SetNextWaypoint(0);

		// The fade sprite starts white at zero alpha, so step 0 fades the screen to white.
		fadeCol = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		fade.color = fadeCol;
		fade.Commit();

		// Boss mode is decided once from the home game mode. It selects the letter array, the
		// timing and the effects used.
		isBossBattle = HomeMain.home.game_mode == GAME_MODE.ASSASINATE;
		boss_effect.SetActive(false);

		if (isBossBattle) {
			// The arrays are sized to the active letter set, and each letter starts transparent at
			// scale 4. Element 0 is read, so the active array must not be empty, and the other
			// letter set is hidden.
			seFlag = new bool[boss_text.Length];
			bst_col = new Color[boss_text.Length];
			for (int i = 0; i < boss_text.Length; i++) {
				seFlag[i] = false;
				bst_col[i] = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				boss_text[i].color = bst_col[i];
				boss_text[i].gameObject.transform.localScale = new Vector3(4.0f, 4.0f, 4.0f);
			}
			bst_sv = boss_text[0].transform.localPosition;
			for (int i = 0; i < bst_text.Length; i++) {
				bst_text[i].gameObject.SetActive(false);
			}
		} else {
			seFlag = new bool[bst_text.Length];
			bst_col = new Color[bst_text.Length];
			for (int i = 0; i < bst_text.Length; i++) {
				seFlag[i] = false;
				bst_col[i] = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				bst_text[i].color = bst_col[i];
				bst_text[i].gameObject.transform.localScale = new Vector3(4.0f, 4.0f, 4.0f);
			}
			bst_sv = bst_text[0].transform.localPosition;
			for (int i = 0; i < boss_text.Length; i++) {
				boss_text[i].gameObject.SetActive(false);
			}
		}
		HitEffect.SetActive(false);
		BossHitEffect.SetActive(false);

		// Localize_st and Localize_keys are parallel arrays, so the keys array needs at least as
		// many entries as the text array.
		for (int i = 0; i < Localize_st.Length; i++) {
			Localize_st[i].SetText(LocalStrings.getText(Localize_keys[i]));
		}
	}
	/// <summary>
	/// Fills in the clear-condition title, the area and stage labels, and five condition lines
	/// chosen by mode, so joken needs at least five entries. The title has its newlines replaced by
	/// spaces so that it shows on one line. Event battles show the stage label instead of its name.
	/// Any other mode gets the wiped-out title and five blank condition lines.
	/// </summary>
	public void SetStage(GAME_MODE gmode, userStageDataObjectStage stageDat, userStageDataObjectArea areaDat) {
		if (gmode == GAME_MODE.CONQUER) {
			clearcond.SetText(LocalStrings.getText("TEKIJO_DESTRUCTION").Replace('\n', ' '));
		} else if (gmode == GAME_MODE.DEFEND) {
			clearcond.SetText(LocalStrings.getText("FORT_DEFENSE").Replace('\n', ' '));
		} else if (gmode == GAME_MODE.ASSASINATE) {
			clearcond.SetText(LocalStrings.getText("ENEMY_CHIEFTAIN_SUBDUE").Replace('\n', ' '));
		} else {
			clearcond.SetText(LocalStrings.getText("ENEMY_FORCES_WIPED_OUT").Replace('\n', ' '));
		}
		if (GameCurrentData.battle == BATTLE_TYPE.EVENT) {
			area_V.SetText(areaDat.name);
			stage_V.SetText(stageDat.label);
		} else {
			area_V.SetText(areaDat.name);
			stage_V.SetText(stageDat.name);
		}
		if (gmode == GAME_MODE.CONQUER) {
			joken[0].SetText(LocalStrings.getText("ALL_DESTROYED_CASTLE"));
			joken[1].SetText(string.Format(LocalStrings.getText("DESTROY_OUTPOST"), "1"));
			joken[2].SetText(string.Format(LocalStrings.getText("DESTROY_OUTPOSTS"), "2"));
			joken[3].SetText(string.Format(LocalStrings.getText("LEGIONSURVIVE"), 1.ToString()));
			joken[4].SetText(LocalStrings.getText("ALLLIVE"));
		} else if (gmode == GAME_MODE.ANNIHILATE || gmode == GAME_MODE.ASSASINATE) {
			if (gmode == GAME_MODE.ANNIHILATE) {
				joken[0].SetText(LocalStrings.getText("ENEMY_FORCES_WIPED_OUT"));
			} else {
				joken[0].SetText(LocalStrings.getText("ENEMY_CHIEFTAIN_SUBDUE"));
			}
			joken[1].SetText(string.Format(LocalStrings.getText("LEGIONSSURVIVE"), 3.ToString()));
			joken[2].SetText(string.Format(LocalStrings.getText("LEGIONSSURVIVE"), 2.ToString()));
			joken[3].SetText(string.Format(LocalStrings.getText("LEGIONSURVIVE"), 1.ToString()));
			joken[4].SetText(LocalStrings.getText("ALLLIVE"));
		} else if (gmode == GAME_MODE.DEFEND) {
			joken[0].SetText(LocalStrings.getText("CASTLE_DEFENSE"));
			joken[1].SetText(string.Format(LocalStrings.getText("DEFEND_OUTPOST"), "1"));
			joken[2].SetText(string.Format(LocalStrings.getText("DEFEND_OUTPOSTS"), "2"));
			joken[3].SetText(string.Format(LocalStrings.getText("LEGIONSURVIVE"), 1.ToString()));
			joken[4].SetText(LocalStrings.getText("ALLLIVE"));
		} else {
			joken[0].SetText(string.Empty);
			joken[1].SetText(string.Empty);
			joken[2].SetText(string.Empty);
			joken[3].SetText(string.Empty);
			joken[4].SetText(string.Empty);
		}
	}

	/// <summary>
	/// An elap of -1 means "use elapsed". Progress is elap/_time capped at 1: for example, elapsed
	/// 0.25 with _time 0.5 gives p 0.5, eased from starta toward enda. _time must not be zero.
	/// </summary>
	void fadeScreen(float starta, float enda, float _time, float elap = -1) {
		if (elap == -1.0f) {
			elap = elapsed;
		}
		float p = elap / _time;
		if (p > 1.0f) {
			p = 1.0f;
		}
		fadeCol.a = TweenFunc.easeOutCirc(starta, enda, p);
		fade.color = fadeCol;
		fade.Commit();
	}
	/// <summary>
	/// Advances the stage and restarts the clock. Entering step 1 swaps from the RTSCam3 camera to
	/// the intro camera, and entering step 2 swaps back in camera mode 1. Step 3 leaves the cameras
	/// as they are.
	/// </summary>
	void NextStep() {

		step ++;
		elapsed = 0;
		switch(step) {
		case 1:
			RTSCam3.instance._camera.enabled = false;
			cam.enabled = true;
			break;
		case 2:
			cam.enabled = false;
			RTSCam3.instance.SetCameraMode(1);
			RTSCam3.instance._camera.enabled = true;
			break;
		}
	}

	/// <summary>
	/// Exit animation for the boss letters. Letter i starts 0.05*i seconds late, fades out over 0.2
	/// s, and over 0.3 s grows from scale 1 to 5 while sliding a further 25 units outward: leftward
	/// below index 4, rightward from index 4. The row is centred at 75-unit spacing and shifted 25
	/// to the right. With 8 letters, half is -275, so letter 0 moves from -300 to -325.
	/// </summary>
	void BossTextOut() {
		float _a;
		float _elapsed = elapsed;
		float ppos = 75.0f;
		float half = -(boss_text.Length * ppos) / 2;
		half += 25;
		for (int i = 0; i < boss_text.Length; i++) {
			float stime = i * 0.05f;
			_a =  Mathf.Clamp01( (_elapsed - stime) / 0.2f);
			if (_a > 0.002f && seFlag[i] == false) {
				seFlag[i] = true;
			}
			
			bst_col[i].a = TweenFunc.easeInSine(1.0f, 0.0f, _a);
			boss_text[i].color = bst_col[i];
			boss_text[i].Commit();
			
			_a =  Mathf.Clamp01( ( _elapsed - stime) / 0.3f);
			float x_r = i < 4 ? -25 : 25;
			boss_text[i].gameObject.transform.localPosition = Vector3.Lerp(
				new Vector3(half + x_r + i * ppos, 0, -5),
				new Vector3(half + x_r * 2.0f + i * ppos, 0, -5), 
				TweenFunc.easeOutCubic(0.0f, 1.0f, _a));
			boss_text[i].gameObject.transform.localScale = Vector3.one * TweenFunc.easeOutCubic(1, 5, _a);
		}
		
		float p = Mathf.Clamp01(elapsed / 0.3f);
		if (p < 0.0f) p = 0.0f;
		if (p > 1.0f) p = 1.0f;
		
		// Over the first 0.3 s the panel drops from its on-screen spot back down to c1end.
		cleart1.transform.localPosition = Vector3.Lerp(c1orig, c1end, TweenFunc.easeInCirc(0.0f, 1.0f, p));
	}
	/// <summary>
	/// Same exit as BossTextOut, but the split between left and right letters falls at index 6 and
	/// the row has no 25-unit shift.
	/// </summary>
	void BattleTextOut() {
		float _a;
		float _elapsed = elapsed;
		float ppos = 75.0f;
		float half = -(bst_text.Length * ppos) / 2;
		for (int i = 0; i < bst_text.Length; i++) {
			float stime = i * 0.05f;
			_a =  Mathf.Clamp01( (_elapsed - stime) / 0.2f);
			if (_a > 0.002f && seFlag[i] == false) {
				seFlag[i] = true;
			}
			
			bst_col[i].a = TweenFunc.easeInSine(1.0f, 0.0f, _a);
			bst_text[i].color = bst_col[i];
			bst_text[i].Commit();
			
			_a =  Mathf.Clamp01( ( _elapsed - stime) / 0.3f);
			float x_r = i < 6 ? -25 : 25;
			bst_text[i].gameObject.transform.localPosition = Vector3.Lerp(
				new Vector3(half + x_r + i * ppos, 0, -5),
				new Vector3(half + x_r * 2.0f + i * ppos, 0, -5), 
				TweenFunc.easeOutCubic(0.0f, 1.0f, _a));
			bst_text[i].gameObject.transform.localScale = Vector3.one * TweenFunc.easeOutCubic(1, 5, _a);
		}
		
		float p = Mathf.Clamp01(elapsed / 0.3f);
		if (p < 0.0f) p = 0.0f;
		if (p > 1.0f) p = 1.0f;
		
		cleart1.transform.localPosition = Vector3.Lerp(c1orig, c1end, TweenFunc.easeInCirc(0.0f, 1.0f, p));
	}

	void BossText() {
		float _a;
		// The boss timeline runs one second behind the step clock. Before that point every letter
		// has zero alpha at scale 0.7.
		float _elapsed = elapsed - 1.0f;
		
		_a =  Mathf.Clamp01(_elapsed / 1.2f);
		float ppos = 75.0f;
		float ppos2 = 20.0f;
		float half = -(boss_text.Length * ppos) / 2;
		float half2 = -(boss_text.Length * ppos2) / 2;
		half += 25;

		// During the first second, letter i scales from 0.7 to 1 over 0.4 s starting at 0.05*i.
		// Its alpha lags its scale by a further 0.1 s.
		if (_elapsed <= 1.0f) {
			for (int i = 0; i < boss_text.Length; i++) {
				float stime = i * 0.05f;
				_a =  Mathf.Clamp01( (_elapsed - 0.1f - stime) / 0.4f);
				if (_a > 0.002f && seFlag[i] == false) {
					seFlag[i] = true;
				}
				
				bst_col[i].a = TweenFunc.easeInCirc(0.0f, 1.0f, _a);
				boss_text[i].color = bst_col[i];
				boss_text[i].Commit();
				
				_a =  Mathf.Clamp01( ( _elapsed - stime) / 0.4f);
				boss_text[i].gameObject.transform.localScale = Vector3.one * TweenFunc.easeInCirc(0.7f, 1.0f, _a);
				float x_r = i < 4 ? -25 : 25;
				// Both lerp ends are the same point, so in this phase each letter holds its spread
				// position.
				boss_text[i].gameObject.transform.localPosition = Vector3.Lerp(
					new Vector3(half + x_r + i * ppos, 0, -5),
					new Vector3(half + x_r + i * ppos, 0, -5), 
					TweenFunc.easeOutCirc(0.0f, 1.0f, _a));
			}
		} else if (_elapsed <= 1.5f) {
			// From 1.0 to 1.5 s the outer offset triples: for a left-hand letter it goes from -25
			// to -75.
			_a =  Mathf.Clamp01( (_elapsed - 1.0f) / 0.5f);
			for (int i = 0; i < boss_text.Length; i++) {
				float x_r = i < 4 ? -25 : 25;
				boss_text[i].gameObject.transform.localScale = Vector3.one;
				boss_text[i].gameObject.transform.localPosition = Vector3.Lerp(
					new Vector3(half + x_r + i * ppos, 0, -5),
					new Vector3(half + x_r * 3.0f + i * ppos, 0, -5), 
					TweenFunc.easeOutCirc(0.0f, 1.0f, _a));
			}

			// The boss hit effect is switched on once, after 1.3 s of the boss timeline.
			if (_elapsed > 1.3f && isBossBattle) {
				if(BossHitEffect.activeSelf == false) {
					BossHitEffect.SetActive(true);
				}
			}
		} else if (_elapsed <= 1.8f) {
			// From 1.5 to 1.8 s an easeInBack swing carries each letter past centre to a third of
			// its offset on the other side, for example from -75 to +8.3.
			_a =  Mathf.Clamp01( (_elapsed - 1.5f) / 0.3f);
			for (int i = 0; i < boss_text.Length; i++) {
				float x_r = i < 4 ? -25 : 25;
				boss_text[i].gameObject.transform.localScale = Vector3.one;
				boss_text[i].gameObject.transform.localPosition = Vector3.Lerp(
					new Vector3(half + x_r * 3.0f + i * ppos, 0, -5),
					new Vector3(half + (-x_r / 3.0f) + i * ppos, 0, -5), 
					TweenFunc.easeInBack(0.0f, 1.0f, _a));
			}
		} else {
			// After 1.8 s sound 46 is requested once, and the letters settle back to their ±25
			// offset over 0.25 s.
			if (bossSePlayed == false) {
				bossSePlayed = true;
				csound.SeReq(46);
			}
			_a =  Mathf.Clamp01( (_elapsed - 1.8f) / 0.25f);
			for (int i = 0; i < boss_text.Length; i++) {
				float x_r = i < 4 ? -25 : 25;
				boss_text[i].gameObject.transform.localScale = Vector3.one;
				boss_text[i].gameObject.transform.localPosition = Vector3.Lerp(
					new Vector3(half + (-x_r / 3.0f) + i * ppos, 0, -5),
					new Vector3(half + x_r + i * ppos, 0, -5), 
					TweenFunc.easeOutSine(0.0f, 1.0f, _a));
			}
		}

		// The panel slides up from c1start to its on-screen spot between 3.0 and 3.4 s of the step
		// clock.
		float p = Mathf.Clamp01((elapsed - 3.0f) / 0.4f);
		cleart1.transform.localPosition = Vector3.Lerp(c1start, c1orig, TweenFunc.easeOutSine(0.0f, 1.0f, p));
	}
	/// <summary>
	/// Entry animation for the normal battle letters, with no delay. Each letter starts in a
	/// compact row near bst_sv at 20-unit spacing and ends at 75-unit spacing, following the same
	/// spread, swing and settle phases as BossText.
	/// </summary>
	void BattleText() {
		
		float _a;
		float _elapsed = elapsed;
		
		_a =  Mathf.Clamp01(_elapsed / 1.2f);
		float ppos = 75.0f;
		float ppos2 = 20.0f;
		float half = -(bst_text.Length * ppos) / 2;
		float half2 = -(bst_text.Length * ppos2) / 2;

		if (_elapsed <= 1.0f) {
			for (int i = 0; i < bst_text.Length; i++) {
				float stime = i * 0.05f;
				_a =  Mathf.Clamp01( (_elapsed - 0.05f - stime) / 0.4f);
				if (_a > 0.002f && seFlag[i] == false) {
					seFlag[i] = true;
				}
				
				bst_col[i].a = TweenFunc.easeOutCubic(0.0f, 1.0f, _a);
				bst_text[i].color = bst_col[i];
				bst_text[i].Commit();
				
				// Letter i grows from scale 0 to 4 over 0.2 s and then shrinks from 4 to 1 over
				// the next 0.25 s. The position lerp reuses the shrink progress, so each letter
				// moves into place as it shrinks.
				_a =  Mathf.Clamp01( (_elapsed - stime) / 0.2f);
				bst_text[i].gameObject.transform.localScale = Vector3.one * TweenFunc.easeOutSine(0.0f, 4.0f, _a);
				_a =  Mathf.Clamp01( (_elapsed - stime - 0.2f) / 0.25f);
				if (_elapsed - stime >= 0.2f) {
					bst_text[i].gameObject.transform.localScale = Vector3.one * TweenFunc.easeInCirc(4.0f, 1.0f, _a);
				}
				//横からも出てくる
				float x_r = i < 6 ? -25 : 25;
				bst_text[i].gameObject.transform.localPosition = Vector3.Lerp(
					bst_sv + Vector3.right * (half2 + i * ppos2),
					new Vector3(half + x_r + i * ppos, 0, -5), 
					TweenFunc.easeOutCirc(0.0f, 1.0f, _a));
			}
		} else if (_elapsed <= 1.5f) {
			_a =  Mathf.Clamp01( (_elapsed - 1.0f) / 0.5f);
			for (int i = 0; i < bst_text.Length; i++) {

				float x_r = i < 6 ? -25 : 25;
				bst_text[i].gameObject.transform.localScale = Vector3.one;
				bst_text[i].gameObject.transform.localPosition = Vector3.Lerp(
					new Vector3(half + x_r + i * ppos, 0, -5),
					new Vector3(half + x_r * 3.0f + i * ppos, 0, -5), 
					TweenFunc.easeOutCirc(0.0f, 1.0f, _a));
			}
		} else if (_elapsed <= 1.8f) {
			_a =  Mathf.Clamp01( (_elapsed - 1.5f) / 0.3f);
			for (int i = 0; i < bst_text.Length; i++) {
				float x_r = i < 6 ? -25 : 25;
				bst_text[i].gameObject.transform.localScale = Vector3.one;
				bst_text[i].gameObject.transform.localPosition = Vector3.Lerp(
					new Vector3(half + x_r * 3.0f + i * ppos, 0, -5),
					new Vector3(half + (-x_r / 3.0f) + i * ppos, 0, -5), 
					TweenFunc.easeInBack(0.0f, 1.0f, _a));
			}
		} else {
			// The activeSelf check gates both the hit effect and sound 46, so both fire only on
			// the first frame past 1.8 s.
			if (HitEffect.activeSelf == false) {
				HitEffect.SetActive(true);
				csound.SeReq(46);
			}
			_a =  Mathf.Clamp01( (_elapsed - 1.8f) / 0.25f);
			for (int i = 0; i < bst_text.Length; i++) {
				float x_r = i < 6 ? -25 : 25;
				bst_text[i].gameObject.transform.localScale = Vector3.one;
				bst_text[i].gameObject.transform.localPosition = Vector3.Lerp(
					new Vector3(half + (-x_r / 3.0f) + i * ppos, 0, -5),
					new Vector3(half + x_r + i * ppos, 0, -5), 
					TweenFunc.easeOutSine(0.0f, 1.0f, _a));
			}
		}
		// The panel slides in between 0.7 and 1.1 s.
		float p = Mathf.Clamp01((elapsed - 0.7f) / 0.4f);
		cleart1.transform.localPosition = Vector3.Lerp(c1start, c1orig, TweenFunc.easeOutSine(0.0f, 1.0f, p));
	}

	void CameraPan() {
		if (m_moving) {
			if (brakes) {
				m_speed -= m_decel;
				if (m_speed < -1.0f) m_speed = -1;
				cam.transform.position += m_dir * m_speed * dt;
			} else {
				m_speed += m_accel;
				if (m_speed > m_maxspd) m_speed = m_maxspd;
				cam.transform.position += m_dir * m_speed * dt;
				if (Vector3.Dot(cam.transform.forward, camera_trail[m_waypoint + 1] - cam.transform.position) < 0) {
					if (m_waypoint < camera_trail.Length - 1) {
						brakes = true;
					} else {
						SetNextWaypoint(m_waypoint + 1);
					}
				}
				if (m_waypoint > 0) {
					start_euler.x -= 0.01f * dt;
					if (start_euler.x < -0.5f) {
						start_euler.x = -0.5f;
					}
				}
			}
		}
	}

	void Update(){
		// elapsed is advanced only after the step logic runs, so each step first sees a clock of
		// 0.
		dt = Time.deltaTime;

		switch(step) {
		case 0:
			fadeScreen(0.0f, 1.0f, 0.5f, -1.0f);
			// After the 0.5 s fade, the intro camera takes the game field of view and start angles
			// and is placed 500 units behind the start position along its forward axis.
			if (elapsed > 0.5f) {
				NextStep();
				cam.fieldOfView = RTSCam3.instance.GAME_fov;
				cam.transform.localEulerAngles = RTSCam3.instance.gameStartEuler;
				cam.transform.position = RTSCam3.instance.gameStartPosition - cam.transform.forward * 500;
				if (isBossBattle) {
					boss_effect.SetActive(true);
				}
			}
			break;
		case 1:
			// The intro camera dollies those 500 units onto the start position over 3 s. Its
			// angles are fixed, so its forward axis and the start point stay constant.
			cam.transform.position = Vector3.Lerp(
				RTSCam3.instance.gameStartPosition - cam.transform.forward * 500, 
				RTSCam3.instance.gameStartPosition, 
				TweenFunc.easeOutSine(0.0f, 1.0f, Mathf.Clamp01(elapsed / 3.0f)));
			if (isBossBattle) {
				// Boss battles clear the white fade over 3 s, and other modes clear it over 1 s.
				fadeScreen(1.0f, 0.0f, 3.0f, -1.0f);
				BossText();
				// Boss battles leave step 1 only once elapsed passes 6 s, while other modes leave
				// after 3 s.
				if (elapsed > 3.0f && elapsed > 6.0f) {
					NextStep();
					for (int i = 0; i < seFlag.Length; i++) {
						seFlag[i] = false;
					}
				}
			} else {
				fadeScreen(1.0f, 0.0f, 1.0f, -1.0f);
				BattleText();
				if (elapsed > 3.0f) {
					NextStep();
					for (int i = 0; i < seFlag.Length; i++) {
						seFlag[i] = false;
					}
				}
			}
			break;
		case 2:
			if (isBossBattle) {
				BossTextOut();
			} else {
				BattleTextOut();
			}
			// The exit animations get one second before the hand-off.
			if (elapsed > 1.0f) {
				NextStep();
			}
			break;
		case 3:
			// The done flag limits the hand-off to a single run. Resetting timeScale to 1 undoes
			// Skip.
			if (!done) {
				Time.timeScale = 1.0f;
				HomeMain.home.SetGameState("PLAY");
				Destroy(gameObject);
				done = true;
			}
			break;
		}
		elapsed += dt;
	}

	/// <summary>
	/// A time scale of 5 makes deltaTime five times larger, so every step runs about five times
	/// faster until step 3 sets it back to 1.
	/// </summary>
	public void Skip() {
		Time.timeScale = 5.0f;
	}

	/// <summary>
	/// Indices that have no following point are ignored. With the two-point trail built in Start,
	/// only index 0 is accepted. m_dir becomes the unit vector from point i toward point i + 1.
	/// </summary>
	void SetNextWaypoint (int i) {
		if (i >= camera_trail.Length - 1) return;
		
		m_waypoint = i;
		m_dir = camera_trail[i + 1] - camera_trail[i];
		m_dir.Normalize();
	}
}
