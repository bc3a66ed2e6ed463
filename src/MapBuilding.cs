/*
 * Runs one building on the map from setup to destruction and revival. Init builds the health
 * panel, target marker, model, attack points and damage points from child transforms, and Proc
 * runs every frame to drive the fall countdown and hide the panel after a timeout. Damage goes
 * UpdateDamage → TakeDamage, which either calls SetHp to resize the bar and swap smoke, or starts
 * a fall with an explosion and rubble. DestructionAnimate then sinks the building and calls
 * OnDestroyed, which frees grid cells and refreshes pathfinding; Revive undoes this. Gates cycle
 * through open, wait and close timers that ProcGate advances.
 */
using UnityEngine;

public class MapBuilding : MapObject
{
	//consts
	protected const float b_ui_timeOutSec = 2.0f;
	
	/// <summary>
	/// Set from Camera.main in Init, so Init must run before AddWarUI, AddMultiplayerUI, UpdateGUI
	/// or UpdateCamHt, which all read its rotation to turn panels toward the view.
	/// </summary>
	protected Camera cam;
	public BUILDING_TYPE type = BUILDING_TYPE.HOMEBASE;
	public int Level = 0;

	//fire animation
	protected GameObject[] smoke = new GameObject[2];
	
	public int Tower_id = 0;
	public float energyPlus = 0.0f;
	public bool isGate = false;
	public bool searched = false;
		
	public Vector3 rot = Vector3.zero;
	
	
	protected GameObject model;
	
	protected GameObject[] dmgmodel;

	protected Transform mTf;
	
	protected GameObject b_ui;
	protected GameObject mp_ui;
	protected float b_ui_showTime;
	
	public bool b_ui_shown = false;
	
	/// <summary>
	/// Full width of the health bar, read from hp_col's x scale in Init; SetHp scales the bar as a
	/// fraction of it.
	/// </summary>
	private float col_w;

	public TARGET_TYPE targetType = TARGET_TYPE.GROUND;
	public TARGET_TYPE[] hitTargets;

	
	protected Transform hp_bar;
	public GameCharacter defenderChar = null;
	
	public Transform[] attackPoints;
	public Transform[] damagePoints;
	public int hitsize = 1;

	public GameObject firePoint;
	public Transform rotatePart;
	
	private ParticleSystem bld_target;
	
	public int RubbleNum = 1;

	/// <summary>
	/// Kept so Revive can remove the explosion and rubble that TakeDamage spawned.
	/// </summary>
	private GameObject destructionGO=null;
	private GameObject rubbleGO=null;
	/// <summary>
	/// Seconds from the start of the fall to the OnDestroyed call.
	/// </summary>
	protected float DESTROY_TOTAL_TIME=0.3f;

	/// <summary>
	/// World height of the health panel when the fall starts; it is subtracted from origPos.y, so
	/// with origPos.y 0 and the panel at 5 the building ends at y -5.
	/// </summary>
	protected float destructY=0.0f;
	protected float destructionTime=0.0f;
	protected Vector3 destroyPosition = new Vector3();

	/// <summary>
	/// Gate timers run one after another: opening for 0.5 s, waiting for 10 s, then closing for 0.5
	/// s.
	/// </summary>
	private float openGateTime=0.0f;
	private float openWaitTime=0.0f;
	private float closeGateTime=0.0f;
	
	public void SetPos (Vector3 p)
	{
		this.gameObject.transform.position = p;
	}
	
	/// <summary>
	/// Builds the defender banner from warData. It copies the shared material before setting each
	/// texture, so other sprites that share that material keep their own texture; the league number
	/// is zero-padded, so 7 gives "0007".
	/// </summary>
	public void AddWarUI()
	{
		mp_ui = ResourceMan.Load_GUIGO (2);
		mp_ui.transform.parent = this.gameObject.transform;
		mp_ui.transform.localPosition = new Vector3 (50, 250, 100);		
		mp_ui.transform.localScale = Vector3.one * 2;
		
		guildDataObject guild = DataMaster.instance.warData.defenderGuild;
		
		exSprite guild_img	= mp_ui.transform.Find("guild").GetComponent<exSprite>();
		exSprite rank_img	= mp_ui.transform.Find("rank").GetComponent<exSprite>();
		shadowText nickname = mp_ui.transform.Find("nickname").GetComponent<shadowText>();
		shadowText urank	= mp_ui.transform.Find("urankbg/urank").GetComponent<shadowText>();
	
		nickname.SetText (DataMaster.instance.warData.defenderName);
		urank.SetText (DataMaster.instance.warData.defenderRank.ToString());
	
		Material mat_guild = new Material (guild_img.gameObject.GetComponent<Renderer>().sharedMaterial);
		mat_guild.mainTexture = DownloadManager.LoadTexture ("images/guild/guild_"+guild.gsymbol,1);
		guild_img.gameObject.GetComponent<Renderer>().material = mat_guild;
		
		Material mat_rank = new Material (rank_img.gameObject.GetComponent<Renderer>().sharedMaterial);
		mat_rank.mainTexture = DownloadManager.LoadTexture ("images/league/lea_"+DataMaster.instance.warData.defenderLeague.ToString("D4"),1);
		rank_img.gameObject.GetComponent<Renderer>().material = mat_rank;
		
		mp_ui.transform.rotation = cam.transform.rotation;
	}
	
	/// <summary>
	/// Same banner as AddWarUI, filled from multipData instead of warData.
	/// </summary>
	public void AddMultiplayerUI()
	{
		mp_ui = ResourceMan.Load_GUIGO (2);
		mp_ui.transform.parent = this.gameObject.transform;
		mp_ui.transform.localPosition = new Vector3 (50, 250, 100);		
		mp_ui.transform.localScale = Vector3.one * 2;
		
		guildDataObject guild =  DataMaster.instance.multipData.defenderGuild;
		
		exSprite guild_img	= mp_ui.transform.Find("guild").GetComponent<exSprite>();
		exSprite rank_img	= mp_ui.transform.Find("rank").GetComponent<exSprite>();
		shadowText nickname = mp_ui.transform.Find("nickname").GetComponent<shadowText>();
		shadowText urank	= mp_ui.transform.Find("urankbg/urank").GetComponent<shadowText>();
	
		nickname.SetText (DataMaster.instance.multipData.defenderName);
		urank.SetText (DataMaster.instance.multipData.defenderRank.ToString());
	
		Material mat_guild = new Material (guild_img.gameObject.GetComponent<Renderer>().sharedMaterial);
		mat_guild.mainTexture = DownloadManager.LoadTexture ("images/guild/guild_"+guild.gsymbol,1);
		guild_img.gameObject.GetComponent<Renderer>().material = mat_guild;
		
		Material mat_rank = new Material (rank_img.gameObject.GetComponent<Renderer>().sharedMaterial);
		mat_rank.mainTexture = DownloadManager.LoadTexture ("images/league/lea_"+DataMaster.instance.multipData.defenderLeague.ToString("D4"),1);
		rank_img.gameObject.GetComponent<Renderer>().material = mat_rank;
		
		mp_ui.transform.rotation = cam.transform.rotation;
	}
	
	/// <summary>
	/// The health panel is created only when HP &gt; 0. Buildings without it are ignored by
	/// TakeDamage and SetHp, so they can never be damaged or destroyed.
	/// </summary>
	public override void Init()
	{
		base.Init ();
		
		if (HP > 0)
		{
			b_ui = ResourceMan.Load_GUIGO (0);
			b_ui.transform.parent = this.gameObject.transform;
			// A "label" child sets where the panel sits; without one it uses a fixed local offset.
			Transform label = this.transform.Find ("label");
			if (label != null)
			{
				b_ui.transform.position = label.position;
			}
			else
			{
				b_ui.transform.localPosition = new Vector3 (0, 5, 50);
			}
			hp_bar = b_ui.transform.Find ("hp_col");
			col_w = hp_bar.localScale.x;
		
			hp = HP;
	
	
			b_ui_shown = false;
			b_ui.SetActive (false);
		}
	
		// Trees get no target marker. Homebases use a larger marker (380) than other buildings
		// (100).
		if (type != BUILDING_TYPE.TREE)
		{
			GameObject go = Instantiate (Resources.Load ("prefabs/util/bld_target")) as GameObject;
			bld_target = go.GetComponent<ParticleSystem>();
			if (bld_target != null)
			{
				if (type == BUILDING_TYPE.HOMEBASE)
					bld_target.startSize = 380.0f;
				else
					bld_target.startSize = 100.0f;
			}
			go.transform.parent = this.transform;
			go.transform.position = center;
			// The marker stays hidden until HighlightTarget(true).
			go.SetActive (false);
		}
			
		cam = Camera.main;
		
		Transform model_tf = this.transform.Find ("model");
		if (model_tf != null)
		{
			model = model_tf.gameObject;
			mTf = model_tf;
		}
		
		Transform grab_tf = this.transform.Find ("grab");
		if (grab_tf != null)
		{
			grab = grab_tf.gameObject;
			grab.SetActive (false);
		}
		
		Transform attkPts = this.transform.Find ("attackPoints");
		if (attkPts != null)
		{
			// Attack points are taken from the children of "attackPoints" in hierarchy order;
			// damage points below are gathered the same way.
			attackPoints = new Transform[attkPts.childCount];
			for (int i=0; i<attkPts.childCount; i++)
			{
				attackPoints[i] = attkPts.GetChild (i);
			}
		}
		
		Transform dmgPts = this.transform.Find ("damagePoints");
		if (dmgPts != null)
		{
			damagePoints = new Transform[dmgPts.childCount];
			for (int i=0; i<dmgPts.childCount; i++)
			{
				damagePoints[i] = dmgPts.GetChild (i);
			}
		}
		
		smoke[0] = null;
		smoke[1] = null;
	}
	
	public override void Proc ()
	{
		base.Proc ();
		
    	// The fall animation runs only while TakeDamage's countdown is positive.
    	if (destructionTime>0.0f)
    		DestructionAnimate();
    	
    	UpdateGUI ();
	}
	
	public void RandomRotation ()
	{
		// Needs a "model" child that has at least one child of its own. The integer Random.Range
		// excludes its maximum, so the angle is a whole degree from 0 to 359.
		Transform t = model.transform.GetChild (0);
		t.localEulerAngles = new Vector3 (0, Random.Range (0, 360), 0);
	}
	
	/// <summary>
	/// Scans every attack point linearly and returns the center when there are none. The comparison
	/// is strict, so on a tie at 10 and 10 units the earlier point wins.
	/// </summary>
	public override Vector3 GetClosestAttackPoint (Vector3 mypos)
	{
		if (attackPoints == null || attackPoints.Length == 0)
		{
			return center;
		}
		
		Vector3 targ = mypos;
		float closest = float.MaxValue;
		float d;
		for (int i=0; i<attackPoints.Length; i++)
		{
			d = Vector3.Distance (attackPoints[i].position, mypos);
			if (d < closest)
			{
				closest = d;
				targ = attackPoints [i].position;
			}
		}
		
		return targ;
	}
	
	public void UpdateDamage (float newhp)
	{
		// Converts an absolute health report into a damage amount, and ignores reports once the
		// building is falling or destroyed. For example, with mHP 80 and newhp 50 it applies 30
		// damage.
		if (state != OBJECT_STATE.FALLING && state != OBJECT_STATE.DESTROYED)
		{
			float dmg = mHP - newhp;
			// A zero HP report adds one extra point so mHP always drops below zero in TakeDamage.
			if (newhp == 0) dmg = mHP+1;
			TakeDamage(dmg);
		}
	}

	public override void TakeDamage (float dmg)
	{
		// No health panel means no health tracking, so damage is dropped.
		if (b_ui==null) return;
		mHP -= dmg;
		// Destruction starts once mHP reaches 0.
		if (mHP <= 0)
		{
			mHP = 0;
			// Hits that arrive during the fall countdown do not restart the fall or spawn a second
			// explosion.
			if (destructionTime<=0.0f)
			{
				state = OBJECT_STATE.FALLING;
				destructionTime = DESTROY_TOTAL_TIME;
				destructY = b_ui.transform.position.y;
				// The building sinks by the panel's height from its original position.
				destroyPosition = this.origPos;
				destroyPosition.y -= destructY;
				
				// The explosion effect depends on the type. The BONUS and OREBONUS branches cast
				// to their subclasses to show the payout, so those types must sit on those
				// classes. The amount is read here, before OreBonusBuilding.OnDestroyed resets
				// getOre.
				if (type==BUILDING_TYPE.HOMEBASE || type==BUILDING_TYPE.SIEGE)
				{
                    csound.SeReq(12);
					destructionGO = Instantiate(GamePreloaded.instance.bldBigExplosion,this.center,Quaternion.identity) as GameObject;
					RTSCam3.instance.Shake(1.0f, 5.0f, 0);
				}
				else if (type==BUILDING_TYPE.BONUS)
				{
                    csound.SeReq(12);
					destructionGO = Instantiate(GamePreloaded.instance.bldGoldExplosion,this.center,Quaternion.identity) as GameObject;
					destructionGO.GetComponent<NumberAndEffect>().text.SetText(((GoldBonusBuilding)this).getGold.ToString());
				}
				else if (type==BUILDING_TYPE.OREBONUS)
				{
                    csound.SeReq(9);
					destructionGO = Instantiate(GamePreloaded.instance.bldOreExplosion,this.center,Quaternion.identity) as GameObject;
					destructionGO.GetComponent<NumberAndEffect>().text.SetText(((OreBonusBuilding)this).getOre.ToString());
				}
				else 
				{
                    csound.SeReq(12);
					destructionGO = Instantiate(GamePreloaded.instance.bldSmallExplosion,this.center,Quaternion.identity) as GameObject;
					RTSCam3.instance.Shake(0.5f, 3.0f, 0);
				}
				
				// Rubble is chosen by RubbleNum and placed at ground level with the building's
				// rotation; if the prefab is missing, no rubble is spawned.
				GameObject rubble = Resources.Load ("prefabs/buildings/rubble/rubble_"+RubbleNum) as GameObject;
				if (rubble!=null)
				{
					Vector3 p = this.transform.position;
					p.y = 0;
					rubbleGO =Instantiate (rubble, p ,this.transform.rotation) as GameObject;
				}
			}
			
		}
		else
		{
			SetHp ();
		}
		
	}
	
	protected void DestructionAnimate()
	{
		// Counts down by frame time. When it expires it places the building at destroyPosition,
		// calls OnDestroyed, then clamps the timer to 0 so Proc stops calling this.
		if (destructionTime>0)
		{
			float dt = Time.deltaTime;
			destructionTime-= dt;
			
			if (destructionTime<=0.0f)
			{
				_tf.position = destroyPosition;
				OnDestroyed();
				destructionTime = 0;
			}
		}
	}
	
	public override void Repair (float rep)
	{
		// Repair is refused from DESTROYED onward in the enum's order, and health is capped at HP.
		if (state >= OBJECT_STATE.DESTROYED) return;
		mHP += rep;
		if (mHP > HP) mHP = HP;
		SetHp ();
	}
	
	/// <summary>
	/// Restores the model, collider, position and full health, and marks the grid cells again,
	/// which is the reverse of OnDestroyed. With mHP at HP, SetHp clears any smoke and leaves the
	/// panel hidden.
	/// </summary>
	public virtual void Revive ()
	{
		if (model != null)
		{
			model.SetActive(true);
			GetComponent<Collider>().enabled = true;
		}
		
		GridManager.instance.ToggleCells(grids, false);
		
		if (rubbleGO!= null)
		{
			Destroy (rubbleGO);
			rubbleGO = null;
		}
		
		if (destructionGO!= null)
		{
			Destroy (destructionGO);
			destructionGO=null;
		}
		
		_tf.position = origPos;
		destructionTime=0.0f;
		mHP = HP;
		state = OBJECT_STATE.IDLE;
		SetHp();
	}
	
	protected virtual void OnDestroyed ()
	{
		// Guards against a second run, which would repeat the star changes and pathfinder update.
		if (state == OBJECT_STATE.DESTROYED) return; //already destroyed
		
		// In scene 1, losing a homebase removes a type-0 star for the attacker side and adds one
		// for the other side.
		if ( GameCurrentData.SceneID==1 && type == BUILDING_TYPE.HOMEBASE)
		{
			if ( side == CHAR_SIDE.ATTACKER )
			{
				HomeMain.home.RemStar (center, 0);
			}
			else
			{
				HomeMain.home.AddStar (center, 0);
			}
		}
		
		state = OBJECT_STATE.DESTROYED;
		
		if (model != null)
		{
			model.SetActive(false);
			GetComponent<Collider>().enabled = false;
		}
		
		if (smoke[0] != null)
		{
			Destroy (smoke[0]);
			smoke[0]=null;
		}
		
		if (smoke[1] != null)
		{
			Destroy (smoke[1]);
			smoke[1]=null;
		}
		
		if (b_ui != null)
		{
			b_ui_showTime = 0.0f;
			b_ui_shown = false;
			b_ui.SetActive (false);
		}

		// Any defender standing on the wall drops to the ground, charges, and targets ground,
		// which reverses AddDefender.
		if (defenderChar != null)
		{
			defenderChar.transform.position = new Vector3 (defenderChar.transform.position.x, 0, defenderChar.transform.position.z);
			defenderChar.think = CHAR_THINK.CHARGE;
			defenderChar.targetType = TARGET_TYPE.GROUND;
		}
		
		// Freed cells and a refreshed pathfinder let units route through where the building stood.
		GridManager.instance.ToggleCells (grids, true);
		BuildingManager.instance.UpdatePathfinder ();
	}
	
	protected void UpdateGUI ()
	{	
		// Keeps the panel facing the camera and hides it once the timeout set by SetHp has passed.
		if (b_ui != null && b_ui_shown)
		{
			b_ui.transform.rotation = cam.transform.rotation;
			b_ui_showTime-= Time.deltaTime;
			if (b_ui_showTime <= 0)
			{
				b_ui_shown = false;
				b_ui.SetActive (false);
			}
		}
	}
	
	public void UpdateCamHt (float ht)
	{
		if (mp_ui != null)
		{
			mp_ui.transform.rotation = cam.transform.rotation;
			// Height maps to a 0–1 fraction that is clamped. For mp_ui, heights of 500 or less
			// give 0 and heights of 1700 or more give 1, so ht 1100 gives 0.5. The health panel
			// uses a span of 1100, reaching 1 at 1600.
			mp_ui.transform.localScale = Vector3.one * TweenFunc.linear (0.3f, 2.0f, Mathf.Clamp01((ht-500.0f)/1200.0f));
		}
		
		if (b_ui != null)
		{
			b_ui.transform.localScale = Vector3.one * TweenFunc.linear (1.0f, 4.0f, Mathf.Clamp01((ht-500.0f)/1100.0f));
		}
	}
	
	protected override void SetHp ()
	{
		if (b_ui == null) return;
		// Health fraction. The bar shrinks toward its left edge: with col_w 10 and p 0.4 the width
		// is 4 and the shift is -3, so the bar spans -5 to -1.
		float p = mHP / HP;
		
		float x = col_w * p;
		hp_bar.transform.localScale = new Vector3 (x, 1.7f, 1);
		hp_bar.transform.localPosition = new Vector3((-(col_w-x)/2), 0, -1.0f);
		
		// Any health below full, while not destroyed, shows the panel and resets its timeout to
		// b_ui_timeOutSec.
		if (state < OBJECT_STATE.DESTROYED && p < 1)
		{
			b_ui_showTime = b_ui_timeOutSec;
			b_ui_shown = true;
			b_ui.SetActive (true);
		}
		
		if (damagePoints !=null && damagePoints.Length >0)
		{
			// A fraction strictly between 0.25 and 0.5 gives medium smoke, 0.25 or less gives
			// heavy smoke, and 0.5 or more gives none; exactly 0.5 clears the smoke.
			if (p < 0.5f && p > 0.25f)
			{
				if (smoke[1]!=null)
				{
					Destroy (smoke[1]);
					smoke[1]=null;
				}
				if (smoke[0]==null)
				{
					// The instance at the first damage point becomes the parent of the others, so
					// destroying one object removes the whole group.
					smoke[0]= Instantiate (GamePreloaded.instance.bsmoke[0],damagePoints[0].position,Quaternion.identity)as GameObject;
					for (int i=1;i<damagePoints.Length;i++)
					{
						GameObject go = Instantiate (GamePreloaded.instance.bsmoke[0],damagePoints[i].position,Quaternion.identity)as GameObject;
						go.transform.parent = smoke[0].transform;
					}
					smoke[0].transform.parent = this.transform;

				}
			}
			else if (p <= 0.25f)
			{
				if (smoke[0]!=null)
				{
					Destroy (smoke[0]);
					smoke[0]=null;
				}
				if (smoke[1]==null)
				{
					smoke[1]= Instantiate (GamePreloaded.instance.bsmoke[1],damagePoints[0].position,Quaternion.identity)as GameObject;
					for (int i=1;i<damagePoints.Length;i++)
					{
						GameObject go = Instantiate (GamePreloaded.instance.bsmoke[1],damagePoints[i].position,Quaternion.identity)as GameObject;
						go.transform.parent = smoke[1].transform;
					}
					smoke[1].transform.parent = this.transform;
				}
			}
			else
			{
				if (smoke[0]!=null)
				{
					Destroy (smoke[0]);
					smoke[0]=null;
				}
				if (smoke[1]!=null)
				{
					Destroy (smoke[1]);
					smoke[1]=null;
				}
			}
		}
	}
	
	/// <summary>
	/// If the gate is already waiting open, this resets the wait to 10 s. It starts opening again
	/// if the gate is closing or was not already opening; calls made while it is opening have no
	/// effect.
	/// </summary>
	public void OpenGate ()
	{
		if (openWaitTime>0.0f)
		{
			//add more open time
			openWaitTime = 10.0f;
		}
		else if (closeGateTime>0.0f || openGateTime==0.0f)
		{
			closeGateTime = 0.0f;
			openGateTime = 0.5f;
		}
	}
	
	public void HighlightTarget (bool on)
	{
		if (bld_target != null)
			bld_target.gameObject.SetActive (on);
	}

	/// <summary>
	/// Must be called every frame. The gate rises 70 units with ease-out over 0.5 s; at
	/// openGateTime 0.25 the progress is 0.5. The pathfinder is refreshed when the gate is fully
	/// open and again when it is fully closed.
	/// </summary>
	public void ProcGate ()
	{
		float dt = Time.deltaTime;
		
		if (openGateTime>0.0f)
		{
			float p = TweenFunc.easeOutCubic (0, 1, 1.0f-(openGateTime/0.5f));
			_tf.position = Vector3.Lerp (origPos, origPos + (Vector3.up * 70), p);
			openGateTime -= dt;
			
			if (openGateTime<=0.0f)
			{
				openGateTime = 0;
				openWaitTime = 10.0f;
				BuildingManager.instance.UpdatePathfinder ();
			}
		}
		
		if (openWaitTime>0.0f)
		{
			openWaitTime -= dt;
			if (openWaitTime <= 0.0f)
			{
				openWaitTime = 0;
				closeGateTime = 0.5f;
			}
		}
		
		// Closing advances only while UnitsNotBehind(side) holds; otherwise the close timer pauses
		// and the gate stays raised.
		if (closeGateTime>0.0f && CharManager.instance.UnitsNotBehind (side))
		{
			float p = TweenFunc.easeOutCubic (0, 1, 1.0f-(closeGateTime/0.5f));
			_tf.position = Vector3.Lerp (origPos + (Vector3.up*70), origPos, p);
			closeGateTime-= dt;
			
			if (closeGateTime <= 0.0f)
			{
				closeGateTime = 0.0f;
				BuildingManager.instance.UpdatePathfinder ();
			}
		}
	}
	
	/// <summary>
	/// Sets the maximum and hp but leaves the current mHP unchanged.
	/// </summary>
	public void SetAttrib (float _hp)
	{
		HP = _hp;
		hp = HP;
	}
	
	public void AddDefender (GameCharacter gc)
	{
		// Only walls accept a defender, and only the first one. It is placed 15 units along x,
		// positive for the attacker side and negative otherwise, at height 30, and it targets air.
		if (type != BUILDING_TYPE.WALL) return;
		if (defenderChar == null)
		{
			defenderChar = gc;
			defenderChar.transform.position = new Vector3 (center.x+(side==CHAR_SIDE.ATTACKER?15:-15), 30, center.z);
			defenderChar.targetType = TARGET_TYPE.AIR;
		}
	}
}
