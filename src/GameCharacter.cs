/*
 * Runs one battle unit: Init reads per-level card stats, applies any leader-skill bonus and pools
 * the child effect objects ("melee", "ammo", "burst", "explosive"), and the owner then calls Proc
 * each frame, or ProcEndGame once only shots should finish. Targeting (AttackTarget,
 * AttackClosestTarget, adjustEnemyPos) picks a target and an approach point. SetGoTarget reserves
 * a SubGridCell and starts a straight move that procMove advances; when the move ends, onStop
 * claims the cell and runs stopAction. Hits go from AttackHit or ExplodeHit through ApplyHit to
 * TakeDamage, which calls OnDestroyed when HP reaches zero. Init must run first, because it
 * creates being, modelAttrib and ground_tf, which nearly every other method reads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Pathfinding;

public class GameCharacter : MonoBehaviour
{
	public const float ATTACKER_WALL_X = 125f;
	public const float ENEMY_WALL_X = 1000f;

	/// <summary>
	/// Shared 0.3 factor: the interval between terrain-height samples, the scale of a generated
	/// shadow object, the step multiplier in shield stance, the delay before burst damage, the
	/// camera shake duration and one retarget delay.
	/// </summary>
	protected const float SKIPT = 0.3f;
	private float hpb_width = 30f;
	protected const float b_ui_timeOutSec = 5f; 
	
	public charCardDataObject card;
	public CardHolderCard cardUI;
	/// <summary>
	/// Loaded in SetCardAttributes when card.linked_char_id is positive; it is the template spawned
	/// by the SUMMON auto skill and by a SPLIT death.
	/// </summary>
	public charCardDataObject link_card;
	
	/// <summary>
	/// Taken from DataMaster in Init; compared against other characters' objID so that area hits
	/// and random target picks skip this character, and reported to the recorder on death.
	/// </summary>
	public int objID = -1;
	public ELEMENT element = ELEMENT.DARK;

	public Transform _transform;	
		
	public CHAR_THINK think = CHAR_THINK.CHARGE;
	public CHAR_SIDE side = CHAR_SIDE.NONE;
	public CHAR_STATE state = CHAR_STATE.FREE;
	/// <summary>
	/// Built in Init; scales speed, attack and defense through GetSpeed, GetAttack and GetDef, and
	/// holds timed states such as poison, acid, boosts and freeze.
	/// </summary>
	public CharStatus being;
	
	public UNIT_STRATEGY strategy;
	
	/// <summary>
	/// Filled by SetTargetUnits. AttackTarget scans every entry, while AttackClosestTarget only
	/// looks at the first.
	/// </summary>
	public List<UnitObject> unitTargets = new List<UnitObject>();
	
	private int UNIT_TARGET_ATTACKSTART = 1;
	
	public int sex;
	
	protected Camera cam;
	
	public Vector3 spawnPoint;
	/// <summary>
	/// The SUMMON auto skill raises only characters whose jw is above zero and sets it to 0, so
	/// each one is used once.
	/// </summary>
	protected float jw;
	protected float jx = 1f;
	public float skelTime;
	protected float dieFallTime;
	
	public GameObject bonesGO;
	
	public float attackBuffer = 10f;
	
    /// <summary>
    /// Path-search state: isFindingPath blocks a second SetGoTargetPath until OnPathComplete clears
    /// it, and lastGotoPoint keeps the flattened destination of that request.
    /// </summary>
    private int currentWaypoint = 0;
    private bool isFindingPath = false;
    public Vector3 lastGotoPoint;
    public float nextWaypointDistance = 3;   
	
	public float moveSpeedMax = 3f;
	public float moveAccel = 0.5f;
	
	public float deployCost = 5;
	public int deployCount = 3;
		
	protected ParticleSystem[] runParticles;
	
	protected float originalScale = 1;
	
	/// <summary>
	/// Maximum HP, set from the card plus any leader bonus; the current value is kept in mHP and
	/// read through the hp property.
	/// </summary>
	public float HP;
	
	public TARGET_TYPE targetType = TARGET_TYPE.GROUND;
	public TARGET_TYPE[] hitTargets;
	public ATTACK_TYPE attackType = ATTACK_TYPE.DAMAGE;
	
	public float accuracy = 100f;
	public float attackPower = 1f;
	public float attackRate = 1;		
	/// <summary>
	/// attackWait is set in Init to seconds per attack (a rate of 2 gives 0.5); attackT is counted
	/// down by dt in each Proc.
	/// </summary>
	protected float attackWait = 0;
	protected float attackT = 0;
	
	public float flanking = 5;
	public float ambushing = 10;
		
	public bool canFallDown = true;
	
	public float attackDistance = 1f;
	public float attackRange = 50f;	
	protected float attackHitT = -1;
	public float attackHitTime = 0.5f;
	
	public float defense = 1;		
	protected float baseY = 30f;	
	public float charYPos = 0;
	
	public Vector3 stopLookAt = Vector3.zero;
	public Vector3 mapObjectAttackPosition = Vector3.zero;
	
	public int Level;
	public float hp
	{
	    get
	    {
	         return mHP;
	    }
	    set
	    {
	        mHP = value;     
	    }
	}
	
	public int lineIndex = -1;
		
	/// <summary>
	/// targetCell is the destination cell this character has reserved (isTarg); fillingCell is the
	/// cell it occupies after stopping (isFull). Both must be released before new ones are taken.
	/// </summary>
	public SubGridCell targetCell;
	public SubGridCell fillingCell;
	/// <summary>
	/// _pht caches the terrain height under the character and _skipht counts down to the next
	/// sample, so GetTerrainHt runs about once per SKIPT seconds instead of every frame.
	/// </summary>
	protected float _pht;
	protected float _skipht;
	
	/// <summary>
	/// True for heal, boost and repair types; those retarget through AttackClosestTarget instead of
	/// AttackTarget.
	/// </summary>
	protected bool targetFriend = false;
			
	/// <summary>
	/// Straight-line move state: mv_dir is the flattened unit direction, mv_dist the whole leg
	/// length, mv_trav the distance covered so far, mv_speed the current speed (it ramps by
	/// moveAccel up to the max), and mv_delay a pause before moving.
	/// </summary>
	public bool mv_isMoving = false;
	public Vector3 mv_goto_pos;
	protected Vector3 mv_dir;
	public float mv_delay;
	protected float mv_dist = 0;
	protected float mv_trav = 0;
	protected float mv_speed = 0;
	protected float mv_curve = 0;		
	protected Vector3 mv_cross;
	/// <summary>
	/// While above zero, AttackTarget and AttackClosestTarget return at once; SetGoTarget sets it
	/// to 1 when it has to shorten a blocked move.
	/// </summary>
	float mv_wait = 0;
	
	/// <summary>
	/// curAction is what the character is doing now; stopAction is what onStop switches to when the
	/// current move ends.
	/// </summary>
	public CHAR_MODE curAction = CHAR_MODE.IDLE;
	public CHAR_MODE stopAction = CHAR_MODE.IDLE;
	private bool isLockedOnTarget = false;
	
	public MapObject mapObjectTarget;
	public GameCharacter charTarget;
	public GameCharacter[] charMultiTarget;
	
	/// <summary>
	/// Cleared in onStop; when a path search fails, OnPathComplete attacks this object if it
	/// belongs to the other side, or idles otherwise.
	/// </summary>
	private MapObject HitWallObject;
	
	public bool adjustWithpath = false;
	
	public float projectileSpeed = 20;
	public float projectileArc = 2;
	protected int attackTimes = 0;
	
	private float spawnAnimT = 0;
	private bool isSpawning = false;
	public bool isXtraSpawn = false;
	
	public int se_hit = -1;
	public int se_shoot = -1;
	public int se_explode = -1;
	
	/// <summary>
	/// Effect pools built in Init from the child objects. melee_index, bullet_index and
	/// explosive_index cycle through them round robin.
	/// </summary>
	private AttackMelee[] melee;
	public int nMelee = 0;
	protected int melee_index = 0;
	
	private AttackBullet[] bullets;
	public int projectileTween = 0;
	public int projectileStartY = 0;
	public int nBullets = 0;
	protected int bullet_index = 0;
	
	public float falltime = 1;
			
	private AttackExplosive[] explosives;
	protected int nExplosives = 0;
	protected int explosive_index = 0;
	public float explosiveRange = 50;
	public float explosiveHt = 50;
	public bool explosiveFriendlyFire = true;
	public float explosiveDamageTime = 0.2f;
	
	protected AttackBurst burst;
	
	protected GameObject b_ui;
	protected float b_ui_showTime;
	protected bool b_ui_shown = false;
	
	protected Transform hp_bar;
	
	public UnitObject myUnit;
	
	public bool isBehindWall = false;
	
	/// <summary>
	/// A stunned character is pushed along stun_dir at stun_dir_force units per second while
	/// stun_time runs (SceneID 1 only); getUpTime then counts down before it can act again.
	/// </summary>
	public float stun_dir_force = 10;
	public Vector3 stun_dir = Vector3.zero;
	public float stun_time = 0;
	
	public GameObject shadow;
	/// <summary>
	/// The ground reference point: distances, facing, sound positions and effect spawns use it
	/// rather than the model's own transform.
	/// </summary>
	public Transform ground_tf;
	
	protected float mHP = 0f;

	protected bool isDefendBase = false;
	
	protected CharModelAttributes modelAttrib;
	private float dt;
	
	/// <summary>
	/// Countdown in adjustEnemyPos; once it is at or below zero the character re-approaches or
	/// retargets. SetGoTarget and the attack routines reload it.
	/// </summary>
	protected float adjustTimer = 0;
	protected int spawnedUnits = 0;
	
	/// <summary>
	/// Trail length read from the bullets' TrailRenderer in Init; trails are kept at time 0 while
	/// idle and get this value back when fired.
	/// </summary>
	private float trailTime = 0.2f;
	
	public bool noBones = false;
	
	public float AUTO_SKILL_TIME = 5f;
	/// <summary>
	/// Seconds until the next SUMMON or SCREAM auto skill; Init gives SCREAM a random start of 5 to
	/// 9.
	/// </summary>
	private float autoSkillDelay = 5f;
	
	/// <summary>
	/// Sticky random target for ranged or very fast attackers, kept across AttackTarget calls while
	/// it is alive and within attackRange plus 30.
	/// </summary>
	private UnitChar rangeRandomUnit;
	
	protected bool isModifyAttackAnim = false;
	protected bool isModifyWalkAnim = false;
	/// <summary>
	/// Characters spawned by SUMMON or SPLIT, passed to CharManager.AddExtraBakedCharachters after
	/// each batch.
	/// </summary>
	private List<GameCharacter> xtraBakedChar = new List<GameCharacter>();
	
	/// <summary>
	/// Degrees still to turn, signed by direction. FacePostion sets it and procMove uses it up;
	/// toFacePosition is the flat unit direction to end up facing.
	/// </summary>
	protected float faceRotateAmount = 0f;
	private Vector3 toFacePosition;
	public Vector3 faceToVec = Vector3.zero;
	
	public float getUpTime = 0;
	
	/// <summary>
	/// Visibility is done through scale: ToggleVisibility sets scale to zero to hide and back to
	/// originalScale to show.
	/// </summary>
	public bool curVis = true;
		
	/// <summary>
	/// Order matters here: card and Level must be set before SetCardAttributes, which fills HP,
	/// element, strategy and ranges, and those are read later in this method.
	/// </summary>
	public virtual void Init(charCardDataObject _card, int level, CHAR_SIDE _side, CHAR_THINK _think = CHAR_THINK.CHARGE) {
		card = _card;
		
		Level = level;
		// An object at "/stuff" must exist in the scene. Effect pools are re-parented under it, so
		// their world positions no longer follow this character's transform.
		GameObject GO = GameObject.Find ("/stuff");
		Transform stuff = GO.transform; 
		
		// Adds a default CharModelAttributes when the prefab has none, so later reads of
		// rotateSpeed, HitForward, HP_Y, camShake and splitNum always find a component.
		modelAttrib = gameObject.GetComponent<CharModelAttributes> ();
		if (modelAttrib == null) {
			modelAttrib = gameObject.AddComponent<CharModelAttributes>();	
		}
		if (modelAttrib.attackEffect != null) {
			modelAttrib.attackEffect.SetActive (false);	
		}
		attackBuffer = modelAttrib.attackBuffer;
		
		SetCardAttributes ();
		cam = Camera.main;
		objID = DataMaster.instance.GetObjectID ();
		think = _think;
		side = _side;		
		_transform = transform;
		originalScale = _transform.localScale.x;
		
		spawnPoint = _transform.position;
		
		// CharStatus is created after SetCardAttributes, so it gets the element from the card.
		being = new CharStatus (_transform, element, card.race, side);
		being.Set (CHAR_BEING.OK, 0, 0);
		being.setY = modelAttrib.HP_Y;
		
		baseY = GridManager.instance.baseY;
		
		// Range with int arguments excludes the maximum, so the first scream comes after 5 to 9
		// seconds.
		if (strategy == UNIT_STRATEGY.SCREAM) {
			autoSkillDelay = UnityEngine.Random.Range (5, 10);	
		}
		
		// Starts at full health; HP already includes any leader-skill bonus.
		hp = HP;

		switch (attackType) {
		case ATTACK_TYPE.HEAL:
		case ATTACK_TYPE.ATTACKBOOST:
		case ATTACK_TYPE.DEFENSEBOOST:
		case ATTACK_TYPE.REPAIR:
			targetFriend = true; break;
		default:
			targetFriend = false; break;
		}
		
		// Run particles start with emission off and are cleared, so nothing shows until a subclass
		// turns them on.
		Transform runTF = _transform.Find ("run");
		if (runTF != null) {
			runParticles = runTF.GetChild (0).gameObject.GetComponentsInChildren<ParticleSystem> ();
			for (int i = 0; i < runParticles.Length; i++) {
				runParticles[i].enableEmission = false;
				runParticles[i].Clear();
			}
		}
		
		// One AttackMelee per child of "melee", with particles found including inactive ones. Each
		// starts inactive and is then moved under "/stuff".
		Transform meleeTF = _transform.Find ("melee");
		if (meleeTF != null) {
			nMelee = meleeTF.transform.childCount;
			melee = new AttackMelee[nMelee];
			for (int i = 0; i < nMelee; i++) {
				melee[i] = new AttackMelee();
				melee[i].go = meleeTF.transform.GetChild(i).gameObject;
				melee[i].tf = melee[i].go.transform;
				melee[i].particleSys = melee[i].go.GetComponentsInChildren<ParticleSystem>(true);
				melee[i].go.SetActive(false);
			}	
			for (int i = 0; i < nMelee; i++) {
				melee[i].tf.parent = stuff;
			}
		}
		
		Transform ammoTF = _transform.Find("ammo");
		if (ammoTF != null) {
			nBullets = ammoTF.transform.childCount;
			bullets = new AttackBullet[nBullets];
			for (int i = 0; i < nBullets; i++) {
				bullets[i] = new AttackBullet();
				bullets[i].go = ammoTF.transform.GetChild(i).gameObject;
				bullets[i].tf = bullets[i].go.transform;
				bullets[i].state = BULLET_STATE.WAITING;
				bullets[i].particleSys = bullets[i].go.GetComponentsInChildren<ParticleSystem>(true);
				bullets[i].trail = bullets[i].go.GetComponentInChildren<TrailRenderer>();
				// trailTime ends up as the trail time of the last bullet that has a trail. Setting
				// the time to 0 and disabling the renderer hides the trail until FireProjectile
				// restores it.
				if (bullets[i].trail != null) {
					trailTime = bullets[i].trail.time;	
				}
				if (bullets[i].trail != null) {
					bullets[i].trail.renderer.enabled = false;
					bullets[i].trail.time = 0;
				}
				bullets[i].go.SetActive(false);	
			}
			// Sized one per bullet, so FireAllProjectile can give each bullet its own target.
			if (strategy == UNIT_STRATEGY.MULTITARGET) {
				charMultiTarget = new GameCharacter[nBullets];
			}
			for (int i = 0; i < nBullets; i++) {
				bullets[i].tf.parent = stuff;
			}
		} else {
			nBullets = 0;	
		}
		
		// The burst lasts as long as its first particle system (startDelay plus duration); while
		// active it deals area damage every 0.25 s within radius 50. The first particle system
		// must exist.
		Transform burstTF = _transform.Find("burst");
		if (burstTF != null) {
			burst = new AttackBurst();
			burst.go = burstTF.gameObject;
			burst.tf = burstTF;
			burst.state = BULLET_STATE.WAITING;
			burst.particleSys = burstTF.GetComponentsInChildren<ParticleSystem>(true);
			
			burst.fire_t = 0;
			burst.fire_time = burst.particleSys[0].startDelay + burst.particleSys[0].duration;
			burst.dmg_inc = 0f;
			burst.dmg_delay = 0;
			burst.dmg_rate = 0.25f;
			burst.burstRadius = 50;
			burst.go.SetActive(false);
		}
		
		Transform explosiveTF = _transform.Find("explosive");
		if (explosiveTF != null) {
			nExplosives = explosiveTF.transform.childCount;
			explosives = new AttackExplosive[nExplosives];
			for (int i = 0; i < nExplosives; i++) {
				explosives[i] = new AttackExplosive();
				explosives[i].go = explosiveTF.transform.GetChild(i).gameObject;
				explosives[i].tf = explosives[i].go.transform;
				explosives[i].go.SetActive(false);
				explosives[i].state = BULLET_STATE.WAITING;
				explosives[i].particles = explosives[i].go.GetComponentsInChildren<ParticleSystem>(true);
			}
			for (int i = 0; i < nExplosives; i++) {
				explosives[i].tf.parent = stuff;	
			}
		} else {
			nExplosives = 0;	
		}
		
		// Keeps attackRange at least slightly above attackDistance: a distance of 60 with a range
		// of 40 becomes a range of 66.
		if (attackRange < attackDistance) {
			attackRange = attackDistance * 1.1f;	
		}
		
		curAction = CHAR_MODE.IDLE;
		attackWait = 1f / attackRate;
		attackT = 0;
		spawnAnimT = 0.5f;
		
		attackHitT = -1;
		
		state = CHAR_STATE.ALIVE;
		
		// Without a "shadow" child, an empty object at the character's origin is made, scaled by
		// SKIPT, and used as ground_tf.
		ground_tf = _transform.Find ("shadow");
		if (ground_tf == null) {
			shadow = new GameObject("shadow");
			shadow.transform.parent = _transform;
			shadow.transform.localPosition = Vector3.zero;
			shadow.transform.localScale = new Vector3 (SKIPT, SKIPT, SKIPT);
			ground_tf = shadow.transform;
		} else {
			shadow = ground_tf.gameObject;
		}		
	}
	
	/// <summary>
	/// Puts the character at the center returned by GetTargetHomeBase for the opposite side, then
	/// walks back to spawnPoint with doTarget false, so the free-cell search stops at cells owned
	/// by other units.
	/// </summary>
	private void WalkFromHomeBase() {
		Vector3 p;
		if (side == CHAR_SIDE.ATTACKER) {
			p = BuildingManager.instance.GetTargetHomeBase(CHAR_SIDE.ENEMY).center;
		} else {
			p = BuildingManager.instance.GetTargetHomeBase(CHAR_SIDE.ATTACKER).center;
		}
		transform.position = p;
		SetGoTarget(spawnPoint, false);
		isBehindWall = true;
	}
	
	/// <summary>
	/// Every per-level array is indexed by Level, so Level must be a valid index in each of them.
	/// </summary>
	public void SetCardAttributes() {
		HP = card.hp[Level];
		attackType = (ATTACK_TYPE)card.attackType;
		targetType = (TARGET_TYPE)card.targetType;
		
		if (targetType == TARGET_TYPE.AIR) {
			charYPos = 100;
		}
		
		hitTargets = new TARGET_TYPE[card.hitTargets.Length];
		for (int i = 0; i < card.hitTargets.Length; i++) {
			hitTargets[i] = (TARGET_TYPE)card.hitTargets[i];	
		}
		
		se_hit = card.se_hit;
		se_shoot = card.se_shoot;
		se_explode = card.se_explode;
		
		strategy = (UNIT_STRATEGY)card.strategy;
		
		sex = card.sex;
		
		attackPower = card.attack[Level];
		defense = card.defense[Level];
		moveSpeedMax = card.speed[Level];
		moveAccel = card.accel[Level];
		deployCost = card.deployCost[Level];
		deployCount = card.deployCount[Level];
		attackRate = card.attackRate[Level];
		
		attackDistance = card.attackDistance[Level];
		attackRange = card.attackRange[Level];
		
		flanking = card.flanking[Level];
		ambushing = card.ambushing[Level];
		
		attackHitTime = card.attackHitTime;
		
		element = (ELEMENT)card.element;
		
		projectileSpeed = card.projectileSpeed;
		projectileArc = card.projectileArc;
		explosiveRange = card.explosiveRange;
		explosiveHt = card.explosiveHt;
		explosiveDamageTime = card.explosiveDamageTime;
		falltime = card.falltime;
		
		explosiveFriendlyFire = card.explosiveHitAll == 1 ? true : false;

		projectileStartY = card.projectileStartY;
		projectileTween = card.projectileTween;
		
		// Leader bonuses apply when element and race both match, and -1 in either matches
		// anything. Attack, defense, speed and HP grow by a percentage (attack 50 with a bonus of
		// 20 gives 60); flanking instead gets flank/100 added directly.
		if (CharManager.instance != null && CharManager.instance.leaderSkill != null) {
			leaderSkillObject leaderSkill = CharManager.instance.leaderSkill;
			if (leaderSkill.element == -1 || (int)element == leaderSkill.element) {
				if (leaderSkill.race == -1 || card.race == leaderSkill.race) {
					attackPower = attackPower + attackPower * (leaderSkill.attack / 100.0f);
					defense = defense + defense *(leaderSkill.defense / 100.0f);
					moveSpeedMax = moveSpeedMax + moveSpeedMax * (leaderSkill.speed / 100.0f);
					flanking = flanking + (leaderSkill.flank / 100.0f);
					HP = HP + HP * (leaderSkill.hp / 100.0f);
				}
			}
		}
		
		if (card.linked_char_id > 0) {
			link_card = DataMaster.instance.charData.GetCardDataByID(card.linked_char_id);
		}
    }
	
	/// <summary>
	/// Ends a move: releases the destination reservation, claims the cell at the current position
	/// if it is free, then runs stopAction.
	/// </summary>
	protected virtual void onStop() {
		mv_isMoving = false;
		
		adjustWithpath = false;
		
		HitWallObject = null;
		
		if (targetCell != null) {
			targetCell.isTarg = false;
			targetCell.targObj = null;
			targetCell = null;
		}
		
		// A pending look-at target is used only when the character has no speed left, and is then
		// cleared.
		if (stopLookAt != Vector3.zero) {
			if(mv_speed == 0) {
				FacePostion(stopLookAt);
				stopLookAt = Vector3.zero;
			}
		}
		
		// Dead characters do not claim a cell and do not start a new action.
		if (state != CHAR_STATE.DEAD) {
			SubGridCell scell = GridManager.instance.GetTargetCell(_transform.position);
			if (scell != null) {
				if (!scell.isFull) {
					scell.isFull = true;
					scell.targObj = this;
					if (myUnit != null) {
						scell.UnitID = myUnit.UnitId;
					}
					fillingCell = scell;
				}
			}
			
			switch(stopAction) {
			case CHAR_MODE.ATTACKING:
				mv_speed = 0;
				StartAttack();
				break;
			case CHAR_MODE.IDLE:
				SetIdle();
				break;
			case CHAR_MODE.VICTORY:
				SetVictory();
				break;
			}
		}
		
		mv_delay = 0;
	}
	
	protected virtual void procPathMove() {
	}
	
	/// <summary>
	/// Each frame this finishes any turn, honours mv_delay, then steps along mv_dir. Stun or
	/// getting up freezes both turning and moving.
	/// </summary>
	protected virtual void procMove() {
		if (state == CHAR_STATE.DEAD) {
			return;
		}
		
		if(stun_time > 0 || getUpTime > 0) {
			return;	
		}
		
		// Turns at rotateSpeed degrees per second around ground_tf and snaps to the exact heading
		// when under 5 degrees remain or the step overshoots. Example: 30 degrees left at 200
		// deg/s with dt 0.1 turns 20; the next step would leave -10, so it snaps.
		if (faceRotateAmount != 0) {
			if(Mathf.Abs(faceRotateAmount) < 5) {
				faceRotateAmount = 0;
				
				_transform.LookAt(_transform.position + toFacePosition);
				faceToVec = _transform.position + (toFacePosition * 20);
			}
			else {
				float amt = modelAttrib.rotateSpeed * dt;
				if (faceRotateAmount < 0) { amt = -amt; }
				_transform.RotateAround(ground_tf.position, Vector3.up, amt);
				faceRotateAmount = faceRotateAmount - amt;
				
				if(amt >= 0) {
					if(faceRotateAmount < 0) {
					faceRotateAmount = 0;
						_transform.LookAt(_transform.position + toFacePosition);
						faceToVec = _transform.position + (toFacePosition * 20);
					}
				}
				else if(faceRotateAmount > 0) {
					faceRotateAmount = 0;
					_transform.LookAt(_transform.position + toFacePosition);
					faceToVec = _transform.position + (toFacePosition * 20);
				}
			}
		}
		
		if (mv_delay > 0) {
			mv_delay -= dt;
			return;	
		}
		
		if (mv_isMoving) {
			float spd = being.GetSpeed (moveSpeedMax);
			// While more than 10 degrees of turn remain, speed is capped at 10 so the character
			// turns mostly in place.
			if(Mathf.Abs(faceRotateAmount) > 10) { spd = 10; }
			float maxS = spd;
			
			//adjust speed to stop within range
			if(charTarget != null && mv_dist < 50) {
				if(mv_speed > 25) {
					mv_speed -= moveAccel;
				}
				else {
					mv_speed += moveAccel;
				}
			}
			else {
				mv_speed += moveAccel;	
			}
			
			if (mv_speed > maxS) { mv_speed = maxS; }
			
			float mv_inc = mv_speed * dt;
			if(think == CHAR_THINK.SHEILD) { mv_inc *= SKIPT; }
			// The last step is clamped to the distance left, and onStop runs before the position
			// update, so the final frame lands exactly on the destination.
			if (mv_trav + mv_inc >= mv_dist) { mv_inc = mv_dist - mv_trav; onStop(); }
			
			Vector3 vinc = mv_dir * mv_inc; 
				
			Vector3 nextpos = _transform.position + vinc;		
			
			if(_skipht < 0) {
				_pht = GridManager.GetTerrainHt (nextpos);
				_skipht = SKIPT;
			}
			else { _skipht -= dt; }
			// Height is rebuilt from scratch each frame as charYPos (100 for air units) plus the
			// grid base height plus the cached terrain height.
			nextpos.y = charYPos + baseY + _pht;

			// A NaN step, such as one from a zero-length direction, is skipped so the transform is
			// never set to NaN.
			if (!float.IsNaN (nextpos.x)) {
				_transform.position = nextpos;
				mv_trav += mv_inc;
			}
		}
	}
	
	/// <summary>
	/// Only in-flight projectiles, explosions and bursts keep running, so shots already fired still
	/// land.
	/// </summary>
	public virtual void ProcEndGame() {
		dt = Time.deltaTime;
		
		ProcBullets ();
		ProcBurst ();
		
	}
	
	/// <summary>
	/// dt is stored once and shared by every step below. Status runs first, so GetSpeed and
	/// GetAttack use this frame's state, and movement runs before retargeting and projectiles.
	/// </summary>
	public virtual void Proc() {
		dt = Time.deltaTime;
		
		being.Proc (this);
		
		procMove ();		
		
		adjustEnemyPos (); 
		
		ProcBullets ();
		ProcBurst ();
		
		attackT -= dt;
		mv_wait -= dt;
		
		ProcStun ();
		
		if( myUnit != null ) {
			ProcAutoSkill();
		}
	}
	
	/// <summary>
	/// Only SUMMON and SCREAM have auto skills. The delay is decremented after the check, so the
	/// skill fires on the first frame the delay is below zero; if canDoAutoSkill refuses, it is
	/// retried every frame.
	/// </summary>
	public void ProcAutoSkill() {
		if (state == CHAR_STATE.DEAD || stun_time > 0 || getUpTime > 0 || curAction == CHAR_MODE.VICTORY) {
			return;	
		}
	
		if (strategy != UNIT_STRATEGY.SUMMON && strategy != UNIT_STRATEGY.SCREAM) {
			return;	
		}
		
		if (autoSkillDelay < 0 && canDoAutoSkill()) {
			DoAutoSkill();	
			if(strategy == UNIT_STRATEGY.SCREAM) {
				autoSkillDelay = UnityEngine.Random.Range (5, 10);
			} else {
				autoSkillDelay = AUTO_SKILL_TIME;
			}
		}
		
		autoSkillDelay -= dt;
	}
	
	/// <summary>
	/// Stun and getting up run one after the other: getUpTime only counts down once stun_time is
	/// spent. When it runs out, a character that was moving resumes toward mv_goto_pos; otherwise
	/// it idles and retargets at once.
	/// </summary>
	public void ProcStun() {
		
		if (stun_time > 0) {
			stun_time -= dt;
			
			
			float b = stun_dir_force * dt; 
			
			if(GameCurrentData.SceneID == 1) {
				_transform.position = _transform.position + (stun_dir * b);
			}
		} else if (getUpTime > 0) {
			getUpTime -= dt;
			if(getUpTime <= 0) {
				if(GameCurrentData.SceneID == 1) {
					if(mv_isMoving) {
						SetGoTarget (mv_goto_pos, false);
					} else {
						adjustTimer = 0;
						SetIdle();
					}
				}
			}			
		}
	}
	
	/// <summary>
	/// When the explosion is a spawned copy, damage is centered on the copy instead of the pooled
	/// object.
	/// </summary>
	protected void ExplodeHit(int i) {
		if (explosives[i].spawner != null) { 
			ExplodeHit (explosives[i].spawner.transform.position, explosiveRange);
		} else {
			ExplodeHit (explosives[i].tf.position, explosiveRange);
		}
	}
	
	/// <summary>
	/// Hits everything within range of epos. The first pass uses this character's side and the
	/// second the opposite side; the second pass runs only with explosiveFriendlyFire. For
	/// non-damage types both sides are swapped.
	/// </summary>
	protected void ExplodeHit(Vector3 epos, float range) {

		if(se_explode >= 0) { 
			if(myUnit != null) {
				myUnit.SeReq3D(se_explode, ground_tf.position); 
			}
		}

		float dist;
		for (int n = 0; n < 2; n++) {
			CHAR_SIDE hitside = side;
			if (n == 1) {
				if (side == CHAR_SIDE.ATTACKER) {
					hitside = CHAR_SIDE.ENEMY;
				} else {
					hitside = CHAR_SIDE.ATTACKER;
				}
			}
			
			if(attackType != ATTACK_TYPE.DAMAGE) {
				if(hitside == CHAR_SIDE.ATTACKER) { hitside = CHAR_SIDE.ENEMY; }
				else { hitside = CHAR_SIDE.ATTACKER; }
			}
			
			// BOMB explosions skip characters and only hit buildings.
			if (strategy != UNIT_STRATEGY.BOMB) {
				List<GameCharacter> chars = CharManager.instance.GetTargets (hitside);
				for (int i = 0; i < chars.Count; i++) {
					GameCharacter ochar = chars [i];
					if (ochar.state == CHAR_STATE.DEAD || ochar.objID == this.objID) { continue; }

					dist = Vector3.Distance (ochar.transform.position, epos);
					if (dist <= range) {
						ApplyHit (ochar);
					}
				}
			}
			
			List<MapBuilding> builds = BuildingManager.instance.GetAllTargets (hitside);
			for (int i = 0; i < builds.Count; i++) {
				MapBuilding building = builds [i];
				// Buildings at or past CONFIRMED and trees are skipped. A building counts as hit
				// when its closest attack point or its center is within range, and is hit at most
				// once per pass.
				if (building.state >= BUILDING_STATE.CONFIRMED || building.type == BUILDING_TYPE.TREE) {
					continue;   
				}
				
				dist = Vector3.Distance (building.GetClosestAttackPoint(epos), epos);
				if (dist <= range) {
					ApplyHit (building);
				} else {
					dist = Vector3.Distance (building.center, epos);
					if (dist <= range) {
						ApplyHit (building);
					}
				}
			}
			
			if (!explosiveFriendlyFire) {
				break;	
			}
		}
		
		// Support explosions pick a new friendly target straight after applying their effect.
		if (attackType != ATTACK_TYPE.DAMAGE) {
			EndTargetAttack();
		}
	}
	
	/// <summary>
	/// Explosive attackers detonate at p. BOMB units then step 80 back along -x with a random z
	/// offset of -40 to 39, idle there facing the target, and wait 2 s before retargeting. Others
	/// play the next melee effect and hit the map object first, otherwise the character target.
	/// </summary>
	protected void AttackHit(Vector3 p) {
		if (nExplosives > 0) {
			AttackExplode(p);
			if (strategy == UNIT_STRATEGY.BOMB) {
				SetGoTarget(ground_tf.position + new Vector3(-80, 0, UnityEngine.Random.Range(-40, 40)), false);
				stopAction = CHAR_MODE.IDLE;
				stopLookAt = mapObjectTarget.GetClosestAttackPoint(ground_tf.position);
				adjustTimer = 2f;
			}
		} else {
			if (nMelee > 0) {
				if (melee[melee_index].particleSys != null) {
					melee[melee_index].tf.position = (charTarget != null) ? charTarget._transform.position : p;
					melee[melee_index].go.SetActive (true);
					for (int i = 0; i < melee[melee_index].particleSys.Length; i++) {
						melee[melee_index].particleSys [i].Stop ();
						melee[melee_index].particleSys [i].Clear ();
						melee[melee_index].particleSys [i].time = 0;
						melee[melee_index].particleSys [i].Play ();
					}
					melee_index = (1 + melee_index) % nMelee;
				}
			}
			if (mapObjectTarget != null) {
				ApplyHit (mapObjectTarget);
			} else if (charTarget != null) {
				ApplyHit (charTarget);
			}
		}
	}
	
	/// <summary>
	/// Power is the status-adjusted attack times the element ratio: attack 100 FIRE against EARTH
	/// deals 150 before the target's defense.
	/// </summary>
	private void ApplyHit(GameCharacter gc) {
		if (gc.state == CHAR_STATE.DEAD) { return; }
		
		float a_power = being.GetAttack (attackPower);
		float elementRatio = GetElementRatio(element, gc.element);
		a_power *= elementRatio;
		
		if (se_hit >= 0 && myUnit != null) {
			myUnit.SeReq3D(se_hit, ground_tf.position);
		}
		
		float stun = 0;
		
		if (strategy == UNIT_STRATEGY.BLAST) {
			stun = 0.4f;	
		}
		
		// POISON only applies the poison state, carrying the power, with no direct damage; ACID
		// applies acid and also deals damage. BLAST adds a 0.4 s knockdown to damage.
		if (strategy == UNIT_STRATEGY.POISON) {
			gc.being.Set (CHAR_BEING.POISONED, 5, a_power);
		} else if (strategy == UNIT_STRATEGY.ACID) {
			gc.being.Set (CHAR_BEING.ACID, 3, 0.7f);
			gc.TakeDamage (a_power, this, null, stun, 50);
		} else {
			switch (attackType) {
			case ATTACK_TYPE.HEAL:
				gc.Recover (a_power);
				break;
			case ATTACK_TYPE.DAMAGE:
				gc.TakeDamage (a_power, this, null, stun, 50);
				break;
			case ATTACK_TYPE.ATTACKBOOST:
				if(gc.being.being != CHAR_BEING.DEAF)
					gc.being.Set (CHAR_BEING.ATTAKCKBOOST, 1.5f, a_power / 100f);
				break;
			case ATTACK_TYPE.DEFENSEBOOST:
				gc.being.Set (CHAR_BEING.DEFENSEBOOST, 1.5f, a_power / 100f);
				break;
			}
		}
		
		// Short-range attackers without a burst spawn an extra melee effect 30% of the time: rolls
		// 0 to 14 use the first prefab and 15 to 29 the second.
		if (attackDistance < 15 && burst == null) {
			int r = UnityEngine.Random.Range(0, 100);
			if(r < 30) {
			  GameObject.Instantiate(GamePreloaded.instance.meleeEffects[(r < 15) ? 0 : 1], ground_tf.position + (transform.forward * 3), Quaternion.identity);
		    }
		}
		
		if (cardUI != null) {
			cardUI.AddSkillPower (1, side);
		}
    }
	
	/// <summary>
	/// Buildings only react to REPAIR and DAMAGE; other attack types do nothing here.
	/// </summary>
	private void ApplyHit(MapObject mobj) {
		if(se_hit >= 0 && myUnit != null) {
			myUnit.SeReq3D(56, ground_tf.position);
		}
		float a_power = being.GetAttack (attackPower);
		switch (attackType) {
		case ATTACK_TYPE.REPAIR:
			mobj.Repair(a_power);
			break;
		case ATTACK_TYPE.DAMAGE:
			mobj.TakeDamage (a_power);
			break;
		}
	}
	
	
	/// <summary>
	/// Takes the next explosive slot. A slot with particle systems plays them in place and lasts
	/// for the first system's startDelay plus startLifetime; one without instantiates a fresh copy,
	/// destroying any previous copy, and lasts 0.5 s. ProcBullets applies the damage later.
	/// </summary>
	protected void AttackExplode(Vector3 p) {
		int explodeNumber = explosive_index;
		float fireTime = 1f;
		if (explosives [explodeNumber].particles != null && explosives [explodeNumber].particles.Length > 0) {
			for (int i = 0; i < explosives [explodeNumber].particles.Length; i++) {
				explosives [explodeNumber].particles [i].time = 0;
				explosives [explodeNumber].particles [i].Play ();
			}
			if (explosives [explodeNumber].particles.Length > 0) {
				fireTime = explosives [explodeNumber].particles [0].startDelay + explosives [explodeNumber].particles [0].startLifetime;
			}
			explosives [explodeNumber].go.SetActive (true);
			explosives [explodeNumber].tf.position = p;
		} else {
			if (explosives [explodeNumber].spawner != null) {
				UnityEngine.Object.DestroyImmediate (explosives [explodeNumber].spawner);				
			}
			explosives [explodeNumber].spawner = (GameObject)GameObject.Instantiate (explosives [explodeNumber].go);
			explosives [explodeNumber].spawner.SetActive (true);
			explosives [explodeNumber].spawner.transform.position = p;			
			fireTime = 0.5f;
		}
		
		explosives[explodeNumber].state = BULLET_STATE.FIRING;
		explosives[explodeNumber].fire_time = fireTime;
		explosives[explodeNumber].fire_t = 0;
		explosives[explodeNumber].damageTaken = false;
		explosives[explodeNumber].explodeFinished = false;
		explosive_index = (explosive_index + 1) % nExplosives;

	}
	
	
	/// <summary>
	/// Only starts when the previous burst has finished. Without a target, it aims ahead at
	/// attackDistance minus a fifth of the radius: 60 minus 10 gives 50.
	/// </summary>
	protected void FireBurst() {
		if (state == CHAR_STATE.DEAD) { return; }
		if (burst.state == BULLET_STATE.WAITING) {
			Vector3 btarget = ground_tf.position + (_transform.forward * (attackDistance - burst.burstRadius / 5));
			if (mapObjectTarget != null) {
				btarget = mapObjectTarget.center;
			} else if (charTarget != null) {
				btarget = charTarget._transform.position;
			}
			
			burst.go.SetActive (true);
			for (int i = 0; i < burst.particleSys.Length; i++) {
				burst.particleSys [i].time = 0;
				burst.particleSys [i].Play ();
			}
			burst.burst_target = btarget;
			burst.fire_t = 0f;
			burst.dmg_delay = SKIPT;
			burst.state = BULLET_STATE.FIRING;
			if(myUnit != null) {
				myUnit.SeReq3D(se_shoot, ground_tf.position);
			}
		}
	}
	
	/// <summary>
	/// Slot 0 gets the current character target. Each other slot gets a random living member of the
	/// same UnitObject that this character can hit and that is within attackRange plus 50, with up
	/// to 101 tries before it stays null.
	/// </summary>
	protected void FireAllProjectile() {
		if (state == CHAR_STATE.DEAD) { return; }
		if (nBullets == 0) { return; }
		
		if (charTarget != null) {
			charMultiTarget[0] = charTarget;
			UnitObject rootTarget = charTarget.myUnit;
			for (int i = 1; i < charMultiTarget.Length; i++) {
				int tryCount = 0;
				charMultiTarget[i] = null;
				while (charMultiTarget[i] == null) {
					if (tryCount > 100) { break; }
					int index = UnityEngine.Random.Range (0, rootTarget.units.Count);
					GameCharacter po = rootTarget.units[index].gchar;
					if (po.state == CHAR_STATE.DEAD || po.objID == objID || isTarget(po.targetType) == false || Vector3.Distance (po.ground_tf.position, ground_tf.position) - 50f > attackRange) { 
						tryCount++; continue; 
					}
					charMultiTarget[i] = rootTarget.units[index].gchar;
				}
			}
		}
		
		// Each waiting bullet flies to its own target, and a slot with no target is skipped.
		// Against a map object only one bullet is fired.
		for (int i = 0; i < nBullets; i++) { 
			if (bullets [i].state == BULLET_STATE.WAITING) {
				Vector3 btarget = Vector3.zero;
				if (mapObjectTarget != null) {
					btarget = mapObjectTarget.center;
				} else if (charMultiTarget[i] != null) {
					btarget = charMultiTarget[i]._transform.position;
				} else {
					continue;
				}
				
				float r = Vector3.Distance (btarget, _transform.position);
					
				bullets [i].tf.position = _transform.position;
				bullets [i].go.SetActive (true);
				bullets [i].state = BULLET_STATE.FIRING;
				// Flight time grows with distance: speed 20, range 100 and attackDistance 50 give
				// 10/20 times 2, which is 1 second.
				bullets [i].fire_time = 10.0f / projectileSpeed * (r / attackDistance);
				bullets [i].fire_t = 0;
				bullets [i].tf.rotation = _transform.rotation;
				bullets[i].originV = _transform.position + Vector3.up * projectileStartY + _transform.forward * modelAttrib.HitForward;
				bullets[i].tf.position = bullets[i].originV;
				bullets[i].targetV = btarget + Vector3.up * 5;
				
				if (bullets[i].particleSys != null && bullets [i].particleSys.Length > 0) {
					for (int j = 0; j < bullets[i].particleSys.Length; j++) {
						bullets [i].particleSys [j].Clear ();
					}
				}
				if (se_shoot >= 0 && myUnit != null) {
					myUnit.SeReq3D(se_shoot, ground_tf.position);
				}
				
				if(mapObjectTarget != null) {
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Fires at most one bullet per call, from the round-robin slot. If that slot is still flying,
	/// nothing is fired this call.
	/// </summary>
	protected void FireProjectile() {
		if (state == CHAR_STATE.DEAD) { return; }
		if (nBullets == 0) { return; }
		
		if (strategy == UNIT_STRATEGY.MULTITARGET) {
			FireAllProjectile();
			return;	
		}
		
		int i = bullet_index;
		
		if (bullets [i].state == BULLET_STATE.WAITING) {
			Vector3 btarget = Vector3.zero;
			if (mapObjectTarget != null) {
				// A repairer whose target is already at full HP drops it and looks for another
				// instead of firing.
				if(attackType == ATTACK_TYPE.REPAIR && mapObjectTarget.hp == mapObjectTarget.HP) {
					
					mapObjectTarget = null;
					
					AttackClosestTarget(true);
					return;
				}	
						
				btarget = mapObjectTarget.center;
			} else if (charTarget != null) {
				
				btarget = charTarget._transform.position;
				if (strategy == UNIT_STRATEGY.MULTITARGET) {
					for (int mi = 0; mi < charMultiTarget.Length; mi++) {
						int tryCount = 0;
						charMultiTarget[mi] = null;
						UnitObject rootTarget = charTarget.myUnit;
						while (charMultiTarget[mi] == null) {
							if (tryCount > 100) { break; }
							int index = UnityEngine.Random.Range (0, rootTarget.units.Count);
							GameCharacter po = rootTarget.units[index].gchar;
							if (po.state == CHAR_STATE.DEAD || po.objID == objID || isTarget(po.targetType) == false || Vector3.Distance (po.ground_tf.position, ground_tf.position) - 50f > attackRange) { 
								tryCount++; continue; 
							}
							charMultiTarget[mi] = rootTarget.units[index].gchar;
						}
					}
				}
			} else {
				// With no target, the shot lands at a random point straight ahead, between half
				// and all of attackDistance.
				btarget = _transform.position + _transform.forward * UnityEngine.Random.Range (attackDistance / 2, attackDistance);
			}
			float r = Vector3.Distance (btarget, _transform.position);
				
			bullets [i].tf.position = _transform.position;
			bullets [i].go.SetActive (true);
			bullets [i].state = BULLET_STATE.FIRING;
			bullets [i].fire_time = 10.0f / projectileSpeed * (r / attackDistance);
			bullets [i].fire_t = 0;
			if (bullets [i].trail != null) {
				bullets [i].trail.renderer.enabled = true;
				bullets [i].trail.time = trailTime;
			}
			bullets [i].tf.rotation = _transform.rotation;
			bullets[i].originV = _transform.position + Vector3.up * projectileStartY + _transform.forward * modelAttrib.HitForward;
			bullets[i].tf.position = bullets[i].originV;
			bullets[i].targetV = btarget + Vector3.up * 5;
			
			if (bullets[i].particleSys != null && bullets [i].particleSys.Length > 0) {
				for (int j = 0; j < bullets[i].particleSys.Length; j++) {
					bullets [i].particleSys [j].Clear ();
				}
			}

				if (se_shoot >= 0 && myUnit != null) {
					myUnit.SeReq3D(se_shoot, ground_tf.position);
				}
			
			bullet_index = (bullet_index + 1) % nBullets;
		}
	}
	
	
	
	/// <summary>
	/// After the initial dmg_delay, area damage hits burst_target every time the accumulator passes
	/// dmg_rate, then the burst goes inactive once fire_t passes fire_time.
	/// </summary>
	private void ProcBurst () {
		if (burst != null && burst.state == BULLET_STATE.FIRING) {
			if (burst.dmg_delay > 0) { burst.dmg_delay -= dt; return; }
			
			burst.fire_t += dt;
			
			burst.dmg_inc += dt;
			
			if (burst.dmg_inc > burst.dmg_rate) {					
				Vector3 epos = burst.burst_target;
				ExplodeHit(epos,burst.burstRadius);
				burst.dmg_inc = 0;
			}
			
			if (burst.fire_t > burst.fire_time) {
				burst.state = BULLET_STATE.WAITING;
				burst.go.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Moves each flying bullet from originV to targetV: projectileTween 0 eases out cubically, 1
	/// eases in on a sine, and any other value is linear. An arc of sin(t·π)·projectileArc is
	/// added, so the peak comes halfway.
	/// </summary>
	private void ProcBullets () {
		if (nBullets == 0 && nExplosives == 0) { return; }
		
		float tween = 2.0f;
		
		for (int i = 0; i < nBullets; i++) {
			if (bullets [i].state == BULLET_STATE.FIRING) {
				bullets [i].fire_t += dt;
				float t = 0f;
				if(projectileTween == 0) {
					t = TweenFunc.easeOutCubic(0, 1, bullets[i].fire_t / bullets[i].fire_time);
				}
				else if(projectileTween == 1) {
					t = TweenFunc.easeInSine(0, 1, bullets[i].fire_t / bullets[i].fire_time);
				}
				else {
					t = TweenFunc.linear(0, 1, bullets[i].fire_t / bullets[i].fire_time);
				}
				
				Vector3 next = Vector3.Lerp (bullets[i].originV, bullets[i].targetV, t);
				Vector3 yinc = Vector3.up * (Mathf.Sin (t * Mathf.PI) * projectileArc);
				next += yinc;
				if (float.IsNaN(next.x) || float.IsNaN(next.y) || float.IsNaN(next.z)) {
					next = bullets[i].tf.position;
				} else {
					bullets[i].tf.LookAt(next);
				}
				bullets [i].tf.position = next;
				
				// Basically, if we get near the enemy we are going to stick
				if (t >= 1f) {
					float d = 0;
					if(charTarget != null) {
						d = Vector3.Distance (charTarget._transform.position, bullets [i].tf.position);
					}
					if (d < 45 || nExplosives > 0) {
						// For multi-target shots, charTarget is set to this bullet's own target so
						// AttackHit damages it, then cleared to null afterwards.
						if (strategy == UNIT_STRATEGY.MULTITARGET) {
							charTarget = charMultiTarget[i];
							AttackHit(next);
							charTarget = null;
						} else {
							AttackHit(next);
						}
					}
					
					if(modelAttrib.camShake > 0) {
						RTSCam3.instance.Shake(SKIPT, modelAttrib.camShake, 0);
					}
					
					bullets[i].state = BULLET_STATE.WAITING;
					
					if (bullets [i].trail != null) {
						bullets [i].trail.renderer.enabled = false;
						bullets [i].trail.time = 0;
					}
					bullets [i].go.SetActive (false);
				}
			}
		}
		
		// An explosion deals damage once, after explosiveDamageTime, or at its end if it ends
		// sooner. Then its object is hidden and any spawned copy is destroyed.
		for (int i = 0; i < nExplosives; i++) {
			if (explosives[i].state == BULLET_STATE.FIRING) {
				explosives[i].fire_t += dt;
				
				if(!explosives[i].damageTaken && explosives[i].fire_t > explosiveDamageTime) {
					ExplodeHit(i);
					explosives[i].damageTaken = true;
				}
				if (explosives[i].fire_t >= explosives[i].fire_time) {
					explosives[i].state = BULLET_STATE.WAITING;
					if (!explosives[i].damageTaken) {
						ExplodeHit(i);
						explosives[i].damageTaken = true;
					}
					explosives[i].go.SetActive(false);
					if (explosives[i].spawner != null) {
						UnityEngine.Object.DestroyImmediate(explosives[i].spawner);
						explosives[i].spawner = null;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the wall building on a closed grid cell at p, or null for open cells, empty cells
	/// and non-wall buildings.
	/// </summary>
	private MapBuilding GetWallAtPoint(Vector3 p) { 
		GridCell gc = GridManager.instance.GetGridCellFromPoint(p);
		if (gc != null && gc.mapGO != null && !gc.isOpen) {
			MapBuilding b = gc.mapGO.GetComponent<MapBuilding>();
			if (b != null && b.type == BUILDING_TYPE.WALL) {
				return b;
			}
		}
		return null;
	}
	
	/// <summary>
	/// While attacking a living character target (except in WALLGUARD), it re-approaches when the
	/// target has moved out of reach. Otherwise, once adjustTimer expires, it retargets.
	/// </summary>
	protected virtual void adjustEnemyPos() {
		if (state == CHAR_STATE.DEAD) {
			return;
		}
		
		if (stun_time > 0 || getUpTime > 0) {
			return;	
		}
		
		adjustTimer -= dt;
		
		if (curAction == CHAR_MODE.ATTACKING && think != CHAR_THINK.WALLGUARD) {
			if (charTarget != null && charTarget.state != CHAR_STATE.DEAD) {
				if (adjustTimer <= 0) {
					Vector3 final = Vector3.zero;
					Vector3 p2 = charTarget.ground_tf.position;
					Vector3 d = p2 - ground_tf.position;
					float dist = d.magnitude;
					d.Normalize ();
					float dA = attackDistance;
					float buff = (charTarget != null) ? charTarget.attackBuffer : 10;
					if (dist < attackDistance) {
						dA = dist;
					} else {
						dA += 3;
					}
					
					// Moves only when the gap minus attackBuffer exceeds attackDistance. Example:
					// gap 80, attackDistance 30, buffer 10 gives 70 > 30, so it goes to the point
					// 33 short of the target.
					if (dist - attackBuffer > attackDistance) {
						final = p2 - (d * dA);
						SetGoTarget (final, true);
					}
				}
			}
		} else {	
			if (adjustTimer <= 0) {
				if (targetFriend) {
					AttackClosestTarget (true);
				} else {
					AttackTarget ();
				}
			}
		}
	}
	
	/// <summary>
	/// Stops attackDistance plus the target's attackBuffer short of the target. If already inside
	/// attackDistance, the stop point is its own ground position.
	/// </summary>
	protected void moveToCharTarget(GameCharacter gc) {
		Vector3 final = Vector3.zero;
		Vector3 p2 = gc.ground_tf.position;
		Vector3 d = p2 - ground_tf.position;
		float dist = d.magnitude;
		d.Normalize ();
		float buff = (gc != null) ? gc.attackBuffer : 10;
		float dA = attackDistance;
		if (dist < attackDistance) {
			dA = dist;
		} else {
			dA += buff;
		}
		final = p2 - (d * dA);		
		SetGoTarget (final, true);
	}
	
	/// <summary>
	/// Starts a path-based move: a target inside a wall is shifted in steps of 50 along x (+x for
	/// ATTACKER, -x otherwise) until it leaves walls. Movement itself only starts in
	/// OnPathComplete.
	/// </summary>
	public virtual void SetGoTargetPath(Vector3 target) {
	
		if(state == CHAR_STATE.DEAD || curAction == CHAR_MODE.VICTORY || isFindingPath) {
			return;	 
		}
		
		MapBuilding wall = GetWallAtPoint(target);
		
		if (wall != null) {
			float xmod = -50f;
			if (side == CHAR_SIDE.ATTACKER) { xmod = 50f; }
			
			while (wall != null) {
				target += Vector3.right * xmod;
				wall = GetWallAtPoint(target);
			}			
		}
		
		mv_goto_pos = target;
			
		Vector3 p1 = _transform.position;
		p1.y = 0;
		target.y = 0;
		mv_dir = target - p1;
		mv_dist = mv_dir.magnitude;
		mv_trav = 0;
		
		mv_dir.Normalize ();
		
		mv_curve = 0;
		
		// mv_curve was just set to 0, so the first branch runs and mv_cross becomes (-dir.z, 0,
		// dir.x), a flat perpendicular to mv_dir: direction (1,0,0) gives (0,0,1).
		mv_cross.x = mv_dir.z;
		mv_cross.z = mv_dir.x;
		mv_cross.y = 0;
		
		if ((int)mv_curve % 2 == 0) {
			mv_cross.x = -mv_cross.x;
		} else {
			mv_cross.z = -mv_cross.z;
		}
		
		curAction = CHAR_MODE.MOVING;	

		isFindingPath = true;
		lastGotoPoint = target;
		adjustWithpath = true;
		
		adjustTimer = 0.5f;
	}
	
	/// <summary>
	/// Teleports, runs the stop logic so the new cell is claimed and stopAction starts, then
	/// cancels any pending turn rather than turning.
	/// </summary>
	public virtual void SetPosition(Vector3 pos, Vector3 face) {
		_transform.position = pos;
		onStop();
		FacePostion(face, true);
	}
	
	/// <summary>
	/// Releases old cells, then looks for a free SubGridCell near the target before starting a
	/// straight move toward it. While adjustWithpath is set, it hands off to the path-based move
	/// instead.
	/// </summary>
	public virtual void SetGoTarget(Vector3 target, bool doTarget = true) {
		if (adjustWithpath) {
			SetGoTargetPath(target);
			return;	
		}
		
		if (state == CHAR_STATE.DEAD || curAction == CHAR_MODE.VICTORY) { return; }
		
		if (fillingCell != null) {
			fillingCell.isFull = false;
			fillingCell.fillObj = null;
			fillingCell = null;	
		}
		if (targetCell != null) {
			targetCell.isTarg = false;
			targetCell.targObj = null;
			targetCell = null;
		}
		
		
		// The extra 3 units used in the third and fourth probes apply only when there is no map
		// object target.
		float bump = 0f;
		if (mapObjectTarget == null) {
			bump = 3;
		}
		
		SubGridCell scell = GridManager.instance.GetTargetCell (target);
		
		int tryCount = 0;
		int dcount = 0;
		Vector3 p1 = target - _transform.position;
		float dist = p1.magnitude;
		
		Vector3 diff = p1;
		diff.x = -p1.z;
		diff.z = p1.x;
		diff.Normalize();
		p1.Normalize();
		// Probes in rounds: one subcell left, one right, then two subcells left and right pushed
		// on by bump. After that it shortens the leg by one subcell, stops with IDLE and sets
		// mv_wait. It gives up without moving after 100 tries or when the distance reaches 0.
		while (scell == null || scell.isFull || scell.isTarg) {
			if(scell != null) {
				// A cell held by the current character target, or one owned by another unit when
				// doTarget is false, is accepted as it is.
				if(scell.targObj != null && scell.targObj == charTarget) {
					break;
				}
			}
			
			if(scell != null && scell.UnitID != myUnit.UnitId && !doTarget) {
				break;
			}
			
			if(dcount == 0) {
				target = _transform.position + (p1 * dist) + (diff * GridManager.instance.subCellW);
			} else if(dcount == 1) {
				target = _transform.position + (p1 * dist) - (diff * GridManager.instance.subCellW);
			} else if(dcount == 2) {
				target = _transform.position + (p1 * (dist + bump)) + (diff * GridManager.instance.subCellW * 2);
			} else if(dcount == 3) {
				target = _transform.position + (p1 * (dist + bump)) - (diff * GridManager.instance.subCellW * 2);
			}
			else {
				dist = dist - GridManager.instance.subCellW;
				
				dcount = -1;
				
				if(dist < 0) {
					dist = 0;	
				}
				target = _transform.position + (p1 * dist);
				
				stopAction = CHAR_MODE.IDLE;
				
				mv_wait = 1;
			}
			
			dcount += 1;
			
			tryCount++;
			if (tryCount > 100 || dist == 0) { return; }
			scell = GridManager.instance.GetTargetCell (target);
		}
		
		if (scell != null) {
			targetCell = scell;
			scell.isTarg = true;
			scell.targObj = this;
			if (myUnit != null) {
				scell.UnitID = myUnit.UnitId;
			}
		} 
		FacePostion(target);
		
		mv_goto_pos = target;
		mv_isMoving = true;
		Vector3 p2 = _transform.position;
		p2.y = 0;
		target.y = 0;
		mv_dir = target - p2;
		mv_dist = mv_dir.magnitude;
		mv_trav = 0;
		
		mv_dir.Normalize ();
		
		mv_curve = 0;
		
		mv_cross.x = mv_dir.z;
		mv_cross.z = mv_dir.x;
		mv_cross.y = 0;
		
		if ((int)mv_curve % 2 == 0) {
			mv_cross.x = -mv_cross.x;
		} else {
			mv_cross.z = -mv_cross.z;
		}
		
		curAction = CHAR_MODE.MOVING;
		
		// Recheck delay: 3 s for heal or boost, 0.5 s for burst or ranged attackers, and
		// 0.2·50/moveSpeedMax on legs under 100 (speed 5 gives 2 s). Longer legs use SKIPT, and
		// moves with no character target use 0.5 s.
		if(charTarget != null) {
			if(attackType == ATTACK_TYPE.HEAL) {
				adjustTimer = 3;
			}
			if(attackType == ATTACK_TYPE.ATTACKBOOST || attackType == ATTACK_TYPE.DEFENSEBOOST) {
				adjustTimer = 3;
			}
			if (burst != null || nBullets > 0) {
				adjustTimer = 0.5f;
			}
			else if (mv_dist < 100) {
				adjustTimer = 0.2f * (50f / moveSpeedMax); 
			} else {
				adjustTimer = SKIPT;
			}			
		} else {
			adjustTimer = 0.5f;
		}
		// Wall guards never walk: the move is set up and then ended at once by onStop, and they
		// idle instead of attacking when the target is beyond attackDistance.
		if (think == CHAR_THINK.WALLGUARD) {
			if (mv_dist > attackDistance) {
				stopAction = CHAR_MODE.IDLE;
			}
			onStop();
			return;
		}
	}
	
	protected virtual bool canDoAutoSkill() {
		return true;	
	}
	
	/// <summary>
	/// SCREAM spawns a push effect parented to this character, reaching 100 ahead over 1 s. SUMMON
	/// raises a linked character from every eligible fallen character within attackRange.
	/// </summary>
	protected virtual void DoAutoSkill() {
		switch (strategy) {
		case UNIT_STRATEGY.SCREAM:
			GameObject gob = Instantiate(GamePreloaded.instance.harpyScream, ground_tf.position, Quaternion.identity) as GameObject;
			gob.transform.parent = _transform;
			PushObject push = gob.AddComponent<PushObject>();
			push.direction = _transform.forward;
			push.distance = 100;
			push.time = 1;
			push.side = side;
			push.Init();
			
		    if(myUnit != null) {
				myUnit.SeReq3D(94, ground_tf.position);
		    }
			break;
		case UNIT_STRATEGY.SUMMON:
			
			spawnedUnits = 0;
			
			// Candidate bodies come from CharManager in SceneID 1 and from both replay unit lists
			// in SceneID 4; other scenes gather none.
			List<GameCharacter> charsLists = new List<GameCharacter>();
			if(GameCurrentData.SceneID == 1) {
				List<GameCharacter> allies = CharManager.instance.GetAllies(side);
				List<GameCharacter> enemies = CharManager.instance.GetTargets(side);
				charsLists.AddRange(allies);
				charsLists.AddRange(enemies);
			}
			else if(GameCurrentData.SceneID == 4) {
				List<GameCharacter> charsReplyP1 = new List<GameCharacter>();
				ReplayUnit[] _punitReplay = ReplayMain.replay.replayer.PAunits;
				for (int i = 0; i < _punitReplay.Length; i++) {
					List<ReplayChar> chars = _punitReplay[i].chars;
					for (int j = 0; j < chars.Count; j++) {
						charsReplyP1.Add(chars[j].gchar);
					}
				}
				charsLists.AddRange(charsReplyP1);
				
				List<GameCharacter> charsReplyP2 = new List<GameCharacter>();
				ReplayUnit[] _eunitReplay = ReplayMain.replay.replayer.PEunits;
				for (int i = 0; i < _eunitReplay.Length; i++) {
					List<ReplayChar> chars = _eunitReplay[i].chars;
					for (int j = 0; j < chars.Count; j++) {
						charsReplyP2.Add(chars[j].gchar);
					}
				}
				charsLists.AddRange(charsReplyP2);
			}
			
			xtraBakedChar.Clear();
			foreach(GameCharacter gamec in charsLists) {
				
				if (gamec.jw <= 0) { continue; }
				float d = Vector3.Distance(_transform.position,gamec._transform.position);
				if(d > attackRange) {
					continue;
				}
				
				gamec.curAction = CHAR_MODE.TENGOKU;
				if(gamec.bonesGO != null) {
					Destroy(gamec.bonesGO);
					gamec.bonesGO = null;
				}
				
				gamec.jw = 0;
				
				GameObject dead = Instantiate(GamePreloaded.instance.deadArise, gamec._transform.position, Quaternion.identity) as GameObject;
				
				// The effect size scales with attackRange against a base of 200: a range of 100
				// halves startSize.
				if(attackRange != 200) {
					ParticleSystem[] parts = dead.GetComponents<ParticleSystem>();
					for(int px = 0; px < parts.Length; px++) {
						parts[px].startSize = parts[px].startSize * (attackRange / 200);
					}
				}					
				
				// Only SceneID 1 spawns real characters, at one level above this character; they
				// start hidden and are registered with the unit and the recorder.
				if(GameCurrentData.SceneID == 1) {
					
					CharManager.instance.PrepareCharByName(link_card.prefab, side, false);
					
					GameCharacter gc = CharManager.instance.SpawnAttacker(link_card, side, gamec._transform.position, HomeMain.home.stage_root.transform, CHAR_THINK.CHARGE, Level + 1, 0, false);
					
					gc.ToggleVisibility(false);
					gc.isXtraSpawn = true;
					if(myUnit != null) {
						myUnit.AddXtraUnit(gc, gamec._transform.position, 0.5f, gamec._transform.position);
					}
					
					xtraBakedChar.Add(gc);
					
					if(HomeMain.home.recorder != null) {
						HomeMain.home.recorder.AddXtraChars(gc);	
					}
				}
				spawnedUnits++;
			}
			
			if(spawnedUnits > 0) {
				if(myUnit != null) {
					myUnit.SeReq3D(93, ground_tf.position);
				}
				Instantiate(GamePreloaded.instance.summonDeadRing, _transform.position, Quaternion.identity);
				if(GameCurrentData.SceneID == 1) {
					myUnit.UpdateHealth();
				}
				CharManager.instance.AddExtraBakedCharachters(xtraBakedChar);
			}
			break;
		}
	}
	
	public virtual void doSpawn () {
	}
	
	public virtual void preSpawn() {
	}
	
	/// <summary>
	/// Burst attackers wait for the burst to finish, and ranged attackers need at least one waiting
	/// bullet; anyone else can always attack.
	/// </summary>
	protected bool canAttack() {
		if (burst != null) {
			if (burst.state != BULLET_STATE.WAITING) {
				return false;
			}
		} else if (nBullets > 0) {
			for (int i = 0; i < nBullets; i++) {
				if (bullets[i].state == BULLET_STATE.WAITING) {
					return true;
				}
			}
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Ends an attack on a wall, since a wall target found with the old grid may no longer apply.
	/// </summary>
	public void ResetPaths() {
		
	    //should be called when the grid/paths are being reset....
		//gotta clear some things that might not be valid anymore...
		if (curAction == CHAR_MODE.ATTACKING) {
			
			if(mapObjectTarget != null) {
				MapBuilding mb = (mapObjectTarget as MapBuilding);
				if(mb != null && mb.type == BUILDING_TYPE.WALL) {
				    EndTargetAttack();
				}
			}
		}
	}
	
	/// <summary>
	/// Path-search callback. The path is used only when it ends within 5 of mv_goto_pos; otherwise
	/// a blocking wall from HitWallObject is attacked if it belongs to the other side, or the
	/// character idles.
	/// </summary>
	public void OnPathComplete (Path p) {
 		isFindingPath = false;
		
		bool doClear = true;
		
			if (!p.error) {
				Vector3 v = p.vectorPath[p.vectorPath.Count - 1];
				if(Vector3.Distance(mv_goto_pos, v) < 5) {
					mv_isMoving = true;
					doClear = false;
					currentWaypoint = 0;
				}
			}
		
		if (doClear && HitWallObject != null) {
			if(HitWallObject.side != side) {
				charTarget = null;
				
				mapObjectTarget = HitWallObject;
				stopAction = CHAR_MODE.ATTACKING;
				onStop();
			} else {
				stopAction = CHAR_MODE.IDLE;
				onStop();
			}
		}
	}
	
	/// <summary>
	/// Run by onStop when a move ends with ATTACKING. It confirms the target is still reachable,
	/// then faces it and switches to attacking.
	/// </summary>
	protected virtual void StartAttack() {
		
		if(state == CHAR_STATE.DEAD) {
			return;
		}
		
		if (mapObjectTarget != null || charTarget != null) {
			if (charTarget != null) {
				Vector3 diff = charTarget.ground_tf.position - ground_tf.position;
				float d = diff.magnitude;
				float buff = (charTarget != null) ? charTarget.attackBuffer : 10;
				// A character target counts as in reach when the gap minus this character's
				// attackBuffer is at most attackDistance; otherwise the attack is dropped and a
				// new target is chosen.
				if (d - attackBuffer <= attackDistance) {
					FacePostion (charTarget.ground_tf.position);
					curAction = CHAR_MODE.ATTACKING;
					if(myUnit != null) {
						myUnit.AttackedUnit(charTarget);
					}
				} else {
					EndTargetAttack();
				}
			}
			
			if (mapObjectTarget != null) {
				Vector3 diff = mapObjectAttackPosition  - ground_tf.position;
				
				float d = diff.magnitude;
				 
				// Map objects are checked against the stored attack position with 20 units of
				// slack, or the character target's buffer plus 10. When too far, everything is
				// dropped and retargeting waits 3 s.
				float buff = (charTarget != null) ? charTarget.attackBuffer + 10 : 20;
				
				if (d <= attackDistance + buff) {
					FacePostion (mapObjectAttackPosition);
					curAction = CHAR_MODE.ATTACKING;
				} else {
					mapObjectTarget = null;
					charTarget = null;
					SetIdle();
					adjustTimer = 3f; //try wandering clear...
				}
			}
		} else {
			SetIdle();
		}
		attackTimes = 0;
	}
	
	/// <summary>
	/// Returns null for any combination not listed, such as a healer asking for buildings; callers
	/// must handle null.
	/// </summary>
	private List<MapBuilding> GetObjectTargets () {
		if (targetFriend) {
			if (attackType == ATTACK_TYPE.REPAIR) {
				return BuildingManager.instance.GetAllFriendlyTargets (side);
			}
		} else if (attackType == ATTACK_TYPE.DAMAGE) {
			return BuildingManager.instance.GetAllTargets (side);
		}
		return null;
	}
	
	private List<GameCharacter> GetCharTargets () {
		if (targetFriend) {
			if (attackType == ATTACK_TYPE.HEAL || attackType == ATTACK_TYPE.ATTACKBOOST || attackType == ATTACK_TYPE.DEFENSEBOOST) {
				return CharManager.instance.GetAllies(side);
			}
		} else if (attackType == ATTACK_TYPE.DAMAGE) {
			return CharManager.instance.GetTargets (side);
		}
		return null;
	}
	
	public bool HasTarget() {
		return (charTarget != null || mapObjectTarget != null);
	}
	
	/// <summary>
	/// With onlyBuildings, only a map object target is dropped and unit targets stay; without it,
	/// all targets go and a living character stops and idles.
	/// </summary>
	public virtual void ClearAttack(bool onlyBuildings = false) {
		
		rangeRandomUnit = null;
		
		if (!onlyBuildings) {
			unitTargets.Clear ();
			
			charTarget = null;
			mapObjectTarget = null;
			if (state != CHAR_STATE.DEAD) {
				stopAction = CHAR_MODE.IDLE;
				onStop();
			}
			
		} else if (mapObjectTarget != null) {
			mapObjectTarget = null;
			if (state != CHAR_STATE.DEAD) {
				stopAction = CHAR_MODE.IDLE;
				onStop();
			}
		}
	}
	
	/// <summary>
	/// Main retarget for damage dealers. A live map object target comes first; otherwise a
	/// character is picked from unitTargets. Shield stance, mv_wait, a lock or death block it.
	/// </summary>
	public virtual void AttackTarget() {
		if (state == CHAR_STATE.DEAD || isLockedOnTarget || mv_wait > 0 || think == CHAR_THINK.SHEILD) { return; }
		
		if (attackType == ATTACK_TYPE.DAMAGE) {
			adjustTimer = 0.5f;
		}
		Vector3 final, p2;
		if (mapObjectTarget != null && mapObjectTarget.state < BUILDING_STATE.CONFIRMED) {
			p2 = mapObjectTarget.GetClosestAttackPoint (ground_tf.position);
			final = p2;
			Vector3 diff = final - ground_tf.position;
			float dist = diff.magnitude;
			diff.Normalize();
			// Stops attackDistance minus 3 short of the building's closest attack point. Example:
			// 100 away with attackDistance 40 stops 37 short. When already closer, it stops 3
			// short if more than 10 away, else right at the point.
			float ad = attackDistance - 3;
			if (dist < attackDistance) {
				if (dist > 10) {
					ad = dist - 3;
				} else {
					ad = dist;
				}
			}
			final = final - (diff * ad);
			mapObjectAttackPosition = final;
			
			stopAction = CHAR_MODE.ATTACKING;
			SetGoTarget (final);
		} else if (unitTargets.Count > 0) {
			
			Vector3 gp = ground_tf.position;
			
			float d = 0;
			UnitChar target = null;
			float closest = float.MaxValue;
			
			// Ranged or very fast attackers pick a random hittable member of the nearest unit that
			// is not all dead, and keep it while in reach. Others take the nearest hittable member
			// across all units.
			if (nBullets > 0 || moveSpeedMax >= 100) {
				UnitObject closestUnit = null;
				if (rangeRandomUnit != null && rangeRandomUnit.gchar.state != CHAR_STATE.DEAD) {
					closest = Vector3.Distance(rangeRandomUnit.gchar.transform.position, gp);
					if (closest - 30 < attackRange) {
						target = rangeRandomUnit;
						closest = 0;
					} else {
						rangeRandomUnit = null;
						AttackTarget();
					}
				} else {
					rangeRandomUnit = null;
					foreach (UnitObject unitTarg in unitTargets) {
						if (unitTarg.isAllDead) {
							continue;
						}
						d = Vector3.Distance(unitTarg.centerObj.transform.position, gp);
						if (d < closest) {
							closestUnit = unitTarg;
							closest = d;
						}
					}
					if (closestUnit != null) {
						int tryCount = 0;
						while (target == null) {
							int index = UnityEngine.Random.Range(0, closestUnit.units.Count);
							GameCharacter po = closestUnit.units[index].gchar;
							if (po.state == CHAR_STATE.DEAD || po.objID == objID || isTarget(po.targetType) == false) {
								tryCount++;
								if (tryCount > 100) { return; }
								continue;
							}
							target = closestUnit.units[index];
							closest = Vector3.Distance(po.transform.position, gp);
							if (closest - 30 < attackRange) {
								closest = 0;
								rangeRandomUnit = target;
							}
						}
					}
				}
			} else {
				foreach (UnitObject unitTarg in unitTargets) {
					foreach (UnitChar uc in unitTarg.units) {
						GameCharacter po = uc.gchar;
						if (po.state == CHAR_STATE.DEAD || po.objID == objID || isTarget(po.targetType) == false) {
							continue;
						}
						d = Vector3.Distance(po.transform.position, gp);
						if (d < closest) {
							target = uc;
							closest = d;
						}
					}
				}
			}
			
			charTarget = null;
			if(target != null) {
				// CHARGE thinkers engage regardless of distance. For a random pick within
				// attackRange plus 30, closest was set to 0 so it passes.
				if(closest < attackRange || think == CHAR_THINK.CHARGE) {    //close enough to see or end game target everyone
					charTarget = target.gchar;
					
					p2 = charTarget.ground_tf.position;
					final = charTarget.ground_tf.position;
					float buff = (charTarget != null) ? charTarget.attackBuffer : 10;
					Vector3 diff = final - ground_tf.position;
					float dist = diff.magnitude;
					diff.Normalize();
					float ad = attackDistance;
					if (dist < attackDistance) {
						ad = dist;
					} else {
						ad += 3;
					}
					
					final = p2 - (diff * ad);
					stopAction = CHAR_MODE.ATTACKING;
					
					// Ranged attackers (attackDistance over 50) ignore their own buffer here.
					// CHARGE strategy moves with doTarget false; others let the cell search use
					// any free cell. Already in reach, onStop starts the attack in place.
					float abFix = attackDistance > 50 ? 0 : attackBuffer;
					if(dist - abFix > attackDistance) {
						SetGoTarget (final, (strategy != UNIT_STRATEGY.CHARGE));
					}
					else {
						onStop();
					}
					return;
				}
			}
			SetIdle();
		}
	}
	
	public virtual void SetQuad2D() {
	}
	
	public virtual void SetDisplay(int dm) {
	}
	
	public void ModifyAttack(bool modOn, bool clearAtk = true) {
	}
	
	/// <summary>
	/// In SHEILD think, AttackTarget does nothing, movement steps shrink to SKIPT, and TakeDamage
	/// raises defense by 10%.
	/// </summary>
	public virtual void ShieldStance() {
		charTarget = null;
		mapObjectTarget = null;
		if (state != CHAR_STATE.DEAD) {
			stopAction = CHAR_MODE.IDLE;
			onStop();
		}
		think = CHAR_THINK.SHEILD;
	}
	
	public virtual void RemoveTactics() {
		think = CHAR_THINK.SPAWN;
		ModifyAttack(false, true);
		if (unitTargets.Count > 0 || mapObjectTarget != null) {
			EndTargetAttack();
		} else {
			SetIdle();
		}
	}
	
	/// <summary>
	/// Removes only the last entry whose UnitId matches.
	/// </summary>
	public virtual void RemoveTargetUnit(UnitObject target) {
		for (int i = unitTargets.Count - 1; i >= 0; i--) {
			if (unitTargets[i].UnitId == target.UnitId) {
				unitTargets.RemoveAt(i);
				break;
			}
		}
	}
	
	public virtual void SetTargetMapObject(MapObject mo) {
		mapObjectTarget = mo;
	}
	
	public virtual void SetTargetUnits(UnitObject target) {
		unitTargets.Add(target);
	}
	
	/// <summary>
	/// Nearest-target pick for support and mixed attackers. Buildings are considered only for
	/// non-support attackers that are not DEFENDING; afterwards a character from the first target
	/// unit, if any, overrides the building.
	/// </summary>
	public virtual void AttackClosestTarget(bool useCollision = true) {
		if (state == CHAR_STATE.DEAD || isLockedOnTarget || mv_wait > 0 || curAction == CHAR_MODE.ATTACKING) { return; }
		
		float dist = 0;
		int theOne = -1;
		float closest = float.MaxValue;
		bool isSupport = attackType == ATTACK_TYPE.HEAL || attackType == ATTACK_TYPE.ATTACKBOOST || attackType == ATTACK_TYPE.DEFENSEBOOST;
		bool isBuilding = true;
		Vector3 diff;
		Vector3 gp = ground_tf.position;
		
		isDefendBase = false;
		charTarget = null;
		mapObjectTarget = null;
		
		List<MapBuilding> builds = GetObjectTargets ();
		if (!isSupport && !isDefendBase && think != CHAR_THINK.DEFENDING && builds != null) {
			for (int i = 0; i < builds.Count; i++) {
				MapBuilding building = builds[i];
				// Confirmed buildings, trees, resources and walls are never chosen, and a repairer
				// skips buildings already at full HP.
				if (building.state >= BUILDING_STATE.CONFIRMED || building.type == BUILDING_TYPE.TREE) {
					continue;
				}
				if (building.type == BUILDING_TYPE.RESOURCE) {
					continue;
				}
				if (building.type == BUILDING_TYPE.WALL) {
					continue;
				}
				diff = building.transform.position - gp;
				dist = diff.magnitude;
				if (dist < closest) {
					if (attackType == ATTACK_TYPE.REPAIR && building.hp >= building.HP) {
						continue;
					}
					theOne = i;
					closest = dist;
				}
			}
		}
		
		if (unitTargets != null && unitTargets.Count > 0) {
			List<GameCharacter> candidates = new List<GameCharacter>();
			for (int i = 0; i < unitTargets[0].units.Count; i++) {
				GameCharacter po = unitTargets[0].units[i].gchar;
				// Healers prefer wounded members and fall back to any living member when none is
				// wounded. The pick is random, and closest is set 10 under attackRange so it
				// always passes the range test.
				if (attackType == ATTACK_TYPE.HEAL) {
					if (po.state != CHAR_STATE.DEAD && po.hp < po.HP) {
						candidates.Add(po);
					}
				} else if (po.state != CHAR_STATE.DEAD) {
					candidates.Add(po);
				}
			}
			if (attackType == ATTACK_TYPE.HEAL && candidates.Count == 0) {
				for (int i = 0; i < unitTargets[0].units.Count; i++) {
					if (unitTargets[0].units[i].gchar.state != CHAR_STATE.DEAD) {
						candidates.Add(unitTargets[0].units[i].gchar);
					}
				}
			}
			if (candidates.Count > 0) {
				charTarget = candidates[UnityEngine.Random.Range(0, candidates.Count)];
				theOne = 1;
				closest = attackRange - 10;
				isBuilding = false;
			}
		}
		
		float gridW = GridManager.instance.gridW;
		if (theOne >= 0) {
			// A building may also be chosen when it is closer than 35% of the grid width: with
			// gridW 200, anything within 70.
			if (closest < attackRange || isDefendBase || (isBuilding && closest < gridW * 0.35f)) {
				Vector3 p2, final;
				if (isBuilding) {
					MapBuilding building = builds[theOne];
					mapObjectTarget = building;
					final = building.GetClosestAttackPoint(ground_tf.position);
					p2 = final;
				} else {
					final = charTarget.ground_tf.position;
					p2 = charTarget.ground_tf.position;
				}
				Vector3 toTarget = p2 - ground_tf.position;
				float distance = toTarget.magnitude;
				toTarget.Normalize();
				float ad = attackDistance;
				if (isBuilding) {
					if (distance < attackDistance) {
						ad = distance;
					}
					final = p2 - (toTarget * ad);
					mapObjectAttackPosition = final;
				} else {
					// Character approaches stop attackDistance plus the target's buffer short,
					// with no buffer for ranged attackers. A support unit already in reach stops
					// and acts without moving.
					float buff = (charTarget != null) ? charTarget.attackBuffer : 10;
					if (attackDistance > 50) {
						buff = 0;
					}
					if (distance < attackDistance) {
						ad = distance;
					} else {
						ad += buff;
					}
					final = p2 - (toTarget * ad);
				}
				stopAction = CHAR_MODE.ATTACKING;
				if (isSupport && distance < attackDistance) {
					onStop();
					return;
				}
				SetGoTarget (final, true);
				return;
			}
		}
		
		switch (think) {
		case CHAR_THINK.CHARGE:
			SetIdle();
			break;
		case CHAR_THINK.SPAWN:
		case CHAR_THINK.PATROL:
		case CHAR_THINK.WALLGUARD:
			SetIdle();
			break;
		case CHAR_THINK.DEFENDING:
			SetIdle();
			break;
		}
		if (!mv_isMoving) {
			SetIdle();
		}
	}
	
	/// <summary>
	/// Linear search of the hit types this character may strike; an empty hitTargets array matches
	/// nothing.
	/// </summary>
	private bool isTarget(TARGET_TYPE tt) {
		for (int i = 0; i < hitTargets.Length; i++) {
			if (tt == hitTargets[i]) {
				return true;	
			}
		}
		return false;
	}
	
	/// <summary>
	/// Records a signed turn for procMove to perform, positive when the cross product's y is
	/// positive. Turns of 10 degrees or less are ignored. force, or a rotateSpeed of 0, skips
	/// turning.
	/// </summary>
	public virtual void FacePostion(Vector3 p, bool force = false) {
		if (!force) {
			
			if (modelAttrib.rotateSpeed > 0) {	
				toFacePosition = p - ground_tf.position;
				toFacePosition.y = 0;
				toFacePosition.Normalize();
				float r = Vector3.Angle (_transform.forward, toFacePosition);
				if (r > 10) {
					if (Vector3.Cross (_transform.forward, toFacePosition).y > 0) {
						faceRotateAmount = r;
					} else {
						faceRotateAmount = -r;
					}
				} else {				
					faceRotateAmount = 0;
				}
			}
		}
		else {
			faceRotateAmount = 0;
		}
	}
	
	public virtual void SetIdle() {
		curAction = CHAR_MODE.IDLE;
	}
	
	/// <summary>
	/// Freezes in place for tim seconds with no get-up phase afterwards; hidden or dead characters
	/// are unaffected.
	/// </summary>
	public virtual void Freeze(float tim) {
		if(!curVis || state == CHAR_STATE.DEAD) {
			return;	
		}
		stun_time = tim;
		getUpTime = 0;
		being.Set(CHAR_BEING.FREEZE, tim, 0);
	}
	
	/// <summary>
	/// At zero HP nothing happens, so a dying character cannot be healed back. Healing is capped at
	/// HP: 90 of 100 healed by 30 gives 100.
	/// </summary>
	public virtual void Recover(float hp) {
		
		if (state == CHAR_STATE.DEAD) { return; }
		
	    if(mHP == 0) { return; }
	    
		mHP += hp;
		if (mHP > HP) { mHP = HP; }
		SetHp();
	}
	
	/// <summary>
	/// A falltime of 0 makes the character immune to knockdowns. Otherwise it lies stunned for the
	/// given time, or falltime when time is not positive, then spends 1 s getting up.
	/// </summary>
	public virtual void FallDown(float time = 0) {
		if(falltime == 0) { return; }
		if(time <= 0) {
			stun_time = falltime;
			getUpTime = 1;
		} else {
			stun_time = time;	
			getUpTime = 1;
		}
	}
	
	public bool IsDamaged() {
		return (mHP < HP);
	}
	
	/// <summary>
	/// Damage is reduced by status-adjusted defense with a minimum of 1: 50 damage against 60
	/// defense still removes 1 HP. A roll of 81 to 99 (19%) requests a hit sound picked by sex.
	/// </summary>
	public virtual void TakeDamage(float dmg, GameCharacter atkchar = null, MapObject mobj = null, float stun = 0, float stun_force = 50) {
		if (state == CHAR_STATE.DEAD) { return; }
		
		float def = being.GetDef(defense);
		
		int _rr = UnityEngine.Random.Range(0, 100);
		if(_rr > 80) {
			if(myUnit != null) {
				myUnit.SeReq3D((sex == 0) ? 25 : 26, ground_tf.position);
			}
		}
		if (def > 0) {
			
			if (think == CHAR_THINK.SHEILD) {
				def *= 1.1f;
			}
			
			// Race-based reductions apply only when the attacker's race is 1 or 13 and this
			// character is moving with no target of its own.
			if (atkchar != null) {
				if (atkchar.card.race == 1 || atkchar.card.race == 13) {
					if (mv_isMoving && charTarget == null && mapObjectTarget == null) {
						if (card.race == 3) {
							dmg *= 0.75f;
						}
						if (card.race == 11) {
							dmg *= 0.5f;
						}
						if (card.race == 7) {
							dmg *= 0.65f;
						}
					}
				}
			}

		}
		

		dmg -= def;
		
		if (dmg <= 1) { 
			dmg = 1;	
		}
		mHP -= dmg;
		
		// OnDestroyed runs once HP reaches zero. The HP is then pinned at 0 before the death
		// handling starts.
		if (mHP <= 0f) {
			mHP = 0;
			OnDestroyed();
		} else {
			SetHp();
			// Knockback pushes the survivor backwards along its flattened facing at stun_force
			// units per second, and only for characters that can fall.
			if (mHP > 0 && stun > 0 && falltime > 0) {
				stun_dir_force = stun_force;
				stun_dir = -_transform.forward;
				stun_dir.y = 0;
				stun_dir.Normalize();
				FallDown(stun);
			}
		}
	}
	
	/// <summary>
	/// Clears targets and the lock, idles, then picks a new target immediately, using the friendly
	/// or hostile search as targetFriend decides.
	/// </summary>
	public void EndTargetAttack() {
		
		if(state == CHAR_STATE.DEAD) {
			return;
		}
		
		mapObjectTarget = null;
		charTarget = null;
		
		rangeRandomUnit = null;
		
		SetIdle();
		
		isLockedOnTarget = false;
		
		if (targetFriend) {
			AttackClosestTarget (true);
		} else {
			AttackTarget();
		}
	}
	
	private void SetHp() {
	}
	
	public virtual void Reset() {
		curAction = CHAR_MODE.IDLE;
		stopAction = CHAR_MODE.IDLE;
		onStop();
	}
	
	/// <summary>
	/// Restores full HP and a clean status, then ClearAttack stops the character with no targets.
	/// </summary>
	public virtual void Revive() {
		
		stopAction = CHAR_MODE.IDLE;
		curAction = CHAR_MODE.IDLE;
		state = CHAR_STATE.ALIVE;
		hp = HP;
		being.Set(CHAR_BEING.OK, 0, 0);
		
		ClearAttack(false);
	}
	
	public virtual void SetVictory() {
		if(state != CHAR_STATE.DEAD) {
			curAction = CHAR_MODE.VICTORY;
		}	
	}
	
	/// <summary>
	/// Goes through onStop, so the character also claims its cell before SetVictory runs;
	/// SetVictory alone only changes curAction.
	/// </summary>
	public void Victory() {
		if(state != CHAR_STATE.DEAD) {
			stopAction = CHAR_MODE.VICTORY;
			onStop();
		}	
	}
	
	/// <summary>
	/// The DEAD state check makes the death handling run only once. It frees both grid cells so
	/// other characters can use them.
	/// </summary>
	protected virtual void OnDestroyed() {
		
		if(state != CHAR_STATE.DEAD) {
			
			curAction = CHAR_MODE.DYING;
			
			mv_isMoving = false;
			
			stun_time = 0;
			getUpTime = 0;
			
			being.Set(CHAR_BEING.OK, 0, 0);
			
			state = CHAR_STATE.DEAD;
			
			if (fillingCell != null) {
				
				fillingCell.isFull = false;
				fillingCell.fillObj = null;
				fillingCell = null;
			}
			
			if (targetCell != null) {
				targetCell.isTarg = false;
				targetCell.targObj = null;
				targetCell = null;
			}
			
			//move the explosive back to be so we can use it for the explode
			if (explosives != null && explosives.Length > 0) {
				Transform stuff = _transform.Find("explosive");
				if(stuff == null) { stuff = _transform; }
				for(int i = 0; i < explosives.Length; i++) {
					if(explosives[i] != null && explosives[i].tf != null) {
						explosives[i].tf.parent = stuff;
					}
				}
			}
			
			if(GameCurrentData.SceneID == 1 && HomeMain.home.recorder != null && !this.isXtraSpawn) {
				HomeMain.home.recorder.SetCharDie(side, objID);	
			}
			
			// SPLIT spawns splitNum linked characters one level higher, sent to random offsets of
			// -90 to 89 on x and z. In SceneID 1 it also blasts radius 50 at triple attack,
			// restoring attackPower afterwards, then hides this body.
			if(strategy == UNIT_STRATEGY.SPLIT) {
				xtraBakedChar.Clear();
				for (int i = 0; i < modelAttrib.splitNum; i++) {
					if(GameCurrentData.SceneID == 1) {
			    		CharManager.instance.PrepareCharByName(link_card.prefab, side, false);
						GameCharacter gc = CharManager.instance.SpawnAttacker(link_card, side, _transform.position, HomeMain.home.stage_root.transform, CHAR_THINK.CHARGE, Level + 1, 0, false);
						gc.isXtraSpawn = true;
			    		if(myUnit != null) {
							myUnit.AddXtraUnit(gc, _transform.position, 0.8f, _transform.position + new Vector3(UnityEngine.Random.Range(-90, 90), 0, UnityEngine.Random.Range(-90, 90)));
			    		}
						 
						xtraBakedChar.Add(gc);
						
						gc.preSpawn();
						
						if(HomeMain.home.recorder != null) {
							HomeMain.home.recorder.AddXtraChars(gc);	
						}
					}
				}

				if(myUnit != null) {
					myUnit.SeReq3D(95, ground_tf.position);
				}
				
				Instantiate(GamePreloaded.instance.splitRocks, _transform.position, Quaternion.identity);
				
				if(GameCurrentData.SceneID == 1) {
					float a = attackPower;
					attackPower = attackPower * 3f;
					ExplodeHit(_transform.position, 50);
					attackPower = a;
					myUnit.UpdateHealth();
				}
				CharManager.instance.AddExtraBakedCharachters(xtraBakedChar);
				
				ToggleVisibility(false);
			}
			
			// BREAK does the same triple-power blast with radius 35 but spawns no characters.
			if(strategy == UNIT_STRATEGY.BREAK) {
				if(myUnit != null) {
					myUnit.SeReq3D(95, ground_tf.position);
				}
				
				Instantiate(GamePreloaded.instance.splitRocksSmall, _transform.position, Quaternion.identity);
				
				if(GameCurrentData.SceneID == 1) {
					float a = attackPower;
					attackPower = attackPower * 3f;
					ExplodeHit(_transform.position, 35);
					attackPower = a;
				}
				
				ToggleVisibility(false);
			}
			
		}
	}
	
	/// <summary>
	/// Keeps the floating UI facing the camera and hides it once b_ui_showTime runs out.
	/// </summary>
	private void UpdateGUI() {
		if (b_ui_shown == true) {
			b_ui.transform.rotation = cam.transform.rotation;
			b_ui_showTime = b_ui_showTime - dt;
			if (b_ui_showTime <= 0) {
				b_ui_shown = false;
				b_ui.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Element multiplier for damage: for example WATER against FIRE gives 1.5 and FIRE against
	/// WATER 0.7. Pairs not listed stay 1.0, and DARK attackers get 1.3 against anything except
	/// DARK and LIGHT.
	/// </summary>
	public static float GetElementRatio(ELEMENT atk, ELEMENT def) {
		float r = 1.0f;
		switch(atk) {
		case ELEMENT.FIRE:
			switch(def) {
			case ELEMENT.WATER: r = 0.7f; break;
			case ELEMENT.EARTH: r = 1.5f; break;
			case ELEMENT.LIGHT: r = 1.0f; break;
			}
			break;
		case ELEMENT.WATER:
			switch(def) {
			case ELEMENT.FIRE: r = 1.5f; break;
			case ELEMENT.EARTH: r = 0.7f; break;
			case ELEMENT.LIGHT: r = 1.0f; break;
			}
			break;
		case ELEMENT.EARTH:
			switch(def) {
			case ELEMENT.FIRE: r = 0.7f; break;
			case ELEMENT.WATER: r = 1.5f; break;
			case ELEMENT.LIGHT: r = 1.0f; break;
			}
			break;
		case ELEMENT.LIGHT:
			switch(def) {
			case ELEMENT.LIGHT: r = 1.0f; break;
			case ELEMENT.DARK: r = 1.5f; break;
			case ELEMENT.FIRE: r = 0.8f; break;
			case ELEMENT.WATER: r = 0.8f; break;
	    	case ELEMENT.EARTH: r = 0.8f; break;
			}
			break;
		case ELEMENT.DARK:
			switch(def) {
			case ELEMENT.DARK: r = 1.0f; break;
			case ELEMENT.LIGHT: r = 0.8f; break;
			default: r = 1.3f; break;
			}
			break;

		}
		return r;
	}
	
	/// <summary>
	/// Does nothing when already in the requested state. Showing restores a uniform originalScale,
	/// taken from the x scale in Init.
	/// </summary>
	public virtual void ToggleVisibility(bool setVis) {
		if(curVis != setVis) {
			
			curVis = setVis;
			
			if(curVis) {
				_transform.localScale = Vector3.one * originalScale;	
			} else {
				_transform.localScale = Vector3.zero;	
			}
			
		}
	}
	
	/// <summary>
	/// Picks the shadow prefab from HomeMain in SceneID 1 or ReplayMain in SceneID 4 when present,
	/// otherwise the first preloaded shadow. The copy is parented under the shadow object at the
	/// local origin with unit scale.
	/// </summary>
	public virtual GameObject AddShadow() {
	    GameObject shad = null;
		if (GameCurrentData.SceneID == 1 && HomeMain.home.shadow_inst != null) {
		    shad = GameObject.Instantiate(HomeMain.home.shadow_inst) as GameObject;	
		} else if (GameCurrentData.SceneID == 4 && ReplayMain.replay.shadow_inst != null) {
		    shad = GameObject.Instantiate(ReplayMain.replay.shadow_inst) as GameObject;	
		} else {
		    shad = GameObject.Instantiate(GamePreloaded.instance.shadows[0]) as GameObject;	
		}
		shad.transform.parent = shadow.transform;
		shad.transform.localPosition = new Vector3(0, 0, 0);
		shad.transform.localScale = new Vector3(1, 1, 1);
		return shad;		
	}
	
	public virtual void PlayRecordedAnim(int anim) {  }
}
