/*
 * Animates a 3D character through Unity's legacy Animation component, treating the clips that
 * component holds as eight numbered slots. Init copies the clips into arrays in enumeration order,
 * sets each slot's wrap mode (the defend slot's mode depends on strategy), and applies the global
 * character scale. Each frame Proc runs ProcAttack while attacking, which times the swing and the
 * hit moment, or the dying sequence: drop to the ground, show a bones object, then switch to
 * TENGOKU. Clips are started through PlayAnim, which records the slot in curAnimPlaying and does
 * nothing while stun_time is positive. Freeze and UnFreeze pause the current clip through its
 * speed, and OnDestroy strips the clips from the component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/* Animation Script for Rigged Object */

public class RiggedCharacter : GameCharacter {

    //Animation Constants

    public const int ANIM_ID_IDLE = 0;			//Standing Idle
    public const int ANIM_ID_WALK = 1;			//Walking
    public const int ANIM_ID_ATTACK = 2; //Attack1 (normal)
    public const int ANIM_ID_DEAD = 3;			//dead
    public const int ANIM_ID_DEFEND = 4;	//defend
    public const int ANIM_ID_RUN = 5;				//run
    public const int ANIM_ID_VICTORY = 6;	//victory
    public const int ANIM_ID_DOWN = 7;		//down
    /// <summary>
    /// ANIM_ID_MAX sizes both arrays, and Init puts the n-th clip the component enumerates into
    /// slot n, so the component's clips must match these slots in number and order; a ninth clip
    /// would overflow the arrays and a missing one leaves a null slot that Init then dereferences.
    /// </summary>
    public const int ANIM_ID_MAX = 8;

    //Animation Variables 
    protected string[] anim_name = null;
    /// <summary>
    /// Clip states indexed by the ANIM_ID_* slots; later code uses them for wrap mode, speed and
    /// clip length.
    /// </summary>
    AnimationState[] anims;

    /// <summary>
    /// Local Y of the shadow child at Init, used as the start height when the shadow is lowered
    /// while dying.
    /// </summary>
    private float shadY;

    /// <summary>
    /// Slot last passed to PlayAnim; set to -1 at the end of Init until the next PlayAnim.
    /// </summary>
    public int curAnimPlaying = 0;
    /// <summary>
    /// Seconds since the last PlayAnim, advanced in Proc.
    /// </summary>
    public float animPlayTime = 0;

    /// <summary>
    /// Set once the current swing's hit moment has fired, so a single swing delivers at most one
    /// hit.
    /// </summary>
    protected bool didAttackDamage = false;

    private Animation _animation;
    /// <summary>
    /// Countdown before procMove switches a moving unit to the walk clip; doSpawn sets it to 0.55
    /// and procMove resets it to 0.2 after each switch.
    /// </summary>
    private float tweenToWalk;

    public override void Init(charCardDataObject _card, int level, CHAR_SIDE _side, CHAR_THINK _think = CHAR_THINK.CHARGE) {
        anims = new AnimationState[ANIM_ID_MAX];
        anim_name = new string[ANIM_ID_MAX];

        int n = 0;
        _animation = this.GetComponent<Animation>();
        foreach (AnimationState astate in _animation) {
            anims[n] = astate;
            anim_name[n] = anims[n].name;
            n++;
        }

        base.Init(_card, level, _side, _think);

        anims[ANIM_ID_IDLE].wrapMode = WrapMode.Loop;
        anims[ANIM_ID_WALK].wrapMode = WrapMode.Loop;
        anims[ANIM_ID_ATTACK].wrapMode = WrapMode.Once;
        anims[ANIM_ID_DEAD].wrapMode = WrapMode.ClampForever;
        anims[ANIM_ID_DOWN].wrapMode = WrapMode.ClampForever;
        // The defend slot also serves as the alternate attack clip (ANIM_ID_ATTACK_ALL) and
        // alternate walk clip, so its wrap mode depends on strategy: RANGE and SUMMON hold the
        // last frame, SKILL ping-pongs, all others loop.
        if (this.strategy == UNIT_STRATEGY.RANGE || this.strategy == UNIT_STRATEGY.SUMMON) {
            anims[ANIM_ID_DEFEND].wrapMode = WrapMode.ClampForever;
        } else if (this.strategy == UNIT_STRATEGY.SKILL) {
            anims[ANIM_ID_DEFEND].wrapMode = WrapMode.PingPong;
        } else {
            anims[ANIM_ID_DEFEND].wrapMode = WrapMode.Loop;
        }
        anims[ANIM_ID_RUN].wrapMode = WrapMode.Loop;
        anims[ANIM_ID_VICTORY].wrapMode = WrapMode.Loop;

        PlayAnim(0);
        Transform shadt = this.transform.Find("shadow");
        if (shadt != null) {
            this.shadow = shadt.gameObject;
            this.shadY = this.shadow.transform.localPosition.y;
        }

        // Clearing the slot after the initial PlayAnim means checks such as procMove's
        // curAnimPlaying == ANIM_ID_IDLE don't match until another PlayAnim runs.
        curAnimPlaying = -1;
        animPlayTime = 0f;

        Vector3 sc = transform.localScale;
        // The factor multiplies the current local scale, so a scale of 1 with charScaling 1.2
        // becomes 1.2, and each further Init call multiplies again.
        this.transform.localScale = sc * GameCurrentData.charScaling;
    }

    /// <summary>
    /// Removes clips from the last slot to the first, tracking names already removed so a name held
    /// by two slots reaches RemoveClip only once.
    /// </summary>
    private void DoManualAnimationCleanup() {
        _animation.Stop();
        List<string> removed = new List<string>();
        for (int i = anim_name.Length - 1; i >= 0; i--) {
            if (!removed.Contains(anim_name[i])) {
                removed.Add(anim_name[i]);
                try {
                    _animation.RemoveClip(anim_name[i]);
                } catch (System.Exception) {
                    //in case the clip is the default.
                }
            }

        }
    }

    public override void SetQuad2D() {
    }

    /// <summary>
    /// Runs base.Proc first and then handles the attacking and dying modes; every other mode only
    /// advances animPlayTime.
    /// </summary>
    public override void Proc() {
        base.Proc();

        float tim = Time.deltaTime;
        switch (this.curAction) {
            case CHAR_MODE.ATTACKING:
                this.mv_isMoving = false;
                ProcAttack();
                break;
            case CHAR_MODE.DYING: //dying and in that space where skeleton is about to pop up
                if (charYPos > 0) //will only be invoked in the event of extreme forward knockback.
                {
                    // The tween position is dieFallTime clamped to 0..1, so the body and shadow
                    // reach height 0 one second after the fall starts and stay there.
                    dieFallTime += tim;
                    Vector3 newV = _transform.position;
                    float curve = TweenFunc.linear(charYPos, 0f, Mathf.Clamp01(dieFallTime));
                    newV.y = curve + baseY;
                    _transform.position = newV;

                    if (this.shadow != null) {
                        newV = this.shadow.transform.localPosition;
                        newV.y = TweenFunc.linear(this.shadY, 0f, Mathf.Clamp01(dieFallTime));
                        this.shadow.transform.localPosition = newV;
                    }
                }
                // OnDestroyed loads skelTime with the death clip's length, so the bones step runs
                // on the frame the countdown drops below zero; it hides the character and starts a
                // 10-second jw countdown.
                if (this.skelTime > 0) {
                    this.skelTime -= tim;
                    if (this.skelTime < 0) {
                        // Only scenes 1 and 4 provide a bones prefab; in any other scene bonesGO
                        // is not assigned here and its position is left unset.
                        if (GameCurrentData.SceneID == 1) {
                            this.bonesGO = (GameObject)Instantiate(HomeMain.home.bones_inst);
                        } else if (GameCurrentData.SceneID == 4) {
                            this.bonesGO = (GameObject)Instantiate(ReplayMain.replay.bones_inst);
                        }
                        if (this.bonesGO != null) {
                            this.bonesGO.transform.position = this.transform.position;
                        }
                        ToggleVisibility(false);
                        jw = 10f;
                    }
                }
                // The bones stay until jw runs out, or only one frame if noBones is set; then the
                // mode becomes TENGOKU and the bones object is destroyed.
                if (jw > 0) {
                    jw -= tim;
                    if (jw <= 0 || noBones) {
                        this.curAction = CHAR_MODE.TENGOKU;
                        if (this.bonesGO != null) {
                            Destroy(this.bonesGO);
                            this.bonesGO = null;
                        }
                        this.jw = 0f;
                    }
                }
                break;
        }

        animPlayTime += tim;
    }

    /// <summary>
    /// Reverses the dying visuals: destroys any bones object, shows the model, lifts it back to
    /// charYPos above baseY when it started raised, and re-enables the shadow that OnDestroyed hid.
    /// </summary>
    public override void Revive() {
        base.Revive();
        if (this.bonesGO != null) {
            GameObject.Destroy(this.bonesGO);
            this.bonesGO = null;
        }
        ToggleVisibility(true);
        if (this.charYPos > 0) {
            Vector3 newV = _transform.position;
            newV.y = this.charYPos + this.baseY;
            _transform.position = newV;
        }
        if (this.shadow != null) {
            this.shadow.SetActive(true);
        }
    }

    /// <summary>
    /// Slot used for attack swings: the defend clip replaces the attack clip when
    /// isModifyAttackAnim is set.
    /// </summary>
    protected int ANIM_ID_ATTACK_ALL {
        get {
            return this.isModifyAttackAnim ? ANIM_ID_DEFEND : ANIM_ID_ATTACK;
        }
    }

    /// <summary>
    /// Checks run in a fixed order: a dead unit switches to DYING; a missing, destroying or dead
    /// target ends the attack; stun or get-up time pauses everything, including the hit countdown
    /// below.
    /// </summary>
    protected void ProcAttack() {

        if (state == CHAR_STATE.DEAD) {
            curAction = CHAR_MODE.DYING;
            return;
        }

        if (!mapObjectTarget && !charTarget) {
            EndTargetAttack();
            return;
        }

        if (mapObjectTarget && mapObjectTarget.state >= OBJECT_STATE.DESTROYING) {
            EndTargetAttack();
            return;
        }
        if (charTarget) {
            if (charTarget.state == CHAR_STATE.DEAD) {
                EndTargetAttack();
                return;
            }
        }

        if (this.stun_time > 0 || this.getUpTime > 0) {
            return;
        }

        if (attackT <= 0) {
            //if we cant attack, dont do the attack animation
            if (canAttack()) {
                // A healer whose target is already at full hp drops the target and goes idle
                // instead of swinging.
                if (this.attackType == ATTACK_TYPE.HEAL && this.charTarget.hp == this.charTarget.HP) {
                    this.adjustTimer = 1f;
                    this.charTarget = null;
                    SetIdle();
                    return;
                }
                // The next swing's wait is rerolled within 0.1 s of attackWait, e.g. attackWait
                // 1.5 gives 1.4 to 1.6.
                attackT = Random.Range(attackWait - 0.1f, attackWait + 0.1f);
                if (isModifyAttackAnim) {
                    // In this mode the defend clip plays once per swing, overriding the wrap mode
                    // set in Init.
                    anims[ANIM_ID_DEFEND].wrapMode = WrapMode.Once;
                }

                // Random.Range(0, 100) returns 0..99, so > 90 passes for 91..99, 9 times in 100;
                // the sound id is picked by sex.
                if (card.gridn[(int)GROWTH_TYPE.SPECIAL] >= 4 && Random.Range(0, 100) > 90) {
                    myUnit.SeReq3D(sex == 0 ? 30 : 33, ground_tf.position);
                }

                // Starting a swing clears didAttackDamage and loads attackHitT, so the hit lands
                // attackHitTime seconds into the swing.
                PlayAnim(ANIM_ID_ATTACK_ALL, 1, 0.2f);
                didAttackDamage = false;
                attackHitT = attackHitTime;
                if (modelAttrib.attackEffect != null) {
                    modelAttrib.attackEffect.SetActive(true);
                    for (int i = 0; i < modelAttrib.attackParticle.Length; i++) {
                        modelAttrib.attackParticle[i].time = 0f;
                        modelAttrib.attackParticle[i].Play();
                    }
                }
            } else {
                // Outside a swing, a unit with no clip playing, or still in its walk clip, falls
                // back to idle and hides the attack effect.
                if (!_animation.isPlaying || curAnimPlaying == ANIM_ID_WALK) {
                    if (modelAttrib.attackEffect != null) {
                        modelAttrib.attackEffect.SetActive(false);
                    }
                    PlayAnim(ANIM_ID_IDLE, 1, 0.2f);
                }
                return;
            }
        } else {
            if (!_animation.isPlaying || curAnimPlaying == ANIM_ID_WALK) {
                if (modelAttrib.attackEffect != null) {
                    modelAttrib.attackEffect.SetActive(false);
                }
                PlayAnim(ANIM_ID_IDLE, 1, 0.2f);
            }
        }

        // attackHitT counts down only until the hit fires; on the frame it goes below zero the hit
        // is delivered, e.g. attackHitTime 0.3 fires about 0.3 s after the swing began.
        bool _dodmg = false;

        if (!didAttackDamage) {
            if (attackHitT > 0) {
                attackHitT -= Time.deltaTime;
                if (attackHitT < 0) {
                    didAttackDamage = true;
                    _dodmg = true;
                }
            }
        }

        // A burst takes priority, then projectiles when nBullets is positive; otherwise a melee
        // hit lands at HitForward ahead and HitY up, with an optional camera shake.
        if (_dodmg) {
            if (burst != null) {
                FireBurst();
            } else if (nBullets > 0) // > 0
            {
                FireProjectile();
            } else {
                if (modelAttrib.camShake > 0) {
                    RTSCam3.instance.Shake(SKIPT, modelAttrib.camShake, 0.0f);
                }
                AttackHit(_transform.position + (_transform.forward * modelAttrib.HitForward) + (Vector3.up * modelAttrib.HitY));
            }

            // After the hit the unit faces its target again; map objects are faced by their
            // center, except for units with BOMB strategy.
            if (charTarget != null) {
                FacePostion(charTarget.transform.position);
            } else if (mapObjectTarget != null && this.strategy != UNIT_STRATEGY.BOMB) {
                FacePostion(mapObjectTarget.center);
            }
            attackTimes++;
        }
    }

    /// <summary>
    /// Auto skills are blocked while the attack-slot clip is current, which with isModifyAttackAnim
    /// includes any defend clip.
    /// </summary>
    protected override bool canDoAutoSkill() {
        if (this.curAnimPlaying == this.ANIM_ID_ATTACK_ALL) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Stun is cleared first because PlayAnim does nothing while stun_time is positive; the run
    /// clip is hard-played and holds its last frame.
    /// </summary>
    public override void preSpawn() {
        this.stun_time = 0f;
        this.anims[ANIM_ID_RUN].wrapMode = WrapMode.ClampForever;
        PlayAnim(ANIM_ID_RUN, 0, 0.2f);
    }

    /// <summary>
    /// The defend clip holds its last frame, and the 0.55 s tweenToWalk delays the first walk clip
    /// in procMove.
    /// </summary>
    public override void doSpawn() {
        this.anims[ANIM_ID_DEFEND].wrapMode = WrapMode.ClampForever;
        ToggleVisibility(true);
        PlayAnim(ANIM_ID_DEFEND, 1, 0.2f);
        this.tweenToWalk = 0.55f;
    }

    /// <summary>
    /// getUpTime is set before base.DoAutoSkill, blocking movement, attacks and SetGoTarget while
    /// it is positive; the particles and defend clip run only when spawnedUnits is positive after
    /// the base call.
    /// </summary>
    protected override void DoAutoSkill() {

        getUpTime = 1.5f;

        base.DoAutoSkill();
        if (this.spawnedUnits > 0) {
            if (modelAttrib.autoSkillParticle != null && modelAttrib.autoSkillParticle.Length > 0) {
                modelAttrib.autoSkillParticle[0].gameObject.SetActive(true);
                for (int i = 0; i < modelAttrib.autoSkillParticle.Length; i++) {
                    modelAttrib.autoSkillParticle[i].time = 0f;
                    modelAttrib.autoSkillParticle[i].Play();
                }
            }
            PlayAnim(ANIM_ID_DEFEND, 1, 0.2f);
        }
    }

    protected override void onStop() {
        base.onStop();
    }

    public override void ShieldStance() {
        base.ShieldStance();
        PlayAnim(ANIM_ID_DEFEND, 1, 0.2f);
    }

    /// <summary>
    /// Set by Freeze; cleared by UnFreeze or OnDestroyed.
    /// </summary>
    private bool isFrozen = false;

    /// <summary>
    /// Hidden or dead units ignore freezes; otherwise the current clip's speed goes to 0 and Sample
    /// applies the pose at once, and a coroutine restores speed after tim seconds.
    /// </summary>
    public override void Freeze(float tim) {
        if (!this.curVis || this.state == CHAR_STATE.DEAD) {
            return;
        }

        isFrozen = true;
        base.Freeze(tim);
        anims[curAnimPlaying].speed = 0f;
        _animation.Sample();
        StartCoroutine(this.UnFreeze(tim));
    }

    /// <summary>
    /// isFrozen is tested when the coroutine starts, before the wait; the restore targets whatever
    /// slot is current when the wait ends.
    /// </summary>
    private IEnumerator UnFreeze(float after) {
        if (isFrozen) {
            yield return new WaitForSeconds(after);
            anims[curAnimPlaying].speed = 1f;
            _animation.Sample();
            isFrozen = false;
        }

        yield break;
    }

    public override void SetDisplay(int dm) {

    }

    protected void PlayIdle() {
        TransitionToAnimation(ANIM_ID_IDLE);
    }

    /// <summary>
    /// Ignored while stunned or getting up; the walk clip, or the defend clip when isModifyWalkAnim
    /// is set, is crossfaded only when it isn't already playing, so repeated calls don't restart
    /// it.
    /// </summary>
    public override void SetGoTarget(Vector3 target, bool doTarget = true) {
        if (this.stun_time > 0 || this.getUpTime > 0) {
            return;
        }

        FacePostion(target);
        base.SetGoTarget(target, doTarget);
        if (curAction == CHAR_MODE.MOVING && mv_isMoving) {
            int wid = this.isModifyWalkAnim ? ANIM_ID_DEFEND : ANIM_ID_WALK;
            if (!_animation.IsPlaying(anim_name[wid])) {
                if (!(_animation.IsPlaying(anim_name[ANIM_ID_ATTACK_ALL]) && curAction == CHAR_MODE.ATTACKING)) {
                    PlayAnim(wid, 1, 0.2f);
                }
            }
        }
    }

    /// <summary>
    /// The transform is snapped to face p only when faceRotateAmount is 0 or force is set; p.y is
    /// flattened to the unit's own height so the model doesn't tilt.
    /// </summary>
    public override void FacePostion(Vector3 p, bool force = false) {
        base.FacePostion(p, force);
        //forward

        if (this.faceRotateAmount == 0 || force) {
            p.y = _transform.position.y;
            _transform.LookAt(p);
            faceToVec = p;
        }
    }
    //Move Methods
    protected override void procMove() {
        if (this.stun_time > 0 || this.getUpTime > 0) {
            return;
        }
        base.procMove();
        if (faceRotateAmount > 0 || faceRotateAmount < 0) {
            if (curAnimPlaying == ANIM_ID_IDLE) {
                PlayAnim(ANIM_ID_WALK, 1, 0.2f);
            }
        } else {
            if (!mv_isMoving && curAnimPlaying == ANIM_ID_WALK) {
                TransitionToAnimation(ANIM_ID_IDLE);
            }
            if (mv_isMoving && curAnimPlaying != ANIM_ID_WALK) {
                this.tweenToWalk -= Time.deltaTime;
                if (this.tweenToWalk < 0) {
                    PlayAnim(ANIM_ID_WALK, 1, 0.2f);
                    this.tweenToWalk = 0.2f;
                }
            }
        }
    }

    public override void TakeDamage(float dmg, GameCharacter atkchar = null, MapObject mobj = null, float stun = 0, float stun_force = 0) {
        base.TakeDamage(dmg, atkchar, mobj, stun, stun_force);
    }

    /// <summary>
    /// PlayAnim does nothing while stun_time is positive, so the down clip only starts if the unit
    /// is not already stunned when this runs.
    /// </summary>
    public override void FallDown(float time = 0f) {
        if (this.curAnimPlaying != ANIM_ID_DOWN) {
            PlayAnim(ANIM_ID_DOWN, 0, 0f);
        }
        base.FallDown(time);
    }

    /// <summary>
    /// Ignored in victory or when dead; units with SHEILD think hold the defend clip instead of
    /// idle.
    /// </summary>
    public override void SetIdle() {
        if (this.curAction == CHAR_MODE.VICTORY) {
            return;
        }
        if (state == CHAR_STATE.DEAD) {
            return;
        }
        base.SetIdle();
        if (this.think == CHAR_THINK.SHEILD) {
            TransitionToAnimation(ANIM_ID_DEFEND);
        } else {
            PlayIdle();
        }
    }

    protected override void StartAttack() {
        base.StartAttack();
    }

    /// <summary>
    /// Range(0, 100) &gt; 50 passes for 51..99, so the victory clip plays 49 times in 100 and idle
    /// otherwise; dead units keep their clip.
    /// </summary>
    public override void SetVictory() {
        base.SetVictory();
        if (state != CHAR_STATE.DEAD) {
            if (Random.Range(0, 100) > 50) {
                TransitionToAnimation(ANIM_ID_VICTORY);
            } else {
                TransitionToAnimation(ANIM_ID_IDLE);
            }
        }
    }

    protected void TransitionToAnimation(int animid) {
        PlayAnim(animid, 1, 0.2f);
    }

    void OnDestroy() {
        DoManualAnimationCleanup();
    }

    /// <summary>
    /// The death clip plays only if it isn't already current; skelTime takes its length so the
    /// bones appear when it ends, and the shadow is hidden until Revive.
    /// </summary>
    protected override void OnDestroyed() {
        base.OnDestroyed();
        if (this.isFrozen) {
            this.isFrozen = false;
        }
        if (this.curAnimPlaying != ANIM_ID_DEAD) {
            this.PlayAnim(ANIM_ID_DEAD, 1, 0.2f);
            this.skelTime = anims[ANIM_ID_DEAD].length;
            this.dieFallTime = 0f;
            if (this.shadow != null) {
                this.shadow.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Replays recorded clip ids: out-of-range ids are ignored, and recordings never play the death
    /// clip or change anything after it; attack clips schedule a delayed hit because replays skip
    /// ProcAttack's timing.
    /// </summary>
    public override void PlayRecordedAnim(int anim) {
        if (anim < 0 || anim >= anim_name.Length) {
            return;
        }

        if (anim == ANIM_ID_DEAD || curAnimPlaying == ANIM_ID_DEAD) {
            return;
        }

        if (anim != curAnimPlaying) {
            if (anim == ANIM_ID_ATTACK || anim == ANIM_ID_ATTACK_ALL) {
                StartCoroutine(DelayAttackHit(attackHitTime));
            }
            PlayAnim(anim);
        }
    }

    /// <summary>
    /// Replay hit after the swing delay: burst, projectiles, or, for attackDistance under 15, a
    /// 30-in-100 chance of a melee effect 3 units ahead (0..14 picks effect 0, 15..29 effect 1);
    /// longer reach calls AttackHit.
    /// </summary>
    private IEnumerator DelayAttackHit(float sec) {
        yield return new WaitForSeconds(sec);
        if (burst != null) {
            FireBurst();
        } else if (nBullets > 0) {
            FireProjectile();
        } else {
            if (modelAttrib.camShake > 0) {
                RTSCam3.instance.Shake(SKIPT, modelAttrib.camShake, 0.0f);
            }
            if (attackDistance < 15f && burst == null) {
                int ran = Random.Range(0, 100);
                if (ran < 30) {
                    Instantiate(GamePreloaded.instance.meleeEffects[ran < 15 ? 0 : 1],
                        ground_tf.position + transform.forward * 3, Quaternion.identity);
                }
            } else {
                AttackHit(_transform.position + (_transform.forward * modelAttrib.HitForward) + (Vector3.up * modelAttrib.HitY));
            }
        }
    }

    /// <summary>
    /// ptype selects Play (0), CrossFade over fade seconds (1) or PlayQueued (2); any other value
    /// starts nothing but still records the slot and resets animPlayTime.
    /// </summary>
    protected void PlayAnim(int anim, int ptype = 0, float fade = 0)
    {
        if (this.stun_time > 0) {
            return;
        }
        // Run particles are cleared and re-enabled shortly after for walk and run clips; any other
        // clip turns their emission off and clears them.
        if (this.runParticles != null) {
            if (anim == ANIM_ID_RUN || anim == ANIM_ID_WALK) {
                for (int i = 0; i < this.runParticles.Length; i++) {
                    this.runParticles[i].Clear();
                }
                StartCoroutine(this.EnableParticles());
            } else {
                for (int i = 0; i < this.runParticles.Length; i++) {
                    this.runParticles[i].enableEmission = false;
                    this.runParticles[i].Clear();
                }
            }
        }
        switch (ptype) {
            case 0:
                _animation.Play(anim_name[anim]);
                break;
            case 1:
                _animation.CrossFade(anim_name[anim], fade);
                break;
            case 2:
                _animation.PlayQueued(anim_name[anim]);
                break;
        }

        curAnimPlaying = anim;
        animPlayTime = 0f;
    }

    /// <summary>
    /// The short wait puts re-enabling emission after the Clear calls in PlayAnim, at least one
    /// frame later.
    /// </summary>
    private IEnumerator EnableParticles() {
        yield return new WaitForSeconds(0.001f);
        int i = 0;
        while (i < this.runParticles.Length) {
            this.runParticles[i].enableEmission = true;
            i++;
        }
    }

    public virtual void AddShadow() {

    }

}
