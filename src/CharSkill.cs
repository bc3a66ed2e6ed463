/*
 * Plays a character skill in two phases, driven by an outside per-frame call to Proc. The first
 * phase is an optional intro with a sliding slash, portrait images and elemental beams; the second
 * is the skill effect. The flow is INIT, then either INTRO or a 0.7 s wait, then POSITION, which
 * raises OnIntroFinished once and waits for SetPosition. SetPosition fills the GameSkill from the
 * card that InitSkillData loaded and switches to EFFECT, which lasts until the skill reports it is
 * finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharSkill : xUICanvas
{
	// ======
	// params
	// ======
	private const float SLOW_MO = 0.30f;
	// state
	private CHAR_SKILL_STATE _state;
	/// <summary>
	/// Every assignment zeroes work (the step index of ProcIntro) and the timer elap, so each state
	/// starts its timing from zero.
	/// </summary>
	public CHAR_SKILL_STATE state {
		get { return _state; }
		set {
			_state = value;
			work = 0;
			elap = 0;
		}
	}

	// --------------
	// common objects
	// --------------
	
	public GameObject	magicCircle;

	// -------------
	// inner objects
	// -------------
	GameObject		intro;
	exSprite		intro_bg;
	GameObject		intro_slide;
	/// <summary>
	/// Filled by StartChild, and its order sets the stagger order of the images in the intro.
	/// </summary>
	List<GameObject> 	intro_img = new List<GameObject>();
	List<Material>	 	intro_img_m = new List<Material>();
	public GameObject	skillLines;
	Material			slide_material;
	Color				slide_col;
	/// <summary>
	/// Divisor for elap in Proc; it equals Time.timeScale during an attacker's intro.
	/// </summary>
	float				slowmo = 1.0f;
	//param
	float				slideYPos;
	float				slideXPos;
	int					slide_dir = 1;
	float				yScale = 300;
	public Vector3		MoveTarget;
	GameSkill			skill;
	/// <summary>
	/// ElemID indexes BGColors and the beam arrays, so it must stay within 0..4.
	/// </summary>
	public int			SkillID 		= 1;
	public int			CharID 			= 1;
	public int			ElemID			= 1;
	public CHAR_SIDE	side;
	private int			work;
	private float		elap;
	private	float		dt;
	
	bool				isInit;
	bool				autoSetInput;
	public System.Action	OnIntroFinished;

	public GameObject[]	beamLeft 	= new GameObject[5];
	public GameObject[]	beamRight 	= new GameObject[5];
	Color[]				BGColors = new Color[5];
	int					rvariation;
	int 				beamix;

	public Texture		pic;
	int					skill_id;
	int					skill_grade;
	skillDataCard		skillCard;

	float seDelay;
	
	/// <summary>
	/// Caches children by name and hides the beams at once. A ...BeamR object goes into beamLeft
	/// and a ...BeamL object into beamRight; the index follows the element order fire, water,
	/// earth, light, dark.
	/// </summary>
	protected override void StartChild( Transform child ) {
		base.StartChild( child );
		
		if( child.name == "intro_bg" ) {
			intro_bg = child.GetComponent<exSprite>();
		}else if( child.name == "intro_img" ) {
			intro_img.Add( child.gameObject );
		}else if( child.name == "intro_slide" ) {
			intro_slide = child.gameObject;
			intro_slide.SetActive(true);
		}else if( child.name == "skill" ) {
			skill = child.gameObject.GetComponent<GameSkill>();
			skill.gameObject.SetActive(false);
		}else if( child.name == "skill_lines" ) {
			skillLines = child.gameObject;
		}else if (child.name == "FireBeamR") {
			beamLeft[0] = child.gameObject;
			beamLeft[0].SetActive(false);
		}else if (child.name == "FireBeamL") {
			beamRight[0] = child.gameObject;
			beamRight[0].SetActive(false);
		}else if (child.name == "WaterBeamR") {
			beamLeft[1] = child.gameObject;
			beamLeft[1].SetActive(false);
		}else if (child.name == "WaterBeamL") {
			beamRight[1] = child.gameObject;
			beamRight[1].SetActive(false);
		}else if (child.name == "EarthBeamR") {
			beamLeft[2] = child.gameObject;
			beamLeft[2].SetActive(false);
		}else if (child.name == "EarthBeamL") {
			beamRight[2] = child.gameObject;
			beamRight[2].SetActive(false);
		}else if (child.name == "LightBeamR") {
			beamLeft[3] = child.gameObject;
			beamLeft[3].SetActive(false);
		}else if (child.name == "LightBeamL") {
			beamRight[3] = child.gameObject;
			beamRight[3].SetActive(false);
		}else if (child.name == "DarkBeamR") {
			beamLeft[4] = child.gameObject;
			beamLeft[4].SetActive(false);
		}else if (child.name == "DarkBeamL") {
			beamRight[4] = child.gameObject;
			beamRight[4].SetActive(false);
		}
	}
	
	/// <summary>
	/// The intro prefab is attached before base.Start runs. This object then waits far off-screen
	/// until SkillInit moves it to the origin. The loop at the end expects StartChild to have
	/// filled every beam slot.
	/// </summary>
	protected override void Start() {
		intro	= Instantiate(Resources.Load("prefabs/util/skill_intro")) as GameObject;
		intro.name	= "intro";
		intro.transform.parent	= transform;
		intro.transform.localPosition	= Vector3.zero;
		base.Start();
		
		state	= CHAR_SKILL_STATE.INIT;
		transform.position	= new Vector3( 99999, 99999, 99999 );
		
		isInit			= true;
		autoSetInput	= false;
		
		BGColors[0]	= new Color(1.0f, 0.2705882f, 0.0f, 0.5f);
		BGColors[1]	= new Color(0.0f, 0.5843138f, 1.0f, 0.5f);
		BGColors[2]	= new Color(0.1176471f, 0.5960785f, 0.0f, 0.5f);
		BGColors[3]	= new Color(0.6196079f, 0.5764706f, 1.0f, 0.5f);
		BGColors[4]	= new Color(0.5647059f, 0.0f, 0.5254902f, 0.5f);
		
		slide_dir	= side == CHAR_SIDE.ATTACKER ? 1 : -1;
		slideXPos	= (side == CHAR_SIDE.ATTACKER ? 370 + BaseMain.MarginAdd : -370 - BaseMain.MarginAdd );
		for (int i = 0; i < beamLeft.Length; i++) {
			beamLeft[i].SetActive(false);
			beamRight[i].SetActive(false);
		}
	}
	
	//
	// called by singleton
	//
	public void Proc() {
		if( !isInit )
			return;
		
		dt	= Time.deltaTime;
		
		switch( state ) {
		case CHAR_SKILL_STATE.INIT:
			// If the intro is turned off (any setting other than the default 1), SkillInit repeats
			// each frame until 0.7 s of elap pass and then the state goes to POSITION. Otherwise
			// SkillInit runs once and the intro begins.
			SkillInit();
			// skip intro ?
			if( PlayerPrefs.GetInt("GAME_SETTING_SKILLINTRO_SHOW",1) != 1 ) {
				if( elap > 0.7f ) {
					elap	= 0;
					state	= CHAR_SKILL_STATE.POSITION;
				}
			}else
				state	= CHAR_SKILL_STATE.INTRO;
			break;
		case CHAR_SKILL_STATE.INTRO:
			ProcIntro();
			break;
		case CHAR_SKILL_STATE.POSITION:
			// auto input toggle
			if( !autoSetInput ) {
				// SkillInit clears autoSetInput, so OnIntroFinished fires once per skill.
				autoSetInput	= true;
				if( OnIntroFinished != null )
					OnIntroFinished();
			}
			break;
		case CHAR_SKILL_STATE.EFFECT:
			DoSkillEffect();
			break;
		case CHAR_SKILL_STATE.END:
			// nothing to do
			break;
		}
		// Time.deltaTime already includes Time.timeScale, so dividing by slowmo keeps the
		// attacker's intro in real time. At 60 fps with timeScale 0.3, dt is about 0.005, yet elap
		// still grows by about 0.0167 per frame.
		elap	+= dt / slowmo;
	}

	/// <summary>
	/// Copies the materials so that texture and color changes stay on this instance. Each intro
	/// image gets pic and starts transparent, the slash takes BGColors[ElemID], and the optional
	/// magic circle gets the element's circle texture.
	/// </summary>
	private void SkillInit() {
		transform.position	= new Vector3(0, 0, 0);
		intro.SetActive( false );
		
		// init intro images
		intro_img_m	= new List<Material>();
		for( int i = 0; i < intro_img.Count; ++i ) {
			Material m	= new Material( intro_img[i].GetComponent<Renderer>().sharedMaterial );
			m.mainTexture = pic;
			intro_img[i].GetComponent<Renderer>().material	= m;
			intro_img_m.Add( m );
			
			// fade in
			m.color	= new Color( .5f, .5f, .5f, 0 );
		}
		
		autoSetInput	= false;
		
		// big black vertical slash			
		slide_material	= new Material( intro_slide.GetComponent<Renderer>().sharedMaterial );
		slide_material.color	= BGColors[ElemID];
		intro_slide.GetComponent<Renderer>().material	= slide_material;

		if( magicCircle != null ) {
			Material m	= new Material( magicCircle.GetComponent<Renderer>().sharedMaterial );
			m.mainTexture = GamePreloaded.instance.mcircles[ElemID];
			magicCircle.GetComponent<Renderer>().material	= m;
		}
	}
	
	/// <summary>
	/// Each step in work is timed by elap and advances, with elap reset, once its tween reaches t =
	/// 1. Steps 1 to 4 take about 0.1, 0.2, 0.5 and 0.7 s of elap.
	/// </summary>
	private void ProcIntro() {

		float t;
		
		switch( work ) {
		case 0: {
				// prepare positions and start

				intro.SetActive( true );
				intro.transform.localPosition	= new Vector3( -2000, 0, -1000 );
				intro_bg.gameObject.SetActive(false);
				
				// center image
				for( int i = 0; i < intro_img.Count; ++i ) {
					intro_img[i].transform.localPosition	= new Vector3( slideXPos, 1000, -52 );
				}
				intro_slide.transform.localPosition	= new Vector3( slideXPos, -2000, -50 );
				intro_slide.transform.localScale	= new Vector3(150 , 2000, 1);
				skillLines.transform.localPosition	= new Vector3( slideXPos, 520, -55 );
				
				beamLeft[beamix].transform.localPosition = new Vector3(slideXPos - 100, 1500, -70);
				beamRight[beamix].transform.localPosition = new Vector3(slideXPos + 100, 1500, -70);
				beamLeft[beamix].SetActive(true);
				beamRight[beamix].SetActive(true);

				// Only the enemy stretches its beam particles; dividing by 0.3 turns a 2 s
				// lifetime into about 6.67 s.
				if (side == CHAR_SIDE.ENEMY) {
					//modify lifetime of particles to account for slomo effects
					ParticleSystem[] lightCrests = beamLeft[beamix].GetComponentsInChildren<ParticleSystem>(true);
					if( lightCrests != null ) {
						foreach (var system in lightCrests) {
							//modify existing particle's lifetime
							system.startLifetime /= SLOW_MO;
						}
					}

					ParticleSystem[] darkCrests = beamRight[beamix].GetComponentsInChildren<ParticleSystem>(true);
					if( darkCrests != null ) {
						foreach (var system in darkCrests) {
							//modify existing particle's lifetime
							system.startLifetime /= SLOW_MO;
						}
					}
				}

				work++;
				elap	= 0;
				
				// The attacker slows the whole game to 0.3 via Time.timeScale, and slowmo matches
				// it; step 5 restores both.
				slowmo = (side == CHAR_SIDE.ATTACKER ? SLOW_MO : 1.0f);
				if(side == CHAR_SIDE.ATTACKER) 
					Time.timeScale 		= slowmo;
			} break;
		// Step 1: the slash rises from y -2000 to 0 over 0.1 s; at elap 0.05, t is 0.5.
		case 1: {
				// slide in
				t	= Mathf.Clamp01( elap / 0.1f );
				// start slide
				intro_slide.transform.localPosition	= new Vector3( slideXPos, TweenFunc.easeOutCirc( -2000, 0, t ), -50 );

				if( t >= 1.0f ) {
					work++;
					elap	= 0;
				}
			} break;
		case 2: {
				// stop slide, show each images
				t		= Mathf.Clamp01((elap - .05f) / .2f);

				// The beams start 0.05 s into the step and sweep down from y 1500. The step itself
				// ends on the slash timer t below, at elap 0.2.
				beamLeft[beamix].transform.localPosition = new Vector3(slideXPos - 100, TweenFunc.easeOutCirc(1500, -1000 , t), -70);
				beamRight[beamix].transform.localPosition = new Vector3(slideXPos + 100, TweenFunc.easeOutCirc(1500, -1000 , t), -70);

				t	= Mathf.Clamp01(elap / .2f);
				for( int i = 0; i < intro_img.Count; ++i ) {
					// Images start 0.025 s apart, and each takes 0.1 s to drop, fade in and grow
					// from 400 to 550; image 2 runs from elap 0.05 to 0.15.
					float d		= Mathf.Clamp01((elap - .025f * i) / .1f);
					intro_img[i].transform.localPosition	= new Vector3( slideXPos, TweenFunc.easeOutCirc( 1000,  50, d ), -52 );
					intro_img_m[i].color	= new Color( .5f, .5f, .5f, TweenFunc.easeInCirc( 0, 1, d ) );
					intro_img[i].transform.localScale		= Vector3.one * TweenFunc.linear( 400, 550, d );
				}

			//start black slash

				intro_slide.transform.localScale	= new Vector3( TweenFunc.easeOutCirc(150, 200, t), 2000, 1 );
				
				if( t >= 1.0f ) {
					work++;
					elap	= 0;
				}
			} break;
		// Step 3 holds the images for 0.5 s while they drift from y 50 to -50 and shrink back to
		// 400.
		case 3:
				// display for duration
				t	= Mathf.Clamp01(elap/.5f);
				for( int i = 0; i < intro_img.Count; ++i )
				{
				intro_img[i].transform.localPosition	= new Vector3( slideXPos, TweenFunc.linear( 50, -50, t ), -52 );
					intro_img[i].transform.localScale		= Vector3.one * TweenFunc.easeInCirc( 550, 400, t );
				}

				if( t >= 1.0f ) {
					work++;
					elap	= 0;
				}
			break;
		case 4: {
				for( int i = 0; i < intro_img.Count; ++i ) {
					float d		= Mathf.Clamp01((elap - .025f * i) / .1f);
					intro_img[i].transform.localPosition	= new Vector3( slideXPos, TweenFunc.easeInCirc( -50, -1000, d ), -52 );
					// Alpha falls from 1 to 0.3 as each image drops, with the same stagger as step
					// 2.
					intro_img_m[i].color	= new Color( .5f, .5f, .5f, TweenFunc.easeOutCirc( 1, SLOW_MO, d ) );

				}
				// The slash leaves after a 0.5 s delay and takes 0.2 s, so this step ends at elap
				// 0.7.
				t	= Mathf.Clamp01((elap - .5f) / .2f);
				intro_slide.transform.localPosition	= new Vector3( slideXPos, TweenFunc.easeOutCirc(0, -2500, t ), -50 );

				if( t >= 1.0f ) {
					work++;
					elap	= 0;
				}
			} break;
		// Step 5 restores normal time and hands over to POSITION, where ProcIntro is no longer
		// called.
		case 5:
			// finish
			if(side == CHAR_SIDE.ATTACKER) 
				Time.timeScale		= 1.0f;
			
			slowmo = 1.0f;
			intro.SetActive( false );
			state		= CHAR_SKILL_STATE.POSITION;
			work++;
			elap		= 0;
			break;
		}
	}

	/// <summary>
	/// Loads the card that SetPosition reads and picks the beam pair from ElemID, so ElemID must be
	/// set before this call.
	/// </summary>
	public void InitSkillData( int sid , int grade ) {
		skill_id	= sid;
		skill_grade	= grade;

		beamix = ElemID;
		
		skillCard	= DataMaster.instance.skillData.GetCardDataByID( skill_id );
	}
	
	/// <summary>
	/// Needs InitSkillData first. Grade is 1-based, so grade 1 reads index 0 of the damage,
	/// duration, radius and rate arrays. The skill is placed at p's x and z, with y 0, before Init.
	/// </summary>
	public void SetPosition( Vector3 p ) {
		// position and go		
		skill.gameObject.SetActive(true);

		skill.MoveTarget 	= MoveTarget;
		skill.Damage 		= skillCard.damage 	[skill_grade-1];
		skill.Delay 		= skillCard.delay;
		skill.Duration 		= skillCard.duration[skill_grade-1];
		skill.Radius 		= skillCard.radius	[skill_grade-1];
		skill.Rate 			= skillCard.rate	[skill_grade-1];

		// The extra 0.01 keeps the countdown positive when the card's delay is zero, so
		// DoSkillEffect still plays the sound.
		seDelay				= 0.01f + skillCard.seDelay;
		
		skill.transform.localPosition	= new Vector3( p.x, 0, p.z );
		
		skill.Init(side);
		
		//start proc
		state			= CHAR_SKILL_STATE.EFFECT;
		
		slide_dir		= (side == CHAR_SIDE.ATTACKER ? -1 : -1);
		
		if( skill.CamShake > 0 ) {
			RTSCam3.instance.Shake( skill.CamShakeTime, skill.CamShake, skill.CamShakeDelay );
		}
	}
	
	/// <summary>
	/// Counts the sound delay down in scaled time and plays the sound once as the delay crosses
	/// zero, unless seId is negative. When the skill finishes it is hidden, and END leaves Proc
	/// idle.
	/// </summary>
	private void DoSkillEffect() {
		skill.Proc();

		if (seDelay > 0)
		{
			seDelay -= dt;
			if (seDelay <= 0 && skillCard.seId >= 0)
			{
				csound.SeReq(skillCard.seId);
			}
		}

		if( skill.isFinished ) {
			// hide skill prefab
			skill.gameObject.SetActive(false);
			// to end
			state	= CHAR_SKILL_STATE.END;
		}
	}
}
