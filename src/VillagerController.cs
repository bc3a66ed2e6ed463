/*
 * Moves a villager through an endless random routine of idling, waving and walking to points from
 * UIScreenHomeCommon.GetRandomVillagePosition. DoNextAction picks each action: idle and wave run
 * for a timer that Update counts down, while a walk requests a path whose result reaches
 * OnPathComplete and is then followed by procPathMove. Reaching the end or losing the path calls
 * onStop, and an errored path calls DoNextAction directly, so each of these outcomes leads into
 * the next action.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class VillagerController : MonoBehaviour
{
	public const int ANIM_ID_IDLE = 0;

	public const int ANIM_ID_WALK = 1;

	public const int ANIM_ID_WAVE = 2;

	public const int ANIM_ID_MAX = 3;

	protected string[] anim_name;

	private AnimationState[] anims;

	public int curAnimPlaying;

	public bool mv_isMoving;

	public Vector3 mv_goto_pos;

	protected Vector3 mv_dir;

	public float mv_delay;

	protected float mv_dist;

	protected float mv_trav;

	protected float mv_speed;

	private Vector3 lastGotoPoint;

	protected Seeker seeker;

	public Path path;

	public VILLAGER_STATE vstate;

	public float vstate_time;

	private float moveSpeedMax = 55f;

	public float moveAccel = 0.5f;

	public float nextWaypointDistance = 3f;

	private Animation _animation;

	private float dt;

	private bool isFindingPath;

	private int currentWaypoint;

	private void Start()
	{
		anims = new AnimationState[3];
		anim_name = new string[3];
		_animation = base.gameObject.GetComponent<Animation>();
		int slot = 0;
		// The order of the component's states decides which clip each ANIM_ID constant plays.
		foreach (AnimationState state in _animation)
		{
			anims[slot] = state;
			anim_name[slot] = anims[slot].name;
			slot++;
		}
		anims[0].wrapMode = WrapMode.Loop;
		anims[1].wrapMode = WrapMode.Loop;
		anims[2].wrapMode = WrapMode.Loop;
		seeker = base.gameObject.GetComponent<Seeker>();
		if (seeker == null)
		{
			seeker = base.gameObject.AddComponent<Seeker>();
		}
		DoNextAction();
	}

	private void Update()
	{
		dt = UnityEngine.Time.deltaTime;
		procPathMove();
		// Walks set vstate_time to 0, so this countdown runs only for idle and wave; walks end
		// through onStop instead.
		if (vstate_time > 0f)
		{
			vstate_time -= dt;
			if (vstate_time <= 0f)
			{
				DoNextAction();
			}
		}
	}

	protected virtual void procPathMove()
	{
		if (!mv_isMoving)
		{
			return;
		}
		if (path == null || path.vectorPath == null || path.vectorPath.Count == 0)
		{
			onStop();
			return;
		}
		// Speed grows by moveAccel each frame, not each second, up to moveSpeedMax of 55, and
		// carries over between walks since no method here resets it.
		mv_speed += moveAccel;
		if (mv_speed > moveSpeedMax)
		{
			mv_speed = moveSpeedMax;
		}
		float step = mv_speed * dt;
		if (currentWaypoint >= path.vectorPath.Count)
		{
			onStop();
			return;
		}
		Vector3 move = (path.vectorPath[currentWaypoint] - base.transform.position).normalized;
		move *= step;
		// Near a waypoint the villager turns to the next one and does not move this frame; after
		// the last one the earlier check ends the walk.
		if (Vector3.Distance(base.transform.position, path.vectorPath[currentWaypoint]) < nextWaypointDistance)
		{
			currentWaypoint++;
			if (currentWaypoint < path.vectorPath.Count)
			{
				FacePostion(path.vectorPath[currentWaypoint]);
			}
			return;
		}
		Vector3 nextPos = base.transform.position + move;
		nextPos.y = 0f;
		if (!float.IsNaN(nextPos.x) && !float.IsNaN(nextPos.y) && !float.IsNaN(nextPos.z))
		{
			base.transform.position = nextPos;
			mv_trav += step;
		}
	}

	private void procMove()
	{
		if (!mv_isMoving)
		{
			return;
		}
		if (mv_dist < 50f)
		{
			if (mv_speed > 25f)
			{
				mv_speed -= moveAccel;
			}
			else
			{
				mv_speed += moveAccel;
			}
		}
		else
		{
			mv_speed += moveAccel;
		}
		if (mv_speed > moveSpeedMax)
		{
			mv_speed = moveSpeedMax;
		}
		float step = mv_speed * dt;
		if (mv_trav + step >= mv_dist)
		{
			step = mv_dist - mv_trav;
			onStop();
		}
		Vector3 move = mv_dir * step;
		Vector3 nextPos = base.transform.position + move;
		nextPos.y = 0f;
		if (!float.IsNaN(nextPos.x) && !float.IsNaN(nextPos.y) && !float.IsNaN(nextPos.z))
		{
			base.transform.position = nextPos;
			mv_trav += step;
		}
	}

	public void onStop()
	{
		mv_isMoving = false;
		if (path != null)
		{
			path.Cleanup();
			path = null;
		}
		// Starting the next action here keeps the routine going without waiting for the timer in
		// Update.
		DoNextAction();
	}

	public void DoNextAction()
	{
		// Range(0, 3) yields 0, 1 or 2, cast straight to VILLAGER_STATE.
		vstate = (VILLAGER_STATE)UnityEngine.Random.Range(0, 3);
		switch (vstate)
		{
		case VILLAGER_STATE.IDLE:
			// Durations are whole tenths: idle lasts 1.0 to 4.9 seconds, e.g. a roll of 37 gives
			// 3.7, and wave lasts 1.0 to 2.9.
			vstate_time = UnityEngine.Random.Range(10, 50) / 10f;
			PlayAnim(0, 1, 0.2f);
			break;
		case VILLAGER_STATE.WAVE:
			vstate_time = UnityEngine.Random.Range(10, 30) / 10f;
			PlayAnim(2, 1, 0.2f);
			break;
		case VILLAGER_STATE.WALK:
			vstate_time = 0f;
			// The walk clip starts before the path is requested, since OnPathComplete here plays
			// none.
			PlayAnim(1, 1, 0.2f);
			GoToRandomPosition();
			break;
		default:
			vstate_time = 0f;
			break;
		}
	}

	private void GoToRandomPosition()
	{
		Vector3 randomVillagePosition = UIScreenHomeCommon.GetRandomVillagePosition();
		GoToPosition(randomVillagePosition);
	}

	private void GoToPosition(Vector3 target)
	{
		if (!isFindingPath)
		{
			mv_goto_pos = target;
			Vector3 position = base.transform.position;
			position.y = 0f;
			target.y = 0f;
			mv_dir = target - position;
			mv_dist = mv_dir.magnitude;
			mv_trav = 0f;
			mv_dir.Normalize();
			if (path != null)
			{
				path.Cleanup();
				path = null;
			}
			seeker.StartPath(base.transform.position, target, OnPathComplete);
			lastGotoPoint = target;
			FacePostion(target);
		}
	}

	/// <summary>
	/// A good path starts waypoint following from index 0; an errored one skips the walk and picks
	/// a new action straight away.
	/// </summary>
	public void OnPathComplete(Path p)
	{
		isFindingPath = false;
		if (!p.error)
		{
			mv_isMoving = true;
			path = p;
			currentWaypoint = 0;
		}
		else
		{
			DoNextAction();
		}
	}

	public void FacePostion(Vector3 p)
	{
		base.transform.LookAt(p);
	}

	/// <summary>
	/// ptype 0 plays the clip at once, 1 cross-fades over fade seconds and 2 queues it; any other
	/// value plays nothing but still records anim in curAnimPlaying.
	/// </summary>
	protected void PlayAnim(int anim, int ptype = 0, float fade = 0f)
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

	public virtual GameObject AddShadow(GameObject shadInst)
	{
		GameObject shadow = UnityEngine.Object.Instantiate(shadInst);
		shadow.transform.parent = base.transform;
		shadow.transform.localPosition = new Vector3(0f, 0f, 0f);
		shadow.transform.localScale = new Vector3(1f, 1f, 1f);
		return shadow;
	}

	private void OnDestroy()
	{
		DoManualAnimationCleanup();
	}

	/// <summary>
	/// Removes each distinct clip name once, back to front; the seen list skips duplicates and
	/// RemoveClip failures are ignored so the rest still go.
	/// </summary>
	private void DoManualAnimationCleanup()
	{
		_animation.Stop();
		List<string> seen = new List<string>();
		for (int i = anim_name.Length - 1; i >= 0; i--)
		{
			if (!seen.Contains(anim_name[i]))
			{
				seen.Add(anim_name[i]);
				try
				{
					_animation.RemoveClip(anim_name[i]);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
