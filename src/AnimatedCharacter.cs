/*
 * Drives a camera-facing sprite character whose texture is a grid atlas, with columns as animation
 * frames and rows as eight facing directions. The base character's move, idle, attack and
 * destruction hooks pick the animation set. FacePostion turns a world point into an angle relative
 * to the camera, then into a direction row. Each frame Proc turns the sprite to the camera, steps
 * the frame timer while a set is active, and runs a timed attack cycle that lands one hit per
 * cycle. Init must run first, since it clones the materials and fills the direction table that the
 * offset math reads.
 */
using System;
using UnityEngine;
using Pathfinding;
using MapCommonData;

public class AnimatedCharacter : GameCharacter {
    /// <summary>
    /// Maps atlas rows to directions: entry i is the direction drawn on row i+1 counted from the
    /// top, filled from tx1..tx8 in Init.
    /// </summary>
    protected ANIM_DIRECTION[] adir = new ANIM_DIRECTION[8];        
    protected ANIM_DIRECTION current_dir = ANIM_DIRECTION.N;
    protected GameObject sprite;
    protected Material mat;
    /// <summary>
    /// Width and height of one atlas cell in UV units, 1/xTiles and 1/yTiles; with 8x8 tiles each
    /// is 0.125.
    /// </summary>
    protected float xTileL = 1.0f;
    protected float yTileL = 1.0f;

    public Material[] anim_material;
    /// <summary>
    /// Per-instance copies of anim_material, so offset changes on one character leave the shared
    /// material assets untouched.
    /// </summary>
    private Material[] mats;
    
    protected Vector2 tex_offset = new Vector2(0, 0);
    protected Vector2 tex_scale = new Vector2(1, 1);
    // tex1
    public ANIM_DIRECTION tx1;

    public ANIM_DIRECTION tx2 = ANIM_DIRECTION.N;

    public ANIM_DIRECTION tx3 = ANIM_DIRECTION.NE;

    public ANIM_DIRECTION tx4 = ANIM_DIRECTION.NW;

    public ANIM_DIRECTION tx5 = ANIM_DIRECTION.S;

    public ANIM_DIRECTION tx6 = ANIM_DIRECTION.SE;

    public ANIM_DIRECTION tx7 = ANIM_DIRECTION.SW;

    public ANIM_DIRECTION tx8 = ANIM_DIRECTION.W;

    public int xTiles = 8;
    public int yTiles = 8;

    protected float current_angle;
    /// <summary>
    /// Seconds left before the next frame step; animSetDec is the step length, 1/animSpeed, so
    /// animSpeed 8 gives 0.125 s per frame.
    /// </summary>
    protected float animDec;
    public float animSpeed = 8;
    protected float animSetDec = 0.3f;
    /// <summary>
    /// Last animation set whose material was applied; -1 forces a material pick on the first
    /// doAnimation call.
    /// </summary>
    int _cur_anim_mat = -1;

    public ANIM_SET_TYPE _animation_set = ANIM_SET_TYPE.NONE;
    protected int animFrame;
    /// <summary>
    /// Material index for each animation set's integer value; that value must stay below 3 to index
    /// this table.
    /// </summary>
    int[] MAT_DEF = new int[] { 0, 1, 0 };

    /// <summary>
    /// True once the current attack cycle has landed its hit, so each cycle deals damage once.
    /// </summary>
    private bool didAttackDamage = false;

    public override void Init(charCardDataObject _card, int level, CHAR_SIDE _side, CHAR_THINK _think = CHAR_THINK.CHARGE) {
        base.Init(_card, level, _side, _think);
        sprite = transform.Find("sprite").gameObject;
        mats = new Material[anim_material.Length];
        for (int i = 0; i < anim_material.Length; i++) {
            mats[i] = new Material(anim_material[i]);
        }
        // Init starts on the first cloned material, so anim_material needs at least one entry.
        mat = mats[0];
        sprite.GetComponent<Renderer>().material = mat;
        baseY = _transform.localPosition.y;
        xTileL = 1f / xTiles;
        yTileL = 1f / yTiles;
        tex_scale.x = xTileL;
        tex_scale.y = yTileL;
        mat.SetTextureScale("_MainTex", tex_scale);
        SetAnimDirection(current_dir);
        adir[0] = tx1;
        adir[1] = tx2;
        adir[2] = tx3;
        adir[3] = tx4;
        adir[4] = tx5;
        adir[5] = tx6;
        adir[6] = tx7;
        adir[7] = tx8;
        animSetDec = 1.0f / animSpeed;
        _animation_set = ANIM_SET_TYPE.NONE;
    }

    public override void Proc() {
        // Turns the sprite to match the camera rotation so it is seen face-on; procMove does the
        // same while moving.
        _transform.rotation = cam.transform.rotation;
        base.Proc();

        if (_animation_set != ANIM_SET_TYPE.NONE) {
            doAnimation();
        }
        switch (curAction) {
            case CHAR_MODE.ATTACKING:
                ProcAttack();
                break;
        }
    }

    /// <summary>
    /// Runs one frame of an attack cycle. A lost, destroyed or dead target, or a fully healed one
    /// for a healer, ends the attack. A new cycle starts only when attackT has run out and
    /// canAttack agrees; it loads attackHitT, which counts down, and the hit lands on the frame it
    /// drops below zero.
    /// </summary>
    void ProcAttack() {
        if (state == CHAR_STATE.DEAD) {
            curAction = CHAR_MODE.DYING;
            return;
        }
        if ((mapObjectTarget == null) && (charTarget == null)) {
            EndTargetAttack();
            return;
        }
        if ((mapObjectTarget != null) && (mapObjectTarget.state >= BUILDING_STATE.DESTROYED)) {
            EndTargetAttack();
            return;
        }
        if ((attackType == ATTACK_TYPE.HEAL) && (charTarget != null) && (charTarget.hp == charTarget.HP)) {
            EndTargetAttack();
            return;
        }
        if ((charTarget != null) && (charTarget.state == CHAR_STATE.DEAD)) {
            EndTargetAttack();
            return;
        }
        if (attackT <= 0) {
            if (canAttack()) {
                attackT = attackWait;
                didAttackDamage = false; // reset here: the previous value could get stuck at high combat speed
                attackHitT = attackHitTime;
            } else {
                return;
            }
        }

        bool attackNow = false;
        if ((mapObjectTarget != null) && (mapObjectTarget.state >= BUILDING_STATE.DESTROYED)) {
            EndTargetAttack();
            return;
        }
        if ((attackType == ATTACK_TYPE.HEAL) && (charTarget != null) && (charTarget.hp == charTarget.HP)) {
            EndTargetAttack();
            return;
        }
        if ((charTarget != null) && (charTarget.state == CHAR_STATE.DEAD)) {
            EndTargetAttack();
            return;
        }
        // Example: with attackHitTime 0.3 at 60 fps, the hit lands on about the eighteenth frame
        // of the cycle.
        if (!didAttackDamage && attackHitT > 0) {
            attackHitT -= Time.deltaTime;
            if (attackHitT < 0) {
                didAttackDamage = true;
                attackNow = true;
            }
        }
		if (attackNow) {
            // The hit uses a burst if one is set, else a projectile when bullets exist, else a
            // melee hit 3 units in front of the character.
            if (burst != null) {
                FireBurst();
            } else if (nBullets > 0) {
                FireProjectile();
            } else {
                AttackHit(_transform.position + _transform.forward * 3f);
            }
            // Turning to the target after the hit also updates the sprite row, through this
            // class's FacePostion.
            if (charTarget != null) {
                FacePostion(charTarget.transform.position);
            } else if (mapObjectTarget != null) {
                FacePostion(mapObjectTarget.center);
            }
            attackTimes++;
        }
    }

    /// <summary>
    /// Returns the 1-based atlas row for a direction; a direction not in adir falls back to row 1.
    /// </summary>
    private int getAnimDirectionIndex(ANIM_DIRECTION d) {
        for (int i = 0; i < 8; i++) {
            if (adir[i] == d) {
                return i + 1;
            }
        }
        return 1;
    }
    protected override void procMove() {
        _transform.rotation = cam.transform.rotation;
        base.procMove();
    }
    
    void stopAnimation() {
        _animation_set = ANIM_SET_TYPE.NONE;
    }

    void doAnimation() {
        // Swaps the material only when the set changes, so the renderer isn't reassigned every
        // frame.
        if (_cur_anim_mat != (int)_animation_set) {
            _cur_anim_mat = (int)_animation_set;
            mat = mats[MAT_DEF[_cur_anim_mat]];
            sprite.GetComponent<Renderer>().material = mat;
        }
        animDec -= Time.deltaTime;
        // Example: with xTiles 8, frame 7 steps to 8 and wraps to 0, and the x offset goes from
        // 0.875 back to 0.
        if (animDec < 0) {
            animFrame++;
            if (animFrame >= xTiles) {
                animFrame = 0;
            }
            tex_offset.x = animFrame * xTileL;
            mat.SetTextureOffset("_MainTex", tex_offset);
            animDec = animSetDec;
        }
    }

    protected override void onStop() {
        base.onStop();
        // Reapplying the direction resets the frame to 0, so a stopped character shows the first
        // cell of its row.
        SetAnimDirection(current_dir);
    }
    public override void SetGoTarget(Vector3 target, bool doTarget=true) {
        base.SetGoTarget(target, doTarget);
        FacePostion(target);
        _animation_set = ANIM_SET_TYPE.WALK;
    }
    /// <summary>
    /// Measures the target's bearing on the ground plane, clockwise from the camera's forward
    /// direction, in the range 0..360 degrees. Vector3.Angle gives only 0..180, so the sign of the
    /// cross product's y picks the side. With camera forward +z, a target at +x gives positive y
    /// and stays 90 (E), and a target at -x gives negative y and becomes 270 (W).
    /// </summary>
    public override void FacePostion(Vector3 p, bool force = false)
    {
        base.FacePostion(p, force);
        Vector3 facingDir = p - _transform.position;
        facingDir.Normalize();
        Vector3 camFacingDir = new Vector3(cam.transform.forward.x, 0, cam.transform.forward.z);
        Vector3 newFR = new Vector3(facingDir.x, 0, facingDir.z);

        Vector3 ang = Vector3.Cross(camFacingDir, newFR);
        current_angle = Vector3.Angle(camFacingDir, newFR);
        if (ang.y < 0) {
            current_angle = (-1 * current_angle) + 360;
        }
        SetDirectionFromDegrees(current_angle);
    }
    /// <summary>
    /// Splits the circle into eight 45-degree sectors centred on the compass directions; 100
    /// degrees falls in E, and 350 wraps back to N.
    /// </summary>
    void SetDirectionFromDegrees(float deg) {
        ANIM_DIRECTION d;
        if (deg < 22.5f) {
            d = ANIM_DIRECTION.N;
        } else if (deg < 67.5f) {
            d = ANIM_DIRECTION.NE;
        } else if (deg < 112.5f) {
            d = ANIM_DIRECTION.E;
        } else if (deg < 157.5f) {
            d = ANIM_DIRECTION.SE;
        } else if (deg < 202.5f) {
            d = ANIM_DIRECTION.S;
        } else if (deg < 247.5f) {
            d = ANIM_DIRECTION.SW;
        } else if (deg < 292.5f) {
            d = ANIM_DIRECTION.W;
        } else if (deg < 337.5f) {
            d = ANIM_DIRECTION.NW;
        } else {
            d = ANIM_DIRECTION.N;
        }
        Debug.Log(deg + " d = " + d);
        SetAnimDirection(d);
    }
    public override void SetIdle() {
        base.SetIdle();
        _animation_set = ANIM_SET_TYPE.IDLE;
    }

    public void SetAnimDirection(ANIM_DIRECTION d) {
        current_dir = d;
        animFrame = 0;
        tex_offset.x = 0;
        // Row offset counts down from the top of the atlas: with yTiles 8, row 1 gives y 0.875 and
        // row 8 gives 0.
        tex_offset.y = 1 - (yTileL * getAnimDirectionIndex(d));
        mat.SetTextureOffset("_MainTex", tex_offset);
    }

    protected override void StartAttack() {
        base.StartAttack();
        _animation_set = ANIM_SET_TYPE.ATTACK;
    }

    protected override void OnDestroyed() {
        base.OnDestroyed();
        // Hides the sprite and stops animation, so a destroyed character shows no frame.
        sprite.SetActive(false);
        _animation_set = ANIM_SET_TYPE.NONE;
    }
}
