/*
 * Runs one battle scene, from loading to the return to the menu. Start readies the shared managers
 * and sets game_state to LOAD. Update then drives a state machine: LoadGame builds the stage, INIT
 * opens the shutters, SET and PATH let the player place troops and paths, and PLAY runs ProcStage
 * until a result is decided. RESULT shows the result dialog and builds the result request, and END
 * sends it, steps through reward dialogs and loads the Menu scene. Touch handlers inherited from
 * BaseMain pick, drag and retarget units by raycasting onto the grid. The int work is a step
 * counter shared by ProcResult, ProcEnd and dialog callbacks, and every game_state assignment
 * resets it to zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The live instance is published in the static home field so other scene objects can reach it.
/// </summary>
public class HomeMain : BaseMain
//	Main class that controls everything in Gameplay
{
	/// <summary>
	/// Used as 100. Stage prefab ids are area * 100 + variant, so dividing by it recovers the area,
	/// and SetDeployCard stores it in gui_prop_attack to flag a newly chosen card.
	/// </summary>
	private const int GUI_ACTION_CHAR = 100;
	private int actionCharLevel;
	private Hashtable switchGroups;

	/// <summary>
	/// Set in Start and cleared in OnDestroy, so it is null before the scene starts and after it is
	/// torn down.
	/// </summary>
	public static HomeMain home;

	public GAME_RESULT result;

	/// <summary>
	/// Every assignment, even of the same state, resets work, elap and load_level_t and refreshes
	/// the card holder and menus. Code that must not trigger those side effects should read or
	/// compare gm_state instead.
	/// </summary>
	public GAME_STATE game_state
	{
		get { return gm_state; }
		set { 
			{
				GAME_STATE prev_state = gm_state;
				gm_state = value;
				// work restarts at zero so ProcResult and ProcEnd begin their step sequences from
				// the first step of the new state.
				work = 0;
				elap = 0f;
				// load_level_t is the shutter tween clock for INIT and for ProcEnd step 12, so
				// each must start from zero.
				load_level_t = 0f;
				
				cardHolder.ChangeGameMode(gm_state);
				SetMenu (gm_state);
			}
		}
	}
	public GAME_STATE gm_state;
	/// <summary>
	/// True only for MULTIP and WAR battles; EndSetTroops then creates the BattleRecorder that
	/// Update feeds on each PLAY frame.
	/// </summary>
	private bool doRecording;
	public BattleRecorder recorder;
	private GAME_MENU gmenu;
	/// <summary>
	/// Seconds left on the battle clock; loaded from the stage time limit and counted down in
	/// ProcStage once timeDelayStart runs out.
	/// </summary>
	public float GameTimeRemain;

	/// <summary>
	/// Grace period of 3 seconds, set in LoadGame, before GameTimeRemain starts to fall.
	/// </summary>
	private float timeDelayStart;

	/// <summary>
	/// Char index of the card last chosen through SetDeployCard or DeployCardTroops; -1 until one
	/// is chosen.
	/// </summary>
	private int actionChar = -1;
	public GAME_MODE game_mode = GAME_MODE.ANNIHILATE;
	public static float SWITCH_CHAR_HT = 3500f;

	bool canDropHere;
	bool isDraggingObject;
	MapObject _mSelectedObj;			//	object being moved
	
	Vector3 previousPosition = Vector3.zero;		// for detecting touch drag to stop tweener tween

	Color actionInactive = new Color(1f,1f,1f,0.5f);
	
	/// <summary>
	/// Touch index that started the current unit drag, or -1 when none; a touch down with another
	/// index abandons the drag.
	/// </summary>
	int dragIndex = -1;

	/// <summary>
	/// Index of the first finger down; any other finger pressed while it is held marks is2Touch.
	/// </summary>
	int touchIndex = -1;
	
	public GameObject Cancel;

	/// <summary>
	/// Time.timeScale captured when the pause dialog opens, restored when it closes.
	/// </summary>
	float lastTimeScale = 1.0f;
	
	public GameObject GameMenu;
	public GameObject SetupMenu;
	public GameObject PathMenu;
	public GameObject SetHolder;
	public GameObject StatsFrame;
	public GameObject TroopButtons;
	public xUIButton battleStart;
	public GameObject AutoOn;
	public GameObject AutoOff;
	public int starsHad;
	public int starsGot;
	public int timesContinue;
	
	public int unitsLost;
	public int towersDestroyed;

	public GameObject powergauge;

	public CatapultUI catapultFire;
	public CatapultUI slingerFire;
	public FillPctButton catapultOpen;
	public FillPctButton slingerOpen;

	public GameObject TimeLimit;
	public TextMesh TimeLimitText;
	public TextMesh TimeLimitTextShadow;
	private bool timeRed;
	public bool hasTimeLimit;
	
	public shadowText CoinReward;
	public shadowText LumberReward;
	public shadowText RingsReward;
	public shadowText RingsRewardLose;

	public OverviewMap Omap;
	public CardHolder cardHolder;

	public int BonusGoldGet;
	public int BonusOreGet;
    public GameObject clouds;
	public shadowText Message;
	/// <summary>
	/// Seconds left before Update clears the screen message.
	/// </summary>
	private float MessageTime;
	/// <summary>
	/// Poll number sent to the server; PollServer stops once this passes 2. pollDelay is the wait
	/// before the next poll, 1 second for the first one.
	/// </summary>
	int pollCount = 1;
	float pollDelay = 1.0f;
	
	/// <summary>
	/// Step counter for ProcResult and ProcEnd; dialog callbacks and OnStageResultOK move it
	/// forward, and each game_state assignment resets it.
	/// </summary>
	int work;
	float elap;
	float wave_elap;

	public PlayerManager pManager;
	public EnemyManager eManager;

	public UnitManager unitManager;

	public MB3_MultiMeshBaker ABaker;
	public MB3_MultiMeshBaker[] TSBaker;
	public MB3_MeshBaker SHDBaker;
	public GameObject abaked;
	public GameObject[] tsbaked;
	public GameObject shadowbaked;
	public GameObject shadow_inst;
	public GameObject bones_inst;

	public float timeDefenseCharge;
	
	gameDataObject gameData;

	UnitObject selectedUnit;

	userStageDataObjectStage stageDat;
	Object stageObject;


	public System.Action doOnGameStart;	
	public System.Action OnOpenCatapult;
	public System.Action OnSelectedUnitSkillCharged;			//	Event when selected unit has enough to power an R skill
	public System.Action OnSkillUIOpen;
	public System.Action OnSelectUnit;
	public System.Action OnSkillFinish;
	public System.Action OnZenGunTogeki;						//	Called when Zen Gun uses togeki 
	/// <summary>
	/// Char id of the defense reinforcement added in SetMultiPlayerGame or SetGuildWarGame; the
	/// multiplayer result reports it as lost only on a win.
	/// </summary>
	int MPDefenseEngunUsed;
	
	public SiegeCatapult catapult;
	public SiegeSlinger slinger;
	
	UI3DTouchable touch3dobj;
	
	UnitObject draggingUnit;

	/// <summary>
	/// Set when a second finger touches while the first is held. Touch moves are then ignored, and
	/// a touch up treats the gesture as a pinch and drops any drag.
	/// </summary>
	bool is2Touch;
	int dispMode;

	public bool lockGUIAction;
	
	public int gui_prop_attack;

	public UnitObject skillUnitOn;
	DLGSkillUI skillActivator;
	/// <summary>
	/// stageStartLoad makes LoadGame run once from the LOAD branch of Update; BakedAdded does the
	/// same for adding baked characters in SET.
	/// </summary>
	bool stageStartLoad;
	bool BakedAdded;
	bool setSlidersInit;
	public bool isOpeningTutorial;
	/// <summary>
	/// Zero while the battle is undecided. ProcStage sets it to 1 when a result is found, and the
	/// pause dialog sets it on a quit. This stops the clock, the managers' normal processing and
	/// further result checks.
	/// </summary>
	float timeToResult;
	/// <summary>
	/// Seconds counted down after a result before the move to RESULT: 3 after a win or loss, 1
	/// after a quit.
	/// </summary>
	float resultDelay;
	DLGGameShop gameshop;
	/// <summary>
	/// Result request built in MakeResultRequest and sent later by ReturnToMenu.
	/// </summary>
	DataRequest req;
	float exitToMenu;
	
	/// <summary>
	/// Sets game_state to LOAD before publishing home; the setter also calls
	/// cardHolder.ChangeGameMode and SetMenu, so cardHolder must already be assigned in the scene.
	/// The stage itself loads on the first Update.
	/// </summary>
	void Start()
	{
		GameCurrentData.SceneID = 1;
		DataMaster.Init();

		GamePreloaded gp = gameObject.GetComponent<GamePreloaded>();
		gp.Init();

		soundbank.Create(109, "game");

		base.Init();

		game_state = GAME_STATE.LOAD; 

		result = GAME_RESULT.LOSE;
		home = this;
		isDraggable = false; 
		isDragging = false;
		isDragOn = false;
		isDraggingObject = false;

		// Resets the Next* values and AreaCleared of GameCurrentData at battle start;
		// OnStageResultOK resets most of them again on the tutorial path.
		GameCurrentData.NextArea = 0;
		GameCurrentData.NextStage = 0;
		GameCurrentData.NextEvent = 0;
		GameCurrentData.NextEventAr = 0;
		GameCurrentData.NextArena = 0;
		GameCurrentData.AreaCleared = false;

		// The overview map is initialised now but stays hidden until InitGamePlay shows it when
		// PLAY begins.
		Omap.Init();
		Omap.gameObject.SetActive(false);
	}

	/// <summary>
	/// Builds everything the battle needs, in an order later steps rely on. The stage data comes
	/// first, then the background prefab, stage objects and grid, the managers and cards, and the
	/// towers and trees in LoadStage. Power managers, the UI layout and the siege weapons follow,
	/// and the state ends in INIT. Called once from Update while in LOAD.
	/// </summary>
	void LoadGame()
	{
		EnableDrag();

		// Multiplayer stages get a random background: area 1 to 5, variant 0 to 2, and for areas 4
		// and 5 a 50% chance of adding 10. For area 4, variant 2 and the extra 10, prefabid is 4 *
		// 100 + 2 + 10 = 412, and the area is recovered below as 412 / 100 = 4.
		if(GameCurrentData.battle == BATTLE_TYPE.MULTIP)
		{
			DataMaster.instance.multipData.stageDat = new userStageDataObjectStage();			
			int area = Random.Range(1, 6);
			int bgind = Random.Range(0, 3);
			int nite = 0;
			if(area == 5 || area == 4){
				if(Random.Range(0, 100) < 50){
					nite = 10;
				}
			}
			DataMaster.instance.multipData.stageDat.prefabid = area * GUI_ACTION_CHAR + bgind + nite;			
		}
		GameObject waveGO = null;
		// ParsePathData runs before anything reads the stage's paths.
		stageDat = GameCurrentData.GetCurrentStage();
		stageDat.ParsePathData();
		GameCurrentData.stage_bg_index = stageDat.prefabid;
		// Integer division by 100 drops the variant, leaving the area number that LoadStage uses
		// for tree prefabs and the baker index.
		GameCurrentData.stage_bg_area = GameCurrentData.stage_bg_index / GUI_ACTION_CHAR;

		// SetMultiPlayerGame and SetGuildWarGame rewrite stageDat fields such as the time limit,
		// rewards and enemies, so they must run before those fields are read below. Only other
		// battle types take starsHad from the stage data.
		if(GameCurrentData.battle == BATTLE_TYPE.MULTIP)
		{
			SetMultiPlayerGame();
			doRecording = true;
		}
		else if(GameCurrentData.battle == BATTLE_TYPE.WAR)
		{
			SetGuildWarGame();
			doRecording = true;
		}
		else{
			starsHad = stageDat.stars;
		}

		// The background prefab path uses the full index, so each area and variant pair needs its
		// own stagebg_ prefab.
		waveGO = Instantiate(Resources.Load("stage/stages/stagebg_"+GameCurrentData.stage_bg_index)) as GameObject;
	
		// Falls back to the battle track when the stage names no music.
		string bgm = "battle";
		if(stageDat != null && stageDat.bgm != null && stageDat.bgm.Length > 0) 
			bgm = stageDat.bgm;
		soundbgm.inst.StartBGM(bgm);
	
		CoinReward.SetText(stageDat.getcoin.ToString());
		LumberReward.SetText(stageDat.getlumber.ToString());
		
		// Ring rewards show only when the stage gives rings; otherwise the parent rows of both
		// ring labels are hidden.
		if(stageDat.getrings > 0){
			RingsReward.SetText("+"+stageDat.getrings.ToString());
			RingsRewardLose.SetText("-"+stageDat.loserings.ToString());
		}
		else{
			RingsReward.transform.parent.gameObject.SetActive(false);
			RingsRewardLose.transform.parent.gameObject.SetActive(false);
		}

		// hasTimeLimit is only set here, when the limit is positive; a limit of zero or less
		// leaves the field unchanged.
		GameTimeRemain = (float)stageDat.timelimit;
		timeDelayStart = 3f;
		if(GameTimeRemain > 0){
			hasTimeLimit= true;
			timeRed = false;
		}

		game_mode = (GAME_MODE)stageDat.gamemode;

		// InitStageObjects must run before LoadStage and the siege loaders, because it sets
		// stage_object and initialises the grid and the BuildingManager they use.
		InitStageObjects(waveGO);
		
		charMan.Init();
		skillMan.Init();
		unitManager = new UnitManager();
		unitManager.Init();
		
		cardHolder.Init();
		
		// cardHolder.Init runs first so the leader skill can be read from it.
		charMan.leaderSkill = cardHolder.GetLeaderSkill();

		TimeLimit.SetActive(false);

		LoadStage(waveGO);
		
		elap = 0;
		wave_elap = -50000f;
		
		// The player starts with 100 power that regenerates at
		// DataManager.inst.KuniPower.kuni_power_regen; the enemy manager gets the fixed values 100
		// and 80.
		pManager = new PlayerManager();
		float start_power = 100;
		pManager.Init(start_power, DataManager.inst.KuniPower.kuni_power_regen);

		eManager = new EnemyManager();
		eManager.Init(100f, 80f);
		
		if(AutoOff != null) AutoOff.SetActive(false);
		
		// Edge UI is pushed out by MarginAdd: right-side items further right, left-side items
		// further left. A path that is not found in the gui hierarchy is skipped.
		string[] moveright = new string[]{"GameMenu/powergauge","GameMenu/catapultOpen","GameMenu/slingerOpen","GameMenu/StarsFrame", "OverMap", "GameMenu/autoOn","GameMenu/autoOff"};
		string[] moveleft = new string[]{"Cancel","TimeLimit","GameMenu/Pause", "StatsFrame"};
		for(int i=0;i<moveright.Length;i++){
			if(gui.transform.Find(moveright[i]))
				gui.transform.Find(moveright[i]).localPosition += Vector3.right * MarginAdd;	
		}
		for(int i=0;i<moveleft.Length;i++){
			if(gui.transform.Find(moveleft[i]))
				gui.transform.Find(moveleft[i]).localPosition -= Vector3.right * MarginAdd;	
		}
		
		// Menus stay hidden through LOAD and INIT; the INIT branch of Update switches to the setup
		// menu.
		SetMenu(GAME_MENU.NONE);
		ShowCancel(false);		

		// Both loaders may move the auto buttons down, 40 units when there is no catapult and 130
		// when there is no slinger, so the shifts add up to 170 when neither weapon is present.
		LoadAttackCatapult();
		LoadAttackSlinger();
		
		timesContinue = 0;
		// DEFEND starts with three stars, which RemStar takes away; other modes start at zero and
		// earn stars through AddStar and ProcResult.
		if(game_mode == GAME_MODE.DEFEND) starsGot = 3;
		else starsGot = 0;
		
		// The auto-battle buttons are hidden in the two shooting modes.
		if(game_mode == GAME_MODE.GOLDSHOOT || game_mode == GAME_MODE.ORESHOOT)
		{	
			if(AutoOn != null){
				AutoOn.SetActive(false);
				AutoOff.SetActive(false);
			}	
		}
		
		UIHints.ShowHint(false, 0);
		RTSCam3.instance.InitPosition();

		game_state = GAME_STATE.INIT; 
	}
	
	/// <summary>
	/// Adapts a guild-war stage. If the war data names a reinforcement character, it is added as
	/// one more enemy at the fixed position (1400, 500), appearing after a random 5 to 14 seconds.
	/// Every enemy, the new one included, then takes the first grid size entry from its card data.
	/// </summary>
	void SetGuildWarGame()
	{
		stageDat.engunCharId = DataMaster.instance.warData.engunCharId;
		stageDat.engunLevel = DataMaster.instance.warData.engunLevel;
		
		if(stageDat.engunCharId > 0)
		{
			MPDefenseEngunUsed = stageDat.engunCharId;
			defenseCharDataObject mpdco = new defenseCharDataObject();
			mpdco.char_id = stageDat.engunCharId;
			mpdco.level = stageDat.engunLevel;
			mpdco.start_x = 1400;
			mpdco.start_y = 500;
			mpdco.mpath = null;
			mpdco.delay = 0;
			mpdco.speed = 50;
			mpdco.rotation = 0;
			
			userStageDataObjectEnemy ens = new userStageDataObjectEnemy();
			ens.SetMP(mpdco);
			ens.appear_time = Random.Range(5,15);			
			stageDat.enemy.Add(ens);
		}

		// GetCardDataByID must find every enemy id; each enemy takes the first gridx and gridy
		// values of its card.
		for(int i=0;i<stageDat.enemy.Count;i++)
		{
			charCardDataObject cdat = DataMaster.instance.charData.GetCardDataByID(stageDat.enemy[i].id);
			stageDat.enemy[i].grid_x = cdat.gridx[0];
			stageDat.enemy[i].grid_y = cdat.gridy[0];
		}
	}
	
	/// <summary>
	/// Rebuilds the stage data for a multiplayer battle from DataMaster.instance.multipData: a
	/// fixed 180-second limit, game mode 0, rewards and rings from the match, and one enemy per
	/// defender.
	/// </summary>
	void SetMultiPlayerGame()
	{
		//stage multi player
		stageDat.timelimit = 180;
		stageDat.gamemode = 0;
		stageDat.getcoin = DataMaster.instance.multipData.getcoin;
		stageDat.getlumber = DataMaster.instance.multipData.getlumber;	
		stageDat.getexp = DataMaster.instance.multipData.getexp;	
		stageDat.getcrystal = DataMaster.instance.multipData.getcrystal;
			
		stageDat.engunCharId = DataMaster.instance.multipData.engunCharId;
		stageDat.engunLevel = DataMaster.instance.multipData.engunLevel;
			
		stageDat.getrings = DataMaster.instance.multipData.getrings;
		stageDat.loserings = DataMaster.instance.multipData.loserings;
				
		//Setup enemy
		stageDat.enemy = new List<userStageDataObjectEnemy>();
		List<defenseCharDataObject> defs = DataMaster.instance.multipData.defense.defenders;
		for(int i=0;i<defs.Count;i++){
			userStageDataObjectEnemy ens = new userStageDataObjectEnemy();
			ens.SetMP(defs[i]);
			stageDat.enemy.Add(ens);			
		}

		// An optional reinforcement is placed 100 units left of the tower whose tower_id is 4.
		// When several such towers exist the last one in the list wins, and when none exists it
		// stays at (1400, 500).
		if(stageDat.engunCharId > 0)
		{
			MPDefenseEngunUsed = stageDat.engunCharId;
			defenseCharDataObject mpdco = new defenseCharDataObject();
			mpdco.char_id = stageDat.engunCharId;
			mpdco.level = stageDat.engunLevel;
			mpdco.start_x = 1400;
			mpdco.start_y = 500;
			mpdco.mpath = null;
			mpdco.delay = 0;
			mpdco.speed = 50;
			mpdco.rotation = 0;
			
			//determine spawn location		
			List<defenseTowerDataObject> dfs = DataMaster.instance.multipData.defense.towers;		
			for(int i = 0; i < dfs.Count; i++)
			{
				if(dfs[i].tower_id == 4){
					mpdco.start_x = dfs[i].start_x - 100;
					mpdco.start_y = dfs[i].start_y;
				}
			}

			
			userStageDataObjectEnemy ens = new userStageDataObjectEnemy();
			ens.SetMP(mpdco);
			// Random.Range with ints excludes the upper bound, so the reinforcement appears after
			// 5 to 14 seconds.
			ens.appear_time = Random.Range(5,15);
			stageDat.enemy.Add(ens);			
		}

	}

	/// <summary>
	/// Takes the StageObject from the background prefab, builds the grid from its Terrain child and
	/// initialises the BuildingManager with this scene.
	/// </summary>
	void InitStageObjects(GameObject stageGO)
	{
		stage_object = stageGO.GetComponent<StageObject>();
		grid.Init(stageGO.transform.Find("Terrain").gameObject);
		buildMan.Init(this);
	}
	
	/// <summary>
	/// Sets up the catapult for the player or the enemy, depending on game_mode. The player's
	/// catapult comes from the build with build_id 44 in the user's build list and is used in BASE
	/// and GOLDSHOOT when that build has a level above zero. In DEFEND the enemy gets one at
	/// stageDat.enemycplvl near the grid's right edge. In every other case the buttons are hidden.
	/// </summary>
	void LoadAttackCatapult()
	{
		bool buttHide = false;
		
		userBuildData catataData = null;
		List<userBuildData> builds = DataMaster.instance.userData.kuniData.buildList;
		for(int i= 0;i<builds.Count;i++){
			if(builds[i].build_id == 44){
				catataData = builds[i];
				break;
			}
		}
		
		// The BASE test hides the buttons only when there is no catapult build; BASE with a build
		// falls through to the next branch.
		if(game_mode == GAME_MODE.ANNIHILATE || game_mode == GAME_MODE.ORESHOOT || ((catataData == null && game_mode == GAME_MODE.BASE) || game_mode == GAME_MODE.ASSASINATE)){
			catapultOpen.gameObject.SetActive(false);
			catapultFire.gameObject.SetActive(false);
			buttHide = true;
		}
		else if(game_mode == GAME_MODE.BASE || game_mode == GAME_MODE.GOLDSHOOT){
			if(catataData != null && catataData.level > 0){
				GameObject go = new GameObject("tower_9");
				go.transform.parent = stage_root.transform;
				go.transform.position = new Vector3(200,0,550);
					
				// The result is cast to SiegeCatapult, so building type 9 must create that
				// component.
				catapult = (SiegeCatapult)BuildingManager.instance.AddBuilding(CHAR_SIDE.ATTACKER, go, "tower_9", 9, catataData.level);
				GameObject catArm = Instantiate(Resources.Load("prefabs/buildings/catapult/catapult_"+catataData.level)) as GameObject;
				catapult.SetArm(catArm);
				catapult.SetUI(catapultFire);
				catapult.SetEnabled(false);
				// In GOLDSHOOT the catapult is the only weapon, so SetParam gets 1f and 10 instead
				// of 0f and 3, and the power gauge is moved 99999 units right, off screen.
				if(game_mode == GAME_MODE.GOLDSHOOT){
					catapult.SetParam(catataData, 1f, 10);			
					gui.transform.Find("GameMenu/powergauge").transform.localPosition += Vector3.right * 99999f;
				}
				else{
					catapult.SetParam(catataData, 0f, 3);
				}
				
				// The fire UI is initialised but kept hidden; InitGamePlay enables the catapult
				// when play starts.
				catapultFire.Init();
				catapultFire.gameObject.SetActive(false);
			}
			else{
				catapultOpen.gameObject.SetActive(false);
				catapultFire.gameObject.SetActive(false);
				buttHide = true;
			}
		}
		else if(game_mode == GAME_MODE.DEFEND){
			catapultOpen.gameObject.SetActive(false);
			catapultFire.gameObject.SetActive(false);
			buttHide = true;
			
			int h = stageDat.enemycplvl;
			GameObject go = new GameObject("tower_9");
			go.transform.parent = stage_root.transform;
			// The enemy catapult's level both selects its prefab and is passed to SetEnemyParam.
			go.transform.position = new Vector3(GridManager.instance.gridW - 200 ,0,450);
					
			catapult = (SiegeCatapult)BuildingManager.instance.AddBuilding(CHAR_SIDE.ENEMY, go, "tower_9", 9, h);
			GameObject catArm = Instantiate(Resources.Load("prefabs/buildings/catapult/catapult_"+h)) as GameObject;
			catapult.SetArm(catArm);
			catapult.SetEnemyParam(h);		
		}
		
		//if no catapult move the auto buttons lower
		if(buttHide){
			AutoOn.transform.position += Vector3.down * 40f;
			AutoOff.transform.position += Vector3.down * 40f;	
		}
	}

	/// <summary>
	/// Follows the pattern of LoadAttackCatapult for the slinger, build_id 55. The player gets a
	/// slinger in BASE and ORESHOOT; the enemy gets one in DEFEND only when stageDat.enemyslinglvl
	/// is above zero; otherwise the buttons are hidden.
	/// </summary>
	public void LoadAttackSlinger()
	{
		bool buttHide = false;
		userBuildData catataData = null;
		List<userBuildData> builds = DataMaster.instance.userData.kuniData.buildList;
		for(int i= 0;i<builds.Count;i++){
			if(builds[i].build_id == 55){
				catataData = builds[i];
				break;
			}
		}
		
		// && binds tighter than ||, so the first clause tests stage index 1 of area 0, where the
		// slinger is hidden whatever the mode.
		if(GameCurrentData.StageIndex == 1 && GameCurrentData.AreaIndex == 0 ||
		   game_mode == GAME_MODE.ANNIHILATE || game_mode == GAME_MODE.GOLDSHOOT || ((catataData == null && game_mode == GAME_MODE.BASE) || game_mode == GAME_MODE.ASSASINATE)){
			slingerOpen.gameObject.SetActive(false);
			slingerFire.gameObject.SetActive(false);
			buttHide = true;
		}
		else if(game_mode == GAME_MODE.BASE || game_mode == GAME_MODE.ORESHOOT){
			if(catataData != null && catataData.level > 0){
				GameObject go = new GameObject("tower_13");
				go.transform.parent = stage_root.transform;
				go.transform.position = new Vector3(200,0,400);
				slinger = (SiegeSlinger)BuildingManager.instance.AddBuilding(CHAR_SIDE.ATTACKER, go, "tower_13", 13, catataData.level);
				GameObject arm = Instantiate(Resources.Load("prefabs/buildings/slinger/slinger_"+catataData.level)) as GameObject;
				slinger.SetArm(arm);
				slinger.SetUI(slingerFire);
				slinger.SetEnabled(false);
				// In ORESHOOT the slinger is the only weapon, so it gets the 1f and 10 parameters,
				// the power gauge moves off screen and the open button drops 120 units.
				if(game_mode == GAME_MODE.ORESHOOT){
					slinger.SetParam(catataData,1f,10);
					
					gui.transform.Find("GameMenu/powergauge").transform.localPosition += Vector3.right * 99999f;
					slingerOpen.transform.position += Vector3.down * 120f;	
				}
				else{
					slinger.SetParam(catataData, 0f, 3);
				}
				
				slingerFire.Init();
				slingerFire.gameObject.SetActive(false);
			}
			else{
				slingerOpen.gameObject.SetActive(false);
				slingerFire.gameObject.SetActive(false);
				buttHide = true;
			}
		}
		else if(game_mode == GAME_MODE.DEFEND){
			slingerOpen.gameObject.SetActive(false);
			slingerFire.gameObject.SetActive(false);
			buttHide = true;

			int h = stageDat.enemyslinglvl;
			// A slinger level of zero gives the enemy no slinger, though the auto buttons still
			// shift.
			if(h > 0){
				GameObject go = new GameObject("tower_13");
				go.transform.parent = stage_root.transform;
				go.transform.position = new Vector3(GridManager.instance.gridW - 200 ,0,650);
						
				catapult = (SiegeSlinger)BuildingManager.instance.AddBuilding(CHAR_SIDE.ENEMY, go, "tower_13", 13, h);
				GameObject catArm = Instantiate(Resources.Load("prefabs/buildings/slinger/slinger_"+h)) as GameObject;
				catapult.SetArm(catArm);
				catapult.SetEnemyParam(h);
			}		
		}

		//if no slinger move the auto buttons lower
		if(buttHide){
			AutoOn.transform.position += Vector3.down * 130f;
			AutoOff.transform.position += Vector3.down * 130f;	
		}
	}

	public void ShowCancel(bool show)
	{
		Cancel.SetActive(show);
	}

	public void ShowActionButtons(bool shld, bool isShld)
	{
			
	}

	/// <summary>
	/// Decides whether the action buttons show for the selected unit. They show, with its
	/// isModAttack flag, when it has a unit or map-object target or is idle or moving. They are
	/// hidden when nothing is selected or the unit is in any other status.
	/// </summary>
	public void UpdateActionMenu()
	{	
		if(selectedUnit == null)
			ShowActionButtons(false, false);
		else{
			if(selectedUnit.targets.Count > 0 || selectedUnit.mapObjectTarget != null)
				ShowActionButtons(true, selectedUnit.isModAttack);
			else if(selectedUnit.status == UNIT_STATUS.IDLE || selectedUnit.status == UNIT_STATUS.MOVING)
				ShowActionButtons(true, selectedUnit.isModAttack);
			else
				ShowActionButtons(false, false);
		}
	}

	/// <summary>
	/// Adds skill power to the selected unit's card; when AddSkillPower returns true,
	/// OnSelectedUnitSkillCharged fires. Does nothing when no unit is selected.
	/// </summary>
	public void OnPlayerSkillRaised()
	{
		if(selectedUnit != null)
		{
			if(selectedUnit.uiCard.AddSkillPower(0, CHAR_SIDE.ATTACKER))
			{
				if(OnSelectedUnitSkillCharged != null) 
					OnSelectedUnitSkillCharged();
			}
		}
	}

	/// <summary>
	/// Button handlers whose string argument is unused. GoPathSet moves to PATH and ConfirmAndPlay
	/// to START only when cardHolder.isAllDeployed is true; otherwise each shows a 3-second
	/// message.
	/// </summary>
	public void GoPosSet(string s)
	{		
		SetGameState("SET");
	}

	public void GoPathSet(string s)
	{
		if(cardHolder.isAllDeployed())
			SetGameState("PATHSET");
		else
			SetScreenMessage("すべてのTROOPをFieldに置いてください", 3f);
	}

	public void ConfirmAndPlay(string s)
	{
		if(cardHolder.isAllDeployed())
			SetGameState("BATTLESTART");
		else
			SetScreenMessage("すべてのパスをセットしてください", 3f);
	}

	/// <summary>
	/// Maps a state name from the UI or code to a state change plus its side work. SET resets troop
	/// placement, PATHSET ends placement, BATTLESTART ends setup and starts the battle intro, and
	/// PLAY runs InitGamePlay before entering PLAY. Unknown names and NONE change nothing.
	/// </summary>
	public void SetGameState(string sta)
	{
		switch(sta){
		case "INIT":		game_state = GAME_STATE.INIT;		break;
		case "SET":
			game_state = GAME_STATE.SET;
			ResetPlaceTroops();		
		break;
		case "BATTLESTART": 
			game_state = GAME_STATE.START;
			EndSetTroops();
		break;
		case "PATHSET": 	
			game_state = GAME_STATE.PATH;
			EndPlaceTroops();
		break;
		case "PLAY":		
			// InitGamePlay runs before the state change so units, the clock and siege weapons are
			// ready when Update first processes PLAY.
			InitGamePlay();

			game_state = GAME_STATE.PLAY;
		break; 
		case "RESULT":		game_state = GAME_STATE.RESULT;		break;
		case "END": 		game_state = GAME_STATE.END;		break;
		case "NONE":		break;
		}
	}
	
	/// <summary>
	/// LOAD has no case, so the menus stay as they are while loading.
	/// </summary>
	void SetMenu(GAME_STATE st)
	{
		switch(st) {
			case GAME_STATE.PATH: 	SetMenu(GAME_MENU.PATH); 		break;
			case GAME_STATE.START: 	SetMenu(GAME_MENU.NONE); 		break;
			case GAME_STATE.SET: 	SetMenu(GAME_MENU.SETUP);		break;
			case GAME_STATE.PLAY: 	SetMenu(GAME_MENU.GAME); 		break;
			case GAME_STATE.RESULT: SetMenu(GAME_MENU.RESULT); 		break;
			case GAME_STATE.INIT:
			case GAME_STATE.END: 	SetMenu(GAME_MENU.NONE); 		break;
		}
	}
	
	/// <summary>
	/// Panels are hidden by moving them far to the right instead of deactivating them; only
	/// SetHolder and the card holder are toggled with SetActive. SetHolder ends up active only for
	/// GAME, and gmenu records the last menu chosen.
	/// </summary>
	public void SetMenu(GAME_MENU gm)
	{
		bool GMenu = false;
		bool SMenu = false;
		bool PMenu = false;
		bool RMenu = false;
		
		gmenu = gm;
		switch(gm) {
			case GAME_MENU.NONE:	
				cardHolder.gameObject.SetActive(false);
			break;
			
			case GAME_MENU.GAME:
				cardHolder.gameObject.SetActive(true);
				GMenu = true; 	
			break;

			case GAME_MENU.PATH:
				cardHolder.gameObject.SetActive(false);
				PMenu = true; 	
			break;
			
			case GAME_MENU.SETUP: 
				cardHolder.gameObject.SetActive(false);
				SMenu = true; 	
			break;
			
			case GAME_MENU.RESULT: 
				cardHolder.gameObject.SetActive(false);
				RMenu = true; 	
			break;
		}
		
		if(SMenu){
			SetupMenu.transform.localPosition = Vector3.zero;
		}
		else{
			SetupMenu.transform.localPosition = Vector3.right * 9999999f;
		}
		if(PMenu){
			PathMenu.transform.localPosition = Vector3.zero;		
			SetHolder.SetActive(false);
		}
		else{
			PathMenu.transform.localPosition = Vector3.right * 999999f;
			SetHolder.SetActive(false);
		}
		if(GMenu){
			GameMenu.transform.localPosition = Vector3.zero;
			SetHolder.SetActive(true);
		}
		else{
			GameMenu.transform.localPosition = Vector3.right * 9999999f;
		}
		if(RMenu){
			GameMenu.transform.localPosition = Vector3.right * 9999999f;
			SetHolder.SetActive(false);
		}
	}

	/// <summary>
	/// Tears the battle down. Baked meshes, managers and the grid are destroyed, unused assets are
	/// unloaded and a garbage collection is forced. Then every remaining Texture2D, GameObject and
	/// Material found is destroyed immediately. home is cleared so the static field no longer
	/// refers to this instance.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		if(isDraggable) DisableDrag();

		// TSBaker and SHDBaker are only touched when ABaker is assigned.
		if (ABaker != null) {
			//destroy combined meshes
			ABaker.DestroyMesh();
			for(int i=0;i<TSBaker.Length;i++)
				TSBaker[i].DestroyMesh();
			SHDBaker.DestroyMesh();
		}

		home = null;

		// destroy play objects and managers
		pManager.Destroy();
		eManager.Destroy();
		
		unitManager.Destroy();
		charMan.Destroy();
		skillMan.Destroy();

		GamePreloaded.instance.Destroy();
		grid.Destroy();
		buildMan.Destroy();
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		//check any assets left
		Texture2D[] texs = FindObjectsOfType<Texture2D>();
		foreach( Texture2D t in texs ) {
			Object.DestroyImmediate( t ); 
		}
		GameObject[] gmos = FindObjectsOfType<GameObject>();
		foreach( GameObject t in gmos ) {
			Object.DestroyImmediate( t ); 
		}

		Material[] mats = FindObjectsOfType<Material>();
		foreach( Material t in mats ) {
			Object.DestroyImmediate( t ); 
		}
	}

	public override void EnableDrag()
	{
		base.EnableDrag();
		isDraggable = true;
	}

	/// <summary>
	/// Pinch zoom is ignored before SET; otherwise it is passed on to the camera.
	/// </summary>
	protected override void OnPinch(PinchInfo PI)
	{
		if(gm_state < GAME_STATE.SET)
			return;
		base.OnPinch(PI);
		if(RTSCam3.instance!=null)
			RTSCam3.instance.OnPinching(PI);
	}

	/// <summary>
	/// Acts only while a unit is selected and there is no drag, second finger or pinch. Charge
	/// states below 2 turn the unit toward the touched ground point, and later states finish the
	/// turn. When the ray misses the grid, the unit turns toward the origin.
	/// </summary>
	protected override void ChargingGUI(ChargedInfo cInfo, int state, float time, float dragdist)
	{
		base.ChargingGUI(cInfo, state, time, dragdist);
		if(isGamePaused) return;
		
		if(selectedUnit != null && !isDragging && !is2Touch && !isPinching)
		{
			if(state < 2){
				Ray ray_ = Camera.main.ScreenPointToRay(cInfo.pos);
				RaycastHit hit;
				bool on_mesh = false;
				Vector3 hitpos = Vector3.zero;
				if(Physics.Raycast(ray_, out hit, Mathf.Infinity, MASK_GRID)){
					hitpos = hit.point;
					on_mesh = true;
				}
				selectedUnit.RotateToPoint(hitpos, false);
			}
			else{
				selectedUnit.FinishRotate();
			}
		}
	}

	/// <summary>
	/// Touch moves are ignored before SET and during two-finger gestures. In PLAY and PATH they
	/// extend the dragged unit's path to the grid point under the finger, and select its card if it
	/// is not the selected unit. A skill being dropped also follows the finger. Always returns
	/// false.
	/// </summary>
	protected override bool TouchMoveGUI(int index, Vector2 pos)
	{
		if(gm_state < GAME_STATE.SET)
			return false;

		if(is2Touch || isPinching) return false;

		bool res = base.TouchMoveGUI(index, pos);

		if(isGamePaused) return false;

		if(touch3dobj != null)
			touch3dobj.OnTouchMove(index, pos);

		if(gm_state == GAME_STATE.PLAY || gm_state == GAME_STATE.PATH)
		{
			//	dragging units on fight
			if(draggingUnit != null)
			{
				Ray ray_ = Camera.main.ScreenPointToRay(pos);
				RaycastHit hit;
				if(Physics.Raycast(ray_, out hit, Mathf.Infinity, MASK_GRID)){
					draggingUnit.DragPathSet(hit.point);
				}
				if(draggingUnit != selectedUnit) cardHolder.SelectCardByUnit(draggingUnit);
			}
		}

		if(skillUnitOn != null){
			skillUnitOn.flag.skilldrag.OnTouchMove(0, pos);
		}
		return false;
	}

	/// <summary>
	/// Calls ToggleCells with setOn on the grid cells of every tree building on both sides. Touch
	/// down passes true while a 3D control is held during SET, and touch up passes false.
	/// </summary>
	public void OpenGridTrees(bool setOn)
	{
		List<MapBuilding> alltrees = BuildingManager.instance.GetAllTargets(CHAR_SIDE.ENEMY);
		for(int i=0;i<alltrees.Count;i++){
			MapBuilding a = alltrees[i];
			if(a.type == BUILDING_TYPE.TREE){
				GridManager.instance.ToggleCells(a.grids, setOn);
			}
		}
		
		List<MapBuilding> alltrees2 = BuildingManager.instance.GetAllTargets(CHAR_SIDE.ATTACKER);
		for(int i=0;i<alltrees2.Count;i++){
			MapBuilding a = alltrees2[i];
			if(a.type == BUILDING_TYPE.TREE){
				GridManager.instance.ToggleCells(a.grids, setOn);
			}
		}
	}

	/// <summary>
	/// Ends a touch. Two-finger or pinch gestures only abandon any drag. In PLAY and PATH, a tap on
	/// the dragged unit clears its path, and a drag ends at the ground point with an optional unit
	/// or building target. A plain single tap on a unit either opens its skill UI, when it is
	/// already selected, or selects its card.
	/// </summary>
	protected override bool TouchUpGUI(int index, Vector2 pos, TapType ty)
	{
		if(gm_state < GAME_STATE.SET)
			return false;
	
		bool res = base.TouchUpGUI(index, pos, ty);
		// The two-touch flag is read before it is cleared so the check below still sees it.
		bool i2_1 = is2Touch;
		is2Touch = false;
		touchIndex = -1;
		isDragOn = false;
		
		EnemyManager.enemy.Highlight(false);
		buildMan.HighlightEnemy(CHAR_SIDE.ATTACKER, false);
		
		//タッチドラッグ中に2本目の指を離したときはpinch判定とする
		if(isPinching || i2_1){
			draggingUnit = null;
			dragIndex = -1;			
			touch3dobj = null;
			
			return res;
		}
		
		if(touch3dobj){
			touch3dobj.OnTouchUp(index, pos);
			touch3dobj = null;
			if(gm_state == GAME_STATE.SET)
				OpenGridTrees(false);
		}	
	
		if(gm_state == GAME_STATE.PLAY || gm_state == GAME_STATE.PATH)
		{
			//	dragging units on fight
			if(draggingUnit != null)
			{
				if(ty == TapType.SINGLE)
				{
					if(draggingUnit == selectedUnit)
						draggingUnit.DragPathClear();
					draggingUnit = null;
					dragIndex = -1;
				}
				else {			
					
					Ray ray_ = Camera.main.ScreenPointToRay(pos);
					RaycastHit hit;
					
					Vector3 hitpos = Vector3.zero;
					UnitObject attackTarget = null;
					MapBuilding buildingAttack = null;
					if(Physics.Raycast(ray_, out hit, Mathf.Infinity, MASK_GRID)){
					
						float low_useCam = GameCurrentData.CAM_MODE_1_LOW;
						float high_useCam = GameCurrentData.CAM_MODE_1_HIGH;
						if(RTSCam3.instance.camSetMode == 0){
							low_useCam = GameCurrentData.CAM_MODE_0_LOW;
							high_useCam = GameCurrentData.CAM_MODE_0_HIGH;
						}
						
						hitpos = hit.point;
						hitpos.y = 0f;
						// The pick radius grows with camera height. per is the clamped fraction
						// (cam_height - low) / high for the current camera mode, and
						// TweenFunc.linear(100, 280, per) is halved. For example, with cam_height
						// 1500, low 500 and high 2000, per is 0.5.
						float per = Mathf.Clamp((RTSCam3.instance.cam_height - low_useCam) / high_useCam, 0f, 1f);
						float playerRadius = TweenFunc.linear(100f, 280f, per) / 2f;
						
						// Offense units look for targets among GetTargetUnits(ATTACKER); other
						// attack types use GetTargetUnits(ENEMY).
						CHAR_SIDE side_ = CHAR_SIDE.ATTACKER;
						if(draggingUnit.attackType != ATTACK_TYPE.OFFENSE){
							side_ = CHAR_SIDE.ENEMY;
						}
						
						//用途切替によってユニットorタワーに攻撃する
						List<UnitObject> units = unitManager.GetTargetUnits(side_);
						float dist, nearestFar = float.MaxValue;
						foreach(UnitObject u in units){
							// Dead, hiding and en-route units cannot be targeted; the nearest
							// remaining unit inside the radius wins.
							if(u.isAllDead || u.status == UNIT_STATUS.DEAD || u.status == UNIT_STATUS.HIDING || u.enRouteTime > 0) continue;
							dist = Vector3.Distance(u.centerObj.transform.position, hitpos);
							if(dist <= playerRadius && dist < nearestFar) {
								nearestFar = dist;
								attackTarget = u;
							}
						}
						
						// Offense units that found no unit try buildings instead, measured from
						// the raw hit point. Trees are skipped, a home base counts within 200
						// units and other buildings within 100, so a home base 150 away is taken
						// while a turret 150 away is not.
						if(draggingUnit.attackType == ATTACK_TYPE.OFFENSE && attackTarget == null){
							nearestFar = float.MaxValue;
							List<MapBuilding> allBuildingTargets = BuildingManager.instance.GetAllTargets(CHAR_SIDE.ATTACKER);
							for(int i = 0; i < allBuildingTargets.Count; i++){
								
								//no tree attack
								if(allBuildingTargets[i].type == BUILDING_TYPE.TREE)
									continue;
								
								dist = Vector3.Distance(allBuildingTargets[i].center, hit.point);
								if(allBuildingTargets[i].type == BUILDING_TYPE.HOMEBASE)
								{
									if(dist < 200.0f && dist < nearestFar)
									{
										nearestFar = dist;
										buildingAttack = allBuildingTargets[i];
									}
								}
								else if(dist < 100.0f && dist < nearestFar)
								{
									nearestFar = dist;
									buildingAttack = allBuildingTargets[i];
								}
							}
						}
					}
					
					
					// When the ray missed, hitpos stays at the origin and no target is set.
					csound.SeReq(draggingUnit.voice);
					draggingUnit.DragPathEnd(hitpos, attackTarget, buildingAttack);
					draggingUnit = null;
					dragIndex = -1;

					return res;
				}
			}
		}
		
		// The code below handles only a single tap in PLAY or PATH that the base class did not
		// consume.
		if(isGamePaused) return false;

		if(res) return res;
		if(ty != TapType.SINGLE) return res;

		if(gm_state != GAME_STATE.PLAY  && gm_state != GAME_STATE.PATH)
			return res;
		
		Ray ray = Camera.main.ScreenPointToRay(pos);
		RaycastHit hit2;
		bool on_mesh = false;
		Vector3 hitpos2 = Vector3.zero;
		if(Physics.Raycast(ray, out hit2, Mathf.Infinity, MASK_GRID)){
			hitpos2 = hit2.point;
			on_mesh = true;
		}
		
		if(on_mesh)
		{
			bool isItRTurnGesture = false;
			
			if(isItRTurnGesture == false){
				float low_useCam = GameCurrentData.CAM_MODE_1_LOW;
				float high_useCam = GameCurrentData.CAM_MODE_1_HIGH;
				if(RTSCam3.instance.camSetMode == 0){
					low_useCam = GameCurrentData.CAM_MODE_0_LOW;
					high_useCam = GameCurrentData.CAM_MODE_0_HIGH;
				}
				
				float per = Mathf.Clamp((RTSCam3.instance.cam_height - low_useCam) / high_useCam, 0f, 1f);
				float playerRadius = TweenFunc.linear(100f, 280f, per) / 2f;
				
				bool isTappedEnemy = false;

				//hit spot is within dist of unit
				if(!isTappedEnemy)
				{	
					// The nearest living unit within the radius is chosen. Tapping the unit
					// already selected opens its skill UI, and any other unit has its card
					// selected; returning true consumes the tap.
					List<UnitObject> units = unitManager.GetTargetUnits(CHAR_SIDE.ENEMY);
					
					float dist, nearestFar = float.MaxValue;
					UnitObject nfu = null;
					foreach(UnitObject u in units){
						if(u.isAllDead) continue;
						dist = Vector3.Distance(u.centerObj.transform.position, hitpos2);
						if(dist <= playerRadius && dist < nearestFar) {
							nearestFar = dist;
							nfu = u;
						}
					}
				
					if(nfu != null)
					{
						if(nfu == selectedUnit)
						{
							OpenSkillUI(nfu);
						}
						else{
							cardHolder.SelectCardByUnit(nfu);
						}

						isTappedEnemy = true;
					}
				}

				if (isTappedEnemy == true) return true;
			}
		}
		is2Touch = false;
		return false;
	}
	
	/// <summary>
	/// Starts a touch. Touches the base class consumes are marked isDragOn and returned at once. A
	/// finger other than the first marks a two-touch gesture. A ray on MASK_GUI3D may start a 3D
	/// control, and in PLAY or PATH a ray on the grid may start dragging a unit near the touch.
	/// </summary>
	protected override bool TouchDownGUI(Ray guiray, int index, Vector2 pos)
	{
		if(gm_state < GAME_STATE.SET)
			return false;

		//イベントを消費したら区別する
		if(base.TouchDownGUI(guiray, index, pos)){
			isDragOn = true;
			return true;
		}
		if(isGamePaused) return false;
		
		//touch ID 管理、同じタッチをグリグリする対策
		if(touchIndex == -1) touchIndex = index;
		else if(touchIndex != index){
			is2Touch = true;
			return true;
		}
		
		//消化するけど、となりのタッチを認めるためにいれている。
		isDragOn = false;			
		
		//3d obj

		Ray ray = Camera.main.ScreenPointToRay(pos);
		RaycastHit hit;
		touch3dobj = null;
		if(Physics.Raycast(ray, out hit, Mathf.Infinity, MASK_GUI3D))
		{
			touch3dobj = hit.collider.gameObject.GetComponent<UI3DTouchable>();
			if(touch3dobj != null){
				touch3dobj.OnTouchDown(index, hit.point);
				
				isDragOn = true;	
				
				//デプロイの時は木を隠す
				if(gm_state == GAME_STATE.SET){
					OpenGridTrees(true);
				}	
			}
		}
		
		if(gm_state != GAME_STATE.PLAY && gm_state != GAME_STATE.PATH)
			return false;
		
		if(gm_state == GAME_STATE.PLAY || gm_state == GAME_STATE.PATH)
		{
			//	dragging units on fight
			//check if dragging unit was moved
			if(draggingUnit != null && index != dragIndex){ //released unnaturaly
				draggingUnit = null;
				dragIndex = -1;
			}else if(!isDragOn){
	
				float low_useCam = GameCurrentData.CAM_MODE_1_LOW;
				float high_useCam = GameCurrentData.CAM_MODE_1_HIGH;
				if(RTSCam3.instance.camSetMode == 0){
					low_useCam = GameCurrentData.CAM_MODE_0_LOW;
					high_useCam = GameCurrentData.CAM_MODE_0_HIGH;
				}
				
				float per = Mathf.Clamp((RTSCam3.instance.cam_height - low_useCam) / high_useCam, 0f, 1f);
				float playerRadius = TweenFunc.linear(100f, 280f, per) / 2f;
				
				Vector3 hitpos = Vector3.zero;
				bool on_mesh = false;
				if(Physics.Raycast(ray, out hit, Mathf.Infinity, MASK_GRID))
				{
					UnitObject un = null;
					
					hitpos = hit.point;
					
					// The selected unit is preferred when it lies within the radius, so it can be
					// dragged even when other units are nearer.
					if(selectedUnit != null && !selectedUnit.isAllDead && 
						Vector3.Distance(selectedUnit.centerObj.transform.position, hitpos) <= playerRadius){
						un = selectedUnit;
					}

					//hit spot is within dist of enemy
					if(un == null)
					{
						List<UnitObject> units = unitManager.GetTargetUnits(CHAR_SIDE.ENEMY);						
						float dist, nearestFar = float.MaxValue;

						foreach(UnitObject u in units){
							if(u.isAllDead) continue;
							dist = Vector3.Distance(u.centerObj.transform.position, hitpos);
							if(dist <= playerRadius && dist < nearestFar) {
								nearestFar = dist;
								un = u;
							}
						}
					}

					if(un != null){
						isDragOn = true;
						draggingUnit = un;
						
						draggingUnit.DragPathStart(hitpos);
						
						dragIndex = index;

						// Offense units highlight enemy units and buildings while dragged;
						// TouchUpGUI turns the highlights off.
						if(draggingUnit.attackType == ATTACK_TYPE.OFFENSE){
							EnemyManager.enemy.Highlight(true);
							buildMan.HighlightEnemy(CHAR_SIDE.ATTACKER, true);
						}
					}
				}
			}
		}

		return false;
	}

	
	/// <summary>
	/// Called when a moved map object's tween ends. It snaps the object onto the grid, deselects it
	/// and clears _mSelectedObj, which must be set at that point.
	/// </summary>
	public void OnMapObjectTweenComplete()
	{
		GridManager.instance.SnapToGrid(_mSelectedObj);
		_mSelectedObj.OnDeselected();
		_mSelectedObj = null;
	}
	
	/// <summary>
	/// After SET, camera height changes rescale units, buildings and the overview map; during SET,
	/// units use their set-mode scaling instead. Earlier states run only the base handler.
	/// </summary>
	public override void OnScaleChanged(float camht)
	{
		base.OnScaleChanged(camht);
		if(gm_state > GAME_STATE.SET){
			
			if(unitManager != null){unitManager.OnScaleChanged(camht, false);}
			if(buildMan != null){buildMan.UpdateCamHt(camht);}
			if(Omap != null)
				Omap.SetScale(camht);
		}
		else if(game_state == GAME_STATE.SET){
			
			if(unitManager != null){unitManager.OnScaleChangedSet(camht);}
			if(buildMan != null){buildMan.UpdateCamHt(camht);}	
		}	
	}

	/// <summary>
	/// Runs a named GUI command unless lockGUIAction is set. Returns true for camreset, pause and
	/// shield; the catapult, slinger and auto commands act but return false, as do unknown names.
	/// </summary>
	public bool GUIAction(string property)
	{
		if(lockGUIAction) return false;
		
		switch(property){
		case "camreset":
			RTSCam3.instance.ResetCam();
		return true;
		
		case "pause":
			// Pause works only during PLAY and when not already paused. It saves Time.timeScale,
			// freezes time and disables the camera.
			if(!isGamePaused && game_state == GAME_STATE.PLAY){
				isGamePaused = true;
				
				lastTimeScale = Time.timeScale;
				Time.timeScale = 0f;
				RTSCam3.instance.enabled = false;
				
				System.Action<int> dcc = delegate (int d)
				{
					Time.timeScale = lastTimeScale;
					isGamePaused = false;
					
					// Choice 2 quits: QUIT becomes the result and ProcStage moves to RESULT after
					// 1 second. Any other choice resumes and refreshes the units for the current
					// camera height.
					if(d == 2){
						//force quit
						result = GAME_RESULT.QUIT;
						timeToResult = 1f;
						resultDelay = 1f;
					}
					else{
						RTSCam3.instance.enabled = true;
						
						unitManager.UpdateDisplay();
						unitManager.OnScaleChanged(RTSCam3.instance.cam_height, true);
					}
				};
				OpenDialog("DLGGamePause", dcc, null);			
			}
			return true;

		case "catapultclose":
			if(catapult != null) catapult.Select(false);
			break;
		
		case "catapultopen":
			csound.SeReq(20);
			if(catapult != null){catapult.Select(true); if(OnOpenCatapult != null) OnOpenCatapult();}			
			break;
		
		case "slingerclose":
			if(slinger != null) slinger.Select(false);
		break;
		
		case "slingeropen":
			csound.SeReq(20);
			if(slinger != null){slinger.Select(true);}			
		break;
		
		case "autoOn":
		SetAutoAttack(true);			
			break;
		
		case "autoOff":
		SetAutoAttack(false);
			break;
		
		case "shield":
			if(selectedUnit != null && !selectedUnit.isAllDead){
				selectedUnit.ToggleModAttack(true);
				UpdateActionMenu();
			}
		return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Swaps the two auto buttons when they exist, passes the flag to the unit manager and
	/// GameCurrentData, and fires OnZenGunTogeki.
	/// </summary>
	void SetAutoAttack(bool on)
	{
		if(AutoOff != null){
			AutoOn.SetActive(!on);
			AutoOff.SetActive(on);
		}
		
		unitManager.SetAutoAttack(on);
		GameCurrentData.autoBattle = on;
		
		if(OnZenGunTogeki != null) OnZenGunTogeki();
	}
	
	/// <summary>
	/// Runs when BATTLESTART is chosen. It focuses the camera on the front player unit, hides the
	/// clouds and the set box, and starts the BattleStart clip with the area that matches the
	/// battle type. It also ends troop setup in the unit manager, hides the setup UI and, for
	/// recorded battles, starts a BattleRecorder.
	/// </summary>
	void EndSetTroops()
	{
		//find RSUnit and focus camera on it
		List<UnitObject> yui = UnitManager.instance.playerUnits;
		int nearestI = -1;
		float nearestMaxX = 0f;
		float nearestZ = 999999f;
		// The front unit is the one with the largest x; ties on x go to the unit nearer the grid's
		// middle in z. For units at (800, 300) and (800, 500) on a grid 1000 high, the z distances
		// are 200 and 0, so the second is chosen. Units with x below zero are never picked, since
		// nearestMaxX starts at 0.
		for(int i = 0; i < yui.Count; i++)
		{
			if(yui[i].centerObj.transform.position.x >= nearestMaxX)
			{
				float zdist = Mathf.Abs (yui[i].centerObj.transform.position.z - (GridManager.instance.gridH / 2f));
				if(yui[i].centerObj.transform.position.x == nearestMaxX && zdist > nearestZ)
					continue;
				nearestI = i;
				nearestMaxX = yui[i].centerObj.transform.position.x;
				nearestZ = zdist;
			}
		}
		
		if(nearestI >= 0)
		{
			RTSCam3.instance.SetFocusUnitPos(yui[nearestI].centerObj.transform.position);
		}
		
		if(clouds)
		{
			clouds.SetActive(false);
		}
     
		GameObject go = Instantiate(Resources.Load("prefabs/clips/BattleStart")) as GameObject;
		BattleStart bst = go.GetComponent<BattleStart>();

		if(GameCurrentData.battle == BATTLE_TYPE.EVENT){
			bst.SetStage(game_mode, stageDat, DataMaster.instance.userData.eventData.evareas[GameCurrentData.EventArIndex]);
		}
		else if(GameCurrentData.battle == BATTLE_TYPE.MULTIP){
			userStageDataObjectArea ar_ = new userStageDataObjectArea();
			ar_.name = "マルチプレイヤー";
			bst.SetStage(game_mode, stageDat, ar_);
		}
		else if(GameCurrentData.battle == BATTLE_TYPE.WAR){
			bst.SetStage(game_mode, stageDat, DataMaster.instance.warDetail.guild_stages_b);
		}
		else{
			bst.SetStage(game_mode, stageDat, DataMaster.instance.userData.stageData.areas[GameCurrentData.AreaIndex]);
		}
		
		if(stage_object.setbox != null)	stage_object.setbox.SetActive(false);
		
		UnitManager.instance.EndSetTroops();
		
		TroopButtons.SetActive(false);
		StatsFrame.SetActive(false);

		if(doRecording)
		{
			GameObject recgo = new GameObject("grecorder");
			recorder = recgo.AddComponent<BattleRecorder>();
			// The recorder gets the whole battle length, the time limit plus the 3-second start
			// delay, together with a 0.1 second argument.
			recorder.Init(GameTimeRemain + 3f, 0.1f);
		}
	}
	
	/// <summary>
	/// Both placement helpers rescale units after changing placement; ResetPlaceTroops first forces
	/// scale 1 and then applies set-mode scaling for the current camera height.
	/// </summary>
	void EndPlaceTroops()
	{		
		UnitManager.instance.EndPlaceTroops();
		unitManager.OnScaleChanged(RTSCam3.instance.cam_height, true);
	}

	void ResetPlaceTroops()
	{
		unitManager.ResetPlaceTroops();
		unitManager.OnScaleChanged(1f, true);
		unitManager.OnScaleChangedSet(RTSCam3.instance.cam_height);
	}
	
	/// <summary>
	/// Starts unit play, shows the overview map and, when there is a time limit, the clock. It then
	/// rescales units, enables any siege weapons and finally fires doOnGameStart.
	/// </summary>
	void InitGamePlay()
	{
		UnitManager.instance.StartGamePlay();

		Omap.gameObject.SetActive(true);
		if (hasTimeLimit == true){
			TimeLimit.SetActive(true);
			UpdateTimeText();
		}
		
		if(unitManager != null){unitManager.OnScaleChanged(RTSCam3.instance.cam_height, true);}
		
		if(catapult != null){catapult.SetEnabled(true);}
		if(slinger != null){slinger.SetEnabled(true);}

		if(doOnGameStart != null) doOnGameStart();
	}

	/// <summary>
	/// Shows the clock as minutes:seconds:hundredths, with negative time shown as zero. For 75.42
	/// seconds, min_ = 75 / 60 = 1, sec_ = 75.42 - 60 = 15 and ms_ = 0.42 * 100 = 42, giving
	/// 01:15:42. Below 30 seconds the text turns red once and stays red.
	/// </summary>
	void UpdateTimeText()
	{
		if(!hasTimeLimit) return;
		
		float timeT = GameTimeRemain;
		if(timeT < 0) timeT = 0;

		int min_ = (int)timeT / 60;
		int sec_ = (int)(timeT - min_ * 60);
		int ms_ = (int)((timeT - (int)timeT) * 100);
		if(!timeRed && timeT < 30f) {
			timeRed = true;
			TimeLimitText.color = Color.red;
		}
		TimeLimitText.text = min_.ToString("D2") + ":" + sec_.ToString("D2") + ":" + ms_.ToString("D2");
		TimeLimitTextShadow.text = TimeLimitText.text;
	}
	
	/// <summary>
	/// Creates the skill dialog only when none is open; its OnOpen freezes time and its OnClose
	/// calls CloseSkillUI. If the player has enough power for the unit's skill, it then starts a
	/// simulated touch on the skill drag marker at the screen position of the unit's drop point.
	/// The marker then follows later touch moves.
	/// </summary>
	public void OpenSkillUI(UnitObject uobj)
	{
		if(skillActivator == null){
			
			GameObject go = (GameObject)Instantiate(Resources.Load("gui/popup/DLGSkillUI"));
			if(go != null){
				go.transform.parent = gameObject.transform;
				skillActivator = go.GetComponent<DLGSkillUI>();

				skillActivator.InitSkillData(uobj);

				if (skillActivator != null){
					skillActivator.OnClose += delegate(int x){
						CloseSkillUI(uobj);			
					};		
					
					skillActivator.OnOpen += delegate()
					{
						Time.timeScale = 0;
					};	
				}
			}
			
			if(OnSkillUIOpen != null) OnSkillUIOpen();
		}
		
		if(PlayerManager.instance.power_units >= uobj.SkillCost){
			
			skillUnitOn = uobj;
			Vector3 worldPos = uobj.GetSkillDropPos();
			Vector3 screeenPos = RTSCam3.instance.GetComponent<Camera>().WorldToScreenPoint(worldPos);
			Vector2 sPos = new Vector2(screeenPos.x, screeenPos.y);
			
			uobj.flag.skilldrag.gameObject.SetActive(true);
			uobj.flag.skilldrag.OnTouchDown(0, sPos);
			uobj.flag.skilldrag.FakeTouchMove(0, sPos);
		}
	}
	
	/// <summary>
	/// Undoes OpenSkillUI. It restores time scale 1 if time is frozen and ends any skill drop. It
	/// forgets the dialog, so the next OpenSkillUI makes a new one, and fires OnSkillFinish.
	/// </summary>
	public void CloseSkillUI(UnitObject uobj)
	{
		if(Time.timeScale == 0) Time.timeScale = 1.0f;
		
		if(skillUnitOn != null){
			skillUnitOn.flag.skilldrag.EndSkillDrop();
			skillUnitOn = null;
		}
		skillActivator = null;
		
		if(OnSkillFinish != null) OnSkillFinish();
	}
	
    /// <summary>
    /// Unit late updates run only during unpaused PLAY.
    /// </summary>
    private void LateUpdate()
    {
        switch(game_state)
        {
		case GAME_STATE.PLAY:
			if(!isGamePaused){
				
				unitManager.LateUpdate();
			}
			break;
		}
	}
	/// <summary>
	/// Nothing runs while paused, including the base update, timers and polling. Otherwise each
	/// frame runs the current state's step, then polling, the screen message timer and the defense
	/// charge timer.
	/// </summary>
	protected override void Update()
	{
		if(isGamePaused) return ;
		base.Update();
		
		csound.Prepare();
		
		dt = Time.deltaTime;
		switch(game_state)
			{
			case GAME_STATE.LOAD:
				if(!stageStartLoad)
				{
					stageStartLoad = true;
					LoadGame();
				}
				break;
				
			case GAME_STATE.INIT:
				// The shutters open over SHUTTER_T seconds. When they are done, zoom is allowed,
				// the state moves to SET, the camera is enabled and tutorials may open.
				// Multiplayer and war battles also lose the pause button.
				TweenShutters(load_level_t, true, MarginAdd, SHUTTER_T);
				
				load_level_t += dt;
				if(load_level_t > SHUTTER_T) {
					shutters[0].SetActive(false);
					
					isZoomOn = true;
					
					SetGameState("SET");
					SetMenu(GAME_MENU.SETUP);
					
					RTSCam3.instance.enabled = true;		
					OpenTutorials();

					if(GameCurrentData.battle == BATTLE_TYPE.MULTIP || GameCurrentData.battle == BATTLE_TYPE.WAR)
					{	
						Transform pausebtn = gui.transform.Find("GameMenu/Pause");
						if(pausebtn != null){
							pausebtn.gameObject.SetActive(false);
						}
					}
					
				}
				break;
				
			case GAME_STATE.SET:
				cardHolder.Proc();
				
				if(!BakedAdded){
				BakedAdded = true;
					charMan.AddBakedCharachters();
					
					csound.SeReq(31);	//　重いので裏でロードさせる		
				}
				
				break;
				
             case GAME_STATE.PATH:
				break;
				
			case GAME_STATE.PLAY:
				if(!isGamePaused){
				// The managers are told whether the battle is still undecided.
				pManager.Proc((timeToResult==0));
				eManager.Proc((timeToResult==0));
				
				unitManager.Proc();
				Omap.Proc();
				ProcStage();
					
				if(doRecording){
					// Elapsed battle time including the start delay. At the start this is
					// timelimit + 3 - (timelimit + 3) = 0; with 10 seconds gone after the delay it
					// is timelimit + 3 - (timelimit - 10 + 0) = 13.
					recorder.Record(stageDat.timelimit + 3 - (GameTimeRemain + timeDelayStart));
				}
				}
				break;
				
			case GAME_STATE.RESULT:
				ProcResult();
				break;
				
			case GAME_STATE.END :
				ProcEnd() ;
				break;
		}
		
		// Polling runs only in states ordered after INIT and before RESULT.
		if(game_state > GAME_STATE.INIT && game_state < GAME_STATE.RESULT)
		{
			PollServer();
		}
		
		if(MessageTime > 0)
		{
			MessageTime -= dt;
			if(MessageTime <= 0) Message.SetText(string.Empty);
		}
		
		if(timeDefenseCharge>0){			
			timeDefenseCharge-=dt;
			if(timeDefenseCharge<0)timeDefenseCharge=0;			
		}
					
		elap += dt;

	}

	bool isPolling = false;
	pollDataObject pollData;

	/// <summary>
	/// Asks the server for in-battle events in multiplayer and war battles, at most twice. The
	/// first poll goes out after 1 second and the second 0.3 seconds after the first answer, since
	/// isPolling stops the countdown while waiting. pollcount is sent as 1 and then 2; other battle
	/// types send nothing.
	/// </summary>
	void PollServer()
	{
		if(isPolling) return;
		if(pollCount > 2) return;
		if(pollDelay > 0) pollDelay -= Time.deltaTime;
		else
		{
			if(GameCurrentData.battle == BATTLE_TYPE.MULTIP || GameCurrentData.battle == BATTLE_TYPE.WAR)
			{
				isPolling = true;	
				pollRequestParam param = new pollRequestParam();
				param.pollcount = pollCount;
				if(GameCurrentData.battle == BATTLE_TYPE.MULTIP){
					
					param.game_id = DataMaster.instance.multipData.multip_game_id;
				}
				else{
					
					param.game_id = DataMaster.instance.warData.warstage_game_id;
				}
				param.game_type = (int)GameCurrentData.battle;
				// The poll sends the party id plus 1, while the result request sends partyID
				// unchanged.
				param.PartyID = GameCurrentData.partyID + 1;
				
				DataRequest poll = new DataRequest(DataRequest.REQUEST_NAME.GAME_POLL);
				poll.SetParam(param);
				pollData = new pollDataObject();
				poll.dataObject = pollData;
				
				pollCount++;
				poll.isQuiet = true;
				poll.canDrop = true;
				DataControl.inst.StartRequest(poll, gameObject, "OnPolled", null,null, true);
				pollDelay = 0.3f;
			}
		}
	}
	
	/// <summary>
	/// Clears isPolling so the next poll can go out. Each reinforcement in the answer is added as
	/// an enemy unit, and the message names only the first one.
	/// </summary>
	void OnPolled()
	{
		isPolling = false;
		//any game events
		bool engunapp = false;
		if(pollData != null)
		{
			if(pollData.poll_engun != null)
			{	
				for(int i= 0;i<pollData.poll_engun.Count;i++){
					int char_id = pollData.poll_engun[i].char_id;
					int char_level = pollData.poll_engun[i].level;
					EnemyManager.enemy.AddEnemyEngunUnit(char_id, char_level);

					if(!engunapp){
						SetScreenMessage(pollData.poll_engun[i].nickname + "の援軍きました！", 3f);
						engunapp = true;
					}		
				}
			}
		}
	}

	/// <summary>
	/// Opens the tutorial dialog at tutorial step 0 on stage 0 of area 0, and at step 2 on stage 1
	/// of area 0. It flags isOpeningTutorial until the dialog closes and hides the pause button;
	/// the first case also rescales units for placement.
	/// </summary>
	void OpenTutorials()
	{
		//show info
		if(DataManager.inst.tutorial_step == 0 && GameCurrentData.StageIndex == 0 && GameCurrentData.AreaIndex == 0){
			
			unitManager.OnScaleChanged(1f, true);
			unitManager.OnScaleChangedSet(RTSCam3.instance.cam_height);			

			
			isOpeningTutorial = true;
			OpenDialog("DLGTutorial", delegate(int s) {
				
				isOpeningTutorial = false;
			}, null );
			
			Transform pausebtn = gui.transform.Find("GameMenu/Pause");
			if(pausebtn != null){
				pausebtn.gameObject.SetActive(false);
			}
		}
		
		if(DataManager.inst.tutorial_step == 2 && GameCurrentData.StageIndex == 1 && GameCurrentData.AreaIndex == 0){
			isOpeningTutorial = true;
			OpenDialog("DLGTutorial", delegate(int s) {
				
				isOpeningTutorial = false;
			}, null );

			Transform pausebtn = gui.transform.Find("GameMenu/Pause");
			if(pausebtn != null){
				pausebtn.gameObject.SetActive(false);
			}			
		}
	}

	/// <summary>
	/// Runs the battle logic each frame. While the battle is undecided it runs the clock after the
	/// start delay, the character, building and skill managers, and the win or loss check for the
	/// game mode. Once a result is found it removes skills, starts a 3-second delay and plays the
	/// victory for the winning side. After that only ProcEndGame runs until the delay passes and
	/// the state moves to RESULT.
	/// </summary>
	void ProcStage()
	{
		bool isTimeUp = false;
		if(hasTimeLimit && timeToResult == 0)
		{
			if(timeDelayStart > 0)
				timeDelayStart -= dt;
			else{
				GameTimeRemain -= dt;
				UpdateTimeText();	
			}
			
			// Time is up only when the clock drops below zero, not at exactly zero.
			if(GameTimeRemain < 0){
				isTimeUp = true;
			}
		}

		if(timeToResult == 0){
			
			charMan.Proc();
			buildMan.Proc();
			skillMan.Proc();

			bool foundRes = false;
			switch(game_mode)
			{
			case GAME_MODE.BASE:
				//check timecheck
				if(isTimeUp){
					// In BASE, a time-out is a win only if the enemy base or at least one outpost
					// has been destroyed.
					if(!BuildingManager.instance.isEnemyBaseDestroyed && BuildingManager.instance.enemyOutpostDestroyed == 0){
						result = GAME_RESULT.LOSE;
						foundRes = true;
					}else{
						result = GAME_RESULT.WIN;
						foundRes = true;						
					}
				}
				else{
						// With no offense unit left, the battle ends once each siege weapon is
						// missing, destroyed, or out of shots and disabled. && binds tighter than
						// ||, so nShots == 0 && !enabled is one test.
						if(!unitManager.IsOffenseAlive(CHAR_SIDE.ATTACKER)){
							
							if(catapult == null || catapult.state == OBJECT_STATE.DESTROYED || catapult.nShots == 0 && !catapult.enabled){
								if(slinger == null || slinger.state == OBJECT_STATE.DESTROYED || slinger.nShots == 0 && !slinger.enabled){
									if(BuildingManager.instance.isEnemyBaseDestroyed || BuildingManager.instance.enemyOutpostDestroyed > 0){
										result = GAME_RESULT.WIN;						
									}
									else{
										result = GAME_RESULT.LOSE;											
									}
									foundRes = true;
								}
							}
						}
						
					//targeting HomeBase=> win
					if(BuildingManager.instance.isEnemyBaseDestroyed && BuildingManager.instance.enemyOutpostDestroyed >= 2){
						result = GAME_RESULT.WIN;						
						foundRes = true;
					}
				}
				break;
				
			case GAME_MODE.ANNIHILATE:
				if(!unitManager.IsAlive(CHAR_SIDE.ENEMY)){
					result = GAME_RESULT.WIN;
					foundRes = true;
				}
				else if(isTimeUp || !unitManager.IsAlive(CHAR_SIDE.ATTACKER)){
					result = GAME_RESULT.LOSE;
					foundRes = true;
				}
				break;
				
			// The checks for the shooting modes produce only a win: on time-out or when their
			// weapon is gone or spent.
			case GAME_MODE.GOLDSHOOT:
				//if gold got OR goldshooter deads OR ammo is 0 end timecheck
				if(isTimeUp){
					result = GAME_RESULT.WIN;
					foundRes = true;
				}
				else if(catapult == null || catapult.nShots == 0 && !catapult.enabled){
					result = GAME_RESULT.WIN;
					foundRes = true;
				}
				break;
				
			case GAME_MODE.ORESHOOT:
					//if gold got OR goldshooter deads OR ammo is 0 end timecheck
				if(isTimeUp) {
					result = GAME_RESULT.WIN;
					foundRes = true;
				}
				else if(slinger == null || slinger.nShots == 0 && !slinger.enabled){
					result = GAME_RESULT.WIN;
					foundRes = true;
				}
				break;
				
			case GAME_MODE.ASSASINATE:
				// ASSASINATE is won when the enemy unit at index 0 is dead.
				if(!unitManager.IsUnitAlive(0, CHAR_SIDE.ENEMY)){
					result = GAME_RESULT.WIN;
					foundRes = true;
				}
				else if(isTimeUp || !unitManager.IsAlive(CHAR_SIDE.ATTACKER)){
					result = GAME_RESULT.LOSE;
					foundRes = true;
				}
				break;
				
			// DEFEND is lost when the player's base falls and won when no enemy offense units are
			// left.
			case GAME_MODE.DEFEND:
				if(BuildingManager.instance.isAttackerBaseDestroyed){
					result = GAME_RESULT.LOSE;
					foundRes = true;
				}
				else if(!unitManager.IsOffenseAlive(CHAR_SIDE.ENEMY)){
					result = GAME_RESULT.WIN;
					foundRes = true;
				}
				break;
			}
			
			if(foundRes)
			{
				skillMan.RemoveAllSkills();
				timeToResult = 1f;
				resultDelay = 3f;

				if(result == GAME_RESULT.WIN) 
					unitManager.Victory(CHAR_SIDE.ATTACKER);
				else
					unitManager.Victory(CHAR_SIDE.ENEMY);
			}
		}
		else
		{
			charMan.ProcEndGame();
			
			resultDelay -= dt;
			if(resultDelay < 0)
				SetGameState("RESULT");
		}
	}

	/// <summary>
	/// Runs once per entry into RESULT, since work moves past 0. A lost event battle offers a
	/// continue dialog; otherwise stars are worked out and the result dialog shows. The result
	/// request is built in both cases, so returning here from the continue flow rebuilds it.
	/// </summary>
	void ProcResult()
	{
		switch(work)
		{
            case 0:
				RTSCam3.instance.enabled = false;
               
				GameObject go = null;
				
				if(GameCurrentData.battle == BATTLE_TYPE.EVENT && result == GAME_RESULT.LOSE){
					
					DLGContinue cont = null;
					
					go = (GameObject)Instantiate(Resources.Load("gui/popup/DLGContinue"));
					if(go != null){
						go.transform.parent = gameObject.transform;
						cont = go.GetComponent<DLGContinue>();
						if(cont != null){
							
							// Continuing costs 5, shown against the user's crystal count.
							cont.take = 5;
							cont.shoji = (int)DataManager.inst.crystals;	
							if(game_mode == GAME_MODE.DEFEND)
								cont.SetMessage(LocalStrings.getText("USE_CRYSTAL_RECOVERY_TROOPS"));    
							else
								cont.SetMessage(LocalStrings.getText("USE_CRYSTAL_RECOVERY_ALL_TROOPS"));   
							
							
							// Choice 0 asks for a second confirmation, 1 continues and 2 opens the
							// shop.
							cont.OnClose += delegate(int x){
								if(x == 0){
									DoubleConfirm();
								}
					            else if(x == 1)
								{
									DoContinue();
								}
					            else if(x == 2)
								{
									DialogShop();
								}        
							};
						}
					}
				}	
				else{
					switch(game_mode) {
						case GAME_MODE.BASE:
						case GAME_MODE.DEFEND:
							// BASE and DEFEND add up to 2 stars, one fewer per dead player unit,
							// on top of those earned during play. Other modes start from 1 and add
							// 4 minus the dead units, with a floor of 0, so two dead units give 1
							// + 2 = 3. The loops stop at the dead unit that brings the bonus to
							// zero, so unitsLost counts only that far.
							int starR = 2;
							for(int i=0;i<UnitManager.instance.playerUnits.Count;i++)
							{
								if(UnitManager.instance.playerUnits[i].isAllDead)
								{
									unitsLost++;
									starR--;
									if(starR <= 0){ 
										starR =  0; 
										break; 
									}
								}
							}
							starsGot += starR;
							break;
							
						default:
							starsGot = 1;
							int starR2 = 4;
							for(int i=0;i<UnitManager.instance.playerUnits.Count;i++)
							{
								if(UnitManager.instance.playerUnits[i].isAllDead)
								{
									starR2--;
									if(starR2 <= 0){ 
										starR2 =  0; 
										break; 
									}
								}
							}
							starsGot += starR2;
							break;
					}
					
					// A win gives at least one star.
					if(result == GAME_RESULT.WIN && starsGot < 1) 
						starsGot = 1;
									
					DLGGameResult gres = null;
					
					go = (GameObject)Instantiate(Resources.Load("gui/popup/DLGGameResult"));
					if(go != null){
						go.transform.parent = gameObject.transform;
						gres = go.GetComponent<DLGGameResult>();
						if(gres != null){
							// A loss reports zero stars.
							gres.getStars = (result == GAME_RESULT.WIN) ? starsGot : 0;
							gres.hadStars = starsHad;
							gres.bonusGold = BonusGoldGet;
							gres.bonusOre = BonusOreGet;
							
							if(GameCurrentData.battle == BATTLE_TYPE.EVENT){
								gres.hasMission = false;	//do not show mission clearance for event
								gres.SetResult(result,stageDat, DataMaster.instance.userData.eventData.evareas[GameCurrentData.EventArIndex], 
									towersDestroyed, unitsLost, 
									(BuildingManager.instance.isEnemyBaseDestroyed)?1:0);	
							}
							else if(GameCurrentData.battle == BATTLE_TYPE.MULTIP){
								userStageDataObjectArea hoge = new userStageDataObjectArea();
								hoge.name = LocalStrings.getText("AREA_TITLE_MP");
								gres.SetResult(result,stageDat, hoge, towersDestroyed, unitsLost, (BuildingManager.instance.isEnemyBaseDestroyed)?1:0);
							}
							else if(GameCurrentData.battle == BATTLE_TYPE.WAR){
								userStageDataObjectArea hoghog = new userStageDataObjectArea();
								hoghog.name = hoghog.name = LocalStrings.getText("AREA_TITLE_WAR");
								gres.SetResult(result,stageDat, hoghog, towersDestroyed, unitsLost, (BuildingManager.instance.isEnemyBaseDestroyed)?1:0);
							}
							else {
								gres.SetResult(result,stageDat, DataMaster.instance.userData.stageData.areas[GameCurrentData.AreaIndex], 
									towersDestroyed, unitsLost, 
									(BuildingManager.instance.isEnemyBaseDestroyed)?1:0);
							}
							
							// Closing the result dialog moves to END, where ProcEnd sends the
							// request.
							gres.OnClose += delegate(int x){
								game_state = GAME_STATE.END;
							};
						}
					}
				}
				
				//何はともあれ送信
				MakeResultRequest();
				
				work++;
				break;
		}
	}

	/// <summary>
	/// Asks whether to give up: choice 2 moves to END, and choice 1 sets work to 0 so ProcResult
	/// shows the continue dialog again.
	/// </summary>
	void DoubleConfirm()
	{
		CommonPopup pop = null;
		GameObject go = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirmDeny"));
		if(go != null){
			go.transform.parent = gameObject.transform;
			pop = go.GetComponent<CommonPopup>();
			if(pop != null){
				pop.OnClose += delegate(int x){
					if(x == 2){
						game_state = GAME_STATE.END;
					}
					else if(x == 1){
						work = 0;
					}
				};
				pop.SetMessage(LocalStrings.getText("ASK_FOR_GIVE_UP"));
				pop.zPosition = -1200f;
			}
		}
	}

	/// <summary>
	/// Resumes a lost battle. It resets the enemy and revives units; in DEFEND it also revives the
	/// player's buildings and restores 3 stars. It refills the clock, clears timeToResult and
	/// returns to PLAY, which also resets work and the menus. timesContinue counts the continues.
	/// </summary>
	void DoContinue()
	{
		EnemyManager.enemy.Reset();
		unitManager.Revive();
		if(game_mode == GAME_MODE.DEFEND){
			buildMan.Revive(CHAR_SIDE.ATTACKER);
			BuildingManager.instance.isAttackerBaseDestroyed = false;
			starsGot = 3;
		}
		GameTimeRemain = stageDat.timelimit;
		game_state = GAME_STATE.PLAY;
		timeToResult = 0f;
		timesContinue++;
		RTSCam3.instance.enabled = true;
	}

	/// <summary>
	/// Tells the shop dialog that a purchase finished, when one is open.
	/// </summary>
	public void FinishPurchase()
	{
		if(gameshop != null){
			gameshop.OnSaveUserOK();
		}
	}

	/// <summary>
	/// Opens the shop; closing it sets work to 0, so ProcResult runs again and offers the continue
	/// once more.
	/// </summary>
	void DialogShop()
	{
		GameObject go = (GameObject)Instantiate(Resources.Load("gui/popup/DLGGameShop"));
		if(go != null){
			go.transform.parent = gameObject.transform;
			gameshop = go.GetComponent<DLGGameShop>();
			if(gameshop != null){
				gameshop.OnClose += delegate(int x){
					work = 0;
					gameshop = null;
				};
			}
		}
	}

	/// <summary>
	/// Steps through the end of the battle; even steps act and odd steps wait for a callback. Step
	/// 0 sends the request and step 1 waits for OnStageResultOK. Steps 2, 4, 6, 8 and 10 show a
	/// server error, a rank-up, a stage crystal reward, a league change and an area-clear bonus.
	/// Each dialog's close moves work on, and an absent dialog skips its wait step. Step 12 closes
	/// the shutters, 13 loads the Menu scene and 14 idles.
	/// </summary>
	void ProcEnd()
	{
		switch(work)
		{
			case 0:
				ReturnToMenu();
				work++;
				break;
				
			case 1: break;
				
			case 2:
				work++;
				GameCurrentData.ReloadUserData = true;
				// gameData is the data object attached to the request. Any error text shows a
				// popup whose close advances to step 4; otherwise the wait step is skipped.
				if(gameData.error.Length > 0){
					CommonPopup.ShowErrorMsg(gameData.error, delegate(int d){work++;});
				}
				else{
					work++;
				}
				break;
				
			case 3:				
				break;
				
			case 4:
				work++;
				if(GameCurrentData.RankUp > 0){
					
					GameObject go2 = null;
					DLGUserRankUp rpop = null;
					
					go2 = (GameObject)Instantiate(Resources.Load("gui/popup/DLGUserRankUp"));
					if(go2 != null){
						go2.transform.parent = gameObject.transform;
						rpop = go2.GetComponent<DLGUserRankUp>();
						// The rank-up dialog shows the rank before and after, RankUp - 1 and
						// RankUp.
						rpop.SetNewRank(GameCurrentData.RankUp-1, GameCurrentData.RankUp);
						if(rpop != null){
							rpop.OnClose += delegate(int x){
								work++;
							};
						}
					}
				}
				else{
					work++;
				}
				break;
				
			case 5:				
				break;
				
			case 6:
				work++;
				if(gameData.StageGetCrystal > 0){
					
					GameObject go2 = null;
					DLGResultStageReward srew = null;
					
					go2 = (GameObject)Instantiate(Resources.Load("gui/popup/DLGResultStageReward"));
					if(go2 != null){
						go2.transform.parent = gameObject.transform;
						srew = go2.GetComponent<DLGResultStageReward>();
						srew.getCrystal = gameData.StageGetCrystal;
						srew.nextCrystal = gameData.StageNextCrystal;
						if(srew != null){
							srew.OnClose += delegate(int x){
								work++;
							};
						}
					}
				}
				else{
					work++;
				}
				break;
			
				
			case 7:
				break;
				
			case 8:
				work++;
				if(GameCurrentData.LeagueUp > 0 || GameCurrentData.LeagueBefore > 0){
					
					GameObject clo = null;
					DLGChangeLeague cropo = null;
					
					clo = (GameObject)Instantiate(Resources.Load("gui/popup/DLGChangeLeague"));
					if(clo != null){
						clo.transform.parent = gameObject.transform;
						cropo = clo.GetComponent<DLGChangeLeague>();
						cropo.SetLeague(GameCurrentData.LeagueUp, GameCurrentData.LeagueBefore);
						if(cropo != null){
							cropo.OnClose += delegate(int x){
								work++;
							};
						}
					}
				}
				else{
					work++;
				}
				break;
				
			case 9:
				break;
				
			case 10:
				work++;
				// The area bonus shows only when AreaCleared is zero or more and the bonus is
				// positive.
				if(gameData.AreaCleared >= 0 && gameData.BonusCrystal > 0){
					
					GameObject go2 = null;
					DLGAreaClear ac = null;
					
					go2 = (GameObject)Instantiate(Resources.Load("gui/popup/DLGAreaClear"));
					if(go2 != null){
						go2.transform.parent = gameObject.transform;
						ac = go2.GetComponent<DLGAreaClear>();
						ac.SetBonus(gameData.BonusCrystal);
						if(ac != null){
							ac.OnClose += delegate(int x){
								work++;
							};
						}
					}
				}
				else{
					work++;
				}
				break;
				
			case 11:
				break;
            
	        case 12:							
				// On the first frame of this step the shutters are shown; load_level_t was reset
				// when END began and now times the close.
				if (load_level_t == 0) {
					shutters[0].SetActive(true);
					UIHints.ShowHint(true, -2000f);
				}
				
				TweenShutters(load_level_t, false, MarginAdd, SHUTTER_T);
				
				load_level_t += dt;
				
				if(load_level_t > (SHUTTER_T)) {
					// The final call pins the shutter tween at 1f once the time runs out.
					TweenShutters(1f, false, MarginAdd, SHUTTER_T);
					work++;
				}
				break;
			
			case 13:				
				GameCurrentData.autoBattle = false;
				GameCurrentData.ReloadUserData = true;
				Application.LoadLevel("Menu");
				work++;
				break;
				
			case 14: break;
		}
	}
	
	/// <summary>
	/// Builds the stage scene. It parents the background under a new stage_root and plants a random
	/// tree in each TreeGroups slot. It creates buildings from multiplayer defense data or from the
	/// stage's tower list. Finally it bakes all tree meshes and shadows into combined meshes, shows
	/// the set box and updates the path finder.
	/// </summary>
	void LoadStage(GameObject waveGO)
	{
		stage_object = waveGO.GetComponent<StageObject>();
		stage_root = new GameObject();
		stage_root.name = "stage_root";
		stage_root.transform.localPosition = Vector3.zero;
		waveGO.transform.parent = stage_root.transform;
	
		List<GameObject> combinedTrees = new List<GameObject>();
		List<GameObject> combinedShadows = new List<GameObject>();
		// Baker arrays are indexed by area - 1, so area 1 uses index 0 and areas 1 to 5 need five
		// entries.
		int whichBaker = GameCurrentData.stage_bg_area - 1;
		
		// With a baker, the tree count is the number of children under models; without one, two
		// tree prefabs come from Resources.
		int numTrees = 2;
		if(tsbaked != null && tsbaked.Length >0) {
		tsbaked[whichBaker].gameObject.SetActive(true);
		TSBaker[whichBaker].gameObject.SetActive(true);
		numTrees = tsbaked[whichBaker].transform.Find("models").childCount;		//SET FOR VARYING NUMBER OF TREES
		}
		GameObject[] trees = new GameObject[numTrees];
		if(tsbaked != null && tsbaked.Length >0 && tsbaked[whichBaker]!= null) {
			for(int i = 0; i < numTrees; i++)
			trees[i] = tsbaked[whichBaker].transform.Find("models/tr_" + GameCurrentData.stage_bg_area +"_"+ (i+1)).gameObject;
		}
		else{
			trees[0] = (GameObject)Resources.Load("stage/trees/tr_" + GameCurrentData.stage_bg_area + "_1");
			trees[1] = (GameObject)Resources.Load("stage/trees/tr_" + GameCurrentData.stage_bg_area + "_2");		
		}
		Transform tg = waveGO.transform.Find("TreeGroups");
			
		foreach(Transform t in tg)
		{
			//instantiate
			GameObject go = GameObject.Instantiate(trees[Random.Range(0,numTrees)]) as GameObject;
			
			go.transform.parent = t;
			
			float size_ = Random.Range(1.4f, 2.0f);
			go.transform.localScale = new Vector3(size_, size_, size_);
			go.transform.localPosition = Vector3.zero;
			go.transform.localEulerAngles = new Vector3(270, Random.Range(0,360), 0);
			GameObject gogo = go.gameObject;
			
			//append all mesh renderer in it to bake
			Renderer[] renderers = gogo.GetComponentsInChildren<Renderer>(true);
			// Only MeshRenderer objects are collected for the tree baker.
			for(int i=0;i<renderers.Length;i++)
			{
				if(renderers[i] is MeshRenderer)
				{
					combinedTrees.Add(((MeshRenderer)renderers[i]).gameObject);
				}
			}
			//get shadow
			Transform shdo = go.transform.Find("shadow");
			// Each tree with a shadow child gets a copy of shadow_inst that is collected for the
			// shadow baker.
			if(shdo != null) {
				GameObject shdo_ = null;
				shdo_ = Instantiate(shadow_inst) as GameObject;
				shdo_.transform.parent = shdo.transform;
				shdo_.transform.localPosition = new Vector3(0,0,0);
				shdo_.transform.localScale = Vector3.one;
				combinedShadows.Add(shdo_);
			}
		}
		
		
		// Multiplayer towers take their stats straight from the defender's att_val fields; stage
		// towers below read per-level arrays from the build data instead.
		if(GameCurrentData.battle == BATTLE_TYPE.MULTIP){
			List<defenseTowerDataObject> towers = DataMaster.instance.multipData.defense.towers;			
			for(int i=0;i<towers.Count;i++)
			{
				GameObject go2 = new GameObject("tower_"+i);
				go2.transform.parent = stage_root.transform;
				go2.transform.position = new Vector3(towers[i].start_x, 0, towers[i].start_y);

				MapObject mo =  BuildingManager.instance.AddBuilding(CHAR_SIDE.ENEMY, go2, "tower_"+towers[i].tower_id, towers[i].tower_id, towers[i].level);
				// The tower id is kept as uniqueID so the server can identify the building later.
				mo.uniqueID = towers[i].member_tower_id;	//for server later

				//level mod if defensible building
				MapBuilding mapb = mo as MapBuilding;
				if(mapb!=null)
				{
					if(mapb.type==BUILDING_TYPE.HOMEBASE){
						mapb.SetAttrib(towers[i].att_val3);
						mapb.AddMultiplayerUI();
					}
					
					Transform lmod = mo.transform.Find("model/levelmod"); 
					if(lmod != null)
					{
						GameObject res =  Instantiate(Resources.Load("prefabs/buildings/defense/def_"+towers[i].tower_id+"/def_"+towers[i].tower_id+"_"+towers[i].level)) as GameObject;
						res.transform.parent = lmod;	           
		           	 	res.transform.localPosition = Vector3.zero;
						res.transform.localScale = Vector3.one;
		           	 
						Transform firepart = res.transform.Find("rotate"); 
						if(firepart != null){
							Transform inn = firepart.GetChild(0);
							mapb.rotatePart = firepart;
							mapb.rot = firepart.localEulerAngles;
							// The fire point height is the inner part's local y divided by its
							// scale, plus 7: y 20 at scale 2 gives 17.
							mapb.firePoint.transform.localPosition = new Vector3(mapb.firePoint.transform.localPosition.x, (inn.localPosition.y / inn.localScale.y) + 7f, mapb.firePoint.transform.localPosition.z);
						}
					}
					
					TurretBuilding tb = mo as TurretBuilding;
					if(tb!=null)
					{
						// Home base turrets fire at rate 1 with full accuracy, so atk_inc = 1 /
						// 1.0 = 1. Other turrets use atk_inc = 1 / atk_rate, where a rate of 2
						// gives 0.5.
						if(mapb.type==BUILDING_TYPE.HOMEBASE){
							tb.atk_dmg = towers[i].att_val5;
							tb.atk_rate = 1.0f;
							tb.atk_accuracy = 100.0f;
							tb.atk_inc = 1/tb.atk_rate;
						}
						else{
							tb.atk_dmg = towers[i].att_val1;
							tb.atk_rate = towers[i].att_val2;
							tb.atk_accuracy = towers[i].att_val3;
							tb.atk_inc = 1/tb.atk_rate;	//仮ロジック
							
							//attack ups
							tb.SetAttrib(towers[i].att_val4);
						}
					}
				}
								
				TreeBuilding tr = mo as TreeBuilding;
				if(tr != null){
					// Tree buildings add a 10 by 10 grid of trees whose meshes and shadows join
					// the combined bakes.
					tr.AddTrees(GameCurrentData.stage_bg_area, 10);	//10x10 matrix
					foreach(GameObject oo in tr.treeGO){
						//append all mesh renderer in it to bake
						Renderer[] renderers = oo.gameObject.GetComponentsInChildren<Renderer>(true);
						for(int j=0;j<renderers.Length;j++)
						{
							MeshRenderer me = renderers[j] as MeshRenderer;
							
							if(me!=null)
							{
								combinedTrees.Add(me.gameObject);
							}
						}	
					}
					foreach(GameObject oo in tr.shadows){
						combinedShadows.Add(oo);
					}				
				}
				
				OutpostBuilding ob = mo as OutpostBuilding;
				if(ob != null)
				{
					ob.SetAttrib(towers[i].att_val1);
				}
				
				GoldBonusBuilding gb = mo as GoldBonusBuilding;
				if(gb != null) {
					gb.SetAttrib(towers[i].att_val1, towers[i].att_val2);
				}
				
				OreBonusBuilding ob2 = mo as OreBonusBuilding;
				if(ob2 != null) {
					ob2.SetAttrib(towers[i].att_val1, towers[i].att_val2);
				}
			}
		}
		else{
			
			// In DEFEND the stage's towers are the player's own (attacker side) to hold. Otherwise
			// they belong to the enemy side that the player's squads attack.
			CHAR_SIDE caside = ((game_mode == GAME_MODE.DEFEND) ? CHAR_SIDE.ATTACKER : CHAR_SIDE.ENEMY);
			List<userStageDataObjectTower> towers = stageDat.tower;
			for(int i=0;i<towers.Count;i++)
			{
				// Per-level arrays are indexed by level - 1, so level 1 reads index 0 and levels
				// must start at 1.
				buildDataObject buildData = DataMaster.instance.kuniData.GetBuildById(towers[i].build_id);
				GameObject go = new GameObject("tower_"+i);
				go.transform.parent = stage_root.transform;
				go.transform.position = new Vector3(towers[i].start_x, 0, towers[i].start_y);
				MapObject mo =  BuildingManager.instance.AddBuilding(caside, go, "tower_"+towers[i].tower_id, towers[i].tower_id, towers[i].level);
				mo.uniqueID = towers[i].stage_tower_id;	//for server later
				
				MapBuilding mapb = mo as MapBuilding;
				if(mapb!=null)
				{
					if(mapb.type==BUILDING_TYPE.HOMEBASE){
						// Only war battles add the war UI to the home base.
						mapb.SetAttrib(buildData.att_val3[towers[i].level-1]);
						
						if(GameCurrentData.battle == BATTLE_TYPE.WAR)
							mapb.AddWarUI();
					}
					
					Transform lmod = mo.transform.Find("model/levelmod"); 
					if(lmod != null)
					{
						GameObject res =  Instantiate(Resources.Load("prefabs/buildings/defense/def_"+towers[i].tower_id+"/def_"+towers[i].tower_id+"_"+towers[i].level)) as GameObject;
						res.transform.parent = lmod;
		           	 	res.transform.localPosition = Vector3.zero;
						res.transform.localScale = Vector3.one;
						// Unlike the multiplayer path, this one also resets the level part's
						// rotation.
						res.transform.localEulerAngles = Vector3.zero;
						
						Transform firepart = res.transform.Find("rotate"); 
						if(firepart != null){
							Transform inn = firepart.GetChild(0);
							mapb.rotatePart = firepart;
							mapb.rot = firepart.localEulerAngles;
							mapb.firePoint.transform.localPosition = new Vector3(mapb.firePoint.transform.localPosition.x, (inn.localPosition.y / inn.localScale.y) + 7f, mapb.firePoint.transform.localPosition.z);
						}
					}
					
					TurretBuilding tb = mo as TurretBuilding;
					if(tb!=null)
					{	
						if(mapb.type==BUILDING_TYPE.HOMEBASE){
							tb.atk_dmg = buildData.att_val5[towers[i].level-1];
							tb.atk_rate = 1.0f;
							tb.atk_accuracy = 100.0f;
							tb.atk_inc = 1/tb.atk_rate;
						}
						else{
							tb.atk_dmg = buildData.att_val1[towers[i].level-1];
							tb.atk_rate = buildData.att_val2[towers[i].level-1];
							tb.atk_accuracy = buildData.att_val3[towers[i].level-1];
							tb.atk_inc = 1/tb.atk_rate;	//仮ロジック
							
							//attack ups
							tb.SetAttrib(buildData.att_val4[towers[i].level-1]);
						}
					}
				}
				
				TreeBuilding tr = mo as TreeBuilding;
				if(tr != null){
					tr.AddTrees(GameCurrentData.stage_bg_area, 10);	//10x10 matrix
					foreach(GameObject oo in tr.treeGO){
						//append all mesh renderer in it to bake
						Renderer[] renderers = oo.gameObject.GetComponentsInChildren<Renderer>(true);
						for(int j=0;j<renderers.Length;j++)
						{
							MeshRenderer me = renderers[j] as MeshRenderer;
							
							if(me!=null)
							{
								combinedTrees.Add(me.gameObject);
							}
						}	
					}
					foreach(GameObject oo in tr.shadows){
						combinedShadows.Add(oo);
					}				
				}
				
				OutpostBuilding ob = mo as OutpostBuilding;
				if(ob != null)
				{
					ob.SetAttrib(buildData.att_val1[towers[i].level-1]);
				}
				
				GoldBonusBuilding gb = mo as GoldBonusBuilding;
				if(gb != null) {
					gb.SetAttrib(buildData.att_val1[towers[i].level-1], buildData.att_val2[towers[i].level-1]);
				}
				
				OreBonusBuilding ob2 = mo as OreBonusBuilding;
				if(ob2 != null) {
					ob2.SetAttrib(buildData.att_val1[towers[i].level-1], buildData.att_val2[towers[i].level-1]);
				}

			}
			
		}
		
		//hide trees
		
		if(tsbaked != null && tsbaked.Length > 0 && tsbaked[whichBaker]!= null) {
			
			// The collected trees are baked into one mesh and the source models are hidden; the
			// shadows are baked likewise, and the shadow template is disabled afterwards.
			TSBaker[whichBaker].AddDeleteGameObjects(combinedTrees.ToArray(), null, true);
			TSBaker[whichBaker].Apply();
			tsbaked[whichBaker].transform.Find("models").gameObject.SetActive(false);
		}
		
		if(SHDBaker != null) {
			SHDBaker.AddDeleteGameObjects(combinedShadows.ToArray(), null, true);
			SHDBaker.Apply();
			shadow_inst.SetActive(false);
		}
		Transform setbox = waveGO.transform.Find("Terrain/setbox");
		if(setbox != null){		
			stage_object.setbox = setbox.gameObject;
			stage_object.setbox.SetActive(true);
		}
		
	    // Runs after every building above has been placed, so the path data covers all of them.
	    BuildingManager.instance.UpdatePathfinder();

	}

	/// <summary>
	/// Builds, but does not send, the result request for the battle type: event, multiplayer, war
	/// or stage, each with its own ids. Rank and league values are cleared first, so only the
	/// server answer sets them. Stars are reported only on a win. For recorded battles the replay
	/// data is attached as a binary field named rp_ plus the battle type and game id.
	/// </summary>
	void MakeResultRequest()
	{
		GameCurrentData.RankUp = 0;
		GameCurrentData.LeagueUp = 0;
		GameCurrentData.LeagueBefore = 0;
		
		stageResultParam param = new stageResultParam();
		
		if(GameCurrentData.battle == BATTLE_TYPE.EVENT)
		{
			req = new DataRequest(DataRequest.REQUEST_NAME.EVENT_RESULT);
			param.EventID = GameCurrentData.EventID;
			param.EventArID = DataMaster.instance.userData.eventData.evareas[GameCurrentData.EventArIndex].id;
		}
		else if(GameCurrentData.battle == BATTLE_TYPE.MULTIP)
		{
			req = new DataRequest(DataRequest.REQUEST_NAME.MULTIP_RESULT);
			param.multip_game_id = DataMaster.instance.multipData.multip_game_id;
			// The defense reinforcement counts as lost only when the attacker wins.
			if(result == GAME_RESULT.WIN){
				param.DefenseEngunLost = MPDefenseEngunUsed;
			}else{
				param.DefenseEngunLost = 0;
			}
		}
		else if(GameCurrentData.battle == BATTLE_TYPE.WAR)
		{
			req = new DataRequest(DataRequest.REQUEST_NAME.WAR_RESULT);
			param.war_game_id = DataMaster.instance.warData.warstage_game_id;
		}
		else
		{
			req = new DataRequest(DataRequest.REQUEST_NAME.STAGE_RESULT);
			param.AreaID = DataMaster.instance.userData.stageData.areas[GameCurrentData.AreaIndex].id;
			param.StageID = DataMaster.instance.userData.stageData.areas[GameCurrentData.AreaIndex].stages[GameCurrentData.StageIndex].id;			
		}

		param.PartyID = GameCurrentData.partyID;
		param.Result = (int)result;
		param.stars = (result == GAME_RESULT.WIN) ? starsGot : 0;
		
		param.bonusGold = BonusGoldGet;
		param.bonusOre = BonusOreGet;
		
		if(doRecording == true && recorder != null)
		{
			int dfid = 0;
			int dfgid = 0;
			int gameidd = 0;
			if(GameCurrentData.battle == BATTLE_TYPE.MULTIP && DataMaster.instance.multipData != null){
				dfid = DataMaster.instance.multipData.defenderID;
				dfgid = DataMaster.instance.multipData.defenderGuild.guild_id;
				gameidd = DataMaster.instance.multipData.multip_game_id;
			}
			else if(GameCurrentData.battle == BATTLE_TYPE.WAR && DataMaster.instance.warData != null){
				dfid = DataMaster.instance.warData.defenderID;
				dfgid = DataMaster.instance.warData.defenderGuild.guild_id;
				gameidd = DataMaster.instance.warData.warstage_game_id;
			}
			
			// memberId is parsed as an int; the defender and guild ids stay 0 when not available.
			recorder.Send("test", GameCurrentData.battle, game_mode, stageDat.prefabid, int.Parse(DataManager.inst.memberId), dfid, 
				(DataMaster.instance.userData.guildData != null)?DataMaster.instance.userData.guildData.guild_id:0, dfgid);
			string field = "rp_"+((int)GameCurrentData.battle)+"_"+gameidd;
			req.SetBinary(field, recorder.dat);
			
			param.gametype = (int)GameCurrentData.battle;
			param.gameid = gameidd;
		}
		
		
		req.SetParam(param);
		gameData = new gameDataObject();
		req.dataObject = gameData;
		
			// SaveParams is called with the request name as an int; OnStageResultOK calls
			// DataRequestParam.DeleteSavedRequest after the server confirms.
			param.SaveParams((int)req.name);
	}
	
    /// <summary>
    /// Sends the request built in MakeResultRequest with OnStageResultOK as the callback; called
    /// from ProcEnd step 0.
    /// </summary>
    public void ReturnToMenu()
    {
		DataControl.inst.StartRequest(req, gameObject, "OnStageResultOK",null,null,true);
	}
	
	/// <summary>
	/// Advances ProcEnd from its wait step 1 to step 2; at tutorial step 1 it also resets the Next
	/// values and AreaCleared.
	/// </summary>
	public void OnStageResultOK()
	{
		DataRequestParam.DeleteSavedRequest();
		
		//送信に成功したらTutorialステップをさらに進める(結果画面への遷移がストップするのを防ぐ)
		if(DataManager.inst.tutorial_step == 1)
		{
			//reset state
			GameCurrentData.NextArea = 0;
			GameCurrentData.NextStage = 0;
			GameCurrentData.NextEvent = 0;
			GameCurrentData.NextEventAr = 0;
			GameCurrentData.AreaCleared = false;
		}
		work++;
	}
	
	/// <summary>
	/// Records the selection in both the unit manager and selectedUnit, rescales units for the
	/// current camera height and fires OnSelectUnit.
	/// </summary>
	public void SetSelectedUnit(UnitObject selU)
	{
		UnitManager.instance.SetSelectedObject(selU);
		
		selectedUnit = selU;
		setSlidersInit = false;
		unitManager.OnScaleChanged(RTSCam3.instance.cam_height, false);
		
		if(OnSelectUnit != null) OnSelectUnit();
	}
	
	/// <summary>
	/// Spawns one attacker for a card at a level, paying deployCost[level] through
	/// pManager.UsePower. Nothing spawns, and false is returned, when PrepareChar gives nothing,
	/// the card data is missing or power is short. The loop runs once, so its delay i * 0.5 is 0.
	/// </summary>
	public bool DeployCardTroops(int cardid, int level)
	{
		int wactChar_ = actionChar;			
		actionChar = DataMaster.instance.charData.GetCharIndex(cardid);
		actionCharLevel = level;
	
		GameObject cha = charMan.PrepareChar(actionChar, CHAR_SIDE.ATTACKER, false); // marker sit off
		if(cha != null){

			charCardDataObject dCard = DataMaster.instance.charData.GetCardDataByIndex(actionChar);
			if(dCard != null)
			{
				float useKuni = dCard.deployCost[actionCharLevel];
				int beeperValue = 1;
				
				if(pManager.UsePower(useKuni)){
					for(int i=0;i<beeperValue;i++){
						charMan.SpawnAttacker(dCard, CHAR_SIDE.ATTACKER, Vector3.zero, stage_root.transform, CHAR_THINK.SPAWN, actionCharLevel, i * 0.5f, false);
					}
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Works only in PLAY. Choosing the same card again sets gui_prop_attack to 0 and returns
	/// false; choosing a different card sets it to 100 and returns true. An unknown card, index -1,
	/// leaves gui_prop_attack and so the return value as they were.
	/// </summary>
	public bool SetDeployCard(int cardid, int level)
	{
		if(game_state != GAME_STATE.PLAY) return false;
		
		int wactChar = actionChar;
		actionChar = DataMaster.instance.charData.GetCharIndex(cardid);
		actionCharLevel = level;
		if(actionChar != -1){
			gui_prop_attack = (wactChar == actionChar) ? 0 : GUI_ACTION_CHAR;
		}
		return !(gui_prop_attack == 0);
	}
	
	/// <summary>
	/// Turns off every switch that is on in the named group; an unknown group name does nothing.
	/// </summary>
	public void SwitchOffGroup(string grp)
	{
		if(switchGroups.ContainsKey(grp)){
			List<xUISwitch> sws = switchGroups[grp] as List<xUISwitch>;
			for(int i=0;i<sws.Count;i++)
			{
				if(sws[i].SwitchOn){
					sws[i].Switch();
				}
			}
		}
	}
	
	//画面中央のメッセージ
	public void SetScreenMessage(string msg, float time)
	{
		// Does nothing when no Message label is assigned; otherwise Update clears the text after
		// time seconds.
		if(Message != null){
			Message.SetText(msg);
			MessageTime = time;
		}
	}
	
	/// <summary>
	/// Adds the tower count and removes one star, never going below zero; pos is not used.
	/// </summary>
	public void RemStar(Vector3 pos,int tower = 0)
	{
		towersDestroyed += tower;
		int starR = starsGot - 1;
		starsGot --;
		if(starsGot < 0) starsGot = 0;
		
	}
	
	/// <summary>
	/// Adds the tower count and one star with no upper bound; pos is not used.
	/// </summary>
	public void AddStar(Vector3 pos,int tower = 0)
	{
		towersDestroyed += tower;
		starsGot ++;		
	}
}
