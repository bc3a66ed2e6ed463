/*
 * Lets the player re-drag an already placed unit by its 3D icon, snapping the drop area to grid
 * cells and moving the unit's troops with it. OnTouchDown records where the drop area started and
 * highlights its cells. OnTouchMove snaps to allowed cells and calls MoveTroopsToPosition on each
 * accepted hit. OnTouchUp either reverts to the start or fires doOnUnitMoved, then syncs the
 * troops and clears the highlight. Which half of the grid is allowed depends on the unit's side
 * and GameCurrentData.SceneID, while ScaleIcon sizes the icon from camera height and
 * SetAnimateMoveIn with Update slides and fades the icon in.
 */
using UnityEngine;
using System;

public class UnitDragDrop3D : UI3DTouchable
{
    public GameObject dropArea;
    public GameObject hide;
    public CardHolderCard uiCard;
    public UnitObject dropAreaMObj;
    private Vector3 dropPoint;
    /// <summary>
    /// Drop area position at touch down, restored when the release spot cannot be used.
    /// </summary>
    public Vector3 setPos;
    /// <summary>
    /// Position the troops were last moved to; MoveTroopsToPosition offsets them from here.
    /// </summary>
    public Vector3 lastTroopPostion;
    private bool touchDown;
    public Material iconmat;

    public bool enabled = true;

    public System.Action doOnUnitMoved;

    /// <summary>
    /// Alpha 0 by default, so the icon is invisible until SetAnimateMoveIn and Update fade it in.
    /// </summary>
    public Color iconcol = new Color(1f, 1f, 1f, 0f);
    bool isAnim;
    Vector3 AnimateFrom, AnimateTo;
    float animDelay;
    float animateTime;
    float animDuration = 1f;

    public override void OnTouchDown(int index, Vector2 p)
    {
        base.OnTouchDown(index, p);

        // A disabled icon or a missing drop area leaves touchDown false, so the matching move and
        // up events are ignored.
        if (!enabled) return;

        if (dropArea != null)
        {
            this.touchStart = p;

            this.touchTime = Time.time;

            touchDown = true;

            this.dragStarted = false;
            setPos = dropArea.transform.position;
            lastTroopPostion = dropArea.transform.position;
            BaseMain.binst.isDragOn = true;
            dragTimeStart = Time.time;

            GridManager.instance.ToggleCells(dropAreaMObj.grids, true);

        }
    }

    public override void OnTouchUp(int index, Vector2 p)
    {
        base.OnTouchUp(index, p);

        if (!touchDown) return;

        touchDown = false;

        BaseMain.binst.isDragOn = false;
        this.dragStarted = false;
        float dur = Time.time - dragTimeStart;
        // Touches of 0.1 s or less skip the validity check and keep the current position.
        if (dur > 0.1f)
        {
            if (dropArea.transform.position != Vector3.zero)
            {

                bool isSet = GridManager.instance.CheckCanDrop(dropAreaMObj);
                if (!isSet)
                {
                    dropArea.transform.position = setPos;
                }
                else
                {
                    if (doOnUnitMoved != null)
                    {
                        doOnUnitMoved();
                    }
                }
            }
        }

        // Runs on every release, including after a revert, so the troops are shifted back to match
        // setPos.
        MoveTroopsToPosition();

        GridManager.instance.ToggleCells(dropAreaMObj.grids, false);
    }

    public void MoveTroopsToPosition()
    {

        // Troops move by the drop area's change rather than to absolute spots: going from
        // (100,0,50) to (150,0,50) adds 50 to each troop's x, and updating lastTroopPostion
        // afterwards keeps repeated calls during one drag from applying a shift twice.
        Vector3 shift = dropArea.transform.position - lastTroopPostion;
        foreach (var item in dropAreaMObj.units)
        {
            item.gchar.transform.position = item.gchar.transform.position + shift;
        }
        lastTroopPostion = dropArea.transform.position;
        dropAreaMObj.DragPathClear();

        // Hiding status is recomputed for the new spot and shown through the hide object.
        dropAreaMObj.CheckHiding();
        dropAreaMObj.origPos = dropArea.transform.position;
        if (dropAreaMObj.status == UNIT_STATUS.HIDING)
        {
            hide.SetActive(true);
        }
        else {
            hide.SetActive(false);
        }
        // The position is saved only for attackers in scene 1.
        if (GameCurrentData.SceneID == 1 && dropAreaMObj.side == CHAR_SIDE.ATTACKER)  // stage selection
        {
            dropAreaMObj.SaveDropPosition(dropArea.transform.position);
        }
    }

    public override void OnTouchMove(int index, Vector2 p)
    {
        base.OnTouchMove(index, p);

        if (!touchDown) return;

        dragDist = Vector2.Distance(p, touchStart);
        // Past 10 screen units of movement the drag begins and the drop area is activated.
        if (!dragStarted && dragDist > 10f)
        {
            dragStarted = true;
            dropArea.SetActive(true);
        }

        if (dragStarted)
        {
            Ray r = Camera.main.ScreenPointToRay(p);
            RaycastHit rh;
            if (Physics.Raycast(r, out rh, float.PositiveInfinity, BaseMain.MASK_GRID))
            {
                if (rh.collider.gameObject.tag.Equals("Grid"))
                {
                    if (dropAreaMObj.side == CHAR_SIDE.ENEMY)
                    {
                        // Enemy units may use any cell outside scene 2; in scene 2 only cells
                        // right of the grid midpoint.
                        if (GameCurrentData.SceneID != 2 || rh.collider.gameObject.transform.parent.position.x > GridManager.instance.gridW / 2f) // defense
                        {
                            Vector3 dropOld = dropArea.transform.position;
                            dropPoint = rh.collider.gameObject.transform.parent.position;
                            dropPoint.y = 0;
                            dropArea.transform.position = dropPoint;

                            bool isSet = GridManager.instance.CheckCanDrop(dropAreaMObj);

                            // In scene 2 a valid spot is also rejected if any of this unit's cells
                            // lies within 1 unit of a cell of another defense party unit; null
                            // slots and the unit's own entry are skipped.
                            if (isSet && GameCurrentData.SceneID == 2)
                            {
                                for (int g = 0; g < dropAreaMObj.grids.Count; g++)
                                {
                                    for (int g2 = 0; g2 < DefenseMain.inst.defense_party.units.Length; g2++)
                                    {
                                        if (DefenseMain.inst.defense_party.units[g2] == null) continue;
                                        for (int g3 = 0; g3 < DefenseMain.inst.defense_party.units[g2].grids.Count; g3++)
                                        {
                                            // skip the unit itself
                                            if (DefenseMain.inst.defense_party.units[g2].UnitId == dropAreaMObj.UnitId) continue;
                                            float dis = Vector3.Distance(dropAreaMObj.grids[g].transform.position, DefenseMain.inst.defense_party.units[g2].grids[g3].transform.position);
                                            if (dis < 1f)
                                            {
                                                isSet = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }


                                // A rejected spot puts the drop area back; because
                                // lastTroopPostion was updated on the previous accepted hit, the
                                // following MoveTroopsToPosition then applies a zero shift.
                                if (!isSet)
                                {
                                    dropPoint = dropOld;
                                    dropArea.transform.position = dropOld;
                                }
                            MoveTroopsToPosition();
                        }
                    }
                    else
                    {
                        // Other sides may use left-half cells in scene 1 and right-half cells in
                        // scene 2; in any other scene they cannot be moved.
                        if (GameCurrentData.SceneID == 1 && rh.collider.gameObject.transform.parent.position.x < GridManager.instance.gridW / 2f || GameCurrentData.SceneID == 2 && rh.collider.gameObject.transform.parent.position.x > GridManager.instance.gridW / 2f)
                        {
                            Vector3 dropOld = dropArea.transform.position;
                            dropPoint = rh.collider.gameObject.transform.parent.position;
                            dropPoint.y = 0;
                            dropArea.transform.position = dropPoint;

                            bool isSet = GridManager.instance.CheckCanDrop(dropAreaMObj);

                            if (!isSet)
                            {
                                dropPoint = dropOld;
                                dropArea.transform.position = dropOld;
                            }

                            MoveTroopsToPosition();
                        }
                    }

                }
            }
        }

    }

    public void ScaleIcon(float cam_ht)
    {

        // Defaults map camera heights 2000 to 6500 onto sizes 70 to 180; scene 2 uses heights 1000
        // to 6700 and sizes 50 to 220.
        float lowest = 2000f;
        float zrng = 4500f;
        float smin = 70f;
        float smax = 180f;
        if (GameCurrentData.SceneID == 2)
        {
            lowest = 1000f;
            zrng = 5700f;
            smin = 50f;
            smax = 220f;
        }

        // For example cam_ht 4250 gives (4250 - 2000) / 4500 = 0.5; heights outside the range
        // clamp to 0 or 1.
        float val = Mathf.Clamp((cam_ht - lowest) / zrng, 0f, 1f);
        float scl = TweenFunc.linear(smin, smax, val);
        this.transform.localScale = new Vector3(scl, scl, 1);
    }

    public void SetAnimateMoveIn(float t, float delay, CHAR_SIDE side)
    {
        isAnim = true;
        animDuration = t;
        animateTime = 0;
        animDelay = delay;
        // The current local position becomes the target, and the icon starts 50 units to the left
        // for attackers or to the right otherwise.
        AnimateTo = transform.localPosition;
        AnimateFrom = AnimateTo + (side == CHAR_SIDE.ATTACKER ? Vector3.left * 50 : Vector3.right * 50);
        transform.localPosition = AnimateFrom;
        iconmat.color = iconcol;
    }

    void Update()
    {
        if (isAnim)
        {
            // The delay counts down first; the slide starts on the frame after it reaches zero or
            // below.
            if (animDelay > 0f)
            {
                animDelay -= Time.deltaTime;
                return;
            }
            else
            {
                // Progress is elapsed time over animDuration, clamped to 0..1; the same eased
                // value drives both the slide and the icon's alpha, and the animation stops on the
                // frame progress reaches 1.
                float val = Mathf.Clamp01(animateTime / animDuration);
                transform.localPosition = Vector3.Lerp(AnimateFrom, AnimateTo, TweenFunc.easeOutCirc(0, 1, val));
                iconcol.a = TweenFunc.easeOutCirc(0, 1, val);
                iconmat.color = iconcol;
                animateTime += Time.deltaTime;
                if (val >= 1f)
                {
                    isAnim = false;
                }
            }

        }
    }
}
