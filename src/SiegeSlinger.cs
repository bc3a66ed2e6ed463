/*
 * Runs a rock-throwing siege weapon. SetParam (player) or SetEnemyParam (enemy) picks one rock set
 * by level and pools its children as bullets. SetUI wires drag input so that dragging moves the
 * target marker and releasing calls PullCatapult, which spends a shot, works out angle and
 * direction, and restarts the "slinger" animation. Proc releases the pooled rocks once that
 * animation passes 0.1 s while isFireReady is set, then runs the reload timer that sets
 * isFireReady again. ProcBullets flies rocks until they reach ground level, and ExplodeHit deals
 * area damage and schedules a reposition one second later.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SiegeSlinger : SiegeCatapult {
	
/// <summary>
/// Taken from the arm model in SetArm; Proc reads animstate.time to decide when the rocks leave the
/// sling.
/// </summary>
private Animation anim;
private AnimationState animstate;
/// <summary>
/// Per-rock random drift in units per second, rolled in FireBullet and added every frame in
/// ProcBullets.
/// </summary>
private Vector3[] diverge;
/// <summary>
/// Cooldown for the hit sound, so it plays at most once per second however many rocks land.
/// </summary>
private float hitsetim;

public SiegeSlinger()
{

}

public override void Init()
{
	base.Init();
}

/// <summary>
/// Damage and reload time are read at index level-1, so the level must be at least 1 and within the
/// build data arrays. An rtime of 0 means the table's reload time is used.
/// </summary>
public override void SetParam(userBuildData ubd, float rtime = 0, int numShots = 3) {
	buildDataObject bdo = DataMaster.instance.kuniData.GetBuildById(ubd.build_id);

	nShots = numShots;
	cp_level = ubd.level;
	atk_dmg = bdo.att_val1[ubd.level-1];
	if (rtime == 0) RTIME = bdo.att_val2[ubd.level-1];
	else RTIME = rtime;
	
	// Chooses the rock set by level: 1–4 use set 0, 5–8 use set 1, 9 and above use set 2. For
	// example, level 6 gives set 1.
	int ls = 0;
	if (ubd.level > 8) ls = 2;
	else if (ubd.level > 4) ls = 1;
		
	// The volley size is the child count of the chosen set, and every per-bullet array is sized to
	// match.
	nBullets = rocks[ls].transform.childCount;
	bullets = new TurretBullet[nBullets];
	spheres = new GameObject[nBullets];
	gsp_rot_x = new float[nBullets];
	gsp_rot_y = new float[nBullets];
	gsp_rot_z = new float[nBullets];
	diverge = new Vector3[nBullets];
	int i=0;
	// Each child needs a "sphere" child; otherwise Find returns null and .gameObject throws.
	foreach (Transform go in rocks[ls].transform) {
		bullets[i] = new TurretBullet();
   		bullets[i].go = go.gameObject;
		spheres[i] = go.Find("sphere").gameObject;
		bullets[i].tf = go;
		bullets[i].go.SetActive(false);
     		bullets[i].state = BULLET_STATE.WAITING;
     		gsp_rot_x[i] = gsp_rot_y[i] = gsp_rot_z[i] = 0f;
		i++;
	}

	for (int i2=0; i2<rocks.Length; i2++) {
		if (i2 != ls) {
			rocks[i2].SetActive(false);
		}
	}

   	// The fire button starts empty and fills over RTIME. Setting reset_time to RTIME starts the
   	// reload in Proc, and isFireReady stays false until it ends.
   	cfgui.OpenButton.ZeroFill();
	cfgui.OpenButton.SetFillTime(RTIME);
	reset_time = RTIME;
	isFireReady = false;
	doResetArm = false;
	cfgui.SetShotCount(nShots, cp_level);
}

/// <summary>
/// Same setup as SetParam but for an enemy: the build id is fixed and no UI is touched. The level
/// also goes into ammolvl, which ExplodeHit uses to widen the blast.
/// </summary>
public override void SetEnemyParam(int lvl) {
	buildDataObject bdo = DataMaster.instance.kuniData.GetBuildById(44);

	cp_level = lvl;
	atk_dmg = bdo.att_val1[lvl-1];
	RTIME = bdo.att_val2[lvl-1];

	if (lvl > 8) ammolvl = 2;
	else if (lvl > 4) ammolvl = 1;
		
	nBullets = rocks[ammolvl].transform.childCount;
	bullets = new TurretBullet[nBullets];
	spheres = new GameObject[nBullets];
	gsp_rot_x = new float[nBullets];
	gsp_rot_y = new float[nBullets];
	gsp_rot_z = new float[nBullets];
	diverge = new Vector3[nBullets];
	bullets = new TurretBullet[nBullets];
	int i=0;
	foreach (Transform go in rocks[ammolvl].transform) {
		bullets[i] = new TurretBullet();
   		bullets[i].go = go.gameObject;
		spheres[i] = go.Find("sphere").gameObject;
		bullets[i].tf = go;
		bullets[i].go.SetActive(false);
     		bullets[i].state = BULLET_STATE.WAITING;
     		gsp_rot_x[i] = gsp_rot_y[i] = gsp_rot_z[i] = 0f;
		i++;
	}

	for (int i2=0; i2<rocks.Length; i2++) {
		if (i2 != ammolvl) {
			rocks[i2].SetActive(false);
		}
	}

	reset_time = RTIME;
	doResetArm = false;
}

public virtual void SetUI(CatapultUI ui) {
	cfgui = ui;
	pullSpring = ui.pullSpring;

	pullSpring.SetTouchPosition(cfgui.pullStart.transform, 40);
	// Only while waiting to pull and holding: the drag places the target marker on the ground
	// relative to the fire point. x is clamped to at least 0.1, and the offset is scaled by
	// dragDist*3. For example, dragVec (0.6, 0.5) with dragDist 100 gives an offset of (180, 0,
	// 120).
	pullSpring.doOnTouchMove+=(x,pos)=> {
		if (isPullWait == true && pullSpring.isHolding == true) {
			
			Vector3 _cp_root = firePoint.transform.position;
			_cp_root.y = 0f;

			Vector2 uvec = pullSpring.dragVec;
			// make y axis drag less sensitive
			if (uvec.x < 0.1f) uvec.x = 0.1f;
			Vector3 addvec = new Vector3(uvec.x, 0f, (uvec.y*0.8f)); 
			
			// pullStrength later sets the rock's lift and speed in FireBullet.
			pullStrength = pullSpring.dragDist;
			target_hit_area.transform.position = _cp_root + addvec * (pullSpring.dragDist*3f);
			DrawCPLine(35f);
		}
	};

	// A touch outside the pull phase only returns the camera if a reposition is pending.
	pullSpring.doOnTouchDown+=(x,pos)=> {
		if (isPullWait == false) {
			if (isReposition) Reposition();
		}
	};

	pullSpring.doOnTouchUp+=(x,pos)=> {
		if (isPullWait == true) {
			// Drags of 5 or less are ignored, so a tap does not fire.
			if (pullSpring.dragDist > 5) {
				PullCatapult(35);
				cfgui.pullStart.SetActive(false);
			}
		}
	};

	pullSpring.toCenter.x = -(960 + BaseMain.MarginAdd*2) / 2f;
	pullSpring.toCenter.y = -320;

	cfgui.pullStart.SetActive(false);
}

/// <summary>
/// The model paths below must exist in the arm prefab, because Find returning null throws on
/// .gameObject.
/// </summary>
public override void SetArm(GameObject cp_go)
{

	Transform parentt = this.transform.Find("model");
	cp_go.transform.parent = parentt;
	cp_go.transform.localPosition = new Vector3(0, 0, 0);
	
	cp_go.transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);

	cp_go.transform.localEulerAngles = Vector3.zero;

	cp_arm = cp_go.transform.Find("rock_slinger/joint_arm").gameObject;

    anim = cp_go.GetComponent<Animation>();
    animstate = anim["slinger"];
    // Stopped so the sling stays still until PullCatapult restarts the animation.
    anim.Stop();

	firePoint = cp_go.transform.Find("rock_slinger/joint_arm/rock_slinger_arm/joint_rope/rock_slinger_rope/joint_rock/fire_point").gameObject;

}

protected override void PullCatapult(float pamt) {
	// Does nothing with no shots left or while a volley is still in flight.
	if (nShots <= 0 || isFiring) return;
	HideCPLine();
	if (cfgui != null) cfgui.UseShot();

	Vector3 _cp_root = firePoint.transform.position;
	_cp_root.y = 0f;
	
	pull_time = PTIME;
	pull_amount = pamt;

	// With the pamt of 35 used by both callers, cp_angle is 50, so bullet_speed is
	// orig_bullet_speed + 50. FireBullet later overwrites that speed.
	cp_angle = 15f + pamt;
	bullet_speed = orig_bullet_speed + (60f - cp_angle) * 5;
	
	// Aim is flattened to the ground plane; the distance becomes each rock's fire_dist.
	atk_target_dir = target_hit_area.transform.position - _cp_root;
	atk_target_dir.y = 0;
	Vector3 cp_dir = mTf.forward;
	cp_dir.y = 0;
	cp_dir.Normalize();
	
	atk_target_dist = atk_target_dir.magnitude;
	atk_target_dir.Normalize();
	
	atk_target_ang[0] = Vector3.Angle(mTf.forward,atk_target_dir);

	isFiring = true;
	nShots--;

	if (cfgui != null) cfgui.EnableArm(false);
	if (OnFireCatapult != null) OnFireCatapult();

	csound.SeReq(48);
	
	if (cfgui != null && cfgui.OpenButton != null) cfgui.OpenButton.ZeroFill();

	// Restarting from 0 with ClampForever keeps animstate.time growing past 0.1, which Proc waits
	// for before release.
	animstate.time = 0;
	animstate.wrapMode = WrapMode.ClampForever;
	anim.Play("slinger");

	// In scene 1, the shot is also passed to the home recorder with its target and strength.
	if (GameCurrentData.SceneID == 1) {
		if (HomeMain.home.recorder != null) {
			HomeMain.home.recorder.AddSlingerFire(target_hit_area.transform.position, pullStrength);
		}
	}
}

/// <summary>
/// The argument is not used; rocks are taken round-robin through bullet_index. If that slot is not
/// WAITING, nothing fires and the index does not advance.
/// </summary>
protected override void FireBullet(int u)
{		
	isPullWait = false;
	int i = bullet_index;
   	if(bullets[i].state == BULLET_STATE.WAITING)
    {		
		bullets[i].tf.position = this.firePoint.transform.position;
		fire_start_y = this.firePoint.transform.position.y;
       	bullets[i].go.SetActive(true);
		bullets[i].state = BULLET_STATE.FIRING;
		bullets[i].fire_time = 0f;
		bullets[i].hitCheckTime = 0;
		bullets[i].hit=true;
		// Lift is pullStrength*2.7 capped at 1500, then scaled by 0.02, so its maximum is 30. For
		// example, a pullStrength of 200 gives 540, which becomes 10.8.
		bullets[i].y_force = pullStrength*2.7f;
		if (bullets[i].y_force > 1500f) bullets[i].y_force = 1500f;
		bullets[i].y_force *= 0.02f;
		bullets[i].fire_trav = 0f;
		
		bullets[i].fire_dist = atk_target_dist;
		bullets[i].fire_ht = Mathf.Tan(cp_angle * Mathf.Deg2Rad) * (atk_target_dist/2f);
       	cp_fire_radius = 70f;
		bullets[i].tf.LookAt(target_hit_area.transform.position);
			
        // Speed is pullStrength*3.15 capped at 1200. For example, 200 gives 630.
        bullet_speed = pullStrength * 0.75f * 4.2f;
        if (bullet_speed > 1200f) bullet_speed = 1200f;
        
		bullet_index = (bullet_index + 1) % nBullets;
		float dt2 = Time.deltaTime;

		// Spin per frame is an integer draw of 20–799 degrees times this frame's time.
		gsp_rot_x[i] = UnityEngine.Random.Range(20, 800) * dt2;
		gsp_rot_y[i] = UnityEngine.Random.Range(20, 800) * dt2;
		gsp_rot_z[i] = UnityEngine.Random.Range(20, 800) * dt2;
		diverge[i] = new Vector3(UnityEngine.Random.Range(-100.5f, 100.5f),
		UnityEngine.Random.Range(-100.5f, 100.5f),
		UnityEngine.Random.Range(-100.5f, 100.5f));

   	}			
}

protected override void ProcBullets()
{
	// Rocks freeze whenever timeScale is below 1.
	if (Time.timeScale < 1f) return;
	
	float dt = Time.deltaTime;
	
	for (int i = 0; i < nBullets; i++)
	{
		if (bullets[i].state == BULLET_STATE.FIRING)
		{
			float fwd = bullet_speed * dt;
			bullets[i].fire_trav += fwd;

			if (spheres != null) {
				for (int j=0; j<spheres.Length; j++) spheres[j].transform.Rotate(gsp_rot_x[j], gsp_rot_y[j], gsp_rot_z[j]);
			}
			
			// Wind and y_force are steps of a 1/60 s frame (the game's target frame rate), scaled
			// by this frame's time so the flight is the same at any frame rate.
			if (bullet_speed > 300f) bullet_speed -= wind * dt * 60f;
				
			// Gravity drains y_force by 33 per second and it never drops below -25.
			bullets[i].y_force -= 33*dt;
			if (bullets[i].y_force < -25f) {
				bullets[i].y_force = -25f;
			}
			// The rock moves along its forward (aimed at the target by LookAt) plus its vertical
			// force, then adds its drift.
			Vector3 dv = (this.bullets[i].tf.position + (this.bullets[i].tf.forward * fwd) + (Vector3.up * this.bullets[i].y_force * dt * 60f));
			dv += diverge[i] * dt;
			this.bullets[i].tf.position = dv;

			// A rock at or below y 0 is pinned to the ground and explodes in the same frame.
			if (this.bullets[i].tf.position.y <= 0f)
			{
				this.bullets[i].state = BULLET_STATE.EXPLODING;
				this.bullets[i].tf.position = new Vector3(bullets[i].tf.position.x, 0f, bullets[i].tf.position.z);
	   		}
		}

		if (this.bullets[i].state == BULLET_STATE.EXPLODING)
		{
			this.bullets[i].state = BULLET_STATE.WAITING;
			this.bullets[i].go.SetActive(false);
				
			AttackExplode(bullets[i].tf.position);
				
			// Landing ends the volley. The arm is re-enabled here only if the reload has already
			// finished.
			isFiring = false;
			if (isFireReady && cfgui != null) cfgui.EnableArm(true);
		}
	}
}

/// <summary>
/// Each frame runs, in order: destruction, GUI, enemy AI, the pull phase, the reload phase,
/// bullets, explosives, the reposition timer and the sound cooldown.
/// </summary>
public override void Proc() {
	dt = Time.deltaTime;

    if (destructionTime > 0)
    {
        DestructionAnimate();
    }
    
	UpdateGUI();

    if (side == CHAR_SIDE.ENEMY && state < CATAPULT_STATE.DESTROY) {
    	CatapultEnemyAI();
    }
	
	elap += dt;

	if (pull_time > 0f) {
		float anp = Mathf.Clamp01((PTIME-pull_time)/PTIME);

		// Clearing isFireReady here makes the release happen once per pull.
		if (animstate.time > 0.1f && isFireReady) {
			isFireReady = false;

			for (int i=0; i<bullets.Length; i++) {
				FireBullet(i);
			}
		}

		pull_time -= dt;
		if (pull_time <= 0f) {
			pull_time = 0f;

			// The reload starts only if shots remain, so an empty slinger never becomes ready
			// again.
			if (nShots > 0f) {
				reset_time = RTIME;
				doResetArm = true;

				if (cfgui != null) {
					cfgui.OpenButton.SetFillTime(reset_time);
				}
			}
		}
	}

	
	if (reset_time > 0f) {
		float anp = Mathf.Clamp01((RTIME-reset_time)/RTIME);

		reset_time -= dt;
		
		// When the reload ends the catapult is ready, but the arm is enabled only if no rock is
		// still in flight.
		if (reset_time < 0f) {
			reset_time = 0f;
			isFireReady = true;
			doResetArm = false;

			if (isFiring == false && cfgui != null) {
				cfgui.EnableArm(true);
			}
					
			if (OnCatapultReady != null) OnCatapultReady();

		}
	}
	
	ProcBullets();
	ProcExplosives();

	// enemy catapult reposition check
	if (RepositionInSec > 0) {
		// ExplodeHit sets this to 1, so the reposition happens one second after a hit.
		RepositionInSec -= dt;
		if (RepositionInSec <= 0) Reposition();
	}

	if (hitsetim > 0) hitsetim -= dt;
	
	
}

protected override void ExplodeHit(Vector3 epos, float range)
{
	if (hitsetim <= 0) {
		csound.SeReq(92);
		hitsetim = 1;
	}

	float fdist;
	// The damage multiplier runs from 1.5 toward 0.5 as cp_angle moves from 15 to 60, so flatter
	// throws hit harder.
	float stdmg = atk_dmg * TweenFunc.linear(1.5f, 0.5f, Mathf.Clamp01((cp_angle-15f)/45f));
       
	// The passed range is replaced: it becomes 35 + ammolvl*9.9. For example, ammolvl 2 gives
	// 54.8.
	range = cp_fire_radius / 2f;
	range += ammolvl * 0.33f * 30;

	int csz = 2;
	// The second pass hits the opposite side's units, and only when explosiveFriendlyFire is set.
	// Buildings are taken from the same side as the units in each pass.
	for (int k=0; k<csz; k++) {
		CHAR_SIDE cside = side;
		if (k == 1) {
			if (side == CHAR_SIDE.ATTACKER) cside = CHAR_SIDE.ENEMY;
			else cside = CHAR_SIDE.ATTACKER;
		}
		
		List<GameCharacter> targchar = CharManager.instance.GetTargets(cside);
       	for (int i=0; i<targchar.Count; i++) {
			GameCharacter bchar = targchar[i];
			// Dead and airborne units are never hit.
			if (bchar.state == CHAR_STATE.DEAD || bchar.targetType == TARGET_TYPE.AIR) continue;
           	Vector3 bpos = bchar.transform.position;
            
			fdist = Vector3.Distance(bpos, epos);
			if (fdist <= range)
			{
				if (bchar.myUnit.status == UNIT_STATUS.HIDING) continue;

				bchar.TakeDamage(stdmg, null, this);
                
                // add stun 
                bchar.stun_dir = bpos - epos;
                // The stun direction points from the blast to the unit, flattened and normalized.
                bchar.stun_dir.y = 0f;
                bchar.stun_dir.Normalize();
            }
        }

       	List<MapBuilding> bldings = BuildingManager.instance.GetAllTargets(cside);
       	for (int i=0; i<bldings.Count; i++) {
			MapBuilding blding = bldings[i];
			if (blding.state >= BUILDING_STATE.DESTROY) continue;
			fdist = Vector3.Distance(blding.center, epos);
			
			// Home bases and bonus buildings are measured to their edge by subtracting hitsize.
			if (blding.type == BUILDING_TYPE.HOMEBASE || blding.type == BUILDING_TYPE.BONUS) fdist -= blding.hitsize;
			
			if (fdist <= range) {
				if (blding.type == BUILDING_TYPE.BONUS) {
					blding.TakeDamage(stdmg);
				}
				else if (blding.type == BUILDING_TYPE.HOMEBASE) {
					// Home bases take a quarter of the damage.
					blding.TakeDamage(stdmg * 0.25f);
				}
				else {
					blding.TakeDamage(stdmg);	
				}
			}
		}
		if (!explosiveFriendlyFire) break;
	}
	
	RepositionInSec = 1f;
}

/// <summary>
/// Acts only while a reposition is pending. An empty slinger closes its UI and disables itself;
/// otherwise it is deselected. The camera then returns to its pre-shot pose over 0.3.
/// </summary>
public override void Reposition() {
	if (isReposition) {
		if (nShots <= 0) {
			if (cfgui != null) cfgui.Close();
			SetEnabled(false);
		}
		else Select(false);		
		RTSCam3.instance.AnimateToCam(shoot_before_pos, shoot_before_zoom, shoot_before_y_ang, 0.3f);
		RTSCam3.instance.enabled = true;
		isReposition = false;
	}
}

protected override void CatapultEnemyAI() {
	// Does nothing when out of shots.
	if (nShots <= 0) return;

	if (shot_wait > 0f) {
		shot_wait -= dt;
		if (shot_wait <= 0f) {

			Vector3 target = Vector3.zero;

			// About 69% of shots aim at a random live ground unit and the rest at the home base.
			// After 100 failed picks the shot is skipped and shot_wait starts a new wait.
			if (UnityEngine.Random.Range(0, 100) > 30) {
				List<UnitObject> cUnits = UnitManager.instance.GetTargetUnits(CHAR_SIDE.ENEMY);
				UnitObject uo = cUnits[UnityEngine.Random.Range(0, cUnits.Count)];
				int q = 0;
				while (uo.isAllDead || uo.targetType == TARGET_TYPE.AIR) {
					uo = cUnits[UnityEngine.Random.Range(0, cUnits.Count)];
					q++;
					if (q > 100) { shot_wait = 10f; return; }
				}

				if (uo != null) target = uo.centerObj.transform.position;
			}
			else {
				MapBuilding ehb = BuildingManager.instance.GetTargetHomeBase(CHAR_SIDE.ENEMY);
 				target = ehb.center;
			}

			Vector3 _start1 = firePoint.transform.position;
			target_hit_area.transform.position = target;
			Vector3 vd = target-_start1;
			float rnd1 = UnityEngine.Random.Range(85, 100);
			float rnd2 = UnityEngine.Random.Range(380, 410);
			// Strength rises from the rnd1 range toward the rnd2 range with distance over 1500;
			// targets 1500 or more away use rnd2.
			pullStrength = TweenFunc.linear(rnd1, rnd2, Mathf.Clamp01(vd.magnitude/1500f));
			PullCatapult(35);
			shot_wait = 10f;
		}
	}
}

}
