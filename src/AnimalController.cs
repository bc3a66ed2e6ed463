/*
 * Runs an animal that wanders on its own. Start gathers the object's animation clips, places the
 * animal at a random point inside one of four rectangular sections, and picks a first action.
 * DoNextAction picks idle, walk or run at random. Idle sets a countdown that Update runs down.
 * Walk and run start a straight-line move to another random point in the same section. procMove
 * advances the animal along that line each frame and calls onStop on arrival, which picks the next
 * action, so the loop needs no outside input. OnDestroy stops the animation and removes its clips.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AnimalController : MonoBehaviour {
	/// <summary>
	/// Set only by DoNextAction, which casts a random 0–2 to ANIMAL_STATE.
	/// </summary>
	public ANIMAL_STATE state;

    /// <summary>
    /// RUN_MAX and WALK_MAX become moveSpeedMax, the cap on mv_speed, which procMove multiplies by
    /// the frame time, so they are distance per second.
    /// </summary>
    public float RUN_MAX = 300f;
    public float WALK_MAX = 90f;
	private float moveSpeedMax = 55f;
	/// <summary>
	/// Added to or subtracted from mv_speed once per frame, not scaled by frame time.
	/// </summary>
	public float moveAccel = 5f;
	
	/// <summary>
	/// Clip names indexed by the ANIM_ID constants, in the order the Animation component enumerates
	/// its states.
	/// </summary>
	protected string[] anim_name;
	
	private AnimationState[] anims;
	
    public int curAnimPlaying;

	/// <summary>
	/// These IDs index anims and anim_name, so the component's clips must enumerate in this order.
	/// With more than six clips Start writes past the arrays, and with fewer the wrapMode lines hit
	/// null entries.
	/// </summary>
	public const int ANIM_ID_IDLE		= 0;
	public const int ANIM_ID_WALK 		= 1;
	public const int ANIM_ID_RUN 		= 2;
	public const int ANIM_ID_IDLE2		= 3;
	public const int ANIM_ID_DEAD 		= 4;
	public const int ANIM_ID_HIT 		= 5;
	public const int ANIM_ID_MAX 		= 6;

    /// <summary>
    /// mv_dir is a unit direction, mv_dist the leg's total length, mv_trav the distance covered so
    /// far, and mv_speed the current speed.
    /// </summary>
    public bool mv_isMoving;
    public Vector3 mv_goto_pos;
    protected Vector3 mv_dir;
    public float mv_delay;
    protected float mv_dist;
    protected float mv_trav;
    protected float mv_speed;

    Vector3 lastGotoPoint;

	/// <summary>
	/// Seconds left of an idle pause; zero or less means no countdown is running.
	/// </summary>
	public float vstate_time;

    float liveTime = 0;
	float leaveTime = 0;
	float leavingTime = 0;

	public int section;

	int moveType;
	
	Animation _animation;
	float dt;
	bool isGone = false;

	void Start() {
		anims = new AnimationState[ANIM_ID_MAX];
		anim_name = new string[ANIM_ID_MAX];
		_animation = gameObject.GetComponent<Animation>();
		int i = 0;
		foreach (AnimationState s in _animation)
		{
			anims[i] = s;
			anim_name[i] = anims[i].name;
			i++;
		}
		
		anims[ANIM_ID_IDLE].wrapMode = WrapMode.Loop;
		anims[ANIM_ID_WALK].wrapMode = WrapMode.Loop;
		anims[ANIM_ID_RUN].wrapMode = WrapMode.Loop;
		anims[ANIM_ID_IDLE2].wrapMode = WrapMode.Loop;
		anims[ANIM_ID_DEAD].wrapMode = WrapMode.Once;
		anims[ANIM_ID_HIT].wrapMode = WrapMode.Once;
		
		// Spawn must set the position first, because a walk or run started by DoNextAction
		// measures its direction from the current position.
		Spawn();
        DoNextAction();
	}

    public void FacePostion(Vector3 p)
    {
        transform.LookAt(p);
    }
	
	/// <summary>
	/// ptype 0 plays at once, 1 cross-fades over fade seconds, and 2 queues after the current clip.
	/// Any other ptype plays nothing but still records curAnimPlaying.
	/// </summary>
	protected void PlayAnim(int anim, int ptype=0, float fade=0)
	{		
		switch (ptype)
		{
		case 0:
			GetComponent<Animation>().Play(anim_name[anim]);
			break;
		case 1:
			GetComponent<Animation>().CrossFade(anim_name[anim], fade);
			break;
		case 2:
			GetComponent<Animation>().PlayQueued(anim_name[anim]);
			break;
		}
		curAnimPlaying = anim;
	}
    private void OnDestroy() {
        DoManualAnimationCleanup();
    }
    /// <summary>
    /// Walks the names from last to first and removes each distinct name once. Exceptions from
    /// RemoveClip are swallowed so the rest still get removed.
    /// </summary>
    private void DoManualAnimationCleanup() {

        //mem leak patch
        _animation.Stop();
        List<string> animnames = new List<string>();
        for (int i = anim_name.Length - 1; i >= 0; i--) {
            if (animnames.Contains(anim_name[i]) == false) {
                animnames.Add(anim_name[i]);
                try {
                    _animation.RemoveClip(anim_name[i]);
                } catch (Exception) {
                }
            }
        }
    }

	void Update()
	{
        if (isGone == true)
            return;

		dt = Time.deltaTime;

		liveTime += dt;

        procMove();

		// Walk and run set the countdown to 0, so only idle pauses end here. Moves end through
		// onStop instead.
		if (vstate_time > 0)
		{
			vstate_time -= dt;
			if (vstate_time <= 0)
			{
	            DoNextAction();
			}
		}
	}

    protected virtual void procPathMove()
    {
    }

	/// <summary>
	/// Speed ramps by moveAccel per frame up to moveSpeedMax. For legs whose total length is under
	/// 50, speed hovers near 25: from 0 it climbs 5, 10, … 25, then 30, then drops back to 25 and
	/// alternates.
	/// </summary>
	void procMove()
	{
		if (mv_isMoving == true)
		{
			float limit = moveSpeedMax;
            
			float tlim = limit;

            if (mv_dist < 50f)
            {
                if (mv_speed > 25f)
                {
                    mv_speed -= moveAccel;
                } else
                {
                    mv_speed += moveAccel;
                }
            }
            else
            {
                mv_speed += moveAccel;
            }
			
			if (mv_speed > tlim)
			{
				mv_speed = tlim;
			}
			
			float adv = mv_speed * dt;
			
			// The last step is cut to the remaining distance, and onStop runs before the step is
			// applied.
			if ((mv_trav+adv) >= mv_dist)
			{
				adv = mv_dist - mv_trav;
				onStop();
			}
			
			Vector3 move_path = mv_dir * adv;
			Vector3 new_pos = transform.position;
			new_pos += move_path;
            // Height is pinned to 1, the same y that GetSectionPosition and GoToPosition use.
            new_pos.y = 1f;
            // Position and travelled distance change only when every component is a number.
            if (float.IsNaN(new_pos.x) == false && float.IsNaN(new_pos.y) == false && float.IsNaN(new_pos.z) == false)
            {
                transform.position = new_pos;
                mv_trav += adv;

            }
		}
	}

	public void onStop()
	{
		//random wander after stop
		mv_isMoving = false;
        DoNextAction();
	}
	
	public void DoNextAction()
	{
        // The integer Random.Range excludes its maximum, so this yields 0, 1 or 2.
        state = (ANIMAL_STATE)UnityEngine.Random.Range(0, 3);

		switch (state)
		{
		case ANIMAL_STATE.IDLE:
			// Range(10,50) gives 10–49, so the idle lasts 1.0 to 4.9 seconds.
			vstate_time = UnityEngine.Random.Range(10,50)/10.0f;
			// Values 51–99 (49 of 100) pick the first idle clip, and 0–50 pick the second.
			if (UnityEngine.Random.Range(0,100) > 50) {
				PlayAnim(ANIM_ID_IDLE, 1, 0.2f);
			} else {
				PlayAnim(ANIM_ID_IDLE2, 1, 0.2f);
			}
			break;
		
		case ANIMAL_STATE.WALK:
            
			moveSpeedMax = WALK_MAX;
			moveType = 0;
			vstate_time = 0;
            PlayAnim(ANIM_ID_WALK, 1, 0.2f);
			GoToRandomPosition();
			break;

        case ANIMAL_STATE.RUN:
            moveSpeedMax = RUN_MAX;
            moveType = 1;
            vstate_time = 0;
            PlayAnim(ANIM_ID_RUN, 1, 0.2f);
            GoToRandomPosition();
            break;
		
		default:
			vstate_time = 0;		
			break;
		}
	}
	
	/// <summary>
	/// Picks a random point in a fixed rectangle for the section. The "y" bounds are applied to z,
	/// and y is always 1. A section outside 0–3 leaves every bound at 0 and yields (0, 1, 0).
	/// </summary>
	Vector3 GetSectionPosition(int sec) {		
		float ymin = 0, ymax = 0, xmax = 0, xmin = 0;
		switch(sec) {
		//village
		case 0:
			xmax = -5341;
			xmin = -7442;
			ymax = -3616;
			ymin = -5818;
			break;		
		case 1:
			xmax = -11121;
			xmin = -12676;
			ymax = -3437;
			ymin = -6232;
			break;		
		case 2:
			xmax = 827;
			xmin = -3820;
			ymax = -6658;
			ymin = -8915;
			break;		
		case 3:
			xmax = -13392;
			xmin = -15136;
			ymax = -12965;
			ymin = -15783;
			break;
		}
		
		return new Vector3(UnityEngine.Random.Range(xmin, xmax), 1, UnityEngine.Random.Range(ymin, ymax));
	}
	
	void Spawn() {
		Vector3 respos = new Vector3();
		// Yields 0–3, so the animal always starts inside one of the four defined rectangles.
		section = UnityEngine.Random.Range(0,4);
		respos = GetSectionPosition(section);
		
		transform.position = respos;
		liveTime = 0;
		// A whole number from 120 to 799.
		leaveTime = UnityEngine.Random.Range(120, 800);
	}
	
	/// <summary>
	/// Takes a random point in the current section and replaces one coordinate with a far value
	/// along x or z, then runs there at RUN_MAX.
	/// </summary>
	void LeaveVillage() {
		moveType = 1;
		moveSpeedMax = RUN_MAX;
		PlayAnim(ANIM_ID_RUN, 1, 0.2f);
		leavingTime = 0;
		
		Vector3 a = GetSectionPosition(section);
		switch(section) {
		case 0:
			a.x = -22000;
			break;
		case 1:
			a.x = 3500;
			break;
		case 2:
			a.z = -22000;
			break;
		case 3:
			a.z = 100;
			break;
		}
		
		GoToPosition(a);
	}
	
	void GoToRandomPosition()
	{
        Vector3 temp = GetSectionPosition(section);
        GoToPosition(temp);
	}

    /// <summary>
    /// Speed resets to 0 so every leg ramps up from rest. Both ends are flattened to y = 1, so the
    /// distance is horizontal. For example, from (0,1,0) to (30,1,40) gives mv_dist 50 and mv_dir
    /// (0.6, 0, 0.8).
    /// </summary>
    private void GoToPosition(Vector3 target)
    {
        mv_goto_pos = target;
        
        Vector3 curpos = transform.position;
        curpos.y = 1;
        target.y = 1;

        mv_speed = 0;

        mv_isMoving = true;
        
        mv_dir = target - curpos;
        mv_dist = mv_dir.magnitude;
        mv_trav = 0;
        
        mv_dir.Normalize();

        lastGotoPoint = target;

        //face to point!
        FacePostion(target);
    }

	/// <summary>
	/// Instantiates the shadow prefab under the child "sep_shadow" at local origin and unit scale.
	/// If that child is absent, Find returns null and the shadow ends up at the scene root.
	/// </summary>
	public virtual GameObject AddShadow(GameObject shadInst) {
		GameObject shad = null;
		shad = GameObject.Instantiate(shadInst) as GameObject;

		Transform shParent = transform.Find("sep_shadow");
		
		shad.transform.parent = shParent;
        shad.transform.localPosition = new Vector3(0, 0, 0);
        shad.transform.localScale = new Vector3(1, 1, 1);
		
		return shad;
	}
}
