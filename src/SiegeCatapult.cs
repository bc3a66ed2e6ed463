/*
 * Runs a catapult turret that the player or an enemy AI aims by placing a ground marker and fires
 * as an arced rock with area damage. A touch drag on the pull spring moves the marker and sets
 * pullStrength. Release calls PullCatapult, which starts the arm swing that Proc animates;
 * FireBullet launches the rock partway through the swing, ProcBullets flies it under wind and
 * gravity until it reaches the ground, and ExplodeHit damages everything in range. SetArm and
 * SetUI must run before SetParam, and SetParam or SetEnemyParam before any shot, because they bind
 * firePoint and the UI and build the single bullet slot. Select swaps the camera into a fixed
 * shooting view, and Reposition later restores the saved one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SiegeCatapult : TurretBuilding
{
    /// <summary>
    /// Camera rig position saved by Select(true); Reposition animates back to it together with
    /// shoot_before_y_ang and shoot_before_zoom.
    /// </summary>
    protected Vector3 shoot_before_pos;
    protected float shoot_before_y_ang;

    /// <summary>
    /// Set by Select(true) and cleared by Reposition, so the saved camera is restored at most once
    /// per selection.
    /// </summary>
    protected bool isReposition;

    public CatapultTargetSet cTargetSet;
    /// <summary>
    /// Ground marker whose position is the aim point; drag, AI and replay write it, while
    /// PullCatapult, DrawCPLine and FireBullet read it.
    /// </summary>
    public GameObject target_hit_area;
    public GameObject FireDirection;
    public exSpriteBorder FireDirectionSprite;
    protected Material hamat;
    protected Color hacol;

    public CatapultUI cfgui;
    public xUISlider pullSlider;
    public xUIPullSpring pullSpring;

    public GameObject cp_arm;
    /// <summary>
    /// Arm pitch range: the pull swings from back to front, the reset swings front to back, and the
    /// rock is released as the arm passes -90.
    /// </summary>
    public float cp_back_ang = -42;
    public float cp_front_ang = -140;
    protected float cp_fire_radius;
    protected int cp_level;
    /// <summary>
    /// Launch angle; PullCatapult sets it to 15 plus the pull amount, so the 35 used by every shown
    /// call gives 50. It scales explosion radius and damage.
    /// </summary>
    public float cp_angle = 45;

    protected float RepositionInSec;

    public bool enabled = true;
    public bool selected = false;

    public bool isFiring = false;

    public int nShots = 3;
    public float RTIME = 5;	// reset time
    protected float PTIME = 0.3f;	// pull time
    /// <summary>
    /// Only x is animated by the pull and reset swings; y and z stay fixed.
    /// </summary>
    protected Vector3 cp_arm_ang = new Vector3(-28, 90, -90);
    protected float orig_bullet_speed;
    /// <summary>
    /// Fixed camera framing used while aiming, together with shoot_y_ang and shoot_zoom.
    /// </summary>
    protected Vector3 shoot_pos = new Vector3(750, 2400, 1500);
    protected float shoot_y_ang = 67;
    protected Vector3 shoot_zoom = Vector3.zero;
    protected Vector3 shoot_before_zoom = Vector3.zero;

    protected int nDots = 30;
    protected GameObject[] dots;

    protected float pullStrength;
    public GameObject[] rocks;
    protected GameObject sphere;
    protected GameObject[] spheres;

    /// <summary>
    /// False from launch until the reset countdown ends; FireBullet runs only while it is true, so
    /// each arm swing launches at most one rock.
    /// </summary>
    protected bool isFireReady = true;

    protected bool doResetArm = false;

    public Action OnFireCatapult;
    public Action OnCatapultReady;
    protected float[] gsp_rot_x;
    protected float[] gsp_rot_y;
    protected float[] gsp_rot_z;

    /// <summary>
    /// Index into rocks: levels above 8 give 2, above 4 give 1; it also widens the explosion radius
    /// in ExplodeHit.
    /// </summary>
    protected int ammolvl;

    /// <summary>
    /// pull_time counts down PTIME during the forward swing, reset_time counts down RTIME during
    /// the return.
    /// </summary>
    protected float pull_time;
    protected float pull_amount;
    protected float reset_time;

    protected float fire_start_y;

    protected float sp_rot_x;
    protected float sp_rot_y;
    protected float sp_rot_z;

    public float wind;

    /// <summary>
    /// Enemy AI countdown to its next shot; after each attempt it restarts at 10 seconds.
    /// </summary>
    protected float shot_wait;

    protected float dt;
    protected float elap;

    protected Vector3 targetGoFrom;
    protected Vector3 targetGoTo;
    protected float targetGoToTime;

    /// <summary>
    /// True while the player may aim; FireBullet clears it, so drags after launch no longer move
    /// the marker.
    /// </summary>
    protected bool isPullWait;

    public override void Init() {
        base.Init();
        Select(false);

        // Kept because PullCatapult and FireBullet overwrite bullet_speed for every shot.
        orig_bullet_speed = this.bullet_speed;

        this.HideCPLine();

        this.target_hit_area.SetActive(false);

        // Integer Random.Range excludes its upper bound, so the first enemy shot waits 3 to 7
        // whole seconds.
        shot_wait = UnityEngine.Random.Range(3, 8);

        FireDirectionSprite = FireDirection.GetComponent<exSpriteBorder>();
        FireDirectionSprite.width = 50;
    }

    /// <summary>
    /// Mounts the catapult model under the "model" child at four times scale and rebinds firePoint
    /// to the arm's fire_point, so rocks leave from the arm tip; aiming and firing read firePoint.
    /// </summary>
    public virtual void SetArm(GameObject cp_go) {

        Transform mt = this.transform.Find("model");

        cp_go.transform.parent = mt;
        cp_go.transform.localPosition = new Vector3(0, 0, 0);
        cp_go.transform.localScale = new Vector3(4f, 4f, 4f);
        cp_go.transform.localEulerAngles = Vector3.zero;

        this.cp_arm = cp_go.transform.Find("catapult_arm").gameObject;
        this.cp_arm.transform.localEulerAngles = this.cp_arm_ang;

        this.firePoint = this.cp_arm.transform.Find("fire_point").gameObject;
    }

    public virtual void SetUI(CatapultUI ui) {
        this.cfgui = ui;

        this.pullSpring = ui.pullSpring;
        pullSpring.SetTouchPosition(cfgui.pullStart.transform, 40);
        // Places the marker at the fire point's ground position plus the drag vector (x held at
        // 0.1 or more, z scaled by 0.8) times three times the drag distance; e.g. vector (1, 0) at
        // distance 100 puts it 300 units along +x. The drag distance also becomes pullStrength for
        // the launch.
        pullSpring.doOnTouchMove += (x, pos) => {
            if (isPullWait && pullSpring.isHolding) {
                Vector3 firep = this.firePoint.transform.position;
                firep.y = 0;

                Vector2 dirvec2 = this.pullSpring.dragVec;
                if (dirvec2.x < 0.1f) {
                    dirvec2.x = 0.1f;
                }
                Vector3 dirvec = new Vector3(dirvec2.x, 0, dirvec2.y * 0.8f);
                pullStrength = this.pullSpring.dragDist;

                this.target_hit_area.transform.position = firep + dirvec * (this.pullSpring.dragDist * 3);

                DrawCPLine();
            }
        };
        // A touch that lands after aiming has ended, while still in the shooting view, returns the
        // camera.
        pullSpring.doOnTouchDown += (x, pos) => {
            if (!isPullWait && isReposition) {
                Reposition();
            }
        };
        pullSpring.doOnTouchUp += (x, pos) => {
            // Releases of 5 or less count as no shot, so aiming stays open.
            if (isPullWait && this.pullSpring.dragDist > 5) {
                PullCatapult(35);
                cfgui.pullStart.SetActive(false);
            }
        };

        // E.g. a MarginAdd of 0 gives -480.
        pullSpring.toCenter.x = -((float)960 + BaseMain.MarginAdd * 2) / 2;
        pullSpring.toCenter.y = -320;

        cfgui.pullStart.SetActive(false);
    }

    /// <summary>
    /// Loads stats from build id 44; lvl must be 1 or more since tables are read at lvl-1. Unlike
    /// SetParam it leaves cfgui and isFireReady alone, so the enemy can fire as soon as shot_wait
    /// ends.
    /// </summary>
    public virtual void SetEnemyParam(int lvl) {
        buildDataObject bdo = DataMaster.instance.kuniData.GetBuildById(44);
        this.cp_level = lvl;

        this.atk_dmg = bdo.att_val1[lvl-1];
        this.RTIME = bdo.att_val2[lvl-1];
        if (lvl > 8) {
            ammolvl = 2;
        }
        else if (lvl > 4) {
            ammolvl = 1;
        }

        this.nBullets = 1;
        // One bullet slot is reused for every shot; the rock chosen by ammolvl is the projectile
        // and the others are hidden.
        bullets = new TurretBullet[this.nBullets];
        bullets[0] = new TurretBullet();
        bullets[0].go = rocks[ammolvl];
        bullets[0].tf = rocks[ammolvl].transform;
        this.sphere = rocks[ammolvl].transform.Find("sphere").gameObject;
        bullets[0].go.SetActive(false);
        bullets[0].state = BULLET_STATE.WAITING;

        for (int i = 0; i < rocks.Length; ++i) {
            if (i == ammolvl) {
                continue;
            }
            rocks[i].SetActive(false);
        }

        this.reset_time = this.RTIME;
        this.doResetArm = false;
    }

    /// <summary>
    /// An rtime of 0 takes the table reset time. The catapult starts unready: reset_time is set to
    /// RTIME with doResetArm false, so Proc runs the countdown without moving the arm and then sets
    /// isFireReady.
    /// </summary>
    public virtual void SetParam(userBuildData ubd, float rtime = 0, int numShots = 3) {
        buildDataObject bdo = DataMaster.instance.kuniData.GetBuildById(ubd.build_id);
        this.nShots = numShots;
        this.cp_level = ubd.level;
        this.atk_dmg = bdo.att_val1[ubd.level-1];
        if (rtime == 0) {
            this.RTIME = bdo.att_val2[ubd.level-1];
        }
        else {
            this.RTIME = rtime;
        }

        ammolvl = 0;
        if (ubd.level > 8) {
            ammolvl = 2;
        }
        else if (ubd.level > 4) {
            ammolvl = 1;
        }

        this.nBullets = 1;
        bullets = new TurretBullet[this.nBullets];
        bullets[0] = new TurretBullet();
        bullets[0].go = rocks[ammolvl];

        this.sphere = rocks[ammolvl].transform.Find("sphere").gameObject;
        bullets[0].tf = rocks[ammolvl].transform;
        bullets[0].go.SetActive(false);
        bullets[0].state = BULLET_STATE.WAITING;

        for (int i = 0; i < rocks.Length; ++i) {
            if (i == ammolvl) {
                continue;
            }
            rocks[i].SetActive(false);
        }

        cfgui.OpenButton.ZeroFill();
        cfgui.OpenButton.SetFillTime(this.RTIME);
        this.reset_time = this.RTIME;
        this.isFireReady = false;

        this.doResetArm = false;

        // Shows the remaining shot count for this level.
        this.cfgui.SetShotCount(this.nShots, cp_level);
    }

    /// <summary>
    /// Enabling also deselects, which closes the UI and schedules a camera return only if it was
    /// selected.
    /// </summary>
    public void SetEnabled(bool enable) {
        this.enabled = enable;
        if (cfgui != null) {
            cfgui.SetEnabled(this.enabled);
        }

        if (enabled) {
            Select(false);
        }
    }

    /// <summary>
    /// Points the FireDirection arrow from the fire point to the marker on the ground plane.
    /// Vector3.Angle gives 0 to 180 from +x and the cross product's y sign picks the side, covering
    /// a full turn. Width runs from 50 at distance 0 to 400 at 1200 or more; e.g. 600 gives 225.
    /// </summary>
    public void DrawCPLine(float ang = 35) {

        Vector3 fire_pos = this.firePoint.transform.position;
        fire_pos.y = 0;
        Vector3 target_pos = target_hit_area.transform.position;
        target_pos.y = 0;

        Vector3 dir = (target_pos - fire_pos);
        float dist = dir.magnitude;
        dir.Normalize();

        if (!FireDirection.activeSelf) {
            FireDirection.SetActive(true);
        }

        float fda = Vector3.Angle(Vector3.right, dir);
        Vector3 cross = Vector3.Cross(Vector3.right, dir);
        FireDirection.transform.localEulerAngles = new Vector3(90, 180 + (cross.y >= 0 ? fda : -fda), 0);

        FireDirectionSprite.width = TweenFunc.linear(50, 400, Mathf.Clamp01(dist / 1200f));
    }

    public void HideCPLine() {
        FireDirection.SetActive(false);
    }

    /// <summary>
    /// Refuses when out of shots or a rock is still in flight. It only starts the forward swing
    /// through pull_time; Proc launches the rock. The horizontal direction and distance to the
    /// marker stored here go to FireBullet.
    /// </summary>
    protected virtual void PullCatapult(float pamt) {
        if (nShots <= 0) {
            return;
        }

        if (isFiring) {
            return;
        }

        this.HideCPLine();

        if (cfgui != null) {
            cfgui.UseShot();
        }

        Vector3 firep = this.firePoint.transform.position;
        firep.y = 0;

        this.pull_time = this.PTIME;
        this.pull_amount = pamt;
        this.cp_angle = 15 + pamt;
        // FireBullet later replaces bullet_speed from pullStrength.
        this.bullet_speed = this.orig_bullet_speed + (60 - cp_angle) * 5;

        atk_target_dir = target_hit_area.transform.position - firep;
        atk_target_dir.y = 0;

        Vector3 ft_dir = this.mTf.forward;
        ft_dir.y = 0;
        ft_dir.Normalize();

        atk_target_dist = atk_target_dir.magnitude;
        atk_target_dir.Normalize();

        atk_target_ang[0] = Vector3.Angle(this.mTf.forward, atk_target_dir);

        this.isFiring = true;
        // A shot is spent at the pull, before the rock is launched.
        this.nShots -= 1;
        if (cfgui != null) {
            cfgui.EnableArm(false);
        }

        if (this.OnFireCatapult != null) {
            OnFireCatapult();
        }

        csound.SeReq(48);

        if (cfgui != null && cfgui.OpenButton != null) {
            cfgui.OpenButton.ZeroFill();
        }

        // In scene 1 the marker and pull strength are recorded, the two values ReplayFireShot
        // takes to repeat the shot.
        if (GameCurrentData.SceneID == 1 && HomeMain.home.recorder != null) {
            HomeMain.home.recorder.AddCatapultFire(target_hit_area.transform.position, pullStrength);
        }
    }

    /// <summary>
    /// Vertical step is pullStrength times 4, capped at 1500, times 0.02, so at most 30; e.g. 200
    /// gives 16. Speed is pullStrength times 2, capped at 770; 200 gives 400. The rock faces the
    /// marker, so forward motion heads there, and ProcBullets ends the flight when it reaches the
    /// ground.
    /// </summary>
    protected override void FireBullet(int u) {

        isPullWait = false;

        int i = this.bullet_index;

        if (bullets[i].state == BULLET_STATE.WAITING) {
            bullets[i].tf.position = this.firePoint.transform.position;
            this.fire_start_y = this.firePoint.transform.position.y;
            bullets[i].go.SetActive(true);
            bullets[i].state = BULLET_STATE.FIRING;
            bullets[i].fire_time = 0;
            bullets[i].hitCheckTime = 0;
            bullets[i].hit = true;
            bullets[i].y_force = this.pullStrength * 4;
            if (bullets[i].y_force > 1500) {
                bullets[i].y_force = 1500;
            }
            bullets[i].y_force *= 0.02f;
            bullets[i].fire_trav = 0;
            bullets[i].fire_dist = atk_target_dist;
            this.bullet_speed = this.pullStrength * 2;
            if (this.bullet_speed > (800 - 30)) {
                this.bullet_speed = (800 - 30);
            }
            bullets[i].fire_ht = Mathf.Tan(this.cp_angle * Mathf.PI / 180f) * (atk_target_dist / 2f);

            // Radius factor runs from 0.5 at 15 degrees to 2.5 at 60; at 50 it is 0.5 + 2 × 35/45
            // ≈ 2.06 times explosiveRange.
            cp_fire_radius = TweenFunc.linear(0.5f, 2.5f, Mathf.Clamp01((this.cp_angle - 15) / 45f)) * this.explosiveRange;

            bullets[i].tf.LookAt(target_hit_area.transform.position);

            bullet_index = (bullet_index + 1) % nBullets;

            // Spin steps are integers from 2 to 199 times this frame's delta time, fixed at launch
            // and applied every flight frame.
            float fdt = Time.deltaTime;
            sp_rot_x = UnityEngine.Random.Range(2, 200) * (fdt);
            sp_rot_y = UnityEngine.Random.Range(2, 200) * (fdt);
            sp_rot_z = UnityEngine.Random.Range(2, 200) * (fdt);

            if (GameCurrentData.SceneID == 1) {
                UnitManager.instance.ScatterUnits(this.side, this.center, (this.target_hit_area.transform.position-this.center).normalized);
            }
        }
    }

    /// <summary>
    /// Moves each flying rock along its forward by bullet_speed times dt and vertically by y_force;
    /// reaching height 0 snaps it to the ground and marks it exploding.
    /// </summary>
    protected override void ProcBullets() {

        // Flight is frozen while time is slowed or paused.
        if (Time.timeScale < 1) {
            return;
        }

        float dt = Time.deltaTime;
        float trav;
        for (int i = 0; i < nBullets; ++i) {

            if (bullets[i].state == BULLET_STATE.FIRING) {

                trav = bullet_speed * dt;

                bullets[i].fire_trav += trav;

                if (sphere != null) {
                    sphere.transform.Rotate(sp_rot_x, sp_rot_y, sp_rot_z);
                }

                // Wind only slows rocks faster than 300, so it never drives speed far below that.
                // Wind and y_force are steps of a 1/60 s frame (the game's target frame rate),
                // scaled by this frame's time so the flight is the same at any frame rate.
                if (this.bullet_speed > 300) {
                    this.bullet_speed -= this.wind * dt * 60f;
                }

                // Gravity: the vertical step drops 33 per second and is clamped at -25 per 1/60 s,
                // so a 24 start turns downward after about 0.73 s.
                bullets[i].y_force -= 33 * dt;
                if (bullets[i].y_force < -25) {
                    bullets[i].y_force = -25;
                }
                Vector3 pos = bullets[i].tf.position + bullets[i].tf.forward * trav + Vector3.up * (bullets[i].y_force * dt * 60f);


                bullets[i].tf.position = pos;
                

                if (pos.y <= 0) {
                    bullets[i].state = BULLET_STATE.EXPLODING;
                    bullets[i].tf.position = new Vector3(bullets[i].tf.position.x, 0, bullets[i].tf.position.z);
                }
            }

            // Handled in the same pass, so the explosion happens on the frame the rock lands.
            // Clearing isFiring lets PullCatapult fire again; the arm button returns here only if
            // the reset already finished, otherwise Proc re-enables it.
            if (bullets[i].state == BULLET_STATE.EXPLODING) {
                bullets[i].state = BULLET_STATE.WAITING;
                bullets[i].go.SetActive(false);
                this.AttackExplode(bullets[i].tf.position);

                RTSCam3.instance.Shake(0.5f, 5, 0.1f);

                this.isFiring = false;
                if (isFireReady && cfgui != null) {
                    cfgui.EnableArm(true);
                }
            }
        }
    }

    /// <summary>
    /// Ignores the passed range. Damage factor runs from 1.5 at 15 degrees to 0.5 at 60; at 50 it
    /// is about 0.72. Radius is half cp_fire_radius plus 39.6 per ammolvl; e.g. explosiveRange 100
    /// at 50 degrees and ammolvl 2 give about 182.
    /// </summary>
    protected override void ExplodeHit(Vector3 epos, float range) {

        csound.SeReq(49);

        float fdist;
        float fdmg;

        fdmg = atk_dmg;
        fdmg *= TweenFunc.linear(1.5f, 0.5f, Mathf.Clamp01((this.cp_angle - 15) / 45f));
        
        range = cp_fire_radius / 2f;

        range += this.ammolvl * 0.33f * 120f; 

        // The first pass uses this side's target lists; the second, with the opposite side, runs
        // only when explosiveFriendlyFire is set.
        for (int t = 0; t < 2; ++t) {
            CHAR_SIDE tg_side = side;
            if (t == 1) {
                if (side == CHAR_SIDE.ATTACKER) {
                    tg_side = CHAR_SIDE.ENEMY;
                }
                else {
                    tg_side = CHAR_SIDE.ATTACKER;
                }
            }

            List<GameCharacter> targets = CharManager.instance.GetTargets(tg_side);
            GameCharacter tg;
            for (int i = 0; i < targets.Count; ++i) {
                tg = targets[i];
                if (tg.state == CHAR_STATE.DEAD || tg.targetType == TARGET_TYPE.AIR) {
                    continue;
                }
                Vector3 tpos = tg.transform.position;
                fdist = Vector3.Distance(tpos, epos);
                if (fdist <= range) {
                    // Units take twice the damage at the centre, falling to once at the edge.
                    float fdmgp = 2 - fdist / range;
                    tg.TakeDamage(fdmg * fdmgp, null, this, 0.8f, 40);
                    tg.stun_dir = tpos - epos;
                    tg.stun_dir.y = 0;
                    tg.stun_dir.Normalize();
                    // A hit reveals a hiding unit.
                    if (tg.myUnit.status == UNIT_STATUS.HIDING) {
                        tg.myUnit.status = UNIT_STATUS.IDLE;
                        tg.myUnit.flag.ScaleRing(RTSCam3.instance.cam_height, true);
                    }
                }
            }
            List<MapBuilding> mbs = BuildingManager.instance.GetAllTargets(tg_side);
            MapBuilding mb;
            for (int i = 0; i < mbs.Count; ++i) {
                mb = mbs[i];
                if (mb.state >= BUILDING_STATE.DEAD) {
                    continue;
                }

                fdist = Vector3.Distance(mb.center, epos);
                // Home bases and bonus buildings are measured from their edge and take flat
                // damage; others take 3.75 times at the centre down to 1.25 at the edge.
                if (mb.type == BUILDING_TYPE.HOMEBASE || mb.type == BUILDING_TYPE.BONUS) {
                    fdist -= mb.hitsize;
                }

                if (fdist <= range) {
                    if (mb.type == BUILDING_TYPE.BONUS || mb.type == BUILDING_TYPE.HOMEBASE) {
                        mb.TakeDamage(fdmg);
                    }
                    else {
                        float fdmgp = 1.5f - fdist / range;
                        mb.TakeDamage(fdmg * fdmgp * 2.5f);
                    }
                }
            }
            if (!this.explosiveFriendlyFire) {
                break;
            }
        }

        // Proc calls Reposition one second after impact.
        RepositionInSec = 1f;
    }

    /// <summary>
    /// Acts only while in the shooting view. With no shots left it closes the UI and disables the
    /// catapult; otherwise it deselects. It then animates the camera back to the saved view and
    /// returns camera control.
    /// </summary>
    public virtual void Reposition() {
        if (isReposition) {
            if (nShots <= 0) {

                if (cfgui != null) {
                    cfgui.Close();
                }

                SetEnabled(false);
            }
            else {
                Select(false);
            }

            RTSCam3.instance.AnimateToCam(shoot_before_pos, shoot_before_zoom, shoot_before_y_ang, 0.3f);
            RTSCam3.instance.enabled = true;

            isReposition = false;
        }
    }

    /// <summary>
    /// Each frame: enemy AI may start a pull, then the pull swing, the reset swing, bullet flight,
    /// explosives and the delayed camera return run in that order.
    /// </summary>
    public override void Proc() {

        dt = Time.deltaTime;

        if (destructionTime > 0) {
            DestructionAnimate();
        }

        this.elap += dt;

        UpdateGUI();

        if (this.side == CHAR_SIDE.ENEMY && this.state < BUILDING_STATE.DEAD) {
            CatapultEnemyAI();
        }

         if (this.pull_time > 0) {

            // Progress goes 0 to 1 over PTIME; easeOutCirc front-loads the motion, so the arm
            // passes -90 early in the swing. isFireReady allows only one launch per pull.
            float fad = Mathf.Clamp01((this.PTIME - this.pull_time) / this.PTIME);
            cp_arm_ang.x = TweenFunc.easeOutCirc(this.cp_back_ang, this.cp_front_ang, fad);
            cp_arm.transform.localEulerAngles = cp_arm_ang;
            if (cp_arm_ang.x < -90 && isFireReady) {
                isFireReady = false;
                FireBullet(0);
            }
            pull_time -= this.dt;
            // With shots left the reset swing starts; with none the arm stays forward and
            // isFireReady stays false.
            if (pull_time <= 0) {
                pull_time = 0;
                if (nShots > 0) {
                    reset_time = this.RTIME;
                    doResetArm = true;
                    if (cfgui != null) {
                        cfgui.OpenButton.SetFillTime(reset_time);
                    }
                }
            }
        }

        if (reset_time > 0) {
            // Progress goes 0 to 1 over RTIME; the strict below-zero test means readiness comes
            // only once the countdown passes zero.
            float fad = Mathf.Clamp01((RTIME - reset_time) / RTIME);
            if (doResetArm) {
                cp_arm_ang.x = TweenFunc.easeInOutQuad(this.cp_front_ang, this.cp_back_ang, fad);
                cp_arm.transform.localEulerAngles = cp_arm_ang;
            }
            reset_time -= this.dt;
            if (reset_time < 0) {
                reset_time = 0;
                isFireReady = true;
                doResetArm = false;
                if (!isFiring && cfgui != null) {
                    cfgui.EnableArm(true);
                }
                if (OnCatapultReady != null) {
                    OnCatapultReady();
                }
            }
        }
 
        ProcBullets();
        ProcExplosives();

        if (this.RepositionInSec > 0) {
            RepositionInSec -= this.dt;
            if (RepositionInSec <= 0) {
                Reposition();

            }
        }


    }


    /// <summary>
    /// Deselecting closes the UI, hides the arrow and, if it was selected, schedules Reposition 0.1
    /// seconds later. Selecting is refused while reloading, unready or disabled; otherwise it moves
    /// the marker to the camera focus at height 5, opens aiming, saves the camera and switches to
    /// the fixed shooting view with player camera control off.
    /// </summary>
    public void Select(bool sel) {

        bool orig = this.selected;

        this.selected = sel;

        if (!this.selected) {
            if (cfgui != null) {
                cfgui.Close();
            }
            this.HideCPLine();

            if (orig != this.selected) {
                RepositionInSec = 0.1f;
            }
        }
        else {


            if (this.reset_time > 0f || !isFireReady || !enabled) {
                return;
            }

            targetGoToTime = 0.2f;
            targetGoFrom = target_hit_area.transform.position;
            targetGoTo = RTSCam3.instance.FocusPoint;
            targetGoTo.y = 5;
            target_hit_area.transform.position = targetGoTo;
            target_hit_area.transform.localScale = Vector3.one;

            if (cfgui != null) {
                cfgui.Open();
            }

            this.isPullWait = true;


            this.isReposition = true;

            shoot_before_pos = RTSCam3.instance._tf.transform.position;
            shoot_before_y_ang = RTSCam3.instance._camtf.transform.localEulerAngles.x;
            shoot_before_zoom = RTSCam3.instance._camtf.transform.localPosition;
            RTSCam3.instance.enabled = false;
            RTSCam3.instance.AnimateToCam(shoot_pos, shoot_zoom, shoot_y_ang, 0.5f);

        }

    }


    /// <summary>
    /// A destroyed catapult is disabled and its arrow hidden.
    /// </summary>
    protected override void OnDestroyed() {
        base.OnDestroyed();

        SetEnabled(false);
        HideCPLine();
    }

    /// <summary>
    /// When the wait ends, 69 of the 100 possible rolls pick a random live ground unit and the rest
    /// pick the home base. Pull strength runs from 85–99 at distance 0 to 380–409 at 1500 or more;
    /// e.g. 750 with 90 and 400 gives 245.
    /// </summary>
    protected virtual void CatapultEnemyAI() {
        if (nShots <= 0) {
            return;
        }

        if (shot_wait > 0) {
            shot_wait -= dt;
            if (shot_wait <= 0) {
                Vector3 tgt = Vector3.zero;

                if (UnityEngine.Random.Range(0, 100) > 30) {
                    List<UnitObject> targets = UnitManager.instance.GetTargetUnits(CHAR_SIDE.ENEMY);
                    UnitObject tg = targets[UnityEngine.Random.Range(0, targets.Count)];

                    int loop_c = 0;
                    // Gives up this shot after 100 failed picks; shot_wait starts a new wait.
                    while (tg.isAllDead == true || tg.targetType == TARGET_TYPE.AIR) {
                        tg = targets[UnityEngine.Random.Range(0, targets.Count)];
                        ++loop_c;
                        if (loop_c > 100) {
                            shot_wait = 10;
                            return;
                        }
                    }
                    if (tg != null) {
                        tgt = tg.centerObj.transform.position;
                    }
                }
                else {
                    MapBuilding mb = BuildingManager.instance.GetTargetHomeBase(CHAR_SIDE.ENEMY);
                    tgt = mb.center;

                }

                Vector3 firep = this.firePoint.transform.position;

                target_hit_area.transform.position = tgt;
                Vector3 trg_dir = tgt-firep;
                float pmin = UnityEngine.Random.Range(85, 100);
                float pmax = UnityEngine.Random.Range(380, 410);
                pullStrength  = TweenFunc.linear(pmin, pmax, Mathf.Clamp01(trg_dir.magnitude / 1500f));

                PullCatapult(35);

                shot_wait = 10;
            }
        }
    }

    /// <summary>
    /// Restores the recorded marker and pull strength and runs the same pull path as a live shot,
    /// so the shot-count and in-flight checks still apply.
    /// </summary>
    public virtual void ReplayFireShot(Vector3 target, float pullSt) {
        target_hit_area.transform.position = target;
        pullStrength = pullSt;
        this.PullCatapult(35);
    }
}
