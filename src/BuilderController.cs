/*
 * Drives a builder through a fixed work loop: it is placed at home_pos, walks to random spots
 * beside center, hammers there for a few seconds and repeats until EndWork sends it home, where it
 * deactivates itself. Update advances the integer step in work. Path requests end in
 * OnPathComplete, which either starts procPathMove walking the waypoints or calls onStop at once.
 * Only onStop moves work past a walking step, so arrival, an empty path and a failed path all
 * count as finishing the walk.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class BuilderController : MonoBehaviour
{
	public const int ANIM_ID_IDLE = 0;

	public const int ANIM_ID_WALK = 1;

	public const int ANIM_ID_POUND = 2;

	public const int ANIM_ID_MAX = 3;

	/// <summary>
	/// Filled in Start in the order the Animation component enumerates its states, so that order
	/// decides which clip each ANIM_ID constant plays.
	/// </summary>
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

	public BUILDER_STATE bldstate;

	public float vstate_time;

	/// <summary>
	/// Step of the loop run by Update: 0 place at home, 1 pick a spot and request a path, 2 walk, 3
	/// start pounding, 4 pound, 5 request a path home, 6 walk home, 7 deactivate; 8 matches no case
	/// and does nothing.
	/// </summary>
	private int work;

	public bool quickArrive;

	private float pound_time;

	private float pound_dur;

	private ParticleSystem hammer_strike;

	private bool strike_spark;

	private float moveSpeedMax = 85f;

	/// <summary>
	/// Added to mv_speed once per frame rather than scaled by time, so from rest the builder
	/// reaches moveSpeedMax of 85 after 170 frames, whatever the frame rate.
	/// </summary>
	public float moveAccel = 0.5f;

	public Vector3 center = Vector3.zero;

	private Vector3 workPos = Vector3.zero;

	public Vector3 home_pos = Vector3.zero;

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
		Transform effect = base.transform.Find("effect");
		if (effect != null)
		{
			hammer_strike = effect.GetComponent<ParticleSystem>();
			hammer_strike.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		dt = UnityEngine.Time.deltaTime;
		// Movement runs before the switch, so an arrival that calls onStop this frame is acted on
		// by the switch in the same frame.
		procPathMove();
		switch (work)
		{
		case 0:
			base.transform.position = home_pos;
			work++;
			break;
		// Steps 1 and 5 advance at once into a waiting step, 2 or 6, that does nothing until
		// onStop or EndWork changes work.
		case 1:
			GetRandomAroundPos();
			GoToPosition(workPos);
			work++;
			break;
		case 2:
			break;
		case 3:
			FacePostion(center);
			PlayAnim(2, 1, 0.2f);
			pound_time = 0f;
			// The integer Range excludes its maximum, so pounding lasts 3, 4, 5 or 6 seconds.
			pound_dur = UnityEngine.Random.Range(3, 7);
			work++;
			break;
		case 4:
			pound_time += dt;
			if (pound_time > pound_dur)
			{
				work = 1;
			}
			if (!strike_spark)
			{
				// The spark fires once the pound clip passes 0.65 seconds; the flag is cleared
				// only when work leaves step 4, so it fires at most once per pounding session.
				if (anims[2].time > 0.65f)
				{
					strike_spark = true;
					hammer_strike.gameObject.SetActive(true);
					hammer_strike.time = 0f;
				}
				else if (strike_spark)
				{
					hammer_strike.gameObject.SetActive(false);
					strike_spark = false;
				}
			}
			break;
		case 5:
			GoToPosition(home_pos);
			work++;
			break;
		case 6:
			break;
		case 7:
			work++;
			base.gameObject.SetActive(false);
			break;
		}
		// Leaving step 4, by finishing or through EndWork, hides the strike effect and resets the
		// flag for the next session.
		if (work != 4 && strike_spark)
		{
			hammer_strike.gameObject.SetActive(false);
			strike_spark = false;
		}
	}

	/// <summary>
	/// Jumps to the walk-home step from any state; a path still being walked is dropped so the
	/// builder sets out for home from where it stands.
	/// </summary>
	public void EndWork()
	{
		mv_isMoving = false;
		work = 5;
	}

	public void QuickArrive()
	{
	}

	private void GetRandomAroundPos()
	{
		// Even rolls place the spot 350 beyond center on z with an integer x jitter in [-300,
		// 300); odd rolls swap the axes, so the spot never lies on the negative side of center.
		int roll = UnityEngine.Random.Range(0, 4);
		workPos = center;
		switch (roll)
		{
		case 0:
		case 2:
			workPos.z += 350f;
			workPos.x += UnityEngine.Random.Range(-300, 300);
			break;
		case 1:
		case 3:
			workPos.x += 350f;
			workPos.z += UnityEngine.Random.Range(-300, 300);
			break;
		}
	}

	protected virtual void procPathMove()
	{
		if (!mv_isMoving)
		{
			return;
		}
		if (path == null || path.vectorPath == null || path.vectorPath == null || path.vectorPath.Count == 0)
		{
			onStop();
			return;
		}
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
		// Within nextWaypointDistance of the waypoint the builder turns to the next one and skips
		// moving this frame; after the last waypoint the earlier check calls onStop.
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
		work++;
	}

	/// <summary>
	/// The flattened target is used for the straight-line mv_dir, mv_dist and mv_trav values and
	/// for facing, while the Seeker request delivers its result to OnPathComplete.
	/// </summary>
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
	/// With quickArrive set, the builder jumps to the path's last point and the walk ends through
	/// onStop, clearing the flag so only this walk is skipped; otherwise it walks from waypoint 0
	/// with the walk clip. An errored path also calls onStop, so work moves on as if the builder
	/// had arrived.
	/// </summary>
	public void OnPathComplete(Path p)
	{
		isFindingPath = false;
		if (!p.error)
		{
			if (quickArrive)
			{
				Vector3 position = p.vectorPath[p.vectorPath.Count - 1];
				base.transform.position = position;
				quickArrive = false;
				onStop();
			}
			else
			{
				mv_isMoving = true;
				path = p;
				currentWaypoint = 0;
				PlayAnim(1, 1, 0.2f);
			}
		}
		else
		{
			onStop();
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
