/*
 * Shows the end-of-battle result popup, filled from stage data and then revealed frame by frame as
 * a timed sequence. Start makes the overlay transparent and loads the effect prefabs. SetResult
 * must run before Proc gets past its first steps: it writes the area, stage and condition texts,
 * works out rewards, lays out the reward icons and hides everything that is revealed later. Proc
 * advances the step counter work through result clip, fade, title slide-in, stars, row slide,
 * counters, icons and finish button. The timer elapsed is shared by all steps and is usually reset
 * to 0 when a step hands over to the next; a loss jumps from the clip step straight to the ending
 * step.
 */
using UnityEngine;
using System.Collections.Generic;

public class DLGGameResult : CommonPopup
{

	/// <summary>
	/// Stars earned. Proc clamps it to 5, and in multiplayer battles its fraction of 5 scales coin,
	/// lumber and rings; for example, 3 stars gives getPct 0.6.
	/// </summary>
	public int getStars = 5;

	public shadowText coin_V;

	public shadowText lumber_V;

	public shadowText exp_V;

	public shadowText area_V;

	public shadowText stage_V;

	/// <summary>
	/// Five condition text slots. Modes 0 and 3 write the conditions that were met first and the
	/// unmet ones after them.
	/// </summary>
	public shadowText[] joken;

	public GameObject finishButton;

	public GameObject ringbg;

	public shadowText rings;

	/// <summary>
	/// Packed list of the reward icons shown, filled from index 0 by SetResult; getSpI counts the
	/// entries in use. Ten slots hold five char icons and five sozai icons.
	/// </summary>
	private exSprite[] getSpecial = new exSprite[10];

	/// <summary>
	/// First child of each icon in getSpecial, at the same index; step 7 hides it when that icon
	/// appears.
	/// </summary>
	private GameObject[] getSpecialBox = new GameObject[10];

	/// <summary>
	/// Index in getSpecial of the sozai1 icon. Icons below it get IconFlash and icons from it on
	/// get SozaiFlash; while it stays at 99, every icon gets IconFlash.
	/// </summary>
	private int sozaiEffectStart = 99;

	public exSprite char1_V;

	public exSprite char2_V;

	public exSprite char3_V;

	public exSprite char4_V;

	public exSprite char5_V;

	public exSprite sozai1_V;

	public exSprite sozai2_V;

	public exSprite sozai3_V;

	public exSprite sozai4_V;

	public exSprite sozai5_V;

	public exSprite toblack;

	private float fadeOut1;

	/// <summary>
	/// White overlay colour whose alpha fadeScreen animates; Start sets the alpha to 0.
	/// </summary>
	private Color fadeCol;

	public GameObject stars;

	/// <summary>
	/// Star objects. The first hadStars of them are drawn grey at once, and the rest pop in during
	/// step 4.
	/// </summary>
	public GameObject[] stars_on;

	/// <summary>
	/// One flag per star, so each star's hit effect and sound are spawned only once.
	/// </summary>
	private bool[] starEffect;

	private bool[] iconEffect;

	private GameObject starHit;

	private GameObject IconFlash;

	private GameObject SozaiFlash;

	/// <summary>
	/// Reward multiplier: getStars / 5 in multiplayer battles and 1 otherwise.
	/// </summary>
	public float getPct;

	public GameObject[] rows;

	public int bonusGold;

	public int bonusOre;

	/// <summary>
	/// Stars already held before this result. Only stars from index hadStars up to getStars
	/// animate.
	/// </summary>
	public int hadStars;

	/// <summary>
	/// Seconds since the current step began. Proc adds Time.deltaTime after running the step.
	/// </summary>
	private float elapsed;

	private int coin_get_i;

	private int exp_get_i;

	private int crystal_get_i;

	private int ore_get_i;

	private int getSpI;

	public GameObject titleText;

	public GameObject missionText;

	private Vector3 titleOrigPos;

	private Vector3 missionOrigPos;

	/// <summary>
	/// Colours captured by xUtil.SetInitGUIColors in step 2 and passed back to xUtil.SetExAlpha on
	/// each fade frame of step 3.
	/// </summary>
	protected Dictionary<GameObject, float> saveTitle = new Dictionary<GameObject, float>();

	protected Dictionary<GameObject, float> saveMission = new Dictionary<GameObject, float>();

	private GAME_RESULT game_result = GAME_RESULT.WIN;

	private Vector3 res_clip_pos = new Vector3(0f, 0f, -150f);

	private Vector3 res_clip_pos2 = new Vector3(0f, 250f, -150f);

	/// <summary>
	/// When false, the mission text and stars are skipped, step 3 jumps to step 5, and SetResult
	/// moves the title and rows up.
	/// </summary>
	public bool hasMission = true;

	private int gamemode;

	private int twrDest;

	private int castleDest;

	private int unitLost;

	private float soundTick;

	/// <summary>
	/// Flags so each timed sound in step 1 plays once; indices 0 to 3 are used.
	/// </summary>
	private bool[] seMovie = new bool[7];

	/// <summary>
	/// Current step of Proc, from 0 to 9; step 9 does nothing.
	/// </summary>
	private int work;

	private GameObject res_clip_go;

	/// <summary>
	/// Makes the overlay transparent and loads the flash and hit prefabs that steps 4 and 7
	/// instantiate.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		fadeCol = new Color(1f, 1f, 1f, 0f);
		toblack.color = fadeCol;
		toblack.Commit();
		elapsed = 0f;
		starHit = Resources.Load("FXs/starHit") as GameObject;
		IconFlash = Resources.Load("FXs/IconFlash") as GameObject;
		SozaiFlash = Resources.Load("FXs/SozaiFlash") as GameObject;
	}

	/// <summary>
	/// Reads elapsed, so it expects a step that began with elapsed at 0. Progress is capped at 1,
	/// so alpha stays at enda after _time; with 0 to 0.85 over 0.3 s, elapsed 0.15 gives
	/// easeOutCirc at progress 0.5.
	/// </summary>
	private void fadeScreen(float starta, float enda, float _time)
	{
		float num = elapsed / _time;
		if (num > 1f)
		{
			num = 1f;
		}
		fadeCol.a = TweenFunc.easeOutCirc(starta, enda, num);
		toblack.color = fadeCol;
		toblack.Commit();
	}

	/// <summary>
	/// Fills every label and the reward state that Proc reveals later. The title, mission, rows,
	/// stars and finish button are hidden here so the sequence can bring them in.
	/// </summary>
	public void SetResult(GAME_RESULT result, userStageDataObjectStage stageDat, userStageDataObjectArea areaDat, int _twrDest, int _unitLost, int _castleDest)
	{
		game_result = result;
		titleText.SetActive(false);
		missionText.SetActive(false);
		// Event battles show the stage label rather than its name.
		if (GameCurrentData.battle == BATTLE_TYPE.EVENT)
		{
			area_V.SetText(areaDat.name);
			stage_V.SetText(stageDat.label);
		}
		else
		{
			area_V.SetText(areaDat.name);
			stage_V.SetText(stageDat.name);
		}
		castleDest = _castleDest;
		twrDest = _twrDest;
		unitLost = _unitLost;
		// Records which conditions were met, so the second pass fills the remaining slots with the
		// unmet ones. Example for mode 0 with castleDest 1, twrDest 1 and unitLost 1: castle,
		// outpost 1, survive 1, then outposts 2 and all live.
		bool[] array = new bool[5]
		{
			false,
			false,
			false,
			false,
			false
		};
		gamemode = stageDat.gamemode;
		int num = 0;
		if (gamemode == 0)
		{
			if (castleDest == 1)
			{
				joken[num++].SetText(LocalStrings.getText("ALL_DESTROYED_CASTLE"));
				array[0] = true;
			}
			if (twrDest > 0)
			{
				joken[num++].SetText(string.Format(LocalStrings.getText("DESTROY_OUTPOST"), "1"));
				array[1] = true;
			}
			if (twrDest > 1)
			{
				joken[num++].SetText(string.Format(LocalStrings.getText("DESTROY_OUTPOSTS"), "2"));
				array[2] = true;
			}
			// Both of these checks pass when unitLost is 0.
			if (unitLost < 2)
			{
				joken[num++].SetText(string.Format(LocalStrings.getText("LEGIONSURVIVE"), "1"));
				array[3] = true;
			}
			if (unitLost == 0)
			{
				joken[num++].SetText(LocalStrings.getText("ALLLIVE"));
				array[4] = true;
			}
			if (!array[0])
			{
				joken[num++].SetText(LocalStrings.getText("ALL_DESTROYED_CASTLE"));
			}
			if (!array[1])
			{
				joken[num++].SetText(string.Format(LocalStrings.getText("DESTROY_OUTPOST"), "1"));
			}
			if (!array[2])
			{
				joken[num++].SetText(string.Format(LocalStrings.getText("DESTROY_OUTPOSTS"), "2"));
			}
			if (!array[3])
			{
				joken[num++].SetText(string.Format(LocalStrings.getText("LEGIONSURVIVE"), "1"));
			}
			if (!array[4])
			{
				joken[num++].SetText(LocalStrings.getText("ALLLIVE"));
			}
		}
		else if (gamemode == 1 || gamemode == 2)
		{
			// Modes 1 and 2 list their conditions in a fixed order whatever the outcome.
			if (gamemode == 1)
			{
				joken[0].SetText(LocalStrings.getText("ENEMY_FORCES_WIPED_OUT"));
			}
			else
			{
				joken[0].SetText(LocalStrings.getText("ENEMY_CHIEFTAIN_SUBDUE"));
			}
			joken[1].SetText(string.Format(LocalStrings.getText("LEGIONSSURVIVE"), "3"));
			joken[2].SetText(string.Format(LocalStrings.getText("LEGIONSSURVIVE"), "2"));
			joken[3].SetText(string.Format(LocalStrings.getText("LEGIONSURVIVE"), "1"));
			joken[4].SetText(LocalStrings.getText("ALLLIVE"));
		}
		else if (gamemode == 3)
		{
			// CASTLE_DEFENSE always takes slot 0, and four conditions follow, met ones first. A
			// lower twrDest meets more of them: 0 meets both outpost conditions and 1 meets only
			// the first.
			joken[num++].SetText(LocalStrings.getText("CASTLE_DEFENSE"));
			if (twrDest < 2)
			{
				joken[num++].SetText(string.Format(LocalStrings.getText("DEFEND_OUTPOST"), "1"));
				array[0] = true;
			}
			if (twrDest == 0)
			{
				joken[num++].SetText(string.Format(LocalStrings.getText("DEFEND_OUTPOSTS"), "2"));
				array[1] = true;
			}
			if (unitLost < 2)
			{
				joken[num++].SetText(string.Format(LocalStrings.getText("LEGIONSURVIVE"), "1"));
				array[2] = true;
			}
			if (unitLost == 0)
			{
				joken[num++].SetText(LocalStrings.getText("ALLLIVE"));
				array[3] = true;
			}
			if (!array[0])
			{
				joken[num++].SetText(string.Format(LocalStrings.getText("DEFEND_OUTPOST"), "1"));
			}
			if (!array[1])
			{
				joken[num++].SetText(string.Format(LocalStrings.getText("DEFEND_OUTPOSTS"), "2"));
			}
			if (!array[2])
			{
				joken[num++].SetText(string.Format(LocalStrings.getText("LEGIONSURVIVE"), "1"));
			}
			if (!array[3])
			{
				joken[num++].SetText(LocalStrings.getText("ALLLIVE"));
			}
		}
		else
		{
			joken[0].SetText(string.Empty);
			joken[1].SetText(string.Empty);
			joken[2].SetText(string.Empty);
			joken[3].SetText(string.Empty);
			joken[4].SetText(string.Empty);
		}
		// Clears the icon list on every call, so a repeated call starts packing from slot 0.
		getSpI = 0;
		for (int i = 0; i < getSpecial.Length; i++)
		{
			getSpecial[i] = null;
		}
		if (result == GAME_RESULT.WIN)
		{
			if (GameCurrentData.battle == BATTLE_TYPE.MULTIP)
			{
				getPct = (float)getStars / 5f;
			}
			else
			{
				getPct = 1f;
			}
			// The stage coin is scaled and truncated, then bonusGold is added unscaled; getcoin
			// 1000 at 3 stars gives 600 plus bonusGold. Exp and crystal are not scaled.
			coin_get_i = (int)((float)stageDat.getcoin * getPct) + bonusGold;
			exp_get_i = stageDat.getexp;
			crystal_get_i = stageDat.getcrystal;
			ore_get_i = (int)((float)stageDat.getlumber * getPct) + bonusOre;
			coin_V.SetText(string.Empty);
			lumber_V.SetText(string.Empty);
			exp_V.SetText(string.Empty);
			// X position of the next icon. It starts at -250 and each icon shown adds 100, so
			// icons pack left to right with no gaps; char1 plus sozai1 alone sit at -250 and -150.
			float num2 = -250f;
			if (stageDat.getchar1 != 0)
			{
				getSpecial[getSpI++] = char1_V;
				// Copies the shared material, so setting this icon's texture leaves the other
				// renderers using that material unchanged.
				Material material = new Material(char1_V.gameObject.GetComponent<Renderer>().sharedMaterial);
				// The id is zero-padded to 7 digits, so 123 becomes ico_0000123.
				material.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_" + stageDat.getchar1.ToString("D7"), 1, false);
				char1_V.gameObject.GetComponent<Renderer>().material = material;
				char1_V.transform.localPosition = new Vector3(num2, -45f, -2.5f);
				num2 += 100f;
			}
			else
			{
				char1_V.gameObject.SetActive(false);
			}
			if (stageDat.getchar2 != 0)
			{
				getSpecial[getSpI++] = char2_V;
				Material material2 = new Material(char2_V.gameObject.GetComponent<Renderer>().sharedMaterial);
				material2.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_" + stageDat.getchar2.ToString("D7"), 1, false);
				char2_V.gameObject.GetComponent<Renderer>().material = material2;
				char2_V.transform.localPosition = new Vector3(num2, -45f, -2.5f);
				num2 += 100f;
			}
			else
			{
				char2_V.gameObject.SetActive(false);
			}
			if (stageDat.getchar3 != 0)
			{
				getSpecial[getSpI++] = char3_V;
				Material material3 = new Material(char3_V.gameObject.GetComponent<Renderer>().sharedMaterial);
				material3.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_" + stageDat.getchar3.ToString("D7"), 1, false);
				char3_V.gameObject.GetComponent<Renderer>().material = material3;
				char3_V.transform.localPosition = new Vector3(num2, -45f, -2.5f);
				num2 += 100f;
			}
			else
			{
				char3_V.gameObject.SetActive(false);
			}
			if (stageDat.getchar4 != 0)
			{
				getSpecial[getSpI++] = char4_V;
				Material material4 = new Material(char4_V.gameObject.GetComponent<Renderer>().sharedMaterial);
				material4.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_" + stageDat.getchar4.ToString("D7"), 1, false);
				char4_V.gameObject.GetComponent<Renderer>().material = material4;
				char4_V.transform.localPosition = new Vector3(num2, -45f, -2.5f);
				num2 += 100f;
			}
			else
			{
				char4_V.gameObject.SetActive(false);
			}
			if (stageDat.getchar5 != 0)
			{
				getSpecial[getSpI++] = char5_V;
				Material material5 = new Material(char5_V.gameObject.GetComponent<Renderer>().sharedMaterial);
				material5.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_" + stageDat.getchar5.ToString("D7"), 1, false);
				char5_V.gameObject.GetComponent<Renderer>().material = material5;
				char5_V.transform.localPosition = new Vector3(num2, -45f, -2.5f);
				num2 += 100f;
			}
			else
			{
				char5_V.gameObject.SetActive(false);
			}
			// Sozai icons are shown only while stageDat.isClear is 0 and the id is nonzero.
			if (stageDat.isClear == 0 && stageDat.getsozai1 != 0)
			{
				sozaiEffectStart = getSpI;
				getSpecial[getSpI++] = sozai1_V;
				Material material6 = new Material(sozai1_V.gameObject.GetComponent<Renderer>().sharedMaterial);
				// Sozai ids are zero-padded to 4 digits.
				material6.mainTexture = DownloadManager.LoadTexture("images/monster/evosozai/evo_" + stageDat.getsozai1.ToString("D4"), 1, false);
				sozai1_V.gameObject.GetComponent<Renderer>().material = material6;
				sozai1_V.transform.localPosition = new Vector3(num2, -45f, -2.5f);
				num2 += 100f;
			}
			else
			{
				sozai1_V.gameObject.SetActive(false);
			}
			if (stageDat.isClear == 0 && stageDat.getsozai2 != 0)
			{
				getSpecial[getSpI++] = sozai2_V;
				Material material7 = new Material(sozai2_V.gameObject.GetComponent<Renderer>().sharedMaterial);
				material7.mainTexture = DownloadManager.LoadTexture("images/monster/evosozai/evo_" + stageDat.getsozai2.ToString("D4"), 1, false);
				sozai2_V.gameObject.GetComponent<Renderer>().material = material7;
				sozai2_V.transform.localPosition = new Vector3(num2, -45f, -2.5f);
				num2 += 100f;
			}
			else
			{
				sozai2_V.gameObject.SetActive(false);
			}
			if (stageDat.isClear == 0 && stageDat.getsozai3 != 0)
			{
				getSpecial[getSpI++] = sozai3_V;
				Material material8 = new Material(sozai3_V.gameObject.GetComponent<Renderer>().sharedMaterial);
				material8.mainTexture = DownloadManager.LoadTexture("images/monster/evosozai/evo_" + stageDat.getsozai3.ToString("D4"), 1, false);
				sozai3_V.gameObject.GetComponent<Renderer>().material = material8;
				sozai3_V.transform.localPosition = new Vector3(num2, -45f, -2.5f);
				num2 += 100f;
			}
			else
			{
				sozai3_V.gameObject.SetActive(false);
			}
			if (stageDat.isClear == 0 && stageDat.getsozai4 != 0)
			{
				getSpecial[getSpI++] = sozai4_V;
				Material material9 = new Material(sozai4_V.gameObject.GetComponent<Renderer>().sharedMaterial);
				material9.mainTexture = DownloadManager.LoadTexture("images/monster/evosozai/evo_" + stageDat.getsozai4.ToString("D4"), 1, false);
				sozai4_V.gameObject.GetComponent<Renderer>().material = material9;
				sozai4_V.transform.localPosition = new Vector3(num2, -45f, -2.5f);
				num2 += 100f;
			}
			else
			{
				sozai4_V.gameObject.SetActive(false);
			}
			if (stageDat.isClear == 0 && stageDat.getsozai5 != 0)
			{
				getSpecial[getSpI++] = sozai5_V;
				Material material10 = new Material(sozai5_V.gameObject.GetComponent<Renderer>().sharedMaterial);
				material10.mainTexture = DownloadManager.LoadTexture("images/monster/evosozai/evo_" + stageDat.getsozai5.ToString("D4"), 1, false);
				sozai5_V.gameObject.GetComponent<Renderer>().material = material10;
				sozai5_V.transform.localPosition = new Vector3(num2, -45f, -2.5f);
				num2 += 100f;
			}
			else
			{
				sozai5_V.gameObject.SetActive(false);
			}
		}
		else
		{
			// On a loss every icon is hidden and getSpI stays 0.
			char1_V.gameObject.SetActive(false);
			char2_V.gameObject.SetActive(false);
			char3_V.gameObject.SetActive(false);
			char4_V.gameObject.SetActive(false);
			char5_V.gameObject.SetActive(false);
			sozai1_V.gameObject.SetActive(false);
			sozai2_V.gameObject.SetActive(false);
			sozai3_V.gameObject.SetActive(false);
			sozai4_V.gameObject.SetActive(false);
			sozai5_V.gameObject.SetActive(false);
		}
		// Rows stay hidden until step 4 or 5 slides them in.
		for (int j = 0; j < rows.Length; j++)
		{
			rows[j].SetActive(false);
		}
		for (int k = 0; k < getSpI; k++)
		{
			// Icons start fully transparent; step 7 fades them in one by one.
			getSpecial[k].color = new Color(1f, 1f, 1f, 0f);
			Transform child = getSpecial[k].transform.GetChild(0);
			if (child != null)
			{
				getSpecialBox[k] = child.gameObject;
			}
			else
			{
				getSpecialBox[k] = null;
			}
		}
		stars.SetActive(false);
		finishButton.SetActive(false);
		// Fresh flags on every call, so the effects can play again.
		starEffect = new bool[stars_on.Length];
		for (int l = 0; l < starEffect.Length; l++)
		{
			starEffect[l] = false;
		}
		iconEffect = new bool[getSpI];
		for (int m = 0; m < getSpI; m++)
		{
			iconEffect[m] = false;
		}
		if (GameCurrentData.battle == BATTLE_TYPE.MULTIP)
		{
			// Ring text reads +earned/total; earned is 0 unless getStars is above 0. With getrings
			// 50 and getStars 3 the text is +30/50.
			int num3 = getStars;
			if (num3 > 5)
			{
				num3 = 5;
			}
			int num4 = 0;
			if (num3 > 0)
			{
				num4 = (int)((float)stageDat.getrings * getPct);
			}
			stage_V.gameObject.SetActive(false);
			rings.SetText("+" + num4 + "/" + stageDat.getrings);
		}
		else
		{
			ringbg.SetActive(false);
		}
		// Without a mission, the title moves to a fixed position and the rows move up 40 to fill
		// the space.
		if (!hasMission)
		{
			titleText.transform.localPosition = new Vector3(0f, 160f, -1f);
			for (int n = 0; n < rows.Length; n++)
			{
				rows[n].transform.localPosition += Vector3.up * 40f;
			}
		}
	}

	/// <summary>
	/// Runs one step of the result sequence per call, then advances elapsed by the frame time. Win
	/// timeline: clip for 2.5 s, fade, title slide-in, stars, row slide, counters, icons, then the
	/// finish button.
	/// </summary>
	public override void Proc()
	{
		switch (work)
		{
		// Clamps stars, then spawns the win or lose clip under the popup at scale 100 and moves on
		// at once; a win also plays sound 80.
		case 0:
			if (getStars > 5)
			{
				getStars = 5;
			}
			elapsed = 0f;
			if (game_result == GAME_RESULT.WIN)
			{
				res_clip_go = (UnityEngine.Object.Instantiate(Resources.Load("prefabs/clips/WinUI")) as GameObject);
				res_clip_go.transform.parent = base.transform;
				res_clip_go.transform.localPosition = res_clip_pos;
				res_clip_go.transform.localRotation = Quaternion.identity;
				res_clip_go.transform.localScale = Vector3.one * 100f;
				csound.SeReq(80);
			}
			else
			{
				res_clip_go = (UnityEngine.Object.Instantiate(Resources.Load("prefabs/clips/LoseUI")) as GameObject);
				res_clip_go.transform.parent = base.transform;
				res_clip_go.transform.localPosition = res_clip_pos;
				res_clip_go.transform.localRotation = Quaternion.identity;
				res_clip_go.transform.localScale = Vector3.one * 100f;
			}
			work++;
			break;
		case 1:
			// Waits 2.5 s. A win goes on to the fade; a loss jumps to step 8, skipping the reveal
			// steps.
			if (elapsed > 2.5f)
			{
				// elapsed is not reset here, so step 2 starts with it above 2.5 s: fadeScreen
				// lands on alpha 0.85 and its 0.3 s check passes on the first call.
				if (game_result == GAME_RESULT.WIN)
				{
					work++;
				}
				else
				{
					work = 8;
				}
			}
			if (game_result == GAME_RESULT.WIN)
			{
				if (elapsed > 0.3f && !seMovie[0])
				{
					seMovie[0] = true;
					csound.SeReq(81);
				}
				// Sound 19 plays at 1.00, 1.08 and 1.16 s (0.92 + 0.08 × i).
				for (int i = 1; i < 4; i++)
				{
					if (elapsed > 0.92f + 0.08f * (float)i && !seMovie[i])
					{
						seMovie[i] = true;
						csound.SeReq(19);
					}
				}
			}
			else
			{
				if (elapsed > 0.25f && !seMovie[0])
				{
					seMovie[0] = true;
					csound.SeReq(83);
				}
				if (elapsed > 0.29f && !seMovie[1])
				{
					seMovie[1] = true;
					csound.SeReq(83);
				}
			}
			break;
		case 2:
			// Darkens the overlay, then sets up the title and mission at alpha 0 and records their
			// positions as the targets of the step 3 slide.
			fadeScreen(0f, 0.85f, 0.3f);
			if (elapsed > 0.3f)
			{
				titleText.SetActive(true);
				titleOrigPos = titleText.transform.localPosition;
				if (hasMission)
				{
					missionText.SetActive(true);
					missionOrigPos = missionText.transform.localPosition;
					saveMission.Clear();
					xUtil.SetInitGUIColors(missionText, ref saveMission);
					xUtil.SetExAlpha(missionText, 0f, saveMission);
				}
				saveTitle.Clear();
				xUtil.SetInitGUIColors(titleText, ref saveTitle);
				xUtil.SetExAlpha(titleText, 0f, saveTitle);
				if (game_result == GAME_RESULT.WIN)
				{
					if (hasMission)
					{
						stars.SetActive(true);
						// Each star is hidden and the condition text at the same index is shown;
						// stars already held then appear grey at full size.
						for (int j = 0; j < stars_on.Length; j++)
						{
							stars_on[j].transform.localScale = Vector3.zero;
							joken[j].gameObject.SetActive(true);
						}
						for (int k = 0; k < hadStars; k++)
						{
							stars_on[k].transform.localScale = Vector3.one;
							stars_on[k].GetComponent<exSprite>().color = new Color(0.5f, 0.5f, 0.5f, 1f);
						}
					}
				}
				elapsed = 0f;
				work++;
			}
			break;
		case 3:
		{
			// The title rises 100 units into place while fading in over 0.4 s. The mission does
			// the same 0.1 s later, so both finish by 0.5 s.
			float time = Mathf.Clamp01(elapsed / 0.4f);
			titleText.transform.localPosition = Vector3.Lerp(titleOrigPos - Vector3.up * 100f, titleOrigPos, TweenFunc.easeInCirc(0f, 1f, time));
			xUtil.SetExAlpha(titleText, TweenFunc.easeInCirc(0f, 1f, time), saveTitle);
			if (hasMission)
			{
				time = Mathf.Clamp01((elapsed - 0.1f) / 0.4f);
				missionText.transform.localPosition = Vector3.Lerp(missionOrigPos - Vector3.up * 100f, missionOrigPos, TweenFunc.easeInCirc(0f, 1f, time));
				xUtil.SetExAlpha(missionText, TweenFunc.easeInCirc(0f, 1f, time), saveMission);
			}
			if (elapsed >= 0.5f)
			{
				elapsed = 0f;
				if (!hasMission)
				{
					// With no mission there are no stars to animate, so the star step is skipped.
					work = 5;
				}
				else
				{
					work++;
				}
			}
			break;
		}
		case 4:
			if (game_result == GAME_RESULT.WIN)
			{
				// Each new star starts 0.2 s after the one before it and shrinks from scale 4 to 1
				// over 0.2 s. With hadStars 1 and getStars 3, star 1 animates from 0 to 0.2 s and
				// star 2 from 0.2 to 0.4 s.
				for (int l = hadStars; l < getStars; l++)
				{
					float num = Mathf.Clamp01((elapsed - 0.2f * (float)(l - hadStars)) / 0.2f);
					if (!(num <= 0f))
					{
						// The hit effect and sound fire once, when the star's progress passes 0.9.
						if (num > 0.9f && !starEffect[l])
						{
							starEffect[l] = true;
							GameObject gameObject = UnityEngine.Object.Instantiate(starHit);
							gameObject.transform.parent = stars_on[l].transform;
							gameObject.transform.localScale = Vector3.one;
							gameObject.transform.localPosition = Vector3.zero;
							csound.SeReq(17);
						}
						stars_on[l].transform.localScale = Vector3.one * TweenFunc.easeInCirc(4f, 1f, num);
					}
				}
				if (elapsed > (float)(getStars - hadStars) * 0.2f)
				{
					int num2 = 0;
					// Rows are placed off screen at x -2000 for the step 5 slide.
					while (num2 < rows.Length)
					{
						rows[num2].SetActive(true);
						rows[num2].transform.localPosition = new Vector3(-2000f, rows[num2].transform.localPosition.y, -2f);
						num2++;
					}
					elapsed = 0f;
					work++;
				}
			}
			else
			{
				elapsed = 0f;
				work++;
			}
			break;
		case 5:
		{
			for (int i = 0; i < rows.Length; i++)
			{
				// Each row slides from x -2000 to 0 over 0.3 s, 0.1 s after the previous row. With
				// 3 rows the last ends at 0.5 s and the step ends after 0.6 s.
				float num3 = Mathf.Clamp01((elapsed - 0.1f * (float)i) / 0.3f);
				rows[i].SetActive(true);
				rows[i].transform.localPosition = new Vector3(TweenFunc.easeOutCirc(-2000f, 0f, num3), rows[i].transform.localPosition.y, -2f);
			}
			if (elapsed > 0.1f * (float)rows.Length + 0.3f)
			{
				elapsed = 0f;
				work++;
			}
			break;
		}
		case 6:
		{
			// Exp counts up over 0 to 0.3 s, coin over 0.3 to 0.6 s and lumber over 0.6 to 0.9 s,
			// each snapping to its final value when the next starts. CeilToInt shows at least 1 as
			// soon as counting begins.
			if (elapsed < 0.3f)
			{
				float time3 = Mathf.Clamp01(elapsed / 0.3f);
				exp_V.SetText(Mathf.CeilToInt(TweenFunc.linear(0f, exp_get_i, time3)).ToString());
			}
			else if (elapsed < 0.6f)
			{
				float time3 = Mathf.Clamp01((elapsed - 0.3f) / 0.3f);
				exp_V.SetText(exp_get_i.ToString());
				coin_V.SetText(Mathf.CeilToInt(TweenFunc.linear(0f, coin_get_i, time3)).ToString());
			}
			else if (elapsed < 0.9f)
			{
				float time3 = Mathf.Clamp01((elapsed - 0.6f) / 0.3f);
				coin_V.SetText(coin_get_i.ToString());
				lumber_V.SetText(Mathf.CeilToInt(TweenFunc.linear(0f, ore_get_i, time3)).ToString());
			}
			else if (elapsed < 1.2f)
			{
				float time3 = Mathf.Clamp01((elapsed - 0.9f) / 0.3f);
				lumber_V.SetText(ore_get_i.ToString());
			}
			else
			{
				exp_V.SetText(exp_get_i.ToString());
				coin_V.SetText(coin_get_i.ToString());
				lumber_V.SetText(ore_get_i.ToString());
			}
			// A tick sound plays every 0.05 s while counting; soundTick starts at 0, so the first
			// frame already plays one.
			if (elapsed < 0.9f)
			{
				soundTick -= Time.deltaTime;
				if (soundTick < 0f)
				{
					csound.SeReq(17);
					soundTick = 0.05f;
				}
			}
			if (elapsed > 1.5f)
			{
				elapsed = 0f;
				work++;
			}
			break;
		}
		case 7:
			if (game_result == GAME_RESULT.WIN)
			{
				// Icon n fades in over 0.3 s, starting 0.3 × n s in. On its first visible frame
				// its box child is hidden with sound 78, and a flash is spawned as the icon's
				// child.
				for (int n = 0; n < getSpI; n++)
				{
					float time3 = Mathf.Clamp01((elapsed - 0.3f * (float)n) / 0.3f);
					getSpecial[n].color = new Color(1f, 1f, 1f, time3);
					if (time3 <= 0f || iconEffect[n])
					{
						continue;
					}
					if (getSpecialBox[n] != null)
					{
						getSpecialBox[n].SetActive(false);
						csound.SeReq(78);
					}
					iconEffect[n] = true;
					GameObject gameObject2 = null;
					if (n < sozaiEffectStart)
					{
						gameObject2 = UnityEngine.Object.Instantiate(IconFlash);
					}
					else
					{
						gameObject2 = UnityEngine.Object.Instantiate(SozaiFlash);
					}
					gameObject2.transform.parent = getSpecial[n].transform;
					gameObject2.transform.localScale = Vector3.one;
					gameObject2.transform.localPosition = Vector3.zero;
				}
				// With no icons, this passes on the first call because elapsed already holds one
				// frame's time.
				if (elapsed > (float)getSpI * 0.3f)
				{
					work++;
					elapsed = 0f;
				}
			}
			else
			{
				work++;
				elapsed = 0f;
			}
			break;
		case 8:
			// A win waits for the finish button; a loss ends the stage here.
			if (game_result == GAME_RESULT.WIN)
			{
				finishButton.SetActive(true);
			}
			else
			{
				EndStage(string.Empty);
			}
			work++;
			elapsed = 0f;
			break;
		case 9:
			break;
		}
		elapsed += Time.deltaTime;
	}

	/// <summary>
	/// Sets the home game state to END and disables the finish button's xUIButton component.
	/// </summary>
	public void EndStage(string c)
	{
		HomeMain.home.SetGameState("END");
		finishButton.GetComponent<xUIButton>().enabled = false;
	}
}
