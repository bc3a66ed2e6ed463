/*
 * Lets the player drag a unit card from the card holder onto the left half of the battle grid.
 * Init builds a hidden drop area and links it to the card: a UnitObject with one griddrop cell per
 * footprint square, plus a 3D icon that carries a UnitDragDrop3D. Touch down resets the drop area
 * to the origin, touch move snaps it to valid grid cells, and touch up either deploys troops there
 * or puts the card back. Init must run before any touch handler, because all of them use dropArea,
 * dropAreaMObj and drag3d.
 */
using UnityEngine;
using System;

public class UnitDragDrop : xUITouchable
{
    private Vector2 touchStart;
    private float dragDist;
    private Vector3 dropPoint;
    private float touchTime;
    private bool dragStarted;
    private Color tpcol;
    private Color origCol;
    private float dragTimeStart;
    public GameObject dropArea;
    public CardHolderCard uiCard;
    public UnitObject dropAreaMObj;
    public UnitDragDrop3D drag3d;
    public GameObject griddropicon;
    /// <summary>
    /// Set once the card's units count reaches zero; every touch handler then returns at once.
    /// </summary>
    public bool isDone;

    /// <summary>
    /// True while the drop area is shown on the grid and the card is hidden; cleared whenever a
    /// drop is abandoned.
    /// </summary>
    public bool isOnMap;

    // Use this for initialization
    protected override void Awake()
    {
        base.Awake();
        // Kept so OnTouchUp can restore the sprite after OnTouchMove has swapped it for the fully
        // transparent tpcol.
        origCol = sprite.color;
        tpcol = new Color(1f, 1f, 1f, 0f);
        isDone = false;
        isOnMap = false;
    }

    public void Init()
    {
        dropArea = new GameObject("DropArea");
        dropAreaMObj = dropArea.AddComponent<UnitObject>();
        dropAreaMObj.Init();
        UnitManager.instance.AddUnitObject(dropAreaMObj, CHAR_SIDE.ATTACKER);

        // The footprint comes from the card data arrays indexed by level - 1, so level 1 reads
        // element 0.
        int yc = uiCard.card.data.gridy[uiCard.level - 1];
        int xc = uiCard.card.data.gridx[uiCard.level - 1];
        // Integer division centres the 50-unit cells: with xc 3, startx is -50 and cell centres
        // fall at -25, 25 and 75; with xc 2 they fall at -25 and 25.
        float starty = -(yc / 2 * 50);
        float startx = -(xc / 2 * 50);
        for (int x = 0; x < xc; x++)
        {
            for (int y = 0; y < yc; y++)
            {
                GameObject g1 = Instantiate(Resources.Load("prefabs/util/griddrop")) as GameObject;
                g1.transform.parent = dropArea.transform;
                g1.transform.position = new Vector3(25f + startx + x * 50, 0, 25f + starty + y * 50);
                dropAreaMObj.grids.Add(g1);
            }
        }
        dropAreaMObj.side = CHAR_SIDE.ATTACKER;
        dropAreaMObj.GridSet();
        dropAreaMObj.uiCard = uiCard;

        griddropicon = Instantiate(Resources.Load("prefabs/util/griddropicon")) as GameObject;
        griddropicon.transform.parent = dropArea.transform;
        // An icon x of 0 or 25 matches that centre for even or odd widths, and its height grows by
        // 2 per UnitId.
        griddropicon.transform.localPosition = new Vector3(xc % 2 == 0 ? 0 : 25, 200 + dropAreaMObj.UnitId * 2, 100);
        griddropicon.transform.localEulerAngles = new Vector3(90, 180, 0);
        // Copies the shared material so the texture and color set below apply to this icon only.
        Material m = new Material(griddropicon.GetComponent<Renderer>().sharedMaterial);
        // The card id is zero-padded to seven digits, so id 42 loads ico_0000042.
        m.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_" + uiCard.card.id.ToString("D7"), 1, false);
        griddropicon.GetComponent<Renderer>().material = m;

        drag3d = griddropicon.GetComponent<UnitDragDrop3D>();
        drag3d.dropArea = dropArea;
        drag3d.dropAreaMObj = dropAreaMObj;


        // The icon starts with drag3d.iconcol, whose alpha defaults to 0.
        m.color = drag3d.iconcol;
        drag3d.iconmat = m;

        drag3d.uiCard = uiCard;
        drag3d.hide.SetActive(false);

        dropAreaMObj.unitDrag3d = drag3d;

        uiCard.unitObject = dropAreaMObj;

        // Stays inactive until OnTouchMove finds the first valid cell.
        dropArea.SetActive(false);
        isDone = false;
    }

    public override void OnTouchDown(int index, Vector2 p)
    {
        base.OnTouchDown(index, p);
        if (isDone) return;

        this.touchStart = p;
        this.touchTime = Time.time;
        this.dragStarted = false;
        BaseMain.binst.isDragOn = true;
        dragTimeStart = Time.time;
        // The origin marks an unplaced drop area; OnTouchUp treats a drop area still at
        // Vector3.zero as never dragged onto the grid.
        dropArea.transform.position = Vector3.zero;
    }

    public override void OnTouchUp(int index, Vector2 p, TapType ty)
    {
        base.OnTouchUp(index, p, ty);
        if (isDone) return;

        BaseMain.binst.isDragOn = false;
        this.dragStarted = false;
        sprite.color = origCol;
        float dur = Time.time - dragTimeStart;
        // A drop needs a touch longer than 0.1 s and a position moved off the origin; quick taps
        // fall through to the else branch and restore the card.
        if (dur > 0.1f && dropArea.transform.position != Vector3.zero)
        {

            // Checked again on release, not only during the drag.
            bool isSet = GridManager.instance.CheckCanDrop(dropAreaMObj);

            if (isSet)
            {

                CardHolder.DeployTroopsInGrid(dropAreaMObj, uiCard.id, uiCard.level, uiCard.card.data, CHAR_SIDE.ATTACKER, uiCard, HomeMain.home.stage_root.transform);
                // Each successful drop uses one unit; at zero the card stops accepting drags.
                uiCard.units--;
                if (uiCard.units == 0)
                {
                    isDone = true;
                }

                if (dropAreaMObj.status == UNIT_STATUS.HIDING)
                {
                    drag3d.hide.SetActive(true);
                }
                else {
                    drag3d.hide.SetActive(false);
                }

                dropAreaMObj.SaveDropPosition(dropArea.transform.position);
            }
            else {
                HomeMain.home.SetScreenMessage("ここが空いていません。", 2f);
                dropArea.SetActive(false);
                isOnMap = false;
                uiCard.ShowCard(true);
            }
        }
        else {
            dropArea.SetActive(false);
            isOnMap = false;
            uiCard.ShowCard(true);
        }
    }

    public override void OnTouchMove(int index, Vector2 p)
    {
        base.OnTouchMove(index, p);
        if (isDone) return;

        dragDist = Vector2.Distance(p, touchStart);
        // Dragging begins only after the finger moves more than 10 screen units, and the card
        // sprite then turns transparent.
        if (!dragStarted && dragDist > 10f)
        {
            dragStarted = true;
            sprite.color = tpcol;
        }

        if (dragStarted)
        {
            Ray r = Camera.main.ScreenPointToRay(p);
            RaycastHit rh;
            if (Physics.Raycast(r, out rh, float.PositiveInfinity, BaseMain.MASK_GRID))
            {
                if (rh.collider.gameObject.tag.Equals("Grid"))
                {
                    // Only cells whose parent lies left of the grid's horizontal midpoint are
                    // accepted.
                    if (rh.collider.gameObject.transform.parent.position.x < GridManager.instance.gridW / 2f)
                    {
                        Vector3 dropOld = dropArea.transform.position;
                        dropPoint = rh.collider.gameObject.transform.parent.position;
                        // The drop area snaps to the cell parent's position, flattened to y 0.
                        dropPoint.y = 0;
                        dropArea.transform.position = dropPoint;

                        bool isSet = GridManager.instance.CheckCanDrop(dropAreaMObj);

                        // A blocked cell puts the drop area back, so it stays on the last valid
                        // cell.
                        if (!isSet)
                        {
                            dropPoint = dropOld;
                            dropArea.transform.position = dropOld;
                        }
                        else {

                            // The first valid cell hides the card and shows the drop area; later
                            // moves only reposition it.
                            if (!isOnMap)
                            {
                                isOnMap = true;
                                uiCard.ShowCard(false);
                                dropArea.SetActive(true);
                            }
                        }
                    }
                }
            }
        }
    }

}
