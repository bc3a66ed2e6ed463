/*
 * Groups a set of GameCharacter troops into one map unit that moves, turns, hides and fights as a
 * formation around a child pivot object, centerObj. Setup runs in this order: Init, then AddUnit,
 * whose first call copies speed, range and targeting data and builds the UnitFlag, then GridSet,
 * which creates centerObj and grid_mat, then StartGame. Most later methods read centerObj,
 * grid_mat or flag, so they need that order. Each frame Proc caches dt and calls CheckAlive,
 * procMove and ProcAttack. procMove steers the unit along its current segment or drawn drag path,
 * drifts it toward its fighting troops and turns it, and ProcAttack drops dead targets and
 * periodically searches for new ones. Targets chosen by setTargetUnit, setTargetObject or
 * SetSupportUnit are handed to every living troop, and drag paths built by DragPathStart,
 * DragPathSet and DragPathEnd are walked point by point through GoToPosition.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Relies on side, grids, center, origPos and csound, which are not declared in this class. side
/// decides facing in GetOutVector, which flag prefab is used, and whether card UI, drag lines and
/// saved drop positions apply.
/// </summary>
public class UnitObject : MapObject
{
    /// <summary>
    /// Horizontal margin used by the defend logic in procMove. A target whose x plus 200 is at or
    /// beyond this unit's x sets frtbk, and that stops a defending unit from walking back to
    /// origPos.
    /// </summary>
    private const int DRAG_L_W = 200;

    public static float RING_RADIUS = 50;
    /// <summary>
    /// Bit flags stored per entry of targetFlags. Each uses its own bit so they combine with |=;
    /// ATTACKED is set on this unit's first hit on a target and FLANKED is set when that target
    /// flanks this unit.
    /// </summary>
    private int TARGET_FLAG_ATTACKED = 1;
    private int TARGET_FLAG_FLANKED = 2;
    private int TARGET_FLAG_CHARGED = 4;

    public float iconY = 80;

    public UNIT_STATUS _status;
    /// <summary>
    /// While enRouteTime is 0 the setter applies the value, first calling UnHideUnit when the unit
    /// leaves HIDING, and mirrors the status to the card UI for attackers. While enRouteTime is
    /// nonzero, every assignment is replaced by HIDING and the troops are hidden, so a
    /// reinforcement stays hidden until ProcAttack zeroes enRouteTime and sets IDLE.
    /// </summary>
    public UNIT_STATUS status
    {
        get { return _status; }
        set
        {
            if (enRouteTime == 0)
            {
                // Reads the previous status through the getter before _status is overwritten, so
                // unhiding happens only on a real HIDING-to-other change.
                if (status == UNIT_STATUS.HIDING &&
                    value != UNIT_STATUS.HIDING)
                    UnHideUnit();

                _status = value;

                if (side == CHAR_SIDE.ATTACKER)
                {
                    CardHolder.instance.SetCardUnitStatus(this, _status);
                }
            }
            else
            {
                // The requested value is discarded here, and the unit is forced to HIDING.
                HideUnit();
                _status = UNIT_STATUS.HIDING;
            }
        }
    }
    public UNIT_STRATEGY strategy;
    public bool isRanged;
    public bool canAttack;
    public ATTACK_TYPE attackType;
    public TARGET_TYPE targetType;
    /// <summary>
    /// Copied from the first troop in AddUnit; isTarget scans this array to decide which target
    /// types the unit may engage.
    /// </summary>
    public TARGET_TYPE[] hitTargets;
    public List<UnitChar> units;
    /// <summary>
    /// targets and targetFlags are parallel lists, so targetFlags[i] holds the flag bits for
    /// targets[i]. In this class every Add, RemoveAt and Clear on one is mirrored on the other, and
    /// any new code must keep that pairing.
    /// </summary>
    public List<UnitObject> targets;
    public List<int> targetFlags;
    /// <summary>
    /// SE_Requests and SE_Position are parallel too. SeReq3D appends a sound id with its position,
    /// and SeFlush empties both.
    /// </summary>
    public List<int> SE_Requests;
    public List<Vector3> SE_Position;

    /// <summary>
    /// When set, procMove walks the unit back to origPos after its targets leave range and turns it
    /// back to its starting rotation when idle.
    /// </summary>
    public bool isDefend;
    /// <summary>
    /// Defaults only; the first AddUnit call overwrites both from the troop. An ambushing value of
    /// 0 makes CheckHiding never hide the unit.
    /// </summary>
    private float flanking = 1.5f;
    private float ambushing = 2.0f;

    private Color moveColor = new Color(0.7f, 0.7f, 0.7f, 0.5f);
    private Color attackColor = new Color(1, 0.3f, 0.0f, 0);

    public UnitDragDrop3D unitDrag3d;
    public MapObject mapObjectTarget;

    /// <summary>
    /// Search radius used by SearchCloseUnit and AttackBuildingInRange. setTargetUnit can raise it
    /// to 2000 for an enemy retaliation, and SearchCloseUnit restores it from originalSearchBuffer
    /// after a pass.
    /// </summary>
    public float searchBuffer = 50;
    private float originalSearchBuffer = 50;

    /// <summary>
    /// enRouteTime counts down only while this is true.
    /// </summary>
    public bool isWave = true;

    public int SkillCost = 5;
    public float SkillRange = 100;

    /// <summary>
    /// Shared counter. Init gives each unit the current value as UnitId and then increments it, and
    /// this class never decrements it.
    /// </summary>
    public static int uobjid = 0;
    public int UnitId;
    public int sex;
    public int voice;
    public int omapeffect;
    public GameObject centerObj;
    public UnitFlag flag;
    public CardHolderCard uiCard;
    public Texture cpicture;
    public float CurrentRotate = 0;
    public Vector3 spawnPosition;

    private Transform _transform;
    /// <summary>
    /// Movement state. mv_goto_pos holds the waypoints, mv_segN the current index of mv_segCount
    /// segments, mv_dir the flat unit direction, seg_dist the current segment's length and mv_trav
    /// the distance already covered on it.
    /// </summary>
    public bool mv_isMoving;
    public Vector3[] mv_goto_pos;
    public int mv_goto_n;
    public int mv_segN;
    public int mv_segCount;
    protected Vector3 mv_dir;
    public float mv_delay;
    protected float seg_dist;
    protected float mv_dist;
    protected float mv_trav;
    protected float mv_speed;
    private Color conLineColor;
    private float dt;
    private float moveCallTime;
    private float searchDelay;
    private bool lockedOnTarget;
    public bool lockToMovement;
    public bool isAllDead;
    private Color off_color;
    private Color on_color;
    private Material grid_mat;
    public bool isShield;
    public bool isCharge;
    public bool isModAttack;
    /// <summary>
    /// A value above 0 marks a reinforcement that has not arrived. It blocks movement, searching,
    /// display changes and ring scaling, and it forces HIDING through the status setter.
    /// </summary>
    public float enRouteTime;
    public Material charMat;
    private bool charAttribSet;
    private bool mv_isRotating;
    private Vector3 rotatePoint;
    private bool isAssisting;
    /// <summary>
    /// Countdown between footstep sound requests while moving, refilled to 0.5 s.
    /// </summary>
    private float footdelay;
    /// <summary>
    /// Countdown for recomputing the attack-drift target in procMove every 0.3 s; the attackCenter
    /// fields and attk_dir hold the result of that recomputation.
    /// </summary>
    private float attackSetCenter;
    private Vector3 attackCenterV;
    private Vector3 attackCenterDir;
    private float attackCenterDist;
    private float attackCenterTrav;
    private Vector3 attk_dir;
    /// <summary>
    /// While above 0, procMove waits before stepping to the next drag path point. Any nonzero value
    /// also stops ProcAttack and onStop from starting an automatic search.
    /// </summary>
    public float goPathDelay;
    public bool boss;
    public UnitObject supportUnit;
    public Action doOnDragpathSet;
    private Line3DMesh line3d;
    /// <summary>
    /// Countdown that limits flag health updates in CheckAlive to one every 0.3 s.
    /// </summary>
    private float gaugeLag;
    public float remaining_HP;
    private MapBuilding searchObject;
    private bool defendSearchStarted;
    public float defendSearchTime;
    /// <summary>
    /// Decremented every frame in Proc, and MoveAway does nothing while it is above 0.
    /// CheckOverlapUnit sets it to 3 on the unit that pushes others away, and DragPathStart zeroes
    /// it.
    /// </summary>
    private float moveAwayDelay;
    private bool isDragPath;
    /// <summary>
    /// Points of the drawn drag path. Index 0 is the unit's position when drawing began, and
    /// dragMovingIX is the index of the next point to head for.
    /// </summary>
    public List<Vector3> goOnPath;
    /// <summary>
    /// Drawing cursor state. dragIX counts kept points, dragPrev is the last kept point, and
    /// dragLast is the last cursor sample further than 15 units away.
    /// </summary>
    private int dragIX;
    private Vector3 dragLast;
    private Vector3 dragPrev;
    private Vector3 dragSav;
    private Vector3 dragSavDir;
    /// <summary>
    /// Unit or building chosen at the end of a drag. The path colour turns red, and the unit
    /// engages that target near the path's end.
    /// </summary>
    public UnitObject attackAfterDragLine;
    public MapBuilding attackBldDragLine;
    public bool isDragMoving;
    private int dragMovingIX;
    /// <summary>
    /// Set when GoToPosition stops short at a friendly building. The next onStop consumes it and
    /// clears any drag path.
    /// </summary>
    private bool dragLineCancel;
    /// <summary>
    /// True between DragPathStart and DragPathEnd, while the player is drawing. It keeps movement
    /// from rewriting goOnPath or the drawn line during that time.
    /// </summary>
    private bool dragPathModify;
    public float goPathSpeed = 1;
    public float originalSpeed = 1;
    private Color line3dColor = new Color(1.0f, 1.0f, 1.0f, 0.3f);
    private float waitResetHealer = 3;
    /// <summary>
    /// Drag thresholds: a new point is kept once the cursor is more than 50 units from the last
    /// kept point, paths stop growing past 150 points, and dragLast refreshes after moves over 5 ×
    /// 3 = 15 units.
    /// </summary>
    private float DRAG_THRESHOLD = 50;
    private int DRAG_PT_LIMIT = 150;
    private float DRAG_SET_THRESHHOLD = 5;

    public UnitObject()
    {
    }

    /// <summary>
    /// Must run before any other method, since it creates the lists and caches the transform. Each
    /// unit also gets the next UnitId and a GameObject name built from it, such as UnitObj0 for the
    /// first unit.
    /// </summary>
    public override void Init()
    {
        base.Init();
        units = new List<UnitChar>();
        targets = new List<UnitObject>();
        targetFlags = new List<int>();
        SE_Requests = new List<int>(); ;
        SE_Position = new List<Vector3>(); ;
        _transform = transform;
        omapeffect = 0;

        UnitId = uobjid;
        gameObject.name = "UnitObj" + UnitId.ToString();
        isAllDead = false;
        canAttack = true;
        isRanged = false;
        isShield = false;
        isCharge = false;
        isModAttack = false;
        isAssisting = false;
        off_color = new Color(0.7f, 0.7f, 0.7f, 0.0f);
        on_color = new Color(0.1f, 1.0f, 0.2f, 0.0f);
        conLineColor = new Color(0.2f, 0.2f, 0.2f, 1.0f);

        goOnPath = new List<Vector3>();

        uobjid++;
    }

    /// <summary>
    /// Skipped for dead, en-route or hidden units so they are not redrawn, and dead troops are left
    /// alone.
    /// </summary>
    public void UpdateDisplayMode(int dm)
    {
        if (isAllDead || enRouteTime > 0 || status == UNIT_STATUS.HIDING)
            return;

        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gchar.SetDisplay(dm);
        }
    }

    /// <summary>
    /// Called from CheckAlive when a troop's spawn timer runs out. If the unit is already fighting,
    /// the troop takes every current target and attacks at once. Otherwise it walks to its
    /// formation slot, which is recomputed from centerObj at this moment because the unit may have
    /// moved during the timer, and faces 500 units outward.
    /// </summary>
    protected void SpawnTroop(UnitChar uc)
    {
        if (targets.Count > 0)
        {
            for (int i = 0; i < targets.Count; i++)
            {
                uc.gchar.SetTargetUnits(targets[i]);
            }
            uc.gchar.AttackTarget();
            uc.gchar.doSpawn();
            // Zeroing spawn makes CheckAlive stop tweening this troop.
            uc.spawn = 0;
        }
        else
        {
            uc.gridPos = centerObj.transform.TransformPoint(uc.localPos);
            uc.gchar.SetGoTarget(uc.gridPos);
            uc.gchar.think = CHAR_THINK.SPAWN;
            uc.gchar.stopAction = CHAR_MODE.IDLE;
            uc.gchar.stopLookAt = uc.gridPos + GetOutVector()*500;
            uc.gchar.noBones = true;
            uc.gchar.doSpawn();
            uc.spawn = 0;
        }
    }

    /// <summary>
    /// Adds a troop that tweens in from center to tweenPos over the first half of spawnTime and
    /// then joins through SpawnTroop. Its slot is a random offset around the pivot; the integer
    /// Random.Range excludes its upper bound, so each axis falls in -50..49. Unlike AddUnit, it
    /// leaves the unit's attributes unchanged, and it needs centerObj from GridSet.
    /// </summary>
    public void AddXtraUnit(GameCharacter gc, Vector3 center, float spawnTime, Vector3 tweenPos)
    {
        gc.myUnit = this;
        UnitChar uc = new UnitChar();
        uc.gchar = gc;
        uc.localPos = new Vector3(UnityEngine.Random.Range(-50, 50), 0, UnityEngine.Random.Range(-50, 50));
        uc.gridPos = centerObj.transform.TransformPoint(uc.localPos);
        uc.spawn = spawnTime;
        uc.spawnTime = spawnTime;
        uc.spawnFromPos = center;
        uc.spawnToPos = tweenPos;
        units.Add(uc);
    }

    /// <summary>
    /// Only the first call copies attributes from the troop and builds the flag. Later calls just
    /// register the character, so the first troop added defines the whole unit's speed, range,
    /// strategy and targeting.
    /// </summary>
    public void AddUnit(GameCharacter gc, Vector3 gp)
    {
        UnitChar uc = new UnitChar();
        uc.gchar = gc;
        uc.gridPos = gp;
        units.Add(uc);
        gc.myUnit = this;
        if (!charAttribSet)
        {
            charAttribSet = true;
            // Unit speed is 1.05 times the troop's top speed plus a bonus scaled by kuniSpeed; for
            // example, moveSpeedMax 10 and kuniSpeed 0.2 give 10.5 + 2 = 12.5. The value is also
            // stored as the path speed and the restore speed.
            mv_speed = gc.moveSpeedMax * 1.05f + gc.moveSpeedMax * gc.being.kuniSpeed;
            goPathSpeed = mv_speed;
            originalSpeed = mv_speed;
            flanking = gc.flanking;
            ambushing = gc.ambushing;
            searchBuffer = gc.attackRange;
            originalSearchBuffer = searchBuffer;
            strategy = gc.strategy;

            // Only damage dealers count as attackers. Heal, boost and repair units go through the
            // support branch of SearchCloseUnit instead.
            canAttack = gc.attackType == ATTACK_TYPE.DAMAGE;
            attackType = gc.attackType;
            targetType = gc.targetType;
            hitTargets = gc.hitTargets;
            sex = gc.sex;
            // Defaults for races not listed in the switch below.
            voice = 29;
            iconY = 100;

            // Picks voice and icon height per card race value. Several races share settings, and
            // any value not listed keeps voice 29 and iconY 100.
            switch (gc.card.race)
            {
            case 1:
            case 5:
            case 11:
            case 21:
                voice = 32; break;
            case 2:
            case 26:
                voice = 27; iconY = 110; break;
            case 7:
            case 24:
            case 27:
                voice = 27; break;
            case 9:
            case 25:
                voice = 28; iconY = 140; break;
            case 14:
                iconY = 110; break;
            case 6:
                iconY = 160; break;
            case 13:
                voice = 32; iconY = 150; break;
            case 23:
                voice = 32; iconY = 150; break;
            case 28:
            case 29:
            case 30:
                voice = 28; break;
            }

            GameObject flagGO = null;
            // Attackers, and every unit when SceneID is 2, get the plain flag prefab; other units
            // get the boss prefab when boss is already true, otherwise the second prefab. So boss
            // must be set before the first AddUnit.
            if(side == CHAR_SIDE.ATTACKER || GameCurrentData.SceneID == 2)
                flagGO = (GameObject) Instantiate(Resources.Load("prefabs/util/unitflag"));
            else if(this.boss)
                flagGO = (GameObject) Instantiate(Resources.Load("prefabs/util/unitflagboss"));
            else
                flagGO = (GameObject) Instantiate(Resources.Load("prefabs/util/unitflag2"));

            flagGO.transform.parent = transform;
            flagGO.transform.localPosition = new Vector3(0, -9999, 0);
            flagGO.transform.localEulerAngles = new Vector3(0, 180, 0);

            flag = flagGO.GetComponent<UnitFlag>();
            flag.unit = this;
            flag.side = side;

            (flag as UnitFlag).skilldrag.Init(uiCard);
            SkillCost = (flag as UnitFlag).skilldrag.skillDat.cost[gc.card.skillGrade[gc.Level] - 1];
            SkillRange = (flag as UnitFlag).skilldrag.skillDat.droprange;

            int cid = gc.card.id;
            // Copies the shared material so the icon texture changes only on this flag and not on
            // every flag that uses the same material.
            Material iconMat = new Material(flag.icon.GetComponent<Renderer>().sharedMaterial);
            // The card id is zero-padded to seven digits, so id 42 loads
            // images/monster/icon/ico_0000042. The same texture also goes to the offscreen marker.
            Texture tex = DownloadManager.LoadTexture("images/monster/icon/ico_"+cid.ToString("D7"),1);
            iconMat.mainTexture = tex;
            flag.icon.GetComponent<Renderer>().material = iconMat;
            Material offMat = new Material(flag.offscreen.GetComponent<Renderer>().sharedMaterial);
            offMat.mainTexture = tex;
            flag.offscreen.GetComponent<Renderer>().material = offMat;
            flag.transform.localEulerAngles = new Vector3(0, 180, 0);

            // A troop with any bullets makes the unit ranged, and that changes retaliation rules
            // in AttackedUnit and the search radius during drag moves.
            isRanged = gc.nBullets > 0;
            if (side == CHAR_SIDE.ENEMY)
            {
                flag._icontwn = 1;
            }
            else
            {
                flag._icontwn = 0;
                flag.ScaleRing(1, true);
            }
            // The flag stays hidden until StartGame shows it.
            flag.SetVisible(false);
            cpicture = DownloadManager.LoadTexture("images/monster/detail/pic_" + gc.card.id.ToString("D7"), 1,true);
        }
    }

    /// <summary>
    /// Linear scan of hitTargets; any match allows the target type. An empty array allows none.
    /// </summary>
    private bool isTarget(TARGET_TYPE tt)
    {
        for (int i = 0; i < hitTargets.Length; i++)
        {
            if (tt == hitTargets[i])
                return true;
        }
        return false;
    }
    /// <summary>
    /// grid_mat is shared by all of this unit's grid tiles after GridSet, so one colour change
    /// recolours the whole footprint. GridSet must have run first.
    /// </summary>
    public void SetSelected(bool isSel)
    {
        if (isSel)
        {
            grid_mat.color = on_color;
        }
        else
        {
            grid_mat.color = off_color;
        }
    }

    /// <summary>
    /// Rebuilds the pivot. center becomes the average of the grid tiles, centerObj is created there
    /// as a child, and the tiles are reparented under it so rotating centerObj turns the whole
    /// footprint. A box collider sized to the tiles' extent is then added so the unit can be hit by
    /// raycasts.
    /// </summary>
    public void GridSet()
    {
        ResetCenter();

        centerObj = new GameObject();
        centerObj.name = "centerO";
        centerObj.layer = 16;
        centerObj.transform.parent = transform;
        centerObj.transform.position = center;

        grid_mat = new Material(grids[0].GetComponent<Renderer>().sharedMaterial);
        grid_mat.color = off_color;
        // Starts from ±9999. Despite the names, left ends up as the largest local x and right as
        // the smallest, and likewise top and bottom in z.
        float left = -9999, right = 9999, top = -9999, bottom = 9999;
        foreach (GameObject grid in grids)
        {
            grid.transform.parent = centerObj.transform;
            grid.GetComponent<Renderer>().material = grid_mat;
            if (grid.transform.localPosition.x > left)
                left = grid.transform.localPosition.x;
            if (grid.transform.localPosition.x < right)
                right = grid.transform.localPosition.x;
            if (grid.transform.localPosition.z > top)
                top = grid.transform.localPosition.z;
            if (grid.transform.localPosition.z < bottom)
                bottom = grid.transform.localPosition.z;
        }
        BoxCollider bcb = centerObj.AddComponent<BoxCollider>();
        // The size spans the tile centres plus one cell. For example, tiles at local x -25 and 25
        // with cellW 50 give a width of 25 - (-25) + 50 = 100. It is 20 high, and the centre
        // raised by 10 puts its base at the pivot.
        bcb.size = new Vector3(left - right + GridManager.instance.cellW, 20, top - bottom + GridManager.instance.cellW);
        bcb.center = new Vector3(0, 10, 0);

        if(side == CHAR_SIDE.ATTACKER)
            MakeDragLines();
    }

    /// <summary>
    /// Creates the path line mesh only once; later calls reuse it.
    /// </summary>
    public void MakeDragLines()
    {
        if (line3d == null)
        {
            GameObject go = (GameObject)Instantiate(Resources.Load("prefabs/util/line3d"));
            line3d = go.GetComponent<Line3DMesh>();
            line3d.linewidth = 4;
            line3d.Init();
        }
    }

    /// <summary>
    /// Attackers only. The position is saved under keys built from the party slot and the card's
    /// unique id; for example, party 2 and unique id 15 store X_DEFAULT_PARTY_POS_2_15, plus
    /// matching Y_ and Z_ keys.
    /// </summary>
    public void SaveDropPosition(Vector3 pos)
    {
        if(side != CHAR_SIDE.ATTACKER)
            return;
		int slot = GameCurrentData.partyID;
        int cardid = (int)uiCard.card.uniqueID;
		string skey = "DEFAULT_PARTY_POS_" + slot + "_" + cardid;
		PlayerPrefs.SetFloat("X_" + skey, pos.x);
		PlayerPrefs.SetFloat("Y_" + skey, pos.y);
		PlayerPrefs.SetFloat("Z_" + skey, pos.z);
	}

    /// <summary>
    /// Besides summing hp over all troops, dead ones included, it stores each troop's offset from
    /// centerObj's world position in localPos. That offset is what later TransformPoint calls turn
    /// back into formation slots.
    /// </summary>
    public float getTotalHP()
    {
        float thp = 0;
        foreach (UnitChar uc in units)
        {
            uc.localPos = uc.gridPos - centerObj.transform.position;
            thp += uc.gchar.hp;
        }
        return thp;
    }

    /// <summary>
    /// Adds up current hp and maximum HP of every troop and passes both to the flag, truncated to
    /// int.
    /// </summary>
    public void UpdateHealth()
    {
        float totalHp = 0;
        float totalMaxHp = 0;
        foreach (UnitChar uc in units)
        {
            totalHp += uc.gchar.hp;
            totalMaxHp += uc.gchar.HP;
        }
        if (flag != null)
        {
            flag.UpdateMaxHealth((int)totalMaxHp, (int)totalHp);
        }
    }

    /// <summary>
    /// Call after GridSet and after the troops are added, because it records their formation
    /// offsets and initialises the health bar with the starting total.
    /// </summary>
    public void SetLocalPositions()
    {
        float thp = getTotalHP();
        remaining_HP = thp;
        if (flag != null)
        {
            flag.InitHealth((int)thp);
        }
    }

    /// <summary>
    /// Averages the world positions of the grid tiles and expects at least one tile. For example,
    /// tiles at (0,0,0) and (100,0,50) give a center of (50,0,25).
    /// </summary>
    private void ResetCenter()
    {
        int n = 0;
        center = Vector3.zero;
        foreach (GameObject obj in grids)
        {
            center.x += obj.transform.position.x;
            center.y += obj.transform.position.y;
            center.z += obj.transform.position.z;
            n++;
        }
        center.x /= n;
        center.y /= n;
        center.z /= n;
    }

    /// <summary>
    /// Stops any move and drag path and starts a turn. procMove then turns the unit 40 degrees per
    /// second until it faces within 1 degree of target, and mv_isRotating stays set until
    /// FinishRotate.
    /// </summary>
    public void RotateToPoint(Vector3 target, bool clearattk = true)
    {
        if (clearattk)
        {
            ClearAttacks();
        }
        if (isDragMoving)
        {
            DragPathClear();
        }
        if (mv_isMoving)
        {
            onStop();
        }
        mv_isRotating = true;
        rotatePoint = target;
    }
    /// <summary>
    /// Sets the facing directly, with no gradual turn. When moveTroops is true, living troops get
    /// new slots, and only an unengaged unit teleports them there facing outward.
    /// </summary>
    public void SetRotation(float angle, bool moveTroops = true)
    {
        CurrentRotate = angle;
        centerObj.transform.localEulerAngles = new Vector3(0, angle, 0);
        if (moveTroops)
        {
            foreach (UnitChar uc in units)
            {
                if (uc.gchar.state == CHAR_STATE.DEAD) continue;
                uc.gridPos = centerObj.transform.TransformPoint(uc.localPos);
                if(targets.Count == 0)
                    uc.gchar.SetPosition(uc.gridPos, uc.gridPos + GetOutVector());
            }
        }
    }
    /// <summary>
    /// Ends a RotateToPoint turn and sends troops to their slots for the final facing.
    /// </summary>
    public void FinishRotate()
    {
        mv_isRotating = false;
        MoveUnitsToGrid();
    }

    /// <summary>
    /// Starts a single-segment move toward target. First a raycast checks for a multi-tile building
    /// in the way (not a tree, and not the drag-line building) whose centre lies ahead. A friendly
    /// building shortens the move to 10 units before the hit and flags the drag path for
    /// cancelling, while an enemy building becomes the attack target and no move starts.
    /// </summary>
    public void GoToPosition(Vector3 target, bool clearattk = false)
    {
        if (isAllDead || status == UNIT_STATUS.DEAD)
        {
            return;
        }

        if (clearattk)
        {
            ClearAttacks();
        }

        RaycastHit rayhit;
        // tlength is taken before y is zeroed, so it includes any height difference, while the ray
        // itself travels flat.
        Vector3 d = (target - centerObj.transform.position);
        float tlength = d.magnitude;
        d.y = 0;
        d.Normalize();
        // The ray starts 2 units up and 50 units behind the pivot and extends 50 past the target,
        // so a building touching either end is still found.
        if (Physics.Raycast(centerObj.transform.position + Vector3.up *2 - d*50, d, out rayhit, tlength + 50, BaseMain.MASK_MAPOBJ))
        {
            MapBuilding mapo = rayhit.collider.gameObject.GetComponent<MapBuilding>();
            if (mapo != null && 
                mapo.type != BUILDING_TYPE.TREE &&
                mapo.nGrids > 1 && 
                attackBldDragLine != mapo)
            {
                Vector3 n = mapo.center - centerObj.transform.position;
                // A non-negative dot product means the building centre is not behind the direction
                // of travel.
                float pd = Vector3.Dot(d, n.normalized);
                if (pd >= 0)
                {
                    if (mapo.side == side)
                    {
                        target = rayhit.point;
                        target -= d * 10;
                        dragLineCancel = true;
                    }
                    else
                    {
                        setTargetObject(mapo);
                        if (isDragMoving)
                        {
                            DragPathClear();
                        }
                        return;
                    }
                }
            }
        }

        // Sets up one segment on the ground plane: y is dropped from both ends so movement stays
        // at height 0, while mv_goto_pos keeps the original target.
        mv_isRotating = false;
        mv_segCount = 1;
        mv_goto_pos = new Vector3[mv_segCount];
        mv_goto_pos [0] = target;
        Vector3 tv = centerObj.transform.position;
        tv.y = 0;
        target.y = 0;
        mv_dir = target - tv;
        seg_dist = mv_dist = mv_dir.magnitude;
        mv_trav = 0;
        mv_dir.Normalize();
        mv_segN = 0;
        mv_isMoving = true;

        // Goes through the status setter, so an en-route unit ends up HIDING rather than MOVING.
        status = UNIT_STATUS.MOVING;
    }

    /// <summary>
    /// Per-frame driver. dt is cached once for all helpers this frame, and CheckAlive also advances
    /// spawn tweens. When no hp remains the unit is destroyed, and every later Proc returns early
    /// on isAllDead.
    /// </summary>
    public override void Proc()
    {
        base.Proc();
        if (isAllDead)
            return;
        dt = Time.deltaTime;
        if (CheckAlive())
        {
            procMove();
            ProcAttack();
        }
        else
        {
            doDestroy();
        }
        moveAwayDelay -= dt;
    }

    public void SeReq3D(int se, Vector3 p)
    {
        SE_Requests.Add(se);
        SE_Position.Add(p);
    }
    /// <summary>
    /// Empties both sound request lists together so they stay paired.
    /// </summary>
    public void SeFlush()
    {
        SE_Requests.Clear();
        SE_Position.Clear();
    }
    /// <summary>
    /// Tears the unit down. It clears the path, sets status and isAllDead, plays a death sound,
    /// spawns the die effect chosen by side, and deactivates the unit, pivot, flag and grid tiles.
    /// isAllDead is the flag that later calls check.
    /// </summary>
    public void doDestroy()
    {
        DragPathClear();
        flag.enabled = false;
        flag.offscreen.SetActive(false);
        canAttack = false;
        status = UNIT_STATUS.DEAD;
        isAllDead = true;
        csound.SeReq(43);

        GameObject die_obj = (GameObject)Instantiate(side == CHAR_SIDE.ATTACKER ?
            GamePreloaded.instance.unitDieEffect : GamePreloaded. instance.enemyDieEffect);
        UnitDie _die = die_obj.GetComponent<UnitDie>();
        if (_die != null)
        {
            _die.Init(uiCard.card.id, side, centerObj.transform.position, cpicture);
        }

        gameObject.SetActive(false);
        centerObj.SetActive(false);
        if (flag != null)
        {
            flag.gameObject.SetActive(false);
        }

        foreach (GameObject grid in grids)
        {
            grid.SetActive(false);
        }
        // The recorder is notified with side and UnitId, so the same death can be tied back to
        // this unit.
        if (HomeMain.home.recorder != null)
        {
            HomeMain.home.recorder.SetUnitDie(side, UnitId);
        }
    }
    /// <summary>
    /// Ignored for dead, en-route or hidden units. Otherwise the unit goes idle with no targets,
    /// and each living troop resets.
    /// </summary>
    public void Reset()
    {
        if (isAllDead || status == UNIT_STATUS.DEAD || enRouteTime > 0 || status == UNIT_STATUS.HIDING)
            return;
        
        status = UNIT_STATUS.IDLE;
        ClearAttacks();

        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gchar.Reset();
        }
    }
    /// <summary>
    /// Returns a destroyed unit to its state at StartGame: active again, at spawnPosition, with
    /// rotation 0. Troops added through AddXtraUnit are skipped; the others revive in their slots
    /// facing outward, and CheckHiding then decides whether the unit starts hidden.
    /// </summary>
    public void Revive()
    {
        canAttack = true;
        isAllDead = false;
        status = UNIT_STATUS.IDLE;

        gameObject.SetActive(true);
        centerObj.SetActive(true);
        if (flag != null)
        {
            flag.gameObject.SetActive(true);
        }
        
        foreach (GameObject grid in grids)
        {
            grid.SetActive(true);
        }
        ClearAttacks();

        _transform.position = spawnPosition;
        centerObj.transform.localEulerAngles = new Vector3(0,0,0);
        CurrentRotate = 0;
        flag.SetRingDirection(CurrentRotate);

        foreach (UnitChar uc in units)
        {
            if (uc.gchar.isXtraSpawn)
                continue;

            uc.gchar.Revive();
            uc.gridPos = centerObj.transform.TransformPoint(uc.localPos);
            uc.gchar.transform.position = uc.gridPos;
            uc.gchar.think = CHAR_THINK.SPAWN;
            uc.gchar.FacePostion(uc.gchar.transform.position + GetOutVector()*10, true);
        }
        
	    CheckHiding();
    }

    /// <summary>
    /// Returns whether any non-dead troop has hp left, so an empty unit counts as dead. It also
    /// advances spawn tweens: progress is (spawnTime - spawn) / spawnTime × 2, clamped, so the
    /// tween finishes halfway through the timer. With spawnTime 1, after 0.25 s progress is 0.5;
    /// from 0.5 s the troop waits at spawnToPos until SpawnTroop runs at 1 s.
    /// </summary>
    public bool CheckAlive()
    {
        float lastHp = 0;
        int xn = units.Count;
        for (int i = 0; i < xn; i++)
        {
            if(units[i].gchar.state != CHAR_STATE.DEAD)
                lastHp += units[i].gchar.hp;
            
            if (units[i].spawn > 0)
            {
                units[i].gchar._transform.position =
                    Vector3.Lerp(units[i].spawnFromPos,
                                 units[i].spawnToPos,
                                 TweenFunc.easeOutCubic(0, 1, Mathf.Clamp01((units[i].spawnTime - units[i].spawn) / units[i].spawnTime * 2)));
                units[i].spawn -= dt;
                if (units[i].spawn <= 0)
                {
                    SpawnTroop(units[i]);
                }
            }
        }
        // The health bar and remaining_HP refresh at most every 0.3 s, and the refresh is skipped
        // entirely when there is no flag.
        gaugeLag -= dt;
        if (gaugeLag < 0)
        {
            gaugeLag = 0.3f;
            if (flag != null)
            {
                remaining_HP = lastHp;
                flag.healthUpdate((int)lastHp);
            }
        }
        return lastHp > 0;
    }

    /// <summary>
    /// Puts the AMBUSHED state with the caller's power on each living troop.
    /// </summary>
    public void Ambushed(UnitObject ambushedBy, float pow)
    {
        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gchar.being.Set(CHAR_BEING.AMBUSHED, 10, pow);
        }
    }
    /// <summary>
    /// Uses this unit's own flanking value for both sides: the charged troops get CHARGEDON and the
    /// charging unit's troops get CHARGEDFROM.
    /// </summary>
    public void ChargedOn(UnitObject flankedBy)
    {
        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gchar.being.Set(CHAR_BEING.CHARGEDON, 5, flanking);
        }
        foreach (UnitChar uc in flankedBy.units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gchar.being.Set(CHAR_BEING.CHARGEDFROM, 5, flanking);
        }
    }
    /// <summary>
    /// Marks this unit's target entry for the flanker as FLANKED, so this unit's first hit back on
    /// that flanker cannot counter-flank it. FRONTBLOCK units take triple power; for example, 1.5
    /// becomes 4.5.
    /// </summary>
    public void Flanked(UnitObject flankedBy, float pow)
    {
        for (int i = 0; i < targets.Count; i++)
        {
            if (targets[i].UnitId == flankedBy.UnitId)
            {
                targetFlags[i] |= TARGET_FLAG_FLANKED;
            }
        }
        if (strategy == UNIT_STRATEGY.FRONTBLOCK)
        {
            pow *= 3;
        }
        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gchar.being.Set(CHAR_BEING.FLANKED, 10, pow);
        }
    }

    /// <summary>
    /// Called when one of this unit's troops hits targ. For the matching target entry, the first
    /// hit (no ATTACKED bit yet) may trigger a flank or a charge effect. The entry is then marked
    /// ATTACKED so those happen once per target. Finally the struck unit may turn to retaliate.
    /// </summary>
    public void AttackedUnit(GameCharacter targ)
    {
        for (int i = 0; i < targets.Count; i++)
        {
            if (targets[i] == targ.myUnit)
            {
                int flg = targetFlags[i];
                // Scouts never flank and are never flanked, and only damage units flank, and only
                // on a target they have neither hit nor been flanked by.
                if (strategy != UNIT_STRATEGY.SCOUT && targ.myUnit.strategy != UNIT_STRATEGY.SCOUT)
                {
                    if (attackType == ATTACK_TYPE.DAMAGE && ((flg & TARGET_FLAG_ATTACKED) == 0 && (flg & TARGET_FLAG_FLANKED) == 0))
                    {
                        // angle compares the two units' facings, and angle2 checks that the target
                        // lies within 45 degrees of this unit's facing. A head-on meeting gives a
                        // facing angle near 180, so only side or rear approaches under 110 flank.
                        float angle = Vector3.Angle(GetOutVector(), targ.myUnit.GetOutVector());
                        Vector3 dir = targ.myUnit.centerObj.transform.position - centerObj.transform.position;
                        float angle2 = Vector3.Angle(GetOutVector(), dir.normalized);
                        if (angle < 110 && angle2 < 45)
                        {
                            float pow = flanking;
                            // The flank bonus is larger the more the attack comes from behind:
                            // over 90 degrees gives ×1.1, over 60 gives ×1.25, otherwise ×1.5. For
                            // example, flanking 1.5 at 30 degrees gives 2.25.
                            if (angle > 90) pow *= 1.1f;
                            else if (angle > 60) pow *= 1.25f;
                            else pow *= 1.5f;
    
                            targ.myUnit.Flanked(this, pow);
                            Vector3 df = targ.myUnit.centerObj.transform.position - centerObj.transform.position;
                            float df_len = df.magnitude;
                            df.Normalize();
                            // The effect starts at most 5 units from this unit's pivot, toward the
                            // target.
                            float ppwow = df_len > 5 ? 5 : df_len;
                            Vector3 start_pos = centerObj.transform.position + df * ppwow;
                            GameObject flankO = (GameObject)Instantiate(GamePreloaded.instance.flankEffect[(int)side - 1],
                                                                        start_pos, Quaternion.Euler(new Vector3(0, 180, 0)));
                            csound.SeReq(90);
                            FlankEffect flank = flankO.GetComponent<FlankEffect>();
                            // Enemy facing is mirrored in GetOutVector, so enemies add 180 degrees
                            // to the effect rotation.
                            flank.effect_rot = side == CHAR_SIDE.ATTACKER ? centerObj.transform.localEulerAngles.y : centerObj.transform.localEulerAngles.y + 180;
                            if (df_len > 10)
                            {
                                flank.moveStrikeDist = df_len - 10;
                                flank.GoToPosition = targ.myUnit.centerObj.transform.position - df * 5;
                            }
                            else
                            {
                                flank.moveStrikeDist = 0;
                            }
                            // Targets within 80 units keep the effect at its start; farther ones
                            // send it to 30 units short of the target's pivot.
                            flank.GoToPosition = df_len <= 80 ? start_pos : targ.myUnit.centerObj.transform.position - df * 30;
                            // Flank events are recorded with code 0 only in scene 1 when a
                            // recorder exists; the discover branch uses 2 and the ambush branch 1.
                            if (GameCurrentData.SceneID == 1 && HomeMain.home.recorder != null)
                            {
                                HomeMain.home.recorder.SetTechEvent(0, flank.effect_rot, flank.moveStrikeDist, flank.GoToPosition, start_pos, side);
                            }
                        }
                    }
                }

                // A charging unit's first hit on a target applies charge effects to both sides,
                // then calls ToggleModAttack(false) and refreshes the action menu.
                if((flg & TARGET_FLAG_ATTACKED) == 0 && isCharge)
                {
                    Instantiate(GamePreloaded.instance.chargedOnEffect, targ.gameObject.transform.position, Quaternion.Euler(new Vector3(0, 180, 0)));
                    targ.myUnit.ChargedOn(this);
                    ToggleModAttack(false);
                    HomeMain.home.UpdateActionMenu();
                }
                flg |= TARGET_FLAG_ATTACKED;
                targetFlags[i] = flg;
            }
        }

        // Retaliation: the struck unit turns on this one unless it already targets it or is locked
        // into a detour. An attacker that is following a drag path only turns back on melee
        // attackers.
        if (targ.side != side && !targ.myUnit.targets.Contains(this) && !targ.myUnit.lockToMovement)
        {
            if(targ.myUnit.side == CHAR_SIDE.ENEMY || !targ.myUnit.isDragMoving || !isRanged)
            {
                if (attackType == ATTACK_TYPE.DAMAGE)
                    targ.myUnit.setTargetUnit(this);
            }
        }
    }

    /// <summary>
    /// Auto-battle targeting with no range limit. It finds the nearest standing non-tree building,
    /// then, except for BOMB units, any hittable unit that is not hidden. A unit closer than the
    /// best building replaces it, and a building wins ties. Non-damage units fall back to
    /// SearchCloseUnit.
    /// </summary>
    private void AttackClosestTarget()
    {
        float d = float.MaxValue;
        float td = 0;
        MapBuilding tg_bld = null;
        UnitObject tg_ung = null;
        if(attackType == ATTACK_TYPE.DAMAGE)
        {
            List<MapBuilding> bldgs = BuildingManager.instance.GetAllTargets(side);
            foreach (MapBuilding mapo in bldgs)
            {
                if (mapo.state >= MAP_STATE.DEAD || mapo.type == BUILDING_TYPE.TREE)
                    continue;

                td = Vector3.Distance(mapo.center, centerObj.transform.position);
                if (td < d)
                {
                    d = td;
                    tg_bld = mapo;
                }
            }

            if(strategy != UNIT_STRATEGY.BOMB)
            {
                List<UnitObject> targunits = UnitManager.instance.GetTargetUnits(side);
                foreach (UnitObject ung in targunits)
                {
                    if(ung.isAllDead || ung.status == UNIT_STATUS.HIDING)
                        continue;

                    if (!isTarget(ung.targetType)) continue;

                    td = Vector3.Distance(ung.centerObj.transform.position, centerObj.transform.position);
                    if (td < d)
                    {
                        d = td;
                        tg_ung = ung;
                        tg_bld = null;
                    }
                }
            }
            
            if (tg_bld != null)
            {
                setTargetObject(tg_bld);
            }
            else if (tg_ung != null)
            {
                setTargetUnit(tg_ung);
            }
        }
        else
        {
            SearchCloseUnit();
        }
    }

    /// <summary>
    /// Stops movement and any drag path and makes every living troop target the supported unit.
    /// HasSupportUnit later drops it once it dies.
    /// </summary>
    private void SetSupportUnit(UnitObject sunit)
    {
        supportUnit = sunit;
        isAssisting = true;
        mv_isMoving = false;
        DragPathClear();

        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gchar.ClearAttack(false);
            uc.gchar.SetTargetUnits(supportUnit);
            uc.gchar.AttackClosestTarget(true);
        }
    }

    /// <summary>
    /// Drops a dead support unit lazily, clearing troop attacks and the assisting state. It returns
    /// true only while a living support unit remains.
    /// </summary>
    public bool HasSupportUnit()
    {
        if(supportUnit != null)
        {
            if(supportUnit.isAllDead)
            {
                supportUnit = null;
                isAssisting = false;
                foreach (UnitChar uc in units)
                {
                    uc.gchar.ClearAttack(false);
                }
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Used while walking a drag path toward a building: the unit switches to attacking it once the
    /// building centre is within searchBuffer.
    /// </summary>
    private void AttackBuildingInRange()
    {
        if(attackType == ATTACK_TYPE.DAMAGE && attackBldDragLine != null)
        {
            float d = Vector3.Distance(attackBldDragLine.center, centerObj.transform.position);
            if (d < searchBuffer)
            {
                setTargetObject(attackBldDragLine);
            }
        }
    }

    /// <summary>
    /// Throttled search, at most one pass per second through searchDelay. Attackers stop searching
    /// once the home base returned for their side is destroyed. Non-damage units look for a unit to
    /// support. Damage units first reveal hidden units if they are scouts, then pick the nearest
    /// hittable unit in range, and failing that the nearest building in range.
    /// </summary>
    private void SearchCloseUnit()
    {
        searchDelay -= dt;
        if (searchDelay < 0)
        {
            if (side == CHAR_SIDE.ATTACKER)
            {
                MapBuilding hb_bld = BuildingManager.instance.GetTargetHomeBase(side);
                if(hb_bld != null && hb_bld.state >= MAP_STATE.DEAD)
                {
                    return;
                }
            }

            searchDelay = 1;
            float d;
            List<UnitObject> targunits = null;
            // Support branch: among damage-dealing units in range, healers only consider those
            // with hurt troops (unless it is the drag-line unit), and boosters only those
            // currently engaged. The nearest match is chosen.
            if (attackType != ATTACK_TYPE.DAMAGE)
            {
                if(HasSupportUnit())
                    return;

                targunits = UnitManager.instance.GetTargetUnits(side == CHAR_SIDE.ATTACKER ? 
                       CHAR_SIDE.ENEMY : CHAR_SIDE.ATTACKER);

                UnitObject tg_ung = null;
                float lastd = float.MaxValue;
                foreach (UnitObject ung in targunits)
                {
                    if (ung.isAllDead || ung.status == UNIT_STATUS.HIDING || ung.UnitId == UnitId || ung.attackType != ATTACK_TYPE.DAMAGE)
                        continue;

                    d = Vector3.Distance(ung.centerObj.transform.position, centerObj.transform.position);
                    if (d < searchBuffer)
                    {
                        if (attackType == ATTACK_TYPE.HEAL)
                        {
                            if (attackAfterDragLine == null ||
								ung.UnitId != attackAfterDragLine.UnitId)
                                if (!ung.HasDamagedUnits())
                                    continue;
                        }
                        else if((attackType == ATTACK_TYPE.ATTACKBOOST || attackType == ATTACK_TYPE.DEFENSEBOOST)
                            && ung.targets.Count == 0 && ung.mapObjectTarget == null)
                        {
                            continue;
                        }
                        if (d < lastd)
                        {
                            tg_ung = ung;
                            lastd = d;
                        }
                    }
                }
                if (tg_ung != null)
                {
                    SetSupportUnit(tg_ung);
                }
            }
            else if (enRouteTime == 0)
            {
                targunits = UnitManager.instance.GetTargetUnits(side);

                // A scout reveals the first hidden, arrived unit within twice its search radius.
                // Setting that unit to IDLE unhides it through the status setter. The scout's
                // troops get DISCOVERED with its ambushing power, an effect plays, the scout
                // targets the revealed unit, and the pass ends there.
                if (strategy == UNIT_STRATEGY.SCOUT)
                {
                    foreach (UnitObject ung in targunits)
                    {
                        d = Vector3.Distance(ung.centerObj.transform.position, centerObj.transform.position);
                        if (ung.isAllDead || ung.status != UNIT_STATUS.HIDING || ung.enRouteTime > 0)
                            continue;
                        if (d < searchBuffer*2)
                        {
                            ung.status = UNIT_STATUS.IDLE;
                            foreach (UnitChar uc in units)
                            {
                                if (uc.gchar.state == CHAR_STATE.DEAD) continue;
                                uc.gchar.being.Set(CHAR_BEING.DISCOVERED, 10, ambushing);
                            }

                            Vector3 df = ung.centerObj.transform.position - centerObj.transform.position;
                            float df_len = df.magnitude;
                            df.Normalize();
                            float pow = df_len > 5 ? 5 : df_len;
                            Vector3 start_pos = centerObj.transform.position + df * pow;
                            GameObject sctO = (GameObject)Instantiate(GamePreloaded.instance.discoverEffect[(int)side - 1],
                                                                        start_pos, Quaternion.Euler(new Vector3(0, 180, 0)));
                            DiscoverEffect disc = sctO.GetComponent<DiscoverEffect>();
                            csound.SeReq(91);
                            disc.effect_rot = side == CHAR_SIDE.ATTACKER ? centerObj.transform.localEulerAngles.y : centerObj.transform.localEulerAngles.y + 180;
                            if (df_len > 10)
                            {
                                disc.moveStrikeDist = df_len - 10;
                                disc.GoToPosition = ung.centerObj.transform.position - df * 5;
                            }
                            else
                            {
                                disc.moveStrikeDist = 0;
                            }
                            if(GameCurrentData.SceneID == 1 && HomeMain.home.recorder != null)
                            {
                                HomeMain.home.recorder.SetTechEvent(2, disc.effect_rot, disc.moveStrikeDist, disc.GoToPosition, start_pos, side);
                            }
                            setTargetUnit(ung);
                            searchBuffer = originalSearchBuffer;
                            return;
                        }
                    }
                }
                // An attacker following a drag path in melee searches a smaller radius, divided by
                // 1.5, so 150 becomes 100 and it keeps to its path more.
                float tmpsearchbuffer = searchBuffer;
                if (side == CHAR_SIDE.ATTACKER && isDragMoving &&!isRanged)
                {
                    tmpsearchbuffer /= 1.5f;
                }
                float lastd1 = float.MaxValue;
                UnitObject tg_ung1 = null;
                foreach (UnitObject ung in targunits)
                {
                    if (!isTarget(ung.targetType) || ung.isAllDead || ung.status == UNIT_STATUS.HIDING || ung.UnitId == UnitId)
                        continue;
                    // A hidden unit does not spring on scouts.
                    if (status == UNIT_STATUS.HIDING && ung.strategy == UNIT_STRATEGY.SCOUT)
                        continue;
                    // With a drag-line target set, only that unit is a candidate.
                    if(attackAfterDragLine != null)
                    {
                        if(ung.UnitId != attackAfterDragLine.UnitId)
                            continue;
                    }
                        
                    d = Vector3.Distance(ung.centerObj.transform.position, centerObj.transform.position);
                    if (d < tmpsearchbuffer && d < lastd1)
                    {
                        tg_ung1 = ung;
                        lastd1 = d;
                    }
                }
                if (tg_ung1 != null)
                {
                    #region ambushing
                    // A hidden damage unit that finds a target ambushes it. The ambush effect and
                    // recorder event play, and setTargetUnit then sets ATTACKING, which unhides
                    // the unit through the status setter.
                    if (status == UNIT_STATUS.HIDING && attackType == ATTACK_TYPE.DAMAGE)
                    {
                        tg_ung1.Ambushed(this, ambushing);

                        Vector3 df = tg_ung1.centerObj.transform.position - centerObj.transform.position;
                        float df_len = df.magnitude;
                        df.Normalize();
                        float pow = df_len > 5 ? 5 : df_len;
                        Vector3 start_pos = centerObj.transform.position + df * pow;
                        GameObject sctO = (GameObject)Instantiate(GamePreloaded.instance.ambushEffect[(int)side - 1],
                            start_pos, Quaternion.Euler(new Vector3(0, 180, 0)));
                        AmbushEffect disc = sctO.GetComponent<AmbushEffect>();
                        csound.SeReq(91);
                        disc.effect_rot = side == CHAR_SIDE.ATTACKER ? centerObj.transform.localEulerAngles.y : centerObj.transform.localEulerAngles.y + 180;
                        if (df_len > 10)
                        {
                            disc.moveStrikeDist = df_len - 10;
                            disc.GoToPosition = tg_ung1.centerObj.transform.position - df * 5;
                        }
                        else
                        {
                            disc.moveStrikeDist = 0;
                        }
                        if (GameCurrentData.SceneID == 1 && HomeMain.home.recorder != null)
                        {
                            HomeMain.home.recorder.SetTechEvent(1, disc.effect_rot, disc.moveStrikeDist, disc.GoToPosition, start_pos, side);
                        }
                        setTargetUnit(tg_ung1);
                    }
                    else
                    {
                        setTargetUnit(tg_ung1);
                    }
                    #endregion
                }
                else if(attackAfterDragLine == null)
                {
                    MapBuilding tg_bld1 = null;
                    List<MapBuilding> bldgs = BuildingManager.instance.GetAllTargets(side);
                    for(int i=0;i<bldgs.Count;i++)
                    {
                        if(bldgs[i].state >= MAP_STATE.DEAD)
                            continue;
                        if (attackBldDragLine != null && bldgs[i].objID != attackBldDragLine.objID)
                            continue;

                        if (bldgs[i].type == BUILDING_TYPE.TREE)
                            continue;

                        d = Vector3.Distance(bldgs[i].center, centerObj.transform.position);
                        if (d < searchBuffer && d < lastd1)
                        {
                            lastd1 = d;
                            tg_bld1 = bldgs[i];
                        }
                    }
                    if (tg_bld1 != null)
                    {
                        setTargetObject(tg_bld1);
                    }
                }
            }
        }
        searchBuffer = originalSearchBuffer;

    }

    /// <summary>
    /// Runs one of three modes per frame. With unit targets it drops dead ones and resumes the path
    /// once none are left. With a building target it ends the attack when the building falls. When
    /// stopped, not shielded, with no path delay and after arrival, it looks for work. It then
    /// counts down reinforcement arrival.
    /// </summary>
    virtual protected void ProcAttack()
    {
        if (targets.Count > 0)
        {
            bool clrAllTargs = true;
            // Walks backwards so RemoveAt does not shift entries that have not been checked yet,
            // and both lists lose the same index.
            for (int i = targets.Count - 1; i >= 0; i--)
            {
                if (targets[i].isAllDead)
                {
                    foreach (UnitChar uc in units)
                    {
                        uc.gchar.RemoveTargetUnit(targets[i]);
                    }
                    targets.RemoveAt(i);
                    targetFlags.RemoveAt(i);
                }
                else
                {
                    clrAllTargs = false;
                }
            }
            // Only true when every entry was dead, which means the unit just ran out of targets.
            if (clrAllTargs)
            {
                attackAfterDragLine = null;
                onStop();
                ResumePathClosest();
            }
        }
        else if(mapObjectTarget != null)
        {
            if(mapObjectTarget .state >= MAP_STATE.DEAD)
            {
                onStop();
                foreach (UnitChar uc in units)
                {
                    uc.gchar.EndTargetAttack();
                }
                mapObjectTarget = null;
                attackBldDragLine = null;
                ResumePathClosest();
            }
        }
        else if (!mv_isMoving && !isShield && goPathDelay == 0 && enRouteTime <= 0)
        {
            if (side == CHAR_SIDE.ATTACKER)
            {
                if (GameCurrentData.autoBattle)
                {
                    AttackClosestTarget();
                }
                else
                {
                    SearchCloseUnit();
                }
            }
            else
            {
                SearchCloseUnit();
            }
        }
        // Reinforcement time only runs once UnitManager reports CenterCrossed and only for wave
        // units.
        if (enRouteTime > 0 && isWave && UnitManager.instance.CenterCrossed)
        {
            enRouteTime -= dt;
            if (enRouteTime <= 0)
            {
                // Zeroed before status is set so the setter takes its normal branch, unhiding the
                // unit instead of forcing HIDING.
                enRouteTime = 0;
                status = UNIT_STATUS.IDLE;
                omapeffect = 1;
                HomeMain.home.SetScreenMessage(LocalStrings.getText("REINFORECEMENTS_ARRIVES"), 1);
                flag.ScaleRing(RTSCam3.instance.cam_height, true);
            }
        }
    }

    /// <summary>
    /// Turning on attacks only from IDLE; turning off stops the unit unless it is mid-attack.
    /// </summary>
    public void SetAutoAttack(bool on)
    {
        if (isAllDead)
            return;
        if (on)
        {
            if (status == UNIT_STATUS.IDLE)
            {
                AttackClosestTarget();
            }
        }
        else
        {
            if (status != UNIT_STATUS.ATTACKING)
            {
                onStop();
            }
        }
    }
    /// <summary>
    /// Placement phase: shows drag handles and hides the flag. Enemy handles appear only when the
    /// unit is not hidden or in edit mode. Without a cached handle it searches children, including
    /// inactive ones.
    /// </summary>
    public void ResetPlaceTroops()
    {
        if (unitDrag3d != null)
        {
            if (side == CHAR_SIDE.ATTACKER)
            {
                unitDrag3d.gameObject.SetActive(true);
                unitDrag3d.hide.SetActive(status == UNIT_STATUS.HIDING);
            }
            else if (status != UNIT_STATUS.HIDING || GameCurrentData.IsEditMode)
            {
                unitDrag3d.gameObject.SetActive(true);
                if (GameCurrentData.IsEditMode)
                {
                    unitDrag3d.hide.SetActive(status == UNIT_STATUS.HIDING);
                }
            }
        }
        else
        {
            UnitDragDrop3D[] uddld = gameObject.GetComponentsInChildren<UnitDragDrop3D>(true);
            foreach (UnitDragDrop3D ddld in uddld)
            {
                ddld.gameObject.SetActive(true);
                ddld.hide.SetActive(status == UNIT_STATUS.HIDING);
            }
        }
        if (flag != null)
        {
            flag.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Leaves placement: hides the drag handles and shows the flag again.
    /// </summary>
    public void EndPlaceTroops()
    {
        if (unitDrag3d != null)
        {
            unitDrag3d.gameObject.SetActive(false);
        }
        else
        {
            UnitDragDrop3D[] uddld = gameObject.GetComponentsInChildren<UnitDragDrop3D>(true);
            foreach (UnitDragDrop3D ddld in uddld)
            {
                ddld.gameObject.SetActive(false);
            }
        }
        if (flag != null)
        {
            flag.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// The lookup without true finds only active handles, so it hides those. It also hides the
    /// flag, re-checks hiding and, when the hide-paths setting is 1, hides the path line.
    /// </summary>
    public void EndSetTroops()
    {
        UnitDragDrop3D[] uddld = gameObject.GetComponentsInChildren<UnitDragDrop3D>();
        foreach (UnitDragDrop3D ddld in uddld)
        {
            ddld.gameObject.SetActive(false);
        }
        flag.gameObject.SetActive(false);
        CheckHiding();
        if(GameCurrentData.SETTING_HIDEPATHS == 1 && line3d != null)
        {
            line3d.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Needs GridSet to have run for grid_mat. The position stored here is where Revive puts the
    /// unit back.
    /// </summary>
    public void StartGame()
    {
        flag.gameObject.SetActive(true);
        flag.SetVisible(true);
        off_color = new Color(0.7f, 0.7f, 0.7f, 0.0f);
        on_color = new Color(0.1f, 1.0f, 0.2f, 0.0f);
        grid_mat.color = off_color;
        spawnPosition = _transform.position;
        uiCard.ShowCard(true);
	    CheckHiding();
    }
    /// <summary>
    /// Hides the unit when the stage or a building manager reports it is among trees, unless its
    /// ambushing value is 0. HideUnit runs before the status is set to HIDING; otherwise IDLE is
    /// assigned, which unhides a previously hidden unit through the setter.
    /// </summary>
    public void CheckHiding()
    {
        if(isAllDead)
        {
            return;
        }
        bool ig = BaseMain.binst.stage_object.isInTrees(this);
        if(!ig)
        {
            ig = BuildingManager.instance.CheckInTrees(this);
        }
        if(ambushing == 0)
            ig = false;
        if (ig)
        {
            HideUnit();
            status = UNIT_STATUS.HIDING;
        }
        else
        {
            status = UNIT_STATUS.IDLE;
        }
	}

    /// <summary>
    /// Attackers' flags are left as they are; enemy flags reappear and rescale except in edit mode.
    /// Living troops become visible again on either side.
    /// </summary>
    public void UnHideUnit()
    {
        if (side == CHAR_SIDE.ATTACKER)
        {
        }
        else if (!GameCurrentData.IsEditMode)
        {
            flag.SetVisible(true);
            flag.enabled = true;
            flag.ScaleRing(RTSCam3.instance.cam_height, true);    
        }
        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gchar.ToggleVisibility(true);
        }
    }
    /// <summary>
    /// Enemy flags and drag handles are hidden except in edit mode; living troops are hidden on
    /// either side.
    /// </summary>
    public void HideUnit()
    {
        if (side == CHAR_SIDE.ATTACKER)
        {
        }
        else if (!GameCurrentData.IsEditMode)
        {
            flag.SetVisible(false);
            flag.enabled = false;
            if (unitDrag3d != null)
            {
                unitDrag3d.gameObject.SetActive(false);
            }
        }
        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gchar.ToggleVisibility(false);
        }
    }

    /// <summary>
    /// Picks one movement mode per frame in priority order: drifting toward the fight when engaged
    /// or assisting, turning in place, following a segment, or a defender returning to its start.
    /// Afterwards, if not moving, it steps along the drag path.
    /// </summary>
    virtual protected void procMove()
    {
        if (enRouteTime > 0)
        {
            return;
        }
        if (targets.Count > 0 || mapObjectTarget != null || isAssisting)
        {
            // Every 0.3 s it takes the average position of living troops as the point the unit
            // pivot drifts toward. This keeps the flag with the fight, and the drift then runs
            // over the following frames.
            attackSetCenter -= dt;
            if (attackSetCenter < 0)
            {
                attackSetCenter = 0.3f;
                //calculate attack walk to
                int n = 0;
                Vector3 center = Vector3.zero;
                foreach (UnitChar uc in units)
                {
                    if (uc.gchar.state == CHAR_STATE.DEAD) continue;
                    center.x += uc.gchar.transform.position.x;
                    center.y += uc.gchar.transform.position.y;
                    center.z += uc.gchar.transform.position.z;
                    n++;
                }
                center.x /= n;
                center.y /= n;
                center.z /= n;
                attackCenterV = center;
                attackCenterDir = center - _transform.position;
                attackCenterDist = attackCenterDir.magnitude;
                attackCenterDir.Normalize();
                attackCenterTrav = 0;
                Vector3 tp = centerObj.transform.position;
                attk_dir = Vector3.right;
                if (mapObjectTarget != null)
                {
                    attk_dir = mapObjectTarget.center - tp;
                }
                else
                {
                    // dm becomes the largest search radius among this unit and its live targets,
                    // and attk_dir points to the nearest live target.
                    float dm = searchBuffer;
                    float d = 0;
                    float minD = float.MaxValue;
                    int minI = -1;
                    Vector3 mind = Vector3.right;
                    bool frtbk = false;
                    for (int i = 0; i < targets.Count; i++)
                    {
                        if (targets[i].isAllDead) continue;
                        mind = targets[i].centerObj.transform.position - tp;
                        d = mind.magnitude;
                        if (targets[i].searchBuffer > dm)
                        {
                            dm = targets[i].searchBuffer;
                        }
                        if (targets[i].centerObj.transform.position.x + DRAG_L_W >= centerObj.transform.position.x)
                            frtbk = true;
                        
                        if (d < minD)
                        {
                            minD = d;
                            minI = i;
                            attk_dir = mind;
                        }
                    }
                    // A defender whose targets are out of reach starts a 0.5 timer that drops by
                    // 0.3 on each 0.3 s recompute. It goes 0.5, 0.2, then -0.1, so about 0.6 s
                    // after starting the unit walks back to origPos.
                    if (!frtbk && d > dm && isDefend)
                    {
                        if (!defendSearchStarted)
                        {
                            defendSearchStarted = true;
                            defendSearchTime = 0.5f;
                        }
                        else
                        {
                            defendSearchTime -= 0.3f;
                            if(defendSearchTime <= 0)
                                GoToPosition(origPos, true);
                        }
                    }
                }

                float attk_len = attk_dir.magnitude;
                attk_dir.Normalize();
                Vector3 out_v = Vector3.right;
                float sangle = Vector3.Angle(out_v, attk_dir);
                Vector3 cross = Vector3.Cross(out_v, attk_dir);
            }
            else
            {
                // Between recomputes the pivot moves toward the troops' centre at mv_speed and
                // stops once it has covered attackCenterDist; a NaN step is skipped.
                float pspd = mv_speed * dt;
                if (attackCenterTrav + pspd < attackCenterDist)
                {
                    Vector3 d = attackCenterDir * pspd;
                    Vector3 np = _transform.position + d;
                    np.y = 0;
                    if (!float.IsNaN(np.x))
                    {
                        _transform.position = np;
                        attackCenterTrav += pspd;
                    }
                    // Only turns when the drift is longer than 5 units, turning 40 degrees per
                    // second toward the target until within 1 degree.
                    if (attackCenterDist > 5)
                    {
                        Vector3 o = GetOutVector();
                        float angle = Vector3.Angle(o, attk_dir);
                        if (angle > 1)
                        {
                            Vector3 cross = Vector3.Cross(o, attk_dir);
                            // A positive cross.y means the target direction is clockwise when seen
                            // from above, which matches an increasing Y angle in Unity.
                            if (cross.y > 0)
                            {
                                CurrentRotate += 40 * dt;
                                centerObj.transform.localEulerAngles = new Vector3(0, CurrentRotate, 0);
                            }
                            else
                            {
                                CurrentRotate -= 40 * dt;
                                centerObj.transform.localEulerAngles = new Vector3(0, CurrentRotate, 0);
                            }
                            flag.SetRingDirection(CurrentRotate);
                        }
                    }
                }
            }
        }
        else if (mv_isRotating)
        {
            // Turns 40 degrees per second until facing within 1 degree of rotatePoint, sending
            // troops to updated slots every 0.3 s. It does not clear mv_isRotating itself;
            // FinishRotate does that.
            Vector3 d = rotatePoint - centerObj.transform.position;
            seg_dist = d.magnitude;
            d.Normalize();
            Vector3 o = GetOutVector();
            float angle = Vector3.Angle(o, d);
            if (angle > 1)
            {
                Vector3 cross = Vector3.Cross(o, d);
                if (cross.y > 0)
                {
                    CurrentRotate += 40 * dt;
                    centerObj.transform.localEulerAngles = new Vector3(0, CurrentRotate, 0);
                }
                else
                {
                    CurrentRotate -= 40 * dt;
                    centerObj.transform.localEulerAngles = new Vector3(0, CurrentRotate, 0);
                }
                flag.SetRingDirection(CurrentRotate);
                moveCallTime -= dt;
                if (moveCallTime < 0)
                {
                    moveCallTime = 0.3f;
                    MoveUnitsToGrid();
                }
            }
        }
        else if (mv_isMoving)
        {
            // Requests a footstep sound at the pivot every 0.5 s while moving.
            footdelay -= dt;
            if(footdelay < 0)
            {
                footdelay = 0.5f;
                SeReq3D(31, centerObj.transform.position);
            }
            // Zeroing this makes the engaged branch recompute immediately once an attack starts.
            attackSetCenter = 0;
            float ps = mv_speed * dt;
            // Shielded units move at 0.3 speed and charging units at 1.5. For example, mv_speed
            // 100 and dt 0.02 give a step of 2, 0.6 shielded or 3 charging.
            if (isShield)
            {
                ps *= 0.3f;
            }
            else if (isCharge)
            {
                ps *= 1.5f;
            }

            // When this step would reach the segment end, the step is clamped to the distance
            // left. For example, 99 covered of 100 with a step of 2 becomes a step of 1, landing
            // exactly on the target. With the one segment GoToPosition sets, the unit then stops.
            if (mv_trav + ps >= seg_dist)
            {
                mv_segN++;
                ps = mv_dist - mv_trav;
                if (mv_segN >= mv_segCount)
                {
                    onStop();
                }
                else
                {
                    Vector3 e = centerObj.transform.position;
                    Vector3 s = mv_goto_pos[mv_segN];
                    e.y = 0;
                    s.y = 0;
                    mv_trav = 0;
                    mv_dir = s - e;
                    seg_dist = mv_dir.magnitude;
                    mv_dir.Normalize();
                }
            }
            Vector3 d = mv_dir * ps;
            Vector3 np = _transform.position + d;
            np.y = 0;
            // The position, and mv_trav with it, update only when no component is NaN.
            if (!float.IsNaN(np.x) && !float.IsNaN(np.y) && !float.IsNaN(np.z))
            {
                _transform.position = np;
                mv_trav += ps;
            }

            Vector3 o = GetOutVector();
            float angle = Vector3.Angle(o, mv_dir);
            if (angle > 1)
            {
                Vector3 cross = Vector3.Cross(o, mv_dir);
                if (cross.y > 0)
                {
                    CurrentRotate += 40 * dt;
                    centerObj.transform.localEulerAngles = new Vector3(0, CurrentRotate, 0);
                }
                else
                {
                    CurrentRotate -= 40 * dt;
                    centerObj.transform.localEulerAngles = new Vector3(0, CurrentRotate, 0);
                }
                flag.SetRingDirection(CurrentRotate);
            }

            // Enemies, scouts and unengaged attackers keep searching while moving, unless a detour
            // set lockToMovement. An attacker heading for a drag-line building checks only whether
            // it is in range.
            if (side == CHAR_SIDE.ENEMY || strategy == UNIT_STRATEGY.SCOUT || (targets.Count == 0 && 
                                                                               mapObjectTarget == null && attackBldDragLine == null))
            {
                if (!lockToMovement)
                    SearchCloseUnit();
            }
            else if (side == CHAR_SIDE.ATTACKER && attackBldDragLine != null)
            {
                AttackBuildingInRange();
            }
            
            // Every 0.3 s it re-slots the troops. On a drag path it also re-aims the path at a
            // moving target and moves the last passed point to the unit, so the drawn line starts
            // where the unit is.
            moveCallTime -= dt;
            if (moveCallTime < 0)
            {
                moveCallTime = 0.3f;
                MoveUnitsToGrid();
                if (dragMovingIX > 0)
                {
                    if (attackAfterDragLine != null)
                    {
                        RetargetEnemy();
                    }
                    if (line3d != null && !dragPathModify && dragMovingIX > 0 && 
                        (dragMovingIX - 1) < goOnPath.Count)
                    {
                        goOnPath[dragMovingIX - 1] = centerObj.transform.position;
                        line3d.SetLine(goOnPath, dragMovingIX - 1);
                    }
                }
            }
        }
        else if(isDefend && status == UNIT_STATUS.IDLE)
        {
            // An idle defender that has turned more than 1 degree turns back toward a point 100
            // units along -x without dropping its attacks.
            if(Mathf.Abs(CurrentRotate) > 1)
            {
                //return to init pos.
                Vector3 ap = centerObj.transform.position + Vector3.left*100;
                RotateToPoint(ap, false);
            }
        }
        // Drag path stepping. After goPathDelay runs out, arriving with only the final point left
        // hands over to the drag target instead. Otherwise the unit heads to the next point at
        // path speed, and past the last point it clears the path and stops.
        if (!mv_isMoving)
        {
            if (isDragMoving)
            {
                if (goPathDelay > 0)
                {
                    goPathDelay -= dt;
                }
                else
                {
                    // dragMovingIX equal to Count - 1 means only the final point, the target's
                    // position when the path was drawn, remains.
                    if(dragMovingIX == goOnPath.Count - 1)
                    {
                        if (!isShield && attackAfterDragLine != null && !attackAfterDragLine.isAllDead)
                        {
                            if (attackType == ATTACK_TYPE.DAMAGE)
                            {
                                // Attacks with a full reset and charging; setTargetUnit also
                                // clears the drag path.
                                setTargetUnit(attackAfterDragLine, true, true, false);
                                DragPathClear();
                            }
                            else
                            {
                                SetSupportUnit(attackAfterDragLine);
                                DragPathClear();
                            }
                        }
                        else if (attackBldDragLine != null && attackType == ATTACK_TYPE.DAMAGE)
                        {
                            setTargetObject(attackBldDragLine);
                            DragPathClear();
                        }
                    }
                    if (isDragMoving && dragMovingIX < goOnPath.Count)
                    {
                        if (line3d != null && !dragPathModify && dragMovingIX > 0)
                        {
                            line3d.SetLine(goOnPath, dragMovingIX - 1);
                        }
                        // Path speed is applied to both the unit and every troop; DragPathClear
                        // restores both.
                        mv_speed = goPathSpeed;
                        GoToPosition(goOnPath[dragMovingIX], false);
                        foreach (UnitChar uc in units)
                        {
                            uc.gchar.moveSpeedMax = goPathSpeed;
                        }
                        dragMovingIX += 1;
                    }
                    else
                    {
                        DragPathClear();
                        onStop();
                    }
                }
            }
        }
    }

    public bool HasDamagedUnits()
    {
        foreach (UnitChar uc in units)
        {
            if (uc.gchar.IsDamaged())
                return true;
        }
        return false;
    }

    /// <summary>
    /// Drops only the building target; unit targets and their flags remain.
    /// </summary>
    void ClearTowerAttack()
    {
        mapObjectTarget = null;
        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gchar.ClearAttack(true);
        }
    }
    /// <summary>
    /// Clears both parallel lists together along with the building target, and tells living troops
    /// to drop their attacks.
    /// </summary>
    void ClearAttacks()
    {
        mapObjectTarget = null;
        targets.Clear();
        targetFlags.Clear();
        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gchar.ClearAttack(false);
        }
    }

    /// <summary>
    /// Ignored unless the unit is alive, deals damage or repairs, can hit GROUND targets, and the
    /// building is a standing non-tree. Otherwise it replaces every other order: the path, unit
    /// targets, movement and the defend timer.
    /// </summary>
    public void setTargetObject(MapBuilding mapo)
    {
        if (isAllDead)
            return;
        if (attackType != ATTACK_TYPE.DAMAGE && attackType != ATTACK_TYPE.REPAIR)
            return;

        if (mapo.type == BUILDING_TYPE.TREE)
            return;

        if(mapo.state >= MAP_STATE.DEAD)
            return;

        if (!isTarget(TARGET_TYPE.GROUND))
            return;

        if (isDragMoving)
        {
            DragPathClear();
        }

        ClearAttacks();
        mv_isMoving = false;
        defendSearchStarted = false;
        defendSearchTime = 0;
        mapObjectTarget = mapo;

        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gchar.SetTargetMapObject(mapo);
            uc.gchar.AttackTarget();
        }
        status = UNIT_STATUS.ATTACKING;
    }
    /// <summary>
    /// Adds targ to the unit's targets and sends living troops at it. It returns early for
    /// non-damage, BOMB or dead units, for a locked target, or for a target type it cannot hit. A
    /// drag-line target forces a full reset, and an existing target only has its charge renewed.
    /// </summary>
    public void setTargetUnit(UnitObject targ, bool resetAll = false, bool charge = true, bool lockTarg = false, bool retalliate = true)
    {
        if(attackType != ATTACK_TYPE.DAMAGE || strategy == UNIT_STRATEGY.BOMB || isAllDead)
            return;

        if(attackAfterDragLine != null)
        {
            resetAll = true;
        }
        if (isDragMoving)
        {
            DragPathClear();
        }
        if (isShield)
        {
            ToggleModAttack(false);
            HomeMain.home.UpdateActionMenu();
        }
        // This check comes after the drag path was cleared and the shield handling ran, so a
        // locked unit still loses its path here.
        if(lockedOnTarget)
            return;

        if (!isTarget(targ.targetType))
        {
            // An enemy that cannot hit its attacker widens its search to 2000 and searches on the
            // next pass, so it can find something it can hit; SearchCloseUnit restores the radius
            // afterward.
            if(side == CHAR_SIDE.ENEMY && retalliate && targets.Count == 0){
                searchDelay = -1;
                searchBuffer = 2000;
            }
            return;
        }

        if (resetAll)
        {
            mapObjectTarget = null;
            ClearAttacks();
        }
        else
        {
            ClearTowerAttack();
            for (int i = 0; i < targets.Count; i++)
            {
                // A target that is already listed is not added again, so without a reset the same
                // UnitId never appears twice.
                if (targets[i].UnitId == targ.UnitId)
                {   
                    if (charge && !isShield)
                    {
                        foreach (UnitChar uc in units)
                        {
                            uc.gchar.think = CHAR_THINK.CHARGE;
                        }
                    }
                    return;
                }
            }
        }
        
        #region charge target with obstacle check
        Vector3 v = (targ.centerObj.transform.position - centerObj.transform.position);
        float tlength = v.magnitude;
        // Beyond 80 units, a multi-tile building ahead on the straight line changes the plan. A
        // unit already engaged keeps its targets, and an enemy building is attacked instead. For a
        // friendly building the unit detours 100 units sideways from the midpoint and locks out
        // searching until it stops.
        if(tlength > 80)
        {
            v.y = 0;
            v.Normalize();
            RaycastHit rayhit;
            if(Physics.Raycast(centerObj.transform.position +  Vector3.up*2 - v*50, v, out rayhit, tlength + 50, BaseMain.MASK_MAPOBJ))
            {
                MapBuilding mapo = rayhit.collider.gameObject.GetComponent<MapBuilding>();
                if (mapo != null && mapo.type != BUILDING_TYPE.TREE && mapo.nGrids > 1)
                {
                    Vector3 n = mapo.center - centerObj.transform.position;
                    float pd = Vector3.Dot(v, n.normalized);
                    if(pd >= 0)
                    {
                        if(targets.Count > 0){
                            return;
                        }
                        if (mapo.side != side)
                        {
                            setTargetObject(mapo);
                            return;
                        }
                        v.Normalize();
                        Vector3 n2 = (targ.centerObj.transform.position + centerObj.transform.position)/2;
                        Vector3 nv = new Vector3();
                        // nv is v turned 90 degrees in the ground plane. The sign picks the side
                        // nearer the z = 500 line for mainly-x travel, or the x = 750 line for
                        // mainly-z travel. For example, v = (1,0,0) at z 600 gives nv = (0,0,1)
                        // and dir -100, so the detour goes toward lower z.
                        nv.x = -v.z;
                        nv.z = v.x;
                        if(Mathf.Abs(v.x) > Mathf.Abs(v.z))
                        {
                            if(centerObj.transform.position.z > 500)
                            {
                                int dir = (nv.z < 0 ? 100 : -100);
                                GoToPosition(n2 + nv*dir, true);
                            }else
                            {
                                int dir = (nv.z > 0 ? 100 : -100);
                                GoToPosition(n2 + nv*dir, true);
                            }
                        }
                        else
                        {
                            if(centerObj.transform.position.x > 750)
                            {
                                int dir = (nv.x > 0 ? -100 : 100);
                                GoToPosition(n2 + nv*dir, true);
                            }else
                            {
                                int dir = (nv.x < 0 ? -100 : 100);
                                GoToPosition(n2 + nv*dir, true);
                            }
                        }
                        lockToMovement = true;
                    }
                }
            }
        }
        #endregion
        // A full reset halts movement directly, without the re-slotting and searching that onStop
        // would do.
        if (resetAll && mv_isMoving)
        {
            mv_isMoving = false;
        }
        // A locked target makes later setTargetUnit calls return early until onStop clears the
        // lock.
        lockedOnTarget = lockTarg;
        targets.Add(targ);
        targetFlags.Add(0);

        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gchar.SetTargetUnits(targ);
            if (charge && !isShield)
            {
                uc.gchar.think = CHAR_THINK.CHARGE;
            }
            uc.gchar.AttackTarget();
        }
        status = UNIT_STATUS.ATTACKING;
    }

    /// <summary>
    /// Slots follow the pivot's rotation. Move orders are issued only when the unit has no unit
    /// targets, and shielded troops keep their current think and stop settings.
    /// </summary>
    public void MoveUnitsToGrid()
    {
        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gridPos = centerObj.transform.TransformPoint(uc.localPos);
            if (targets.Count == 0)
            {
                uc.gchar.SetGoTarget(uc.gridPos);
                if (!isShield)
                {
                    uc.gchar.think = CHAR_THINK.SPAWN;
                    uc.gchar.stopAction = CHAR_MODE.IDLE;
                    uc.gchar.stopLookAt = uc.gridPos + GetOutVector()*500;                    
                }
            }
        }
    }

    /// <summary>
    /// Sends idle troops 35 to 55 units from their slots in a random flat direction. If both random
    /// components are 0, the direction normalises to zero and the troop goes to its slot.
    /// </summary>
    public void Scatter()
    {
        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gridPos = centerObj.transform.TransformPoint(uc.localPos);
            if (targets.Count == 0)
            {
                float r = UnityEngine.Random.Range(35, 55);
                Vector3 d = new Vector3(UnityEngine.Random.Range(-100, 100),
                    0, UnityEngine.Random.Range(-100, 100));
                d.Normalize();
                uc.gchar.SetGoTarget(uc.gridPos + d*r);
                if (!isShield)
                {
                    uc.gchar.think = CHAR_THINK.SPAWN;
                    uc.gchar.stopAction = CHAR_MODE.IDLE;
                }
            }
        }
    }

    public void Victory()
    {
        if(status == UNIT_STATUS.HIDING || enRouteTime > 0 || isAllDead)
            return;
        
        foreach (UnitChar uc in units)
        {
            if (uc.gchar.state == CHAR_STATE.DEAD) continue;
            uc.gchar.Victory();
        }
    }

    /// <summary>
    /// Attackers face centerObj's +right and enemies its -right. The result drives troop facing,
    /// flank angles, defend rotation and skill drop positions.
    /// </summary>
    public Vector3 GetOutVector()
    {
        if (side == CHAR_SIDE.ATTACKER)
            return centerObj.transform.right;
        else
            return -centerObj.transform.right;
    }

    /// <summary>
    /// Ends any move. A dead unit is only marked DEAD. Otherwise troops re-slot unless shielded,
    /// locks clear, a pending drag cancel clears the path, and a search object is marked searched.
    /// Attackers then look for a target unless they are on a drag path or waiting, and overlap is
    /// resolved.
    /// </summary>
    virtual protected void onStop()
    {
        if (isAllDead)
            status = UNIT_STATUS.DEAD;
        if(status == UNIT_STATUS.DEAD)
            return;

        mv_isMoving = false;
        if (!isShield)
        {
            MoveUnitsToGrid();
        }
        status = UNIT_STATUS.IDLE;
        lockedOnTarget = false;
        lockToMovement = false;
        if (dragLineCancel == true)
        {
            if (isDragMoving)
            {
                DragPathClear();
            }
            dragLineCancel = false;
        }
        if (searchObject != null)
        {
            searchObject.searched = true;
            searchObject = null;
        }
        if (side == CHAR_SIDE.ATTACKER && !isDragMoving && goPathDelay == 0)
        {
            if (GameCurrentData.autoBattle)
            {
                AttackClosestTarget();
            }
            else
            {
                SearchCloseUnit();
            }
        }
        if (!isDragMoving)
        {
            CheckOverlapUnit();
        }
    }
    /// <summary>
    /// Looks through the units returned for the opposite side argument. Any idle, unengaged,
    /// stationary unit within 75 units is pushed away from this one, and this unit then ignores
    /// MoveAway requests for 3 s.
    /// </summary>
    public void CheckOverlapUnit()
    {
        List<UnitObject> targunits = UnitManager.instance.GetTargetUnits(side == CHAR_SIDE.ATTACKER ? CHAR_SIDE.ENEMY : CHAR_SIDE.ATTACKER);
        foreach (UnitObject ung in targunits)
        {
            if (ung.status == UNIT_STATUS.IDLE && ung.targets.Count == 0 && ung.mapObjectTarget == null && !ung.isAllDead && !ung.mv_isMoving && ung.UnitId != UnitId)
            {
                float d = Vector3.Distance(centerObj.transform.position, ung.centerObj.transform.position);
                if (d < 75)
                {
                    ung.MoveAway(centerObj.transform.position);
                    moveAwayDelay = 3f;
                }
            }
        }
    }
    /// <summary>
    /// Moves 80 units directly away from fromPos. If that would land within 50 units of the grid
    /// edge, it moves 80 toward fromPos instead, using that point as is. For example, at x 100
    /// pushed from x 60 with gridW 200, 180 exceeds 150, so it goes to x 20.
    /// </summary>
    public void MoveAway(Vector3 fromPos)
    {
        if (moveAwayDelay > 0) return;
        float dist = 80;
        Vector3 goPos = centerObj.transform.position;
        Vector3 v = goPos - fromPos;
        v.Normalize();
        goPos = centerObj.transform.position + v * dist;
        if (goPos.x > GridManager.instance.gridW - 50 || goPos.x < 50 ||
            goPos.z > GridManager.instance.gridH - 50 || goPos.z < 50)
        {
            goPos = centerObj.transform.position + v * -dist;
        }
        GoToPosition(goPos);
    }
    /// <summary>
    /// The drop point lies along the unit's facing at SkillRange, capped at 200 units.
    /// </summary>
    public Vector3 GetSkillDropPos()
    {
        float range = SkillRange;
        if(range > 200)
            range = 200;
        return centerObj.transform.position + GetOutVector() * range;
    }
    /// <summary>
    /// While chasing a drag target, path points beyond the current index are removed from the end
    /// while the target lies behind them; a negative dot product means the target is behind a point
    /// relative to the leg leading into it. The target position is appended if anything was
    /// removed, otherwise it replaces the last point. Skipped while the path is being redrawn.
    /// </summary>
    public void RetargetEnemy()
    {
        if (dragPathModify)
            return;
        if (attackAfterDragLine != null && line3d != null && goOnPath != null && goOnPath.Count > 0)
        {
            Vector3 tgPos = attackAfterDragLine.centerObj.transform.position;
            bool pop = false;
            for (int i = goOnPath.Count - 1; i > dragMovingIX; i--)
            {
                Vector3 v1 = goOnPath[i] - goOnPath[i - 1];
                v1.Normalize();
                Vector3 v2 = tgPos - goOnPath[i];
                v2.Normalize();
                if (Vector3.Dot(v1, v2) < 0f)
                {
                    goOnPath.RemoveAt(i);
                    pop = true;
                }
                else
                {
                    break;
                }
            }
            if (pop)
            {
                goOnPath.Add(tgPos);
            }
            else
            {
                goOnPath[goOnPath.Count - 1] = tgPos;
            }
        }
    }

    /// <summary>
    /// After a fight, continues the drag path from the remaining point nearest the unit, which may
    /// skip points already passed during the fight, at path speed.
    /// </summary>
    public void ResumePathClosest()
    {
        if(isDragMoving && dragMovingIX < goOnPath.Count)
        {
            float d;
            float m = float.MaxValue;
            int best = -1;
            for (int i = dragMovingIX; i < goOnPath.Count; i++)
            {
                d = Vector3.Distance(goOnPath[i], centerObj.transform.position);
                if (d < m)
                {
                    best = i;
                    m = d;
                }
            }
            if(best >= dragMovingIX)
            {
                dragMovingIX = best;
                mv_speed = goPathSpeed;
                GoToPosition(goOnPath[dragMovingIX], false);
                foreach (UnitChar uc in units)
                {
                    uc.gchar.moveSpeedMax = goPathSpeed;
                }
            }
        }
    }

    /// <summary>
    /// Flips the shield and its card display. Only FRONTBLOCK units change stance: raising the
    /// shield stops the unit (onStop runs while isShield is already true, so troops are not
    /// re-slotted), and lowering it removes their tactics.
    /// </summary>
    public void ToggleShield()
    {
        isShield = !isShield;
        uiCard.SetShield(isShield);
        if (strategy == UNIT_STRATEGY.FRONTBLOCK)
        {
            if (isShield)
            {
                onStop();
                foreach (UnitChar uc in units)
                {
                    if (uc.gchar.state == CHAR_STATE.DEAD) continue;
                    uc.gchar.ShieldStance();
                }
            }
            else
            {
                foreach (UnitChar uc in units)
                {
                    if (uc.gchar.state == CHAR_STATE.DEAD) continue;
                    uc.gchar.RemoveTactics();
                }
            }
        }
    }

    /// <summary>
    /// Hidden enemy units keep their ring unscaled except in edit mode.
    /// </summary>
    public void OnScaleChanged(float cam_ht, bool donow = false)
    {
        if(isAllDead || enRouteTime > 0 || 
	        (status == UNIT_STATUS.HIDING && side == CHAR_SIDE.ENEMY && !GameCurrentData.IsEditMode))
        {
            return;
        }
        if (flag != null)
        {
            flag.ScaleRing(cam_ht, donow);
        }
    }
    /// <summary>
    /// Placement icons of hidden units on either side are not rescaled except in edit mode.
    /// </summary>
    public void OnScaleChangedSet(float cam_ht)
    {
	    if(isAllDead || enRouteTime > 0 || (status == UNIT_STATUS.HIDING && !GameCurrentData.IsEditMode))
        {
            return;
        }
        if (unitDrag3d != null)
        {
            unitDrag3d.ScaleIcon(cam_ht);
        }
    }

    /// <summary>
    /// Begins drawing a path. The line colour depends on the stage background area value, drawing
    /// state resets, and dragPrev starts at the unit's pivot. The old path stays until the first
    /// DragPathSet replaces it.
    /// </summary>
    public void DragPathStart(Vector3 pos)
    {
        if (isAllDead || status == UNIT_STATUS.DEAD)
        {
            return;
        }
        if (line3d != null)
        {
			if(GameCurrentData.stage_bg_area == 4)
			{
				line3dColor.r = 0.2f;
				line3dColor.g = 0.4f;
				line3dColor.b = 1.0f;
			}else
			{
				line3dColor.r = 1.0f;
				line3dColor.g = 1.0f;
				line3dColor.b = 1.0f;
			}
			line3d.SetColor(line3dColor);
		}
        dragPathModify = true;
        isDragPath = false;
        dragIX = 0;
        dragSavDir = Vector3.zero;
        dragLast = pos;
        dragPrev = centerObj.transform.position;
        moveAwayDelay = 0;
    }

    /// <summary>
    /// The first call after DragPathStart clears the old path and seeds it with the start point. A
    /// cursor more than 50 units from the last kept point adds a point and simplifies the line. A
    /// shorter move, once more than two points are kept, draws a preview point and removes it again
    /// from the list.
    /// </summary>
    public void DragPathSet(Vector3 pos)
    {
        if (isAllDead || status == UNIT_STATUS.DEAD)
        {
            DragPathClear();
            return;
        }
        if (!isDragPath)
        {
            DragPathClear();
            goOnPath.Add(dragPrev);
            isDragPath = true;
            if (line3d != null)
            {
                line3d.gameObject.SetActive(true);
            }
        }
        // The check is <= 150, so growth stops once the list holds 151 points.
        if (goOnPath.Count <= DRAG_PT_LIMIT)
        {

            float ext_angle = 0;
            Vector3 d = pos - dragLast;
            float dist = d.magnitude;

            if (dist > DRAG_SET_THRESHHOLD * 3)
            {
                dragLast = pos;
            }

            if (dragSavDir != Vector3.zero)
            {
                ext_angle = Vector3.Angle(dragSavDir, d);
                dragSavDir = d;
            }

            d = pos - dragPrev;
            dist = d.magnitude;
            d.Normalize();

            Vector3 pnt = pos;
            if (dist > DRAG_THRESHOLD)
            {
                dragIX++;
                dragPrev = pnt;
                dragLast = pnt;
                goOnPath.Add(pnt);

                CleanLine();

                if (line3d != null)
                {
                    line3d.SetLine(goOnPath, 0);
                }
            }
            else if (dragIX > 2 && ext_angle < 120)
            {
                goOnPath.Add(pnt);
                if (line3d != null)
                {
                    line3d.SetLine(goOnPath, 0);
                }
                // dragIX equals goOnPath.Count after CleanLine, so this removes the preview point
                // that was just added; the drawn line still shows it until the next SetLine.
                goOnPath.RemoveAt(dragIX);
            }
        }
    }

    /// <summary>
    /// Walking back from the end, it removes the middle of any three consecutive points whose turn
    /// is under 2 degrees (nearly straight) or over 120 degrees (a sharp reversal). Indices 0 and 1
    /// are never removed. For example, points at x 0, 60, 120 and (180, z 1) turn under 1 degree at
    /// 120, so that point goes.
    /// </summary>
    void CleanLine()
    {
        for (int i = goOnPath.Count - 1; i > 2; i--)
        {
            Vector3 v1 = goOnPath[i] - goOnPath[i - 1];
            Vector3 v2 = goOnPath[i - 1] - goOnPath[i - 2];
            v1.Normalize();
            v2.Normalize();
            float a = Vector3.Angle(v1, v2);
            if (a < 2 || a > 120)
            {
                goOnPath.RemoveAt(i - 1);
                if (goOnPath.Count < 3)
                    break;
            }
        }

        // dragIX tracks the kept point count, which DragPathEnd tests to decide whether a path
        // exists.
        dragIX = goOnPath.Count;
    }

    /// <summary>
    /// Finishes the drawing. A zero pos falls back to the last point or the start, and a target
    /// overrides it with that target's centre. A final point is added when it is more than 50 units
    /// from the last kept one. If any point was kept, the unit stops, stores the targets, clears
    /// support and attacks, delays its search 2 s and starts walking from index 1.
    /// </summary>
    public void DragPathEnd(Vector3 pos, UnitObject enTarg, MapBuilding bldTarg)
    {
        if (isAllDead || status == UNIT_STATUS.DEAD)
        {
            DragPathClear();
            return;
        }
        isDragPath = false;
        if (goOnPath.Count <= DRAG_PT_LIMIT)
        {
            if (pos == Vector3.zero)
            {
                if(goOnPath != null && goOnPath.Count > 0)
                {
                    pos = goOnPath[goOnPath.Count - 1];
                }
                else
                {
                    pos = dragPrev;
                }
            }
            
            if (enTarg != null)
            {
                pos = enTarg.centerObj.transform.position;
            }
            if (bldTarg != null)
            {
                pos = bldTarg.center;
            }

            Vector3 d = (pos - dragPrev);
            float dist = d.magnitude;
            d.Normalize();
            
            if (goOnPath.Count <= DRAG_PT_LIMIT && dist > DRAG_THRESHOLD)
            {
                Vector3 pnt = pos;

                goOnPath.Add(pnt);

                if (line3d != null)
                {
                    line3d.SetLine(goOnPath, 0);
                }
                dragIX++;
                dragPrev = pos;
            }
        }
        if (dragIX > 0)
        {
            if(mv_isMoving)
            {
                onStop();
            }
            attackAfterDragLine = enTarg;
            attackBldDragLine = bldTarg;
            // A path ending on a unit or building is drawn red.
            if(attackAfterDragLine != null || attackBldDragLine != null)
            {
                if (line3d != null)
                {
                    line3dColor.r = 0.7f;
                    line3dColor.g = 0.0f;
                    line3dColor.b = 0.0f;
                    line3d.SetColor(line3dColor);
                }
            }
            isDragMoving = true;
            dragLineCancel = false;
            // Index 0 is the start position, so walking begins at the first drawn point.
            dragMovingIX = 1;
            supportUnit = null;
            isAssisting = false;
            ClearAttacks();
            searchDelay = 2;

            if(doOnDragpathSet != null)
                doOnDragpathSet();
        }
        else
        {
           DragPathClear();
        }
        dragPathModify = false;
    }

    /// <summary>
    /// Feeds a computed path through the same drawing pipeline. The interior points go through
    /// DragPathSet and the last through DragPathEnd with no target, so thresholds and
    /// simplification still apply. path[0] only seeds dragLast, and the walk starts from the unit's
    /// pivot. Paths with fewer than 2 points leave the unit with no path.
    /// </summary>
    public void SetAIPath(List<Vector3> path)
    {
        DragPathClear();
        if(path == null || path.Count < 2)
           return;
        isDragPath = false;
        dragIX = 0;
        dragSavDir = Vector3.zero;
        dragLast = path[0];
        dragPrev = centerObj.transform.position;

        for(int i=1;i<path.Count-1;i++)
        {
            DragPathSet(path[i]);
        }
        DragPathEnd(path[path.Count-1], null, null);
    }

    /// <summary>
    /// Writes each point as integer x:y:z, truncated toward zero, joined by commas; for example
    /// (12.7, 0, -3.2) becomes 12:0:-3.
    /// </summary>
    public string DragPathToString()
    {
        string pathent = string.Empty;
        for(int i=0;i<goOnPath.Count;i++)
        {
            if(i > 0) pathent += ",";
            pathent += (int)goOnPath[i].x + ":" + (int)goOnPath[i].y + ":" + (int)goOnPath[i].z;
        }
        return pathent;
    }

    /// <summary>
    /// Restores unit speed, and each troop's speed from its card's speed table at its Level. It
    /// empties the path, hides the line and drops the drag-line unit target, while
    /// attackBldDragLine is left as it is.
    /// </summary>
    public void DragPathClear()
    {
        goPathDelay = 0;
        mv_speed = originalSpeed;
        foreach (UnitChar uc in units)
        {
            uc.gchar.moveSpeedMax = uc.gchar.card.speed[uc.gchar.Level];
        }

        goOnPath.Clear();
        dragIX = 0;
        isDragMoving = false;
        if (line3d != null)
        {
            line3d.gameObject.SetActive(false);
        }
        attackAfterDragLine = null;
    }

    public void UpdateDisplay()
    {
        flag.UpdateDisplay();
    }

    public void ToggleModAttack(bool clearAtk = true)
    {
	}
}
