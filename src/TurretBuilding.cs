/*
 * Runs a defensive building that picks characters in range, turns toward them and fires pooled
 * projectiles, with pooled explosions that damage every character within a radius. Init builds the
 * bullet and explosive pools from child objects and sets the shot interval. While destructionTime
 * is not positive, Proc refreshes targets every half second, then aims and fires; every frame it
 * also advances the bullet and explosion pools. The target slots in atk_target are shared: the
 * search fills empty slots, AttackTarget aims at them and drops them, and bullets damage whichever
 * character holds their slot when they land. Scene 4 searches replay units and applies no damage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding.JsonFx;
using MapCommonData;

public class TurretBuilding : MapBuilding {
    // all angle measurements in DEG
    protected const float ROTATE_THRESH = 2f;

    protected TurretBullet[] bullets;
    protected AttackBurst burst;
    protected Vector3 burst_hit_point;

    public float burst_length = 3;
    public float burst_rate = 0.5f;
    public float burst_radius = 50;

    protected AttackExplosive[] explosives;
    public float explosiveRange = 50;
    public float explosiveHt = 50;
    public bool explosiveFriendlyFire;
    protected int nExplosives;
    protected int explosive_index;
    public float explosiveDamageTime = 0.1f;

    public GameCharacter[] atk_target;
    /// <summary>
    /// Remaining angle in degrees between aim and target for each slot; 0 means aimed.
    /// </summary>
    protected float[] atk_target_ang;
    private int targ_ctr;
    public int MAX_TARG = 1;

    public float atk_dmg = 2;
    public float atk_rate = 1f;
    /// <summary>
    /// Shot cooldown in seconds, counted down in Proc and reset to atk_inc after each shot.
    /// </summary>
    protected float atk_ctime;
    public float atk_inc = 1f;
    public float atk_range = 10;
    public float atk_inside;
    public float atk_rotate_spd = 5;
    public float atk_accuracy = 80.0f;

    protected float atk_target_dist;
    protected Vector3 atk_target_dir;

    protected int bullet_index;
    protected int nBullets;
    public float bullet_speed = 100;
    public float bullet_life = 2;
    /// <summary>
    /// Grace time in seconds before an out-of-range target is dropped; one value serves all slots
    /// and is reset to 0.1 s whenever any slot is filled.
    /// </summary>
    protected float giveUpTime;

    public bool doesRotate;
    public bool rangedPriority;
    /// <summary>
    /// Seconds until the next target search.
    /// </summary>
    private float findDelay;

    protected bool enableDamage = true;

    /// <summary>
    /// Number of ammo copies spawned under the ammo node in Init.
    /// </summary>
    public int CREATE_BULLETS = 5;

    public override void Init() {
        base.Init();
        atk_target = new GameCharacter[MAX_TARG];
        atk_target_ang = new float[MAX_TARG];
        for (int i = 0; i < MAX_TARG; i++) {
            // 360 marks a slot as not yet aimed, far above ROTATE_THRESH.
            atk_target_ang[i] = 360;
            atk_target[i] = null;
        }
        // Shot interval is the inverse of the rate: atk_rate 2 gives 0.5 s between shots.
        atk_inc = 1f / atk_rate;
        // create any bullets under the tower
        Transform t_ammo = transform.Find("ammo");
        if (t_ammo != null) {
            // Copies go under the ammo node, and the pool below is built from all of its children,
            // so prefab copies and any existing children all become bullets; a missing prefab
            // leaves only the existing ones.
            GameObject bPrefab = Resources.Load("prefabs/buildings/defense/def_" + Tower_id + "/ammo_" + Level) as GameObject;
            if (bPrefab != null) {
                for (int i = 0; i < CREATE_BULLETS; i++) {
                    GameObject newBullet = (GameObject) GameObject.Instantiate(bPrefab);
                    newBullet.transform.parent = t_ammo;
                    newBullet.transform.localPosition = Vector3.zero;
                }
            }
            Transform firet = mTf.Find("fire");
            if (firet != null) {
                firePoint = firet.gameObject;
            }
            GameObject b_go = t_ammo.gameObject;
            nBullets = b_go.transform.childCount;
            bullets = new TurretBullet[nBullets];
            for (int i = 0; i < nBullets; i++) {
                bullets[i] = new TurretBullet();
                bullets[i].go = b_go.transform.GetChild(i).gameObject;
                bullets[i].tf = bullets[i].go.transform;
                // Each bullet needs a Renderer in its children; that transform is the model
                // ProcBullets tilts along the arc.
                bullets[i].model = bullets[i].go.GetComponentInChildren<Renderer>().transform;
                // Pooled bullets start hidden and WAITING until FireBullet takes them.
                bullets[i].go.SetActive(false);
                bullets[i].state = BULLET_STATE.WAITING;
            }
        }
        Transform t_burst = transform.Find("burst");
        if (t_burst != null) {
            burst = new AttackBurst();
            burst.go = t_burst.gameObject;
            burst.tf = t_burst;
            burst.state = BULLET_STATE.WAITING;
            burst.particleSys = t_burst.GetComponentsInChildren<ParticleSystem>(true);
            burst.fire_t = 0;
            burst.fire_time = burst_length;
            burst.dmg_inc = 0;
            burst.dmg_delay = 0;
            burst.dmg_rate = burst_rate;
            burst.burstRadius = burst_radius;
            burst.go.SetActive(false);
        }
        Transform t_exp = transform.Find("explosive");
        if (t_exp != null) {
            // Each child of the explosive node becomes one pooled explosion slot.
            nExplosives = t_exp.transform.childCount;
            explosives = new AttackExplosive[nExplosives];
            for (int i = 0; i < nExplosives; i++) {
                explosives[i] = new AttackExplosive();
                explosives[i].go = t_exp.transform.GetChild(i).gameObject;
                explosives[i].tf = explosives[i].go.transform;
                explosives[i].go.SetActive(false);
                explosives[i].state = BULLET_STATE.WAITING;
                explosives[i].particles = explosives[i].go.GetComponentsInChildren<ParticleSystem>(true);
            }
        } else {
            nExplosives = 0;
        }

        // Scene 4 is the one where Proc searches replay units; there hits play out but TakeDamage
        // is never called.
        if (GameCurrentData.SceneID == 4) {
            enableDamage = false;
        }
    }

    // Frame by frame
    public override void Proc() {
        base.Proc();
        // Searching and aiming stop once destructionTime is positive, but the pools below still
        // advance, so shots already in flight finish.
        if (destructionTime <= 0) {
            // Searches run every 0.5 s and only in scenes 1 and 4; other scenes keep whatever
            // targets are already set.
            if (findDelay <= 0) {
                if (GameCurrentData.SceneID == 1) {
                    FindTarget();
                }
                else if (GameCurrentData.SceneID == 4) {
                    FindReplayTarget();
                }
                findDelay = 0.5f;
            } else {
                findDelay -= Time.deltaTime;
            }

            AttackTarget();
            atk_ctime -= Time.deltaTime;
        }
        ProcBullets();
        ProcBurst();
        ProcExplosives();
    }

    /// <summary>
    /// Same selection as FindTarget, run over the replay's unit list. The upper range bound is
    /// strict here, so a character at exactly atk_range is excluded, while FindTarget includes it.
    /// </summary>
    protected void FindReplayTarget() {
        if (state >= BUILDING_STATE.DESTROYING) {
            return;
        }
        float dist;
        
        List<GameCharacter> target_chars = new List<GameCharacter>();
        bool isExplosiveTargeting = false;
        ReplayUnit[] replayUnits = ReplayMain.replay.replayer.PAunits;
        for (int ui = 0; ui < replayUnits.Length; ui++) {
            List<ReplayChar> replayCharObjs = replayUnits[ui].chars;
            for (int i = 0; i < replayCharObjs.Count; i++) {
                if (replayCharObjs[i].gchar.state == CHAR_STATE.DEAD) {
                    continue;
                }
                dist = Vector3.Distance(replayCharObjs[i].gchar.transform.position, mTf.position);
                if (dist < atk_range && dist >= atk_inside) {
                    if (replayCharObjs[i].gchar.attackDistance >= 50) {
                        isExplosiveTargeting = true;
                    }
                    target_chars.Add(replayCharObjs[i].gchar);
                }
            }
        }
        // When any candidate has attackDistance 50 or more, shorter-ranged ones are dropped; with
        // candidates of 10 and 60, only the 60 remains.
        if (isExplosiveTargeting) { //need this in case we're aiming for a unit that is beyond 50
            for (int i = target_chars.Count - 1; i >= 0; i--) {
                if (target_chars[i].attackDistance < 50) {
                    target_chars.RemoveAt(i);
                }
            }
        }
        if (target_chars.Count > 0) {
            // Only empty slots are filled, each with an independent random pick, so several slots
            // can hold the same character.
            for (int i = 0; i < MAX_TARG; i++) {
                if (atk_target[i] == null) {
                    atk_target[i] = target_chars[UnityEngine.Random.Range(0, target_chars.Count)];
                    if (doesRotate) {
                        Vector3 p1 = rotatePart.position;
                        Vector3 p2 = atk_target[i].transform.position;
                        p1.y = 0;
                        p2.y = 0;
                        // The starting aim error is measured on the ground plane by zeroing both
                        // heights.
                        atk_target_ang[i] = Vector3.Angle(rotatePart.forward, (p2 - p1).normalized);
                    } else {
                        atk_target_ang[i] = 0f;
                    }
                    giveUpTime = 0.1f;
                }
            }
        }
    }

    /// <summary>
    /// Collects live characters from the units UnitManager returns for this side, skipping units
    /// that are all dead or hiding, and keeps those whose distance lies in atk_inside..atk_range
    /// inclusive.
    /// </summary>
    protected virtual void FindTarget() {
        if (state >= BUILDING_STATE.DESTROYING) {
            return;
        }
        List<UnitObject> units = UnitManager.instance.GetTargetUnits(side);
        int i = 0;
        int nU = units.Count;

        float dist;

        bool isExplosiveTargeting = false;
        List<UnitChar> target_chars = new List<UnitChar>();
        for (i = 0; i < nU; i++) {
            if ((units[i].isAllDead) || (units[i].status == UNIT_STATUS.HIDING)) continue;
            List<UnitChar> target_c = units[i].units;
            for (int c = 0; c < target_c.Count; c++) {
                GameCharacter gc = target_c[c].gchar;
                if (gc.state == CHAR_STATE.DEAD) {
                    continue;
                }
                dist = Vector3.Distance(gc.transform.position, mTf.position);
                if (dist <= atk_range && dist >= atk_inside) {
                    if (gc.attackDistance >= 50) {
                        isExplosiveTargeting = true;
                    }
                    target_chars.Add(target_c[c]);
                }
            }
        }
        if (isExplosiveTargeting) { //need this in case we're aiming for a unit that is beyond 50
            for (int t = target_chars.Count - 1; t >= 0; t--) {
                if (target_chars[t].gchar.attackDistance < 50) {
                    target_chars.RemoveAt(t);
                }
            }
        }
        if (target_chars.Count > 0) {
            for (int t = 0; t < MAX_TARG; t++) {
                if (atk_target[t] == null) {
                    atk_target[t] = target_chars[UnityEngine.Random.Range(0, target_chars.Count)].gchar;
                    if (doesRotate) {
                        Vector3 p1 = rotatePart.position;
                        Vector3 p2 = atk_target[t].transform.position;
                        p1.y = 0;
                        p2.y = 0;
                        atk_target_ang[t] = Vector3.Angle(rotatePart.forward, (p2 - p1).normalized);
                    } else {
                        atk_target_ang[t] = 0;
                    }
                    giveUpTime = 0.1f;
                }
            }
        }
    }

    /// <summary>
    /// For each slot, clears a dead target and measures ground-plane direction and distance from
    /// rotatePart, or from the building transform when there is none. It then turns toward the
    /// target if doesRotate is set, and fires a bullet or burst when in range.
    /// </summary>
    protected virtual void AttackTarget() {
        if (state >= BUILDING_STATE.DESTROYING) {
            return;
        }
        for (int i = 0; i < MAX_TARG; i++) {
            if ((atk_target[i] != null) && (atk_target[i].state == CHAR_STATE.DEAD)) {
                atk_target[i] = null;
                continue;
            }
            if (atk_target[i] == null) {
                continue;
            }
            float dt = Time.deltaTime;
            // first find the angle, to see if we point there
            Vector3 rp;
            Vector3 fp;
            if (rotatePart != null) {
                rp = rotatePart.position;
                fp = rotatePart.forward;
            } else {
                rp = mTf.position;
                fp = mTf.forward;
            }
            Vector3 cp = atk_target[i].transform.position;
            rp.y = 0;
            cp.y = 0;
            atk_target_dir = (cp - rp);
            atk_target_dir.y = 0;
            fp.y = 0;
            fp.Normalize();
            atk_target_dist = atk_target_dir.magnitude;
            atk_target_dir.Normalize();
            if (doesRotate) {
                // Keeps the part's current x and z rotation, so only yaw changes through this.rot.
                Vector3 rot = rotatePart.localEulerAngles;
                this.rot.x = rot.x;
                this.rot.z = rot.z;
                this.atk_target_ang[i] = Vector3.Angle(fp, atk_target_dir);
                Vector3 ang = Vector3.Cross(fp, atk_target_dir);
                // Outside the threshold the yaw moves atk_rotate_spd degrees per second toward the
                // target, the sign of the cross product's y picking the way; at 5 and 50 fps that
                // is 0.1 degree per frame. Inside it the remaining angle is added at once and the
                // slot counts as aimed.
                if (this.atk_target_ang[i] > ROTATE_THRESH) {
                    if (ang.y > 0)
                        this.rot.y += atk_rotate_spd * dt;
                    else
                        this.rot.y -= atk_rotate_spd * dt;
                } else {
                    if (ang.y > 0)
                        this.rot.y += atk_target_ang[i];
                    else
                        this.rot.y -= atk_target_ang[i];
                    this.atk_target_ang[i] = 0;
                }
                rotatePart.localEulerAngles = this.rot;
            }
            if (nBullets > 0) {
                // Fires when aimed, or at any time for a fixed turret, if in range and off
                // cooldown. The break means at most one bullet per frame across all slots, and
                // later slots are skipped that frame.
                if (((this.atk_target_ang[i] < ROTATE_THRESH) || !doesRotate) && atk_target_dist < this.atk_range && atk_target_dist >= this.atk_inside) {
                    if (atk_ctime <= 0) {
                        FireBullet(i);
                        atk_ctime = atk_inc;
                        break;
                    }
                }
                else if ((atk_target_dist > this.atk_range) || (atk_target_dist < this.atk_inside)) {
                    // Out of range, the shared grace time runs down and the slot is emptied at
                    // zero; in range but not yet aimed, nothing changes.
                    giveUpTime -= dt;
                    if (giveUpTime <= 0)
                        atk_target[i] = null;
                }
            }
            // A waiting burst calls FireBurst once the target is in range, with no aim or cooldown
            // check; out of range, the same grace time drops the target.
            if ((burst != null) && (burst.state == BULLET_STATE.WAITING)) {
                if (atk_target_dist < this.atk_range && atk_target_dist >= this.atk_inside) {
                    FireBurst();
                }
                else {
                    giveUpTime -= dt;
                    if (giveUpTime <= 0)
                        atk_target[i] = null;
                }
            }
        }
    }
    protected void FireBurst() {
        if (state >= BUILDING_STATE.DESTROYING) {
            return;
        }
    }
    /// <summary>
    /// Takes the pool slot at bullet_index in round-robin order. If that bullet is still flying,
    /// only the index advances, yet AttackTarget still restarts the cooldown, so no bullet leaves
    /// for that interval.
    /// </summary>
    protected virtual void FireBullet(int u) {
        int i = bullet_index;
        if (bullets[i].state == BULLET_STATE.WAITING) {
            bullets[i].tf.position = firePoint.transform.position;
            bullets[i].go.SetActive(true);
            bullets[i].state = BULLET_STATE.FIRING;
            bullets[i].fire_time = 0;
            bullets[i].hitCheckTime = 0f;
            // Random.Range(0, 100) with ints yields 0..99, so atk_accuracy 80 makes 80 of 100
            // rolls hit; a miss flies its full life and deals no damage.
            bullets[i].hit = UnityEngine.Random.Range(0, 100) < atk_accuracy;
            bullets[i].idx = u;

            bullets[i].tf.LookAt(atk_target[u].transform.position);
            bullets[i].fire_dir = atk_target[u].transform.position - bullets[i].tf.position;
            bullets[i].fire_dist = bullets[i].fire_dir.magnitude;
            bullets[i].fire_dir.Normalize();
            bullets[i].fire_trav = 0;
            // The arc peaks at 20% of the flight distance above the straight line; the start
            // height is 5 below the fire point and the end height 5 above the target's position.
            bullets[i].fire_ht = bullets[i].fire_dist * 0.2f;
            bullets[i].fire_e_y = atk_target[u].transform.position.y + 5; // end height

            bullets[i].fire_dest = new Vector3(atk_target[u].transform.position.x, 0, atk_target[u].transform.position.z);
            bullets[i].fire_s_y = bullets[i].tf.position.y - 5;
            bullet_index = (bullet_index + 1) % nBullets;
        } else {
            bullet_index = (bullet_index + 1) % nBullets;
        }
    }
    protected virtual void ProcBullets() {
        float dist_offset = 2.0f;//for checking hit for very close by targets (making sure positives dot product)
        float dt = Time.deltaTime;
        for (int i = 0; i < nBullets; i++) {
            if (bullets[i].state == BULLET_STATE.FIRING) {
                float dist = bullet_speed * dt;
                // Bullets move straight along the forward direction set by LookAt at launch, at
                // bullet_speed units per second; only the height follows the arc.
                Vector3 p = bullets[i].tf.position + bullets[i].tf.forward * dist;
                bullets[i].fire_trav += dist;
                // t runs from 1 at launch to 0 at the target distance, and the height blends from
                // start to end height plus sin(t*pi) times fire_ht. Example: with fire_dist 50 and
                // fire_ht 10, after 25 units t is 0.5 and the bullet sits 10 above the midpoint of
                // the start and end heights.
                float t = (bullets[i].fire_dist - bullets[i].fire_trav) / bullets[i].fire_dist;
                float ht = (1f - t) * bullets[i].fire_e_y + t * bullets[i].fire_s_y + Mathf.Sin(t * Mathf.PI) * bullets[i].fire_ht;
                p.y = ht;
                bullets[i].tf.position = p;
                // Model pitch follows the arc through cos(t*pi), tilting by up to half of fire_ht
                // degrees either side of 90.
                bullets[i].model.localEulerAngles = new Vector3(90f + -Mathf.Cos(t * Mathf.PI) * (bullets[i].fire_ht / 2f), -180, 0);
                bullets[i].fire_time += dt;
                // A bullet past bullet_life returns to the pool without dealing damage.
                if (bullets[i].fire_time > bullet_life ) {
                    bullets[i].state = BULLET_STATE.WAITING;
                    bullets[i].go.SetActive(false);
                } else if (bullets[i].hit) { //when it's time to check for hit
                    if (bullets[i].hitCheckTime <= 0) { //it's supposed to be time to check for hit
                        if (atk_target[bullets[i].idx] != null) {
                            // The target counts as passed once it lies behind a point 2 units
                            // ahead of the bullet; the offset lets very close targets register.
                            // Until then the check repeats every 0.1 s.
                            Vector3 target_dir = atk_target[bullets[i].idx].transform.position - (bullets[i].tf.position + bullets[i].tf.forward * dist_offset);
                            if (Vector3.Dot(target_dir, bullets[i].tf.forward) < 0) { //if target forward vector and target direction are negative
                                bullets[i].state = BULLET_STATE.EXPLODING;
                            }
                            else { //let's not take this for granted, check again in a short bit
                                bullets[i].hitCheckTime = 0.1f;
                            }
                        } else {
                            // An emptied slot also ends the flight; the explosion step below then
                            // deals no damage.
                            bullets[i].state = BULLET_STATE.EXPLODING;
                        }
                    } else { //gotta wait till it's checkin' time
                        bullets[i].hitCheckTime -= dt;
                    }
                }
            }
            if (bullets[i].state == BULLET_STATE.EXPLODING) {
                if (atk_target[bullets[i].idx] != null) {
                    if (enableDamage) {
                        // Damage goes to whichever character holds slot idx at impact, which may
                        // have been refilled since launch.
                        atk_target[bullets[i].idx].TakeDamage(atk_dmg, null, this);
                    }
                    // With several slots, a hit empties its slot so the next search can pick a
                    // fresh target; a single slot keeps its target.
                    if (MAX_TARG > 1) {
                        atk_target[bullets[i].idx] = null;
                    }
                }
                bullets[i].state = BULLET_STATE.WAITING;
                bullets[i].go.SetActive(false);
            }
        }
    }

    protected void ProcBurst() {
    }
    /// <summary>
    /// Starts the next pooled explosion at p in round-robin order and needs at least one explosive
    /// slot. With particle systems it restarts them in place and lasts the first system's start
    /// lifetime. Without them it spawns a copy of the slot object, removing any earlier copy, and
    /// lasts 1 s.
    /// </summary>
    protected void AttackExplode(Vector3 p) {
        int i = explosive_index;
        float f_time=1;
        if ((explosives[i].particles != null) && (explosives[i].particles.Length > 0)) {
            for (int j = 0; j < explosives[i].particles.Length; j++) {
                explosives[i].particles[j].Clear();
                explosives[i].particles[j].time = 0;
                explosives[i].particles[j].Play();
            }
            if (explosives[i].particles.Length > 0) {
                f_time = explosives[i].particles[0].startLifetime;
            }
            explosives[i].go.SetActive(true);
            explosives[i].tf.position = p;
        } else {
            if (explosives[i].spawner != null) {
                GameObject.DestroyImmediate(explosives[i].spawner);
            }
            explosives[i].spawner = (GameObject) GameObject.Instantiate(explosives[i].go);
            explosives[i].spawner.SetActive(true);
            explosives[i].spawner.transform.position = p;
            f_time=1;
        }
        explosives[i].state = BULLET_STATE.FIRING;
        explosives[i].fire_time = f_time;
        explosives[i].fire_t = 0;
        explosives[i].damageTaken = false;
        explosives[i].explodeFinished = false;

        explosive_index = (explosive_index + 1) % nExplosives;
    }
    protected void ExplodeHit(int i) {
        if (explosives[i].spawner != null) {
            // A spawned copy, when present, marks where the blast is.
            ExplodeHit(explosives[i].spawner.transform.position, explosiveRange);
        } else {
            ExplodeHit(explosives[i].tf.position, explosiveRange);
        }
    }

    /// <summary>
    /// Damages every live character whose ground point is within range of the blast, each taking
    /// the full atk_dmg with no falloff. The first pass uses CharManager's list for this building's
    /// side, and the second runs only with explosiveFriendlyFire, using the list for the opposite
    /// side.
    /// </summary>
    protected virtual void ExplodeHit(Vector3 epos, float range) {
        // Only the blast height is zeroed; each character's ground point keeps its own height in
        // the distance.
        epos.y = 0;
        float dist;
        for (int m = 0; m < 2; m++) {
            CHAR_SIDE s = side;
            if (m == 1) {
                if (side == CHAR_SIDE.ATTACKER) {
                    s = CHAR_SIDE.ENEMY;
                } else {
                    s = CHAR_SIDE.ATTACKER;
                }
            }
            List<GameCharacter> targets = CharManager.instance.GetTargets(s);
            for (int i = 0; i < targets.Count; i++) {
                GameCharacter t = targets[i];
                if (t.state == CHAR_STATE.DEAD) {
                    continue;
                }
                dist = Vector3.Distance(t.ground_tf.position, epos);
                if (dist <= range) {
                    if (enableDamage) {
                        t.TakeDamage(atk_dmg, null, this);
                    }
                }
            }
            if (!explosiveFriendlyFire) {
                break;
            }
        }
    }
	/// <summary>
	/// Advances each active explosion and applies its damage once, after explosiveDamageTime or at
	/// the latest when it ends; then the slot is hidden and its spawned copy destroyed. Example:
	/// with explosiveDamageTime 0.1 and fire_time 1, the hit lands just after 0.1 s and the slot
	/// frees at 1 s.
	/// </summary>
	protected void ProcExplosives() {
        float dt = Time.deltaTime;
        for (int i = 0; i < nExplosives; i++) {
            if (explosives[i].state == BULLET_STATE.FIRING) {
                explosives[i].fire_t += dt;
                if (!explosives[i].damageTaken && explosives[i].fire_t > explosiveDamageTime) {
                    ExplodeHit(i);
                    explosives[i].damageTaken = true;
                }
                if (explosives[i].fire_t >= explosives[i].fire_time) {
                    explosives[i].state = BULLET_STATE.WAITING;
                    // Covers explosions shorter than explosiveDamageTime, which would otherwise
                    // end without dealing damage.
                    if (!explosives[i].damageTaken) {
                        ExplodeHit(i);
                        explosives[i].damageTaken = true;
                    }
                    explosives[i].go.SetActive(false);
                    if (explosives[i].spawner != null) {
                        GameObject.DestroyImmediate(explosives[i].spawner);
                        explosives[i].spawner = null;
                    }
                }
            }
        }
    }

    protected override void OnDestroyed() {
        base.OnDestroyed();
    }
}
