/*
 * Runs the enemy side of a battle on top of PlayerManager. Init builds a card per stage enemy
 * entry, and PositionTroops gives each a UnitObject with a grid of drop cells, deployed troops and
 * a hidden, disabled drag icon. The enemys, ecardUI and enemyUnitObj lists are parallel by index,
 * and ecount bounds loops over all three, so anything added must go into all three together, as
 * AddEnemyEngunUnit does. Each game frame Proc runs EnemyAI and EnemySkill every LAG_WAIT seconds.
 * It also moves to the next wave once no living unit of the current wave remains. EnemyAI
 * dispatches each unit by its entry's aiStrategy to the Defend, Charge and Flank helpers, which
 * pick targets through UnitManager and BuildingManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/**************************************** 
 * 		Enemy AI Manager	 			* 
 *************************************** */

public class EnemyManager : PlayerManager {
	/// <summary>
	/// Static handle to the active enemy manager, set in Init and cleared in Destroy.
	/// </summary>
	public static EnemyManager enemy;
	
	// Enemy AI
	private float deployLag = 1.0f;
	private float doCharge = 0.0f;
	private float aiDelay = 5.0f;
	/// <summary>
	/// Delta time of the current frame, stored by Proc.
	/// </summary>
	private float dt;
	/// <summary>
	/// Number of enemy entries, kept equal to the lengths of the three parallel lists.
	/// </summary>
	private int ecount = 1;
	/// <summary>
	/// Current wave number, starting at 1; Proc raises it and EnemyAI, Reset and AddEnemyEngunUnit
	/// compare entries against it.
	/// </summary>
	private int wave = 1;
	
	/// <summary>
	/// Countdown to the next AI tick; Init sets it to 1 so the first tick comes one second into the
	/// game, after which it reloads with LAG_WAIT.
	/// </summary>
	private float actionTimeLag = 5f;
	/// <summary>
	/// Seconds between AI ticks; the same amount is also subtracted from each aiDelay and from
	/// canUseEnemySkill per tick, so those count in seconds too.
	/// </summary>
	private float LAG_WAIT = 0.5f;
	/// <summary>
	/// Countdown to the next wave check; it starts at zero, so the first game frame already checks.
	/// </summary>
	private float waveTimeLag;
	
	// Boss battle
	private static int BOSS_WAVE = 9;
	public bool isBoss = false;
	private bool bossStart = false;
	
	private ENEMY_STRATEGY aiStrategy;
	
	/// <summary>
	/// Index into enemyUnitObj of the unit picked to cast the next skill, or -1 when none is
	/// picked.
	/// </summary>
	private int randSkillUnitID = -1;
	/// <summary>
	/// Skill cooldown in seconds, lowered by LAG_WAIT per tick and reset to 10 by ActivateSkill.
	/// </summary>
	private float canUseEnemySkill = 10f;
	
	private List<UnitObject> enemyUnitObj;
	private List<CardHolderCard> ecardUI;
	private List<userStageDataObjectEnemy> enemys;
	
	public KuniPowerUp KuniPower;

	public override void Init(float pmax, float pregen) {
		isPlayer = false;
		base.Init(pmax, pregen);

		enemy = this;
		
		// Multiplayer battles reuse the shared power-up object from multiplayer data; other
		// battles get a fresh one that is reset.
		if(GameCurrentData.battle == BATTLE_TYPE.MULTIP) {
			KuniPower = DataMaster.instance.multipData.kuni.KuniPower;
		}else{
			KuniPower = new KuniPowerUp();
			KuniPower.Reset();
		}
		
		ecardUI = new List<CardHolderCard>();
		
		// One card per stage enemy entry, at that entry's id and level, so ecardUI[i] matches
		// enemys[i].
		enemys = GameCurrentData.GetCurrentStage().enemy;
		ecount = enemys.Count;
		for (int i = 0; i < ecount; i++) {
			CardHolderCard card = new CardHolderCard();
			card.card = new CardManager();
			card.card.Init(enemys[i].id, 0, enemys[i].level);
			ecardUI.Add(card);
		}

		// PositionTroops needs ecardUI filled first, because it links each unit to the card at the
		// same index.
		PositionTroops();
		actionTimeLag = 1.0f;
		wave = 1;
	}
	
	public void AddEnemyPower(float charge) {
	}

	/// <summary>
	/// Needs PositionTroops to have built enemyUnitObj, since it indexes it up to ecount.
	/// </summary>
	public void Highlight(bool on) {
		for (int i = 0; i < ecount; i++) {
			if (on) {
				enemyUnitObj[i].flag.Highlight();
			} else {
				enemyUnitObj[i].flag.selected = false;
			}
		}
	}
	
	/// <summary>
	/// Builds each entry's unit under a pivot at the origin and lays out its grid cells around that
	/// origin. It then moves the pivot to the entry's start position, which carries the cells along
	/// as children. After that it deploys troops, applies path settings and adds the drag icon.
	/// </summary>
	private void PositionTroops() {
		Debug.Log("PositionTroops ");
		enemyUnitObj = new List<UnitObject>();
		for (int i = 0; i < ecount; i++) {
			// create enemy unit object parent to be added to Troop Objects list
			GameObject pivot = new GameObject("DropArea");
			enemyUnitObj.Add(pivot.AddComponent<UnitObject>());
			// In assassinate mode only the first entry's unit is flagged as the boss.
			if(i == 0 && HomeMain.home.game_mode == GAME_MODE.ASSASINATE){ 
				enemyUnitObj[i].boss = true;				
			}
			enemyUnitObj[i].Init();
			ecardUI[i].unitObject = enemyUnitObj[i];
			UnitManager.instance.AddUnitObject(enemyUnitObj[i], CHAR_SIDE.ENEMY);
			int gridx = enemys[i].grid_x;
			int gridy = enemys[i].grid_y;

			// Integer division runs before the multiply. For gridx 3, left is -(1)*50 = -50 and
			// the cells sit at x -25, 25 and 75, centred on 25. For gridx 2 they sit at -25 and
			// 25, centred on 0.
			float top = -(gridy / 2 ) * 50;
			float left = -(gridx / 2 ) * 50;			
			for (int x = 0; x < gridx; x++) {
				for (int y = 0; y < gridy; y++) {
					GameObject toDrop = GameObject.Instantiate(Resources.Load("prefabs/util/griddrop")) as GameObject;
					toDrop.transform.parent = pivot.transform; 
					toDrop.transform.position = new Vector3(25.0f + left + (x * 50), 0, 25.0f + top + (y * 50) );
					enemyUnitObj[i].grids.Add(toDrop);
				}
			}
			enemyUnitObj[i].uiCard = ecardUI[i];
			enemyUnitObj[i].side = CHAR_SIDE.ENEMY;
			enemyUnitObj[i].GridSet();
			
			// A positive appear_time becomes the unit's en-route delay; zero or less keeps the
			// default from Init.
			if (enemys[i].appear_time > 0) {
				enemyUnitObj[i].enRouteTime = enemys[i].appear_time;
			}
			// Units of later waves start with isWave off, and Proc turns it on when their wave
			// arrives. Their en-route time is raised to at least 0.5 s.
			if (enemys[i].wave > 1) {
				enemyUnitObj[i].isWave = false;
				if (enemyUnitObj[i].enRouteTime <= 0.0f) {
					enemyUnitObj[i].enRouteTime = 0.5f;
				}
			}
			
			Vector3 offset = new Vector3(enemys[i].start_x, 0, enemys[i].start_y);
			pivot.transform.position = offset;
				
			// Deploy this enemy's troops
			CardHolder.DeployTroopsInGrid(enemyUnitObj[i], enemys[i].id, enemys[i].level, ecardUI[i].card.data, CHAR_SIDE.ENEMY, ecardUI[i], HomeMain.home.stage_root.transform);
			// Runs after the troops are deployed, so rotation, path and speed apply to the placed
			// unit.
			SetEnemyUnitPos(enemyUnitObj[i], enemys[i], ecardUI[i]);

			// Deploy Icon
			GameObject icon = GameObject.Instantiate(Resources.Load("prefabs/util/griddropicon")) as GameObject;
			icon.transform.parent=pivot.transform;
			// An x of 25 for odd widths matches the grid centre worked out above. The height grows
			// by 2 per entry, so icons of neighbouring entries do not share a height.
			icon.transform.localPosition = new Vector3(gridx%2==0 ? 0:25, 200 + i*2, 100.0f);
			icon.transform.localEulerAngles = new Vector3(90, 180, 0);
			// The shared material is copied, so the texture and colour set below change this icon
			// only.
			Material mat = new Material(icon.GetComponent<Renderer>().sharedMaterial);
			// The id is padded to seven digits, so id 42 loads "ico_0000042".
			mat.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_" + enemys[i].id.ToString("D7"), 1);
			icon.GetComponent<Renderer>().material = mat;
			
			UnitDragDrop3D drop3d = icon.GetComponent<UnitDragDrop3D>();
			drop3d.dropArea = pivot;
			drop3d.dropAreaMObj = enemyUnitObj[i];
			mat.color = drop3d.iconcol;
			drop3d.iconmat = mat;

			drop3d.uiCard = ecardUI[i];
			// The icon starts hidden with dragging off; EnableDragIcons turns dragging back on for
			// every unit.
			drop3d.hide.SetActive(false);
			drop3d.enabled = false;
			
			enemyUnitObj[i].unitDrag3d = drop3d;
			enemyUnitObj[i].origPos = offset;
			
			drop3d.gameObject.SetActive(false);
			// Move-in animations are staggered by 0.03 s per entry index.
			drop3d.SetAnimateMoveIn(0.5f, (i)* 0.03f, CHAR_SIDE.ENEMY);

			// An aiStrategy of 0 also sets the unit's isDefend flag.
			if (enemys[i].aiStrategy == 0) {
				enemyUnitObj[i].isDefend = true;
			}
		}
	}
	
	/// <summary>
	/// Adds an enemy unit during a battle. Its entry uses strategy 1 and joins the current wave,
	/// and its grid size comes from the card's first gridx/gridy values. It is placed at a fixed
	/// (1500, 0, 500), with zero en-route time and its icon hidden. No path settings or move-in
	/// animation are applied here.
	/// </summary>
	public void AddEnemyEngunUnit(int char_id, int level) {
		
		GameObject pivot = new GameObject("DropArea");
		UnitObject enemyUnitObj = pivot.AddComponent<UnitObject>();
		userStageDataObjectEnemy enemyDat = new userStageDataObjectEnemy();
		enemyDat.aiStrategy = 1;
		enemyDat.wave = wave;
		enemyDat.id = char_id;
		enemyDat.level = level;
		
		enemys.Add(enemyDat);
		
		enemyUnitObj.Init();
		
		CardHolderCard card = new CardHolderCard();
		card.card = new CardManager();
		card.card.Init(char_id, 0, level);
		ecardUI.Add(card);
		
		card.unitObject = enemyUnitObj;
		UnitManager.instance.AddUnitObject(enemyUnitObj, CHAR_SIDE.ENEMY);
		int gridx = card.card.data.gridx[0];
		int gridy = card.card.data.gridy[0];
		
		float top = -(gridy/2)*50;
		float left = -(gridx/2)*50;			
		for (int x=0; x<gridx; x++) {
			for (int y=0; y<gridy; y++) {
				GameObject toDrop = GameObject.Instantiate(Resources.Load("prefabs/util/griddrop")) as GameObject;
				toDrop.transform.parent = pivot.transform; 
				toDrop.transform.position = new Vector3(25.0f+left+(x*50),0,25.0f+top+(y*50) );
				enemyUnitObj.grids.Add(toDrop);
			}
		}
		enemyUnitObj.uiCard = card;
		enemyUnitObj.side = CHAR_SIDE.ENEMY;
		enemyUnitObj.GridSet();
		
		enemyUnitObj.enRouteTime = 0.0f;
		
		Vector3 offset = new Vector3(1500, 0, 500);
		pivot.transform.position = offset;
		
		// Deploy this enemy's troops
		CardHolder.DeployTroopsInGrid(enemyUnitObj, char_id, level, card.card.data, CHAR_SIDE.ENEMY, card, HomeMain.home.stage_root.transform);
		
		// Deploy Icon
		GameObject icon = GameObject.Instantiate(Resources.Load("prefabs/util/griddropicon")) as GameObject;
		icon.transform.parent = pivot.transform;
		icon.transform.localPosition = new Vector3(gridx%2==0 ? 0:25, 200, 100.0f);
		icon.transform.localEulerAngles = new Vector3(90, 180, 0);
		Material mat = new Material(icon.GetComponent<Renderer>().sharedMaterial);
		mat.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_" + char_id.ToString("D7"), 1);
		icon.GetComponent<Renderer>().material = mat;
		
		UnitDragDrop3D drop3d = icon.GetComponent<UnitDragDrop3D>();
		drop3d.dropArea = pivot;
		drop3d.dropAreaMObj = enemyUnitObj;
		mat.color = drop3d.iconcol;
		drop3d.iconmat = mat;
		
		drop3d.uiCard = card;
		drop3d.hide.SetActive(false);
		drop3d.enabled = false;
		
		enemyUnitObj.unitDrag3d = drop3d;
		enemyUnitObj.origPos = offset;
		
		drop3d.gameObject.SetActive(false);
		
		// The local variable shadows the field, hence the explicit this.
		this.enemyUnitObj.Add(enemyUnitObj);
		// ecount is recomputed so every loop over the lists now includes the new unit.
		ecount = this.enemyUnitObj.Count;
	}

	/// <summary>
	/// Only living units of the current wave go back to their spawn position, get their path and
	/// speed re-applied and return to idle. Other waves and dead units are left alone.
	/// </summary>
	public void Reset() {
		for (int i = 0; i < ecount; i++) {
			if (enemys[i].wave != wave)
				continue;
			if (enemyUnitObj[i].isAllDead)
				continue;
			enemyUnitObj[i].Reset();
			enemyUnitObj[i].transform.position = enemyUnitObj[i].spawnPosition;
			SetEnemyUnitPos(enemyUnitObj[i], enemys[i], ecardUI[i]);
			enemyUnitObj[i].status = UNIT_STATUS.IDLE;
		}
	}
	
	/// <summary>
	/// A path of more than two points uses the entry's own pathSpeed and pathDelay. If pathSpeed is
	/// 0, it falls back to the card speed and the entry's aiDelay. Shorter paths always use the
	/// card speed with no delay. Levels are 1-based, so level 3 reads speed[2].
	/// </summary>
	public void SetEnemyUnitPos(UnitObject uobj, userStageDataObjectEnemy enemyDat, CardHolderCard cardUI) {
		uobj.SetRotation(enemyDat.rotation, true);
		uobj.SetAIPath(enemyDat.path);

		if (enemyDat.path.Count > 2) {
			uobj.goPathSpeed = enemyDat.pathSpeed;
			uobj.goPathDelay = enemyDat.pathDelay;
			if (uobj.goPathSpeed == 0) {
				uobj.goPathSpeed = cardUI.card.data.speed[enemyDat.level - 1];
				uobj.goPathDelay = enemyDat.aiDelay;
			}
		} else {
			uobj.goPathSpeed = cardUI.card.data.speed[enemyDat.level-1];
			uobj.goPathDelay = 0.0f;
		}
	}
	
	
	public void EnableDragIcons() {
		for (int i=0; i < ecount; i++) {
			enemyUnitObj[i].unitDrag3d.enabled = true;
		}
	}
	
	/// <summary>
	/// base.Proc runs every frame even outside the game; the AI and wave logic below only run while
	/// isGame is true.
	/// </summary>
	public override void Proc(bool isGame) {
		base.Proc(isGame);
		dt = Time.deltaTime;
		
		if(!isGame)
			return;
		
		actionTimeLag -= dt;
		if(actionTimeLag <= 0.0f){
			actionTimeLag = LAG_WAIT;
			EnemyAI();
			EnemySkill();
		}
		
		waveTimeLag -= dt;
		// The flag ends up true only when every entry of the current wave is dead. The wave then
		// advances and the next wave's units are flagged isWave. The check repeats after 0.01 s,
		// so a wave number with no entries is passed through almost at once. Otherwise it checks
		// again in LAG_WAIT.
		if (waveTimeLag < 0) {
			bool allObjsAreDeployed = true;
			for (int i=0; i < ecount; i++) {
				if (enemys[i].wave == wave && !enemyUnitObj[i].isAllDead) {
					allObjsAreDeployed = false;
					break; 
				}
			}
			if (allObjsAreDeployed) {
				wave++;
				for (int i=0; i < ecount; i++) {
					if(enemys[i].wave == wave)
						enemyUnitObj[i].isWave = true;
				}
				waveTimeLag = 0.01f;
			}else {
				waveTimeLag = LAG_WAIT;
			}
		}
	}
	
	private void StartBossBattle() {
	}
	
	public void ResetStrategy() {
	}
	
	/// <summary>
	/// Runs one AI tick. found records whether any unit is alive and not hiding. Each such unit's
	/// entry aiDelay drops by LAG_WAIT, and the unit acts only once it reaches zero or below. For
	/// example, an aiDelay of 2 first acts on the fourth tick. Units being dragged are skipped.
	/// </summary>
	void EnemyAI() {
		bool found = false;
		
		for (int i=0; i < ecount; i++) {
			UnitObject unit = enemyUnitObj[i];
			if (unit.isAllDead || unit.status == UNIT_STATUS.HIDING) {
				continue;
			}else {
				found = true;
			}
			enemys[i].aiDelay -= LAG_WAIT;
			if (enemys[i].aiDelay > 0)
				continue;
			if (unit.isDragMoving)
				continue;

			// The stored int is cast to ENEMY_STRATEGY. The base and flank strategies only start
			// from IDLE, while DEFEND and CHARGE_UNIT run on every eligible tick. FOLLOW does
			// nothing.
			switch ((ENEMY_STRATEGY)enemys[i].aiStrategy) {
			case ENEMY_STRATEGY.DEFEND:
				Defend(unit);
				break;
			case ENEMY_STRATEGY.CHARGE_BASE:
				if (unit.status == UNIT_STATUS.IDLE)
					ChargeBase(unit);
				break;
			case ENEMY_STRATEGY.CHARGE_UNIT:
				ChargeUnit(unit);
				break;
			case ENEMY_STRATEGY.FLANK_BASE:
				if (unit.status == UNIT_STATUS.IDLE)
					FlankBase(unit);
				break;
			case ENEMY_STRATEGY.FLANK_UNIT:
				if (unit.status == UNIT_STATUS.IDLE)
					FlankUnit(unit);
				break;
			case ENEMY_STRATEGY.FOLLOW: 
				break;				
			}
		}
		// Outside standard mode, when no unit is left both alive and visible, hiding units of an
		// active wave are released. They turn idle with no en-route delay and switch to strategy
		// 1.
		if (HomeMain.home.game_mode != GAME_MODE.STANDARD && !found) {
			for (int i=0; i < ecount; i++) {
				UnitObject unit = enemyUnitObj[i];
				if (!unit.isAllDead && unit.status == UNIT_STATUS.HIDING && unit.isWave) {
					unit.enRouteTime = 0.0f;
					unit.status = UNIT_STATUS.IDLE;
					enemys[i].aiStrategy = 1;
				}
			}
		}
	}
	
	/// <summary>
	/// Skills are skipped in area index 0. A caster is drawn at random from [0, ecount), with up to
	/// 21 draws in total while the draw lands on a dead unit. A caster whose card has skill ID 14
	/// is dropped again at once.
	/// </summary>
	private void EnemySkill() {
		if (GameCurrentData.AreaIndex == 0) {
			return;
		}
		
		if (enemyUnitObj == null || enemyUnitObj.Count == 0) {
			return;
		}
		
		if (randSkillUnitID == -1) {
			randSkillUnitID = UnityEngine.Random.Range(0, ecount);
			UnitObject unit = enemyUnitObj[randSkillUnitID];
			int safe = 0;
			while (unit.isAllDead) {
				randSkillUnitID = UnityEngine.Random.Range(0, ecount);
				unit = enemyUnitObj[randSkillUnitID];
				safe++;
				if (safe > 20) {
					break;
				}
			}
			if (unit != null
			    && unit.uiCard.card.data.skillID == 14)	// can't use summon card
			{
				randSkillUnitID = -1;
			}
		}
		
		// The cooldown drops every tick whether or not a caster is picked, so a skill can fire as
		// soon as one is.
		canUseEnemySkill -= LAG_WAIT;
		if (canUseEnemySkill <= 0f && randSkillUnitID >= 0)
		{
			UnitObject unit = enemyUnitObj[randSkillUnitID];
			if (unit.isAllDead) {
				randSkillUnitID = -1;
				return;
			}else {
				SearchSkill(unit, enemys[randSkillUnitID].level);
			}
		}
	}
	
	/// <summary>
	/// Needs enough power_units for the unit's SkillCost. With targets, it aims at the nearest one
	/// if it is within droprange. Otherwise it aims at a living support unit within range. If
	/// neither branch applies, the pick is cleared. Targets that are merely out of range keep the
	/// same caster for the next tick.
	/// </summary>
	private void SearchSkill(UnitObject uobj, int level) {
		if (uobj.targets.Count > 0 && power_units >= uobj.SkillCost)
		{
			skillDataCard skill = DataMaster.instance.skillData.GetCardDataByID(uobj.uiCard.card.data.skillID);
			
			float dd;
			int closest = -1;
			float ddist = float.MaxValue;
			for (int i=0; i<uobj.targets.Count; i++) {
				dd = Vector3.Distance(uobj.centerObj.transform.position, uobj.targets[i].centerObj.transform.position);
				if (dd < ddist) {
					ddist = dd;
					closest = i;
				}
			}
			// Example: the caster is at (0,0,0), the target at (300,0,0) and droprange is 400. The
			// distance of 300 is in range, dir is (1,0,0), and the move target lands at (400,0,0),
			// a full droprange along the line to the target.
			if (closest >= 0 && ddist <= skill.droprange) {
				Vector3 dir = uobj.targets[closest].centerObj.transform.position - uobj.centerObj.transform.position;
				dir.Normalize();
				Vector3 movetarget = uobj.centerObj.transform.position +(dir*(skill.droprange));
				ActivateSkill(  uobj, 
				              	uobj.targets[closest].centerObj.transform.position, 
				              	CHAR_SIDE.ENEMY, 
				                level,
				              	movetarget);
			}
		}else if(uobj.supportUnit != null && !uobj.supportUnit.isAllDead && power_units >= uobj.SkillCost) {
			skillDataCard skill = DataMaster.instance.skillData.GetCardDataByID(uobj.uiCard.card.data.skillID);
			float ddist = Vector3.Distance(uobj.centerObj.transform.position,uobj.supportUnit.centerObj.transform.position);
			if(ddist <= skill.droprange) {
				ActivateSkill(  uobj, 
				              	uobj.supportUnit.centerObj.transform.position, 
				              	CHAR_SIDE.ENEMY, 
				                level,
				              	uobj.supportUnit.centerObj.transform.position);
			}
		}else{
			randSkillUnitID = -1;
		}
	}
	
	/// <summary>
	/// Restarts the 10 s cooldown and reads the skill grade at level-1. It clears the pick so
	/// EnemySkill draws a new caster next time.
	/// </summary>
	private void ActivateSkill(UnitObject uobj, Vector3 pos, CHAR_SIDE side, int level, Vector3 mtarget) {
		canUseEnemySkill = 10.0f;
		uobj.uiCard.UseSkill(CHAR_SIDE.ENEMY);
		HomeMain.home.skillMan.Activate(uobj.uiCard.card.id, 
		                                uobj.uiCard.card.data.skillID,
		                                uobj.uiCard.card.data.skillGrade[level-1], 
		                                1, 
		                                uobj.uiCard.card.data.element, 
		                                CHAR_SIDE.ENEMY, 
		                                pos,
		                                uobj.cpicture,
		                                mtarget);
		randSkillUnitID = -1;
	}
	
	/// <summary>
	/// Fisher-Yates shuffle in place. The int Random.Range excludes its max, so r runs from i to
	/// Length-1 and every order is equally likely.
	/// </summary>
	private void reshuffle(int[] unitids) {
		
		// Finished shuffles the card and that's it.
		for (int i = 0; i < unitids.Length; i++) {
			int tmp = unitids[i];
			int r = UnityEngine.Random.Range(i, unitids.Length);
			unitids[i] = unitids[r];
			unitids[r] = tmp;
		}
	}
	
	private void Defend(UnitObject uobj) {
		
		// With no attacker alive the unit also runs ChargeUnit, then still goes on to the defend
		// search below.
		if (!UnitManager.instance.IsAlive(CHAR_SIDE.ATTACKER)) {
			ChargeUnit(uobj);
		}
		
		// A unit that already has targets keeps them, and no search is made.
		if (uobj.targets.Count > 0)
			return;
		
		List<UnitObject> targets = null;
		// Non-melee units search the list UnitManager returns for ATTACKER, and melee units the
		// list for ENEMY.
		if(uobj.attackType != ATTACK_TYPE.MELEE) {
			targets = UnitManager.instance.GetTargetUnits(CHAR_SIDE.ATTACKER);
		}else{
			targets = UnitManager.instance.GetTargetUnits(CHAR_SIDE.ENEMY);
		}
		
		float dist = 0.0f;
		UnitObject closest = null;
		
		float oz = uobj.centerObj.transform.position.x;
		bool hasFoundLivings = false;
		
		for (int i = 0; i < targets.Count; i++) {
			if (!targets[i].isAllDead) {
				hasFoundLivings = true;
			}
			if (!targets[i].isAllDead 
			    && targets[i].status != UNIT_STATUS.HIDING) 
			{
				// Targets no more than 100 behind the unit on x are taken on. For a unit at x 500,
				// a target at x 420 is added, since 520 >= 500. One at x 350 is not, since 450 <
				// 500.
				if(targets[i].centerObj.transform.position.x+100 >= oz) {
					if (!uobj.targets.Contains(targets[i])) {
						uobj.setTargetUnit(targets[i],false, true, false, false);
					}
					uobj.defendSearchTime = 0.5f;
				}
			}
			
			// Separately, any living, visible target heading for a home base is engaged whenever
			// the unit is idle or moving, wherever that target is on x.
			if (!targets[i].isAllDead 
			    && targets[i].status != UNIT_STATUS.HIDING 
			    && targets[i].mapObjectTarget != null) 
			{
				MapBuilding mapbldg = targets[i].mapObjectTarget as MapBuilding;
				if (mapbldg != null && mapbldg.type == BUILDING_TYPE.HOMEBASE) {
					if(uobj.status == UNIT_STATUS.IDLE || uobj.status == UNIT_STATUS.MOVING) {
						uobj.setTargetUnit(targets[i],false, true, false, false);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Non-melee units fall back to ChargeUnit. A melee unit heads for the home base if one is
	/// found, or else a catapult. It is given a target only if it has no building target yet.
	/// </summary>
	private void ChargeBase(UnitObject uobj) {

		if(uobj.attackType != ATTACK_TYPE.MELEE) {
			ChargeUnit(uobj);
			return;
		}
		
		MapBuilding target = BuildingManager.instance.GetTargetHomeBase(CHAR_SIDE.ENEMY);
		if (target != null) {
			if (uobj.mapObjectTarget == null ) {
				uobj.setTargetObject(target);
			}
		} else {
			target = BuildingManager.instance.GetTargetCatapult(CHAR_SIDE.ENEMY);
			if (target != null && uobj.mapObjectTarget == null) {
				 uobj.setTargetObject(target);
			}
		}
	}
	
	private void ChargeUnit(UnitObject uobj) {
		
		List<UnitObject> targets = null;
		if(uobj.attackType != ATTACK_TYPE.MELEE) {
			targets = UnitManager.instance.GetTargetUnits(CHAR_SIDE.ATTACKER);
		}else{
			targets = UnitManager.instance.GetTargetUnits(CHAR_SIDE.ENEMY);
		}
		
		float dist;
		float fdist = float.MaxValue;
		UnitObject cunit = null;
		Vector3 cuPos = Vector3.zero;
		// Units with the BOMB strategy skip the unit search, so they always go on to the building
		// branch.
		if(uobj.strategy != UNIT_STRATEGY.BOMB){	
			for (int i = 0; i < targets.Count; i++) {
				
				if (targets[i].isAllDead || targets[i].status == UNIT_STATUS.HIDING) 
					continue;
				
				dist = Vector3.Distance(uobj.centerObj.transform.position, targets[i].centerObj.transform.position);
				if (dist < fdist) {
					fdist = dist;
					cunit = targets[i];
					cuPos = targets[i].centerObj.transform.position;
				}
			}
		}
			
		// Only melee units take the nearest unit as a target. If no unit is found, a melee unit
		// without a building target picks the nearest building that is neither destroyed nor a
		// tree.
		if(cunit != null) {
			if (!uobj.targets.Contains(cunit) 
			    && uobj.attackType == ATTACK_TYPE.MELEE) 
			{
				uobj.setTargetUnit(cunit, false, true, false, true);
			}
		}else if(uobj.mapObjectTarget == null 
		        && uobj.attackType == ATTACK_TYPE.MELEE) 
		{
			List<MapBuilding> mblist = BuildingManager.instance.GetAllTargets(CHAR_SIDE.ENEMY);
				
			fdist = float.MaxValue;
			MapBuilding mob = null;
			
			for (int i=0; i < mblist.Count; i++) {
				// Any state at or beyond DESTROYED in the enum order counts as destroyed.
				if (mblist[i].state >= BUILDING_STATE.DESTROYED)
					continue;
				if(mblist[i].type == BUILDING_TYPE.TREE) {
					continue;
				}
				dist = Vector3.Distance(uobj.centerObj.transform.position, mblist[i].center);
				if (dist < fdist) {
					fdist = dist;
					mob = mblist[i];
				}
			}
			if (mob != null) {
				uobj.setTargetObject(mob);
			}
		}
	}
	
	/// <summary>
	/// Only idle units flank, and only against the nearest living, visible ranged target; with
	/// none, it falls back to ChargeUnit.
	/// </summary>
	private void FlankUnit(UnitObject uobj) {
		
		if (uobj.status != UNIT_STATUS.IDLE) return;
		
		Vector3 myPos = uobj.centerObj.transform.position;
		float dist;
		float fdist = float.MaxValue;
		UnitObject cunit = null;
		
		List<UnitObject> targets = null;
		
		if(uobj.attackType != ATTACK_TYPE.MELEE) {
			targets = UnitManager.instance.GetTargetUnits(CHAR_SIDE.ATTACKER);
		}else{
			targets = UnitManager.instance.GetTargetUnits(CHAR_SIDE.ENEMY);
		}
	
		for (int i = 0; i < targets.Count; i++) {
			
			if (targets[i].isAllDead || targets[i].status == UNIT_STATUS.HIDING) 
				continue;
			
			if (!targets[i].isRanged) 
				continue;
			
			dist = Vector3.Distance(myPos, targets[i].centerObj.transform.position);
			if (dist < fdist) {
				fdist = dist;
				cunit = targets[i];
			}
		}
		
		if (cunit != null) {
			Vector3 otarget = cunit.centerObj.transform.position;
			// When the unit is further along x than its target, it moves to a lane 100 in from the
			// nearer edge instead of attacking. With gridH 1000, a unit at z 300 moves to z 100
			// and keeps its x. A unit already at z 80 moves to z 100 and to the target's x.
			if (myPos.x > otarget.x) {
				float hh = (GridManager.instance.gridH / 2);
				
				if (myPos.z < hh) {	// top & top left corner
					if (myPos.z > 100) {
						myPos.z = 100;
					}else{
						myPos.z = 100;
						myPos.x = otarget.x;						
					}
				}else {
					if (myPos.z < (GridManager.instance.gridH - 100)) {
						myPos.z = GridManager.instance.gridH - 100;
					}else {
						myPos.z = GridManager.instance.gridH - 100;
						myPos.x = otarget.x;						
					}
				}
				uobj.GoToPosition(myPos,false);
			}else if (!uobj.targets.Contains(cunit)) {
				uobj.setTargetUnit(cunit, true, true, true, true);
			}
		} else {
			ChargeUnit(uobj);
		}
	}
	
	/// <summary>
	/// Melee only; other units fall back to ChargeUnit. It uses the same edge-lane move as
	/// FlankUnit, but triggers beyond x 300 and uses x 290 as the lane turn point. At or below x
	/// 300, it targets the nearest building that is neither destroyed nor a tree.
	/// </summary>
	private void FlankBase(UnitObject uobj) {
		
		if(uobj.attackType != ATTACK_TYPE.MELEE) {
			ChargeUnit(uobj);
			return;
		}
		
		if (uobj.status != UNIT_STATUS.IDLE) return;
		
		Vector3 myPos = uobj.centerObj.transform.position;
		if (myPos.x > 300) {
			
			float hh = (GridManager.instance.gridH / 2);
			
			if (myPos.z < hh) {	// top & top left corner
				if (myPos.z > 100) {
					myPos.z = 100;
				}else{
					myPos.z = 100;
					myPos.x = 290;						
				}
			}else {
				if (myPos.z < (GridManager.instance.gridH - 100)) {
					myPos.z = GridManager.instance.gridH - 100;
				}else {
					myPos.z = GridManager.instance.gridH - 100;
					myPos.x = 290;						
				}
			}
			
			uobj.GoToPosition(myPos,false);
			
		} else if(uobj.mapObjectTarget == null) {
			List<MapBuilding> mblist = BuildingManager.instance.GetAllTargets(CHAR_SIDE.ENEMY);
			
			float fdist = float.MaxValue;
			float dist;
			MapBuilding mob = null;
			for (int i=0; i < mblist.Count; i++) {
				if (mblist[i].state >= BUILDING_STATE.DESTROYED || mblist[i].type == BUILDING_TYPE.TREE) 
					continue;
				dist = Vector3.Distance(uobj.centerObj.transform.position, mblist[i].center);
				if (dist < fdist) {
					fdist = dist;
					mob = mblist[i];
				}
			}
			
			if (mob != null) {
				uobj.setTargetObject(mob);
			}
		}
	}
	
	// If a unit is idle, let it do some action
	private void DoSomeAction() {
		
		// The int Random.Range excludes its max, so with ecount 4 this gives 1 to 3 actions.
		int numActions = UnityEngine.Random.Range(1, ecount);
		
		int[] unitids = new int[ecount];
		for (int i = 0; i < ecount; i++) {
			unitids[i] = i;
		}
		reshuffle(unitids);
		
		List<UnitObject> targets = UnitManager.instance.GetTargetUnits(CHAR_SIDE.ENEMY);
		int numActioned = 0;
		// Units are visited in shuffled order. Only idle units count toward numActions, and each
		// is sent at its nearest living, visible target.
		for (int i = 0; i < ecount; i++) {
			
			int index = unitids[i];
			UnitObject unit = enemyUnitObj[index];
			
			if (unit.status != UNIT_STATUS.IDLE) {
				continue;
			}
			
			if (UnityEngine.Random.Range(0, 100) < 100) {
				float dd;
				float fdist = float.MaxValue;
				UnitObject target = null;
				for (int k = 0; k < targets.Count; k++) {	// Search for nearby attackers
					
					if (targets[k].isAllDead  || targets[k].status == UNIT_STATUS.HIDING) {
						continue;
					}
					dd = Vector3.Distance(unit.centerObj.transform.position, targets[k].centerObj.transform.position);
					if (dd < fdist) {
						fdist = dd;
						target = targets[k];
					}
				}
				if (target != null) {
					unit.setTargetUnit(target, false, true, false, true);
				}
			}
			
			numActioned++;
			if (numActioned >= numActions)
				break;
		}
	}
	
	/// <summary>
	/// Spends power by spawning characters from randomly chosen entries. Each spawn is delayed 0.5
	/// s more than the last. The loop stops once power drops below 5 or after more than 50 tries.
	/// </summary>
	private void DeployUnits() {
		int ndeploys = 0;
		int trycount = 0;
		float deplag = 0.0f;
		while (power > 0) {
			int i = UnityEngine.Random.Range(0, ecount);
			charCardDataObject cdat = ecardUI[i].card.data;
			if (cdat == null)
				continue;

			int level = enemys[i].level;
			float cost = cdat.deployCost[level];

			int ncount = 1;
			
			if (cost <= power) {
				for (int k = 0; k < ncount; k++) {
					int id = DataMaster.instance.charData.GetCharIndex(enemys[i].id);
					CharManager.instance.PrepareChar(id, CHAR_SIDE.ENEMY);
					CharManager.instance.SpawnAttacker(id, CHAR_SIDE.ENEMY, Vector3.zero, HomeMain.home.stage_root.transform, CHAR_THINK.SPAWN, level, deplag);
					ndeploys++;
					deplag += 0.5f; 
				}
				power -= cost;
			}
			
			if (power < 5) 
				break;
			
			trycount++;
			if (trycount > 50) 
				break;
		}
	}
	
	/// <summary>
	/// Clears the static handle so it no longer points at a destroyed manager.
	/// </summary>
	public override void Destroy() {
		base.Destroy();
		enemy = null;
	}

}
