/*
 * Runs the defense-setup scene, where the player places towers and defenders and draws defender
 * routes before saving the layout. Start prepares shared managers and sets the LOAD state. On the
 * first unpaused frame, Update starts LoadGame, which builds the stage, places saved towers and
 * defenders, wires the sliders and moves to INIT so the shutters open. Touch handlers behave by
 * set_mode: mode 1 drags towers and 3D widgets onto the grid and rejects drops near home bases,
 * and mode 2 picks a defender near the touch and records its path. Save sends tower and unit data,
 * and DataSavedOK then fades the scene back to Menu.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DefenseMain : BaseMain
{
	/// <summary>
	/// Set in Start and cleared in OnDestroy, so it is null before this scene starts and after it
	/// is torn down.
	/// </summary>
	public static DefenseMain inst; 
	
	/// <summary>
	/// True from a touch-down on a map object in mode 1 until the matching touch-up; while true,
	/// TouchMoveGUI moves the object along with the finger.
	/// </summary>
	private bool isDraggingObject = false;
	public GameObject settower;
    public xUIScroll towerScroll;
    public xUISlider delay_slider;
    public xUISlider speed_slider;
    /// <summary>
    /// False forces Update to refill the selected-character panel and sliders from selectedUnit on
    /// the next frame, so every selection change clears it.
    /// </summary>
    private bool setSlidersInit = false;
    public GameObject selCharBg;
    public exSprite selCharIcon;
    /// <summary>
    /// A per-instance copy of the icon's shared material, so Update can swap its texture without
    /// changing other renderers that share the original.
    /// </summary>
    private Material selCharIconMat;

    /// <summary>
    /// 1 is position mode (drag towers and 3D widgets) and 2 is route mode (select defenders and
    /// draw paths); SetMode and ChangeMode switch between them.
    /// </summary>
    public int set_mode = 1;
    public GameObject ButtonArrow;
    public exSprite moveIcon;
    public exSprite routeIcon;
	
    MapObject _mSelectedObj = null;
	/// <summary>
	/// The dragged object's position at touch-down; it is restored when a drop is rejected or a
	/// pinch or second finger cancels the drag.
	/// </summary>
	Vector3 previousPosition = Vector3.zero;
	private bool canDropHere;
	
    /// <summary>
    /// Holds one entry per tower in the defense data, in the same order, and Save writes towers in
    /// this order.
    /// </summary>
    List<TowerUIObject> tobjects;

    public UIDefenseParty defense_party;
    /// <summary>
    /// Seconds left in the closing shutter fade; any value above zero makes Update run the fade and
    /// load Menu when it reaches zero.
    /// </summary>
    private float fadeToMenu;
    private UnitObject selectedUnit;
    private bool isShowingDialog;
    public DLGTutorial tutorialControl;
    private GAME_STATE game_state;
    private float elap;
    private UI3DTouchable touch3dobj;
    /// <summary>
    /// Range indicator shown under a touched turret; it is created on touch-down and destroyed on
    /// touch-up.
    /// </summary>
    private GameObject tower_hit_area;
    
    /// <summary>
    /// Initializes data, sound and the managers and publishes inst, then leaves building the stage
    /// to LoadGame, which Update starts because game_state is LOAD.
    /// </summary>
    void Start()
    {
    	// Main initialization
        GameCurrentData.SceneID = 2;

    	DataMaster.Init();
        GetComponent<GamePreloaded>().Init();

    	soundbank.Create(109, "game");
    	
    	base.Init();

    	charMan.Init();

        buildMan.Init(this);

    	inst = this;

        isDraggable = false;
        isDragging = false;
        isDragOn = false;
        isDraggingObject = false;
        isZoomOn = true;
        
        game_state = GAME_STATE.LOAD;
    }

    /// <summary>
    /// Builds the stage after a short wait, then sets INIT as its last step so the shutter tween in
    /// Update starts only after everything is placed.
    /// </summary>
    IEnumerator LoadGame()
    {
        EnableDrag();
    	yield return new WaitForSeconds(0.01f);
    	
    	// Stage initialization
    	GameObject def_stage = Instantiate(Resources.Load("stage/stages/stagebg_defend")) as GameObject;
    	GameCurrentData.stage_bg_index = 100;
    	// With an index of 100, integer division gives area 1, which is passed to AddTrees for
    	// tree buildings.
    	GameCurrentData.stage_bg_area = GameCurrentData.stage_bg_index / 100;
    	
    	// Shifts each right-side GUI element by MarginAdd; names that have no matching child are
    	// skipped.
    	string[] rights = new string[] { "btn_arrow", "button_pos", "button_route", "button_save", "button_cancel", "party0" };
    	for (int i=0;i<rights.Length;i++)
    	{
    		if (gui.transform.Find(rights[i])) 
            {
                gui.transform.Find(rights[i]).localPosition += Vector3.right * MarginAdd;
            }
        }

        // Towers must load first, because LoadDefenders calls OpenGridTrees, which walks tobjects.
        LoadDefenseTowers(def_stage);
        LoadDefenders();
        
        // Both callbacks write straight into the selected unit, so slider moves made with no
        // selection are ignored.
        speed_slider.OnSliderChanged = delegate(float v) {
            if (selectedUnit != null) {
                selectedUnit.goPathSpeed = v;
            }
        };
        delay_slider.OnSliderChanged = delegate(float v) {
            if (selectedUnit != null) {
                selectedUnit.goPathDelay = v;
            }
        };
        setSlidersInit = false;

        // Assigning .material after making the copy makes the icon's renderer use the private
        // material.
        selCharIconMat = new Material(selCharIcon.GetComponent<Renderer>().sharedMaterial);
        selCharIcon.GetComponent<Renderer>().material = selCharIconMat;
        selCharBg.SetActive(false);
        settower.SetActive(false);

        if (DataManager.inst.tutorial_step == 4)
        {
            OpenTutorial();
        }
        
        RTSCam3.instance.InitPosition();

        // set_mode is already 1, so SetMode("pos") skips ChangeMode and only positions the arrow
        // and sets icon alphas.
        set_mode = 1;
        SetMode("pos");

        game_state = GAME_STATE.INIT;
    }

    /// <summary>
    /// isShowingDialog stays true until the dialog reports closing through OnClose, which also
    /// drops the reference.
    /// </summary>
    public void OpenTutorial()
    {
        GameObject go = Instantiate(Resources.Load("gui/popup/DLGTutorial")) as GameObject;
        if (go != null) {
            isShowingDialog = true;
            go.transform.parent = transform;
            tutorialControl = go.GetComponent<DLGTutorial>();
            tutorialControl.OnClose = delegate(int d) {
                isShowingDialog = false;
                tutorialControl = null;
            };
        }
    }

    /// <summary>
    /// Toggles tree cells on while each defender is assigned its slot and off again afterwards, so
    /// placement sees the grid with tree cells in that state.
    /// </summary>
    void LoadDefenders()
    {
        List<defenseCharDataObject> dc = DataMaster.instance.defenseData.defenders;
        OpenGridTrees(true);
        for (int i = 0; i < dc.Count; i++)
        {
            defense_party.SetDefender(dc[i], i);
        }
        OpenGridTrees(false);
    }

    /// <summary>
    /// Ensures the LOAD case starts the LoadGame coroutine only once.
    /// </summary>
    bool stageStartLoad = false;
    
    /// <summary>
    /// Creates an empty stage root and sets up the grid from the stage's Terrain child. Each saved
    /// tower then gets a holder object, an enemy-side building, a level model, optional trees and a
    /// grid position.
    /// </summary>
    void LoadDefenseTowers( GameObject stageroot )
    {
    	stage_root = new GameObject();
    	stage_root.name = "stage_root";
    	stage_root.transform.localPosition = Vector3.zero;
    	
    	stage_object = stageroot.GetComponent<StageObject>();
        grid.Init(stageroot.transform.Find("Terrain").gameObject);
        
        tobjects = new List<TowerUIObject>();
        List<defenseTowerDataObject> twrs = DataMaster.instance.defenseData.towers;

        towerScroll.ClearCanvasData();

        for (int i = 0; i < twrs.Count; i++)
        {
            TowerUIObject t = new TowerUIObject();
            t.data = twrs[i];

            GameObject t0 = new GameObject("tower_" + i);
            t0.transform.parent = stageroot.transform;
            t0.transform.position = new Vector3(twrs[i].start_x, 0, twrs[i].start_y);

            // The building sits at its holder's origin, so later moves of the holder t0 move the
            // tower with it.
            t.tower = BuildingManager.instance.AddBuilding(CHAR_SIDE.ENEMY, t0, "tower_" + twrs[i].tower_id, twrs[i].tower_id, twrs[i].level);
            t.tower.ToggleGrab(true);
            t.tower.transform.localPosition = Vector3.zero;

            MapBuilding mbb = t.tower as MapBuilding;

            // TREE & WALL OPTION
            Transform my_turret = t.tower.transform.Find("model/levelmod");
            if (my_turret != null) {

                int m_tLevel = twrs[i].level;
                // Home bases map level to model index level/4+1, kept within 1..3; level 5 gives
                // 5/4+1 = 2 and level 12 gives 4, which is clamped to 3.
                if (mbb != null && mbb.type == BUILDING_TYPE.HOMEBASE) {
                    m_tLevel = twrs[i].level / 4 + 1;
                    if (m_tLevel < 1) m_tLevel = 1;
                    if (m_tLevel > 3) m_tLevel = 3;
                }
                GameObject go_tur = Instantiate(
                    Resources.Load("prefabs/buildings/defense/def_" + twrs[i].tower_id + "/def_" + twrs[i].tower_id + "_" + (m_tLevel + 0))
                    ) as GameObject;
                go_tur.transform.parent = my_turret;
                go_tur.transform.localPosition = Vector3.zero;
                go_tur.transform.localScale = Vector3.one;
                // A "rotate" child, if present, becomes the building's rotatePart, and its
                // starting angles are stored in rot.
                Transform my_rot = go_tur.transform.Find("rotate");
                if (my_rot != null) {
                    mbb.rotatePart = my_rot;
                    mbb.rot = my_rot.localEulerAngles;
                }
            }

            TreeBuilding mymbb = t.tower as TreeBuilding;
            if (mymbb != null) {
                mymbb.AddTrees(GameCurrentData.stage_bg_area, 10);
            }

            // Both coordinates below -1000 mark a tower that is not on the map (Save writes
            // -9999). It starts at a default spot chosen by tower_id and then searches for a cell
            // where it can be dropped.
            if (twrs[i].start_x < -1000 && twrs[i].start_y < -1000) {
                float xpos = 1300f;
                float ypos = 450f;
                switch (twrs[i].tower_id) {
                    case 4: xpos = 1100f; ypos = 450f; break;
                    case 5: xpos = 1150f; ypos = 650f; break;

                    case 6: xpos = 1150f; ypos = 150f; break;
                    case 7: xpos = 1150f; ypos = 250f; break;
                    case 10: xpos = 1150f; ypos = 750f; break;
                }

                t0.transform.localPosition = new Vector3(xpos, 0, ypos);
                bool reset = false;
                // Coarse search: y steps by 300, and past 1000 it moves x left by 100 and restarts
                // y at 100. From (1300,450) it tries y 750, then (1200,100), (1200,400) and so on,
                // and gives up once x is below 800.
                while (!GridManager.instance.CheckCanDrop(t.tower)) {
                    
                    ypos += 300f;
                    if (ypos > 1000f) {
                        xpos -= 100f;
                        ypos = 100f;
                    }
                    t0.transform.localPosition = new Vector3(xpos, 0, ypos);
                    
                    if (xpos < 800f) {
                        reset = true;
                        break;
                    }
                }

                // Finer fallback from (1300,100) with y steps of 100; if it also passes x 800, the
                // tower keeps the last spot tried, and SnapToGrid still runs.
                if (reset) {
                    xpos = 1300f;
                    ypos = 100f;
                    t0.transform.localPosition = new Vector3(xpos, 0, ypos);
                    while (!GridManager.instance.CheckCanDrop(t.tower)) {
                        
                        ypos += 100f;
                        if (ypos > 1000f) {
                            xpos -= 100f;
                            ypos = 100f;
                        }
                        t0.transform.localPosition = new Vector3(xpos, 0, ypos);
                        
                        if (xpos < 800f)
                            break;
                    }
                }

                GridManager.instance.SnapToGrid(t.tower);
            }
            else {
                // A saved position is used as it is and only snapped to the grid.
                t0.transform.localPosition = new Vector3(twrs[i].start_x, 0, twrs[i].start_y);
                GridManager.instance.SnapToGrid(t.tower);
            }

            tobjects.Add(t);
        }

        towerScroll.Calc();
    }

    /// <summary>
    /// Marks the flag of each party unit whose UnitId matches selU as selected and clears the rest;
    /// selU must be non-null because its UnitId is read.
    /// </summary>
    void SetSelectedUnit(UnitObject selU)
    {
        if (defense_party != null && defense_party.units != null) {
            for (int i = 0; i < defense_party.units.Length; i++) {
                if (defense_party.units[i] == null) continue;
                if (defense_party.units[i].UnitId == selU.UnitId) {
                    defense_party.units[i].flag.selected = true;
                }
                else {
                    defense_party.units[i].flag.selected = false;
                }
            }
        }

        selectedUnit = selU;
        // Makes Update rebuild the slider panel for the new selection.
        setSlidersInit = false;
    }

    // Update is called once per frame
    override protected void Update()
    {
        // A paused scene skips base.Update and all state, slider and fade handling.
        if (isGamePaused) return;

        base.Update();

    	csound.Prepare();
        dt = Time.deltaTime;

        switch (game_state) 
        {
        case GAME_STATE.LOAD:
            if (!stageStartLoad) {
                stageStartLoad = true;
                StartCoroutine (LoadGame ());
            }
            break;

        // Opens the shutters over SHUTTER_T seconds using load_level_t, then hides the shutter,
        // enters SET and re-enables the camera.
        case GAME_STATE.INIT:
            TweenShutters(load_level_t, true, MarginAdd, SHUTTER_T);
            load_level_t += dt;
            if (load_level_t > SHUTTER_T) {
                shutters[0].SetActive (false);
                game_state = GAME_STATE.SET;
                RTSCam3.instance.enabled = true;
            }
            break;

        case GAME_STATE.SET:
            break;

        case GAME_STATE.PLAY:
            break;

        case GAME_STATE.RESULT:
            break;

        case GAME_STATE.END:
            break;
        }

        // In route mode the panel is filled once per selection: speed runs from 1 to the unit's
        // originalSpeed, which is also its limit, and delay starts at the unit's stored value.
        if (set_mode == 2) {
            if (selectedUnit != null) {
                if (!setSlidersInit) {
                    selCharBg.SetActive(true);
                    
                    selCharIconMat.mainTexture = selectedUnit.flag.icon.GetComponent<Renderer>().material.mainTexture;

                    speed_slider.gameObject.SetActive(true);
                    delay_slider.gameObject.SetActive(true);

                    speed_slider.ResetMinMax(1, selectedUnit.originalSpeed);
                    speed_slider.InitValue(selectedUnit.goPathSpeed);
                    speed_slider.SetLimit(selectedUnit.originalSpeed);

                    delay_slider.InitValue(selectedUnit.goPathDelay);

                    setSlidersInit = true;
                }
            }
            else {
                selCharBg.SetActive(false);
                setSlidersInit = false;
            }
        }



        // Cancel and DataSavedOK set fadeToMenu to exactly SHUTTER_T, so the equality holds only
        // on the first fade frame and shows the shutter once. Tween progress is SHUTTER_T minus
        // the time left; at zero the final frame is drawn and Menu loads.
        if (fadeToMenu > 0) {
            if (fadeToMenu == SHUTTER_T)
                shutters[0].SetActive(true);
            TweenShutters(SHUTTER_T - fadeToMenu, false, MarginAdd, SHUTTER_T);
            fadeToMenu -= dt;
            if (fadeToMenu <= 0) {
                TweenShutters(1, false, MarginAdd, SHUTTER_T);
                UIHints.ShowHint(true, -2000f);
                Application.LoadLevel("Menu");
            }
        }

        elap += dt;
    }

    /// <summary>
    /// When scrlout has been hidden, moves every scroll item lying below it up by 100 to close the
    /// gap and recalculates the scroll; an active scrlout leaves the list unchanged.
    /// </summary>
    public void FixScrollList(GameObject scrlout)
    {
        if (scrlout.activeSelf)
        {
            return;
        }

        this.towerScroll.ResetCanvasScroll();

        foreach (Transform item in this.towerScroll.canvas.transform)
        {
            if (item.localPosition.y < scrlout.transform.localPosition.y)
            {
                item.localPosition += Vector3.up * 100f;
            }

        }
        this.towerScroll.Calc();
    }

    /// <summary>
    /// Clears inst, unloads unused assets and forces a collection, then destroys every Texture2D,
    /// GameObject and Material that FindObjectsOfType still finds.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (isDraggable)
            DisableDrag();

        inst = null;

        Resources.UnloadUnusedAssets();
        GC.Collect();

        Texture2D[] objs1 = FindObjectsOfType <Texture2D>();
        foreach (Texture2D obj in objs1) GameObject.Destroy(obj);

        GameObject[] objs2 = FindObjectsOfType<GameObject>();
        foreach (GameObject obj in objs2) GameObject.Destroy(obj);

        Material[] objs3 = FindObjectsOfType<Material>();
        foreach (Material obj in objs3) GameObject.Destroy(obj);
    }

	/// <summary>
	/// isDraggable records that drag was enabled, so OnDestroy knows to call DisableDrag.
	/// </summary>
	public override void EnableDrag()
	{
        base.EnableDrag();
        isDraggable = true;
	}
	
	/// <summary>
	/// Forwards pinches to the RTS camera for zooming when one exists.
	/// </summary>
	protected override void OnPinch(PinchInfo PI)
	{
        base.OnPinch(PI);
        if ( RTSCam3.instance != null )
        {
            RTSCam3.instance.OnPinching(PI);
        }
	}
	
	protected override void OnDraggingStart(DragInfo dragInfo)
	{
        base.OnDraggingStart(dragInfo);
    }

	protected override void OnDragging(DragInfo dragInfo)
	{
        base.OnDragging(dragInfo);
	}
	
	/// <summary>
	/// Casts onto the grid layer and moves the selected object to the hit cell's parent position,
	/// but only for cells tagged Grid whose x is past half the grid width, which keeps dragged
	/// objects on that half of the map.
	/// </summary>
	void Obj1ToCursor(Vector2 pos)
	{
        Ray ray = Camera.main.ScreenPointToRay(pos);
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, MASK_GRID))
        {
            if (hitInfo.collider.gameObject.transform.parent.position.x > GridManager.instance.gridW / 2 && hitInfo.collider.gameObject.tag.Equals("Grid"))
            {
                _mSelectedObj.gameObject.transform.position = hitInfo.collider.gameObject.transform.parent.position;
            }
        }
	}
	
	protected override void OnDraggingEnd(DragInfo dragInfo)
	{
        base.OnDraggingEnd(dragInfo);
    }

    /// <summary>
    /// Finishes a map object's tween by snapping it to the grid, deselecting it and clearing the
    /// selection.
    /// </summary>
    public void OnMapObjectTweenComplete()
    {
        GridManager.instance.SnapToGrid(_mSelectedObj);
        _mSelectedObj.OnDeselected();
        _mSelectedObj = null;
    }

    /// <summary>
    /// Casts each tower to MapBuilding and toggles the cells of TREE buildings to setOn.
    /// </summary>
    void OpenGridTrees(bool setOn)
    {
        for (int i = 0; i < tobjects.Count; i++)
        {
            MapBuilding t0 = tobjects[i].tower as MapBuilding;
            if (t0.type == BUILDING_TYPE.TREE)
            {
                GridManager.instance.ToggleCells(t0.grids, setOn);
            }
        }
    }

    /// <summary>
    /// Set when a second finger touches down during a gesture; TouchUpGUI reads it to cancel the
    /// gesture.
    /// </summary>
    bool is2Touch = false;

    /// <summary>
    /// Clears touch tracking, re-enables the camera and removes any range indicator on every
    /// touch-up, then completes the action for the current mode.
    /// </summary>
    protected override bool TouchUpGUI(int index, Vector2 pos, TapType ty)
    {
        bool ret = base.TouchUpGUI(index, pos, ty);

        bool wastouch = is2Touch;
        is2Touch = false;
        touchIndex = -1;

        isDragOn = false;

        RTSCam3.instance.enabled = true;

        if (tower_hit_area != null) {
            Destroy(tower_hit_area);
            tower_hit_area = null;
        }

        // A pinch or second finger cancels everything: a dragged object goes back to
        // previousPosition and is snapped, and the method returns before any drop or path logic
        // runs.
        if (isPinching || wastouch) {
            draggingUnit = null;
            dragIndex = -1;
            touch3dobj = null;
            if (isDraggingObject) {
                _mSelectedObj.transform.position = previousPosition;
                GridManager.instance.SnapToGrid(_mSelectedObj);
                isDraggingObject = false;
            }
            DragObjectManager.dragState = DRAG_STATE.FREE;
            OpenGridTrees(false);
            return ret;
        }

        if (set_mode == 1) {
            if (touch3dobj != null) {
                touch3dobj.OnTouchUp(index, pos);
                touch3dobj = null;
            }
        }
        else if (set_mode == 2) {
            if (draggingUnit != null) {
                // A single tap selects the unit, and tapping the unit that is already selected
                // first clears its path. A drag instead ends the path at the grid point under the
                // finger, or at the origin if the ray misses, and returns early.
                if (ty == TapType.SINGLE)
                {
                    if (draggingUnit == selectedUnit)
                    {
                        draggingUnit.DragPathClear();
                    }
                    SetSelectedUnit(draggingUnit);
                    draggingUnit = null;
                    dragIndex = -1;
                }
                else {

                    Ray ray = Camera.main.ScreenPointToRay(pos);
                    RaycastHit hitInfo;
                    Vector3 point = Vector3.zero;
                    if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, MASK_GRID))
                    {
                        point = hitInfo.point;
                    }

                    draggingUnit.DragPathEnd(point, null, null);

                    draggingUnit = null;
                    dragIndex = -1;

                    return ret;
                }
            }
        }

        // Drop check: the object takes the final cursor cell and the grid decides whether it fits,
        // and the distance rules below can still reject it.
        if (isDraggingObject)
		{
			Obj1ToCursor(pos);
			canDropHere = GridManager.instance.CheckCanDrop(_mSelectedObj);
			
			MapBuilding mb = _mSelectedObj as MapBuilding;
			if (mb != null) {
                
                float my_dist = 0f;
                // A non-home-base object right of the attacker home base is rejected within 120 of
                // it, measured between offset centers. Home base at (1000,0,400) and tower at
                // (1050,0,420) give centers (1025,0,450) and (1065,0,445), a distance of about
                // 40.3, so the drop is rejected.
                if (mb.type != BUILDING_TYPE.HOMEBASE) {
                    MapBuilding target_hb = buildMan.GetTargetHomeBase(CHAR_SIDE.ATTACKER);
                    if (_mSelectedObj.transform.position.x > target_hb.transform.position.x) {
                        my_dist = Vector3.Distance(target_hb.transform.position + new Vector3(25, 0, 50), _mSelectedObj.transform.position + new Vector3(15, 0, 25));
                        if (my_dist < 120f) 
                            canDropHere = false;
                    }
                }
                else {
                    // A dragged home base is checked against every other attacker target, with the
                    // offsets swapped, and stops at the first one closer than 120.
                    List<MapBuilding> all_targets = buildMan.GetAllTargets(CHAR_SIDE.ATTACKER);
                    for (int i=0;i<all_targets.Count;i++) {
                        if (all_targets[i].type == BUILDING_TYPE.HOMEBASE) continue;
                        my_dist = Vector3.Distance(all_targets[i].transform.position + new Vector3(15, 0, 25), _mSelectedObj.transform.position + new Vector3(25, 0, 50));
                        if (my_dist < 120f) {
                            canDropHere = false;
                            break;
                        }
                    }
                }
            }

            // A rejected drop returns the object to where the drag began; both outcomes are
            // snapped to the grid.
            if (!canDropHere)
            {
                _mSelectedObj.transform.position = previousPosition;
            }
            GridManager.instance.SnapToGrid(_mSelectedObj);

            // A moved object can change cover, so each unit rechecks hiding and its drag icon's
            // hide marker is set to match.
            if (defense_party != null && defense_party.units != null)
            {
                for (int i = 0; i < defense_party.units.Length; i++)
                {
                    if (defense_party.units[i] == null) continue;
                    defense_party.units[i].CheckHiding();
                    if (defense_party.units[i].status == UNIT_STATUS.HIDING)
                    {
                        defense_party.dragicon[i].hide.SetActive(true);
                    }
                    else
                    {
                        defense_party.dragicon[i].hide.SetActive(false);
                    }
                }
            }
			
			isDraggingObject = false;
		}

        // Every touch-up that reaches this point frees drag state and toggles tree cells back off.
        DragObjectManager.dragState = DRAG_STATE.FREE;

        OpenGridTrees (false);
        
        return ret;
    }

    /// <summary>
    /// base.TouchMoveGUI runs before the pause and multi-touch checks. This method always returns
    /// false, including for pauses, pinches and two-finger touches.
    /// </summary>
    protected override bool TouchMoveGUI(int index, Vector2 pos)
    {
        bool ret = base.TouchMoveGUI(index, pos);

        if (isGamePaused) return false;
        if (is2Touch || isPinching) return false;

        if (set_mode == 1) {
            if (touch3dobj != null) {
                touch3dobj.OnTouchMove(index, pos);
            }
        }
        else if (set_mode == 2) {
            // The first move of a route drag selects the dragged unit, and each move then adds the
            // grid point under the finger to its path.
            if (draggingUnit != null) {
                if (selectedUnit != draggingUnit) {
                    SetSelectedUnit(draggingUnit);
                }
                Ray ray = Camera.main.ScreenPointToRay(pos);
                RaycastHit hitInfo;
                if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, MASK_GRID))
                {
                    draggingUnit.DragPathSet(hitInfo.point);
                }
            }
        }

        if (isDraggingObject)
		{
			Obj1ToCursor(pos);
		}
        return false;
    }

    /// <summary>
    /// draggingUnit is the unit whose route is being drawn, dragIndex is that touch's index, and
    /// touchIndex is the first finger's index (-1 when no finger is tracked).
    /// </summary>
    UnitObject draggingUnit = null;
    int dragIndex = -1;
    int touchIndex = -1;

    /// <summary>
    /// A touch consumed by the 2D GUI sets isDragOn and stops here; otherwise only the first finger
    /// is tracked, and any other index marks a two-finger touch.
    /// </summary>
    protected override bool TouchDownGUI(Ray guiray, int index, Vector2 pos)
    {
        if (base.TouchDownGUI(guiray, index, pos))
        {
            isDragOn = true;
            return true;
        }

        if (isGamePaused) return false;

        if (touchIndex == -1) touchIndex = index;
        else if (touchIndex != index) {
            is2Touch = true;
            return true;
        }

        Ray ray = Camera.main.ScreenPointToRay(pos);
        RaycastHit hitInfo;

        if (set_mode == 1) {
            if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, MASK_GUI3D))
            {
                touch3dobj = hitInfo.collider.gameObject.GetComponent<UI3DTouchable>();
                if (touch3dobj != null)
                {
                    touch3dobj.OnTouchDown(index, hitInfo.point);
                    isDragOn = true;

                    OpenGridTrees(true);
                }
            }
        }
        else if (set_mode == 2) {
            // t is (cam_height - DEF_0_LOW) / DEF_0_HIGH clamped to 0..1, so cam_height - low
            // equal to half of high gives 0.5. d1, the pick radius, is TweenFunc.linear(100, 280,
            // t) halved.
            float ch_low = GameCurrentData.DEF_0_LOW;
            float ch_high = GameCurrentData.DEF_0_HIGH;
            float t = Mathf.Clamp((RTSCam3.instance.cam_height - ch_low) / ch_high, 0, 1f);
            
            float d1 = TweenFunc.linear(100f, 280f, t) / 2f;
            Vector3 vTarg = Vector3.zero;

            if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, MASK_GRID))
            {
                UnitObject uTarg = null;
                vTarg = hitInfo.point;
                UnitObject[] urs = defense_party.units;
                float d2 = 0;
                float dmin = float.MaxValue;
                // Picks the closest unit within d1 of the grid hit, skipping empty slots, units
                // that are all dead and hiding units; if none qualify, draggingUnit becomes null.
                foreach (UnitObject ur in urs)
                {
                    if (ur == null || ur.isAllDead || ur.status == UNIT_STATUS.HIDING) continue;
                    d2 = Vector3.Distance(ur.centerObj.transform.position, vTarg);
                    if (d2 <= d1 && d2 < dmin)
                    {
                        dmin = d2;
                        uTarg = ur;
                    }
                }

                draggingUnit = uTarg;

                if (uTarg != null)
                {
                    // Disabling the camera stops the drag from panning the view while the route is
                    // drawn; TouchUpGUI turns the camera back on.
                    RTSCam3.instance.enabled = false;
                    draggingUnit.DragPathStart(vTarg);
                    dragIndex = index;
                }
            }

        }

        // Map objects are picked only in mode 1, and only when no 3D widget already took the
        // touch, since that sets isDragOn.
        if (set_mode == 1 && (!isDragOn && Physics.Raycast(ray, out hitInfo, Mathf.Infinity, MASK_MAPOBJ)))
        {
            MapObject item = hitInfo.collider.gameObject.GetComponent<MapObject>();
            isDragOn = true;
            isDraggingObject = true;
            DragObjectManager.dragState = DRAG_STATE.DRAGGABLE;

            // DestroyImmediate removes any leftover indicator before a new one is created on this
            // frame.
            if (tower_hit_area != null) {
                DestroyImmediate(tower_hit_area);
                tower_hit_area = null;
            }

            _mSelectedObj = item;
            TurretBuilding tb = _mSelectedObj as TurretBuilding;
            // TURRET
            if (tb != null) {
                
                // Turrets with a nonzero inner range get the splash indicator, whose outer size is
                // atk_range*2.7 and inner child size is atk_inside*3. For example, atk_range 100
                // and atk_inside 20 give 270 and 60.
                if (tb.atk_inside > 0)
                {
                    tower_hit_area = Instantiate(Resources.Load("prefabs/util/tower_hit_area_splash")) as GameObject;
                    ParticleSystem p = tower_hit_area.GetComponent<ParticleSystem>();
                    if (p != null) {
                        p.startSize = tb.atk_range * 2.7f;
                    }
                    ParticleSystem p2 = tower_hit_area.transform.GetChild(0).GetComponent<ParticleSystem>();
                    if (p2 != null) {
                        p2.startSize = tb.atk_inside * 3f;
                    }
                }
                else {
                    tower_hit_area = Instantiate(Resources.Load("prefabs/util/tower_hit_area")) as GameObject;
                    ParticleSystem p = tower_hit_area.GetComponent<ParticleSystem>();
                    if (p != null) {
                        p.startSize = tb.atk_range * 2.7f;
                    }
                }
                // The indicator is parented to the turret and follows it during the drag, offset
                // to (25,1,25).
                tower_hit_area.transform.parent = _mSelectedObj.transform;
                tower_hit_area.transform.localPosition = new Vector3(25, 1, 25);
            }

    		// Saves the start position for rollback and toggles the object's own cells on before
    		// the drag.
    		previousPosition = _mSelectedObj.transform.position;
			GridManager.instance.ToggleCells(_mSelectedObj.grids, true);
        }
        
        return false;
    }

    /// <summary>
    /// Starts the fade back to Menu without saving anything.
    /// </summary>
    public void Cancel()
    {
        fadeToMenu = SHUTTER_T;
    }

    /// <summary>
    /// Calls ChangeMode only when the requested mode differs, then moves the arrow to y 155 for
    /// route or 245 for pos and dims the other icon to alpha 0.3; other strings are ignored.
    /// </summary>
    public void SetMode(string mode)
    {
        if (mode.Equals("route"))
        {
            if (set_mode != 2)
            {
                ChangeMode();
            }
            ButtonArrow.transform.localPosition = new Vector3(320f + MarginAdd, 155f, -1f);
            moveIcon.color = new Color(1f, 1f, 1f, 0.3f);
            routeIcon.color = new Color(1f, 1f, 1f, 1f);
        }
        else if (mode.Equals("pos"))
        {
            if (set_mode != 1)
            {
                ChangeMode();
            }
            ButtonArrow.transform.localPosition = new Vector3(320f + MarginAdd, 245f, -1f);
            moveIcon.color = new Color(1f, 1f, 1f, 1f);
            routeIcon.color = new Color(1f, 1f, 1f, 0.3f);
        }
    }

    /// <summary>
    /// Going to route mode hides the party panel and drag icons, shows unit flags and scales units
    /// to the camera height. Going back to position mode restores icons and hide markers, hides
    /// flags, resets unit scale to 1 and scales icons to the camera height.
    /// </summary>
    public void ChangeMode()
    {
        if (set_mode == 1)
        {
            set_mode = 2;
            draggingUnit = null;
            defense_party.gameObject.SetActive(false);
            for (int i = 0; i < defense_party.units.Length; i++)
            {
                if (defense_party.units[i] == null) continue;
                defense_party.dragicon[i].gameObject.SetActive(false);
                defense_party.units[i].flag.SetVisible(true);
                defense_party.units[i].OnScaleChanged(RTSCam3.instance.cam_height);
            }
        }
        else
        {
            defense_party.gameObject.SetActive(true);
            selCharBg.SetActive(false);
            set_mode = 1;
            for (int i = 0; i < defense_party.units.Length; i++)
            {
                if (defense_party.units[i] == null) continue;
                defense_party.dragicon[i].gameObject.SetActive(true);
                if (defense_party.units[i].status == UNIT_STATUS.HIDING)
                {
                    defense_party.dragicon[i].hide.SetActive(true);
                }
                else
                {
                    defense_party.dragicon[i].hide.SetActive(false);
                }
                defense_party.units[i].flag.SetVisible(false);
                defense_party.units[i].OnScaleChanged(1f);
                defense_party.dragicon[i].ScaleIcon(RTSCam3.instance.cam_height);
            }
        }
    }

    /// <summary>
    /// Rescales units in route mode or drag icons in position mode, matching what ChangeMode shows.
    /// </summary>
    public override void OnScaleChanged(float camht)
    {
        base.OnScaleChanged(camht);
        if (set_mode == 2) {
            for (int i = 0; i < defense_party.units.Length; i++)
            {
                if (defense_party.units[i] == null) continue;
                defense_party.units[i].OnScaleChanged(RTSCam3.instance.cam_height);
            }
        }
        else {
            for (int i = 0; i < defense_party.units.Length; i++)
            {
                if (defense_party.dragicon[i] == null) continue;
                defense_party.dragicon[i].ScaleIcon(RTSCam3.instance.cam_height);
            }
        }
    }

    /// <summary>
    /// Packs towers in tobjects order, writing the -9999 marker for towers whose UI icon is active,
    /// which the loader reads as not placed.
    /// </summary>
    public void Save()
    {
        int numEmptyIcons = 0;
        defenseEditRequestParam poem = new defenseEditRequestParam();

        poem.nTowers = tobjects.Count;
        for (int i = 0; i < tobjects.Count; i++)
        {
            poem.twr_id.Add(tobjects[i].data.member_tower_id);
            if (tobjects[i].uiicon != null && tobjects[i].uiicon.activeSelf) {
                poem.twr_pos.Add(new Vector3(-9999f, -9999f, -9999f));
            }
            else {
                poem.twr_pos.Add(tobjects[i].tower.transform.position);
            }
        }

        // Every PARTY_UNIT_MAX slot gets an entry, and empty slots get zeros and an empty path, so
        // all per-unit lists stay aligned by slot index.
        poem.nUnits = DataManager.PARTY_UNIT_MAX;
        for (int i = 0; i < DataManager.PARTY_UNIT_MAX; i++)
        {
            if (i >= defense_party.cards.Length || defense_party.cards[i] == null || defense_party.units[i] == null)
            {
                poem.member_char_id.Add(0);
                poem.pos.Add(Vector3.zero);
                poem.path.Add(string.Empty);
                poem.rot.Add(0);
                poem.speed.Add(0);
                poem.delay.Add(0);
            }
            else {
                poem.member_char_id.Add((int)defense_party.cards[i].uniqueID);
                poem.pos.Add(defense_party.units[i].transform.position);
                // Rotation, speed and delay are truncated to int, so a speed of 3.7 is saved as 3.
                poem.rot.Add((int)defense_party.units[i].centerObj.transform.localEulerAngles.y);
                poem.path.Add(defense_party.units[i].DragPathToString());
                poem.speed.Add((int)defense_party.units[i].goPathSpeed);
                poem.delay.Add((int)defense_party.units[i].goPathDelay);
            }
        }

        if (numEmptyIcons == 0)
        {
            // On success the request calls DataSavedOK by name on this gameObject.
            DataRequest r = new DataRequest(DataRequest.REQUEST_NAME.SAVE_DEFENSE);
            r.SetParam(poem);

            r.dataObject = DataMaster.instance.allDataReciever;
            DataControl.inst.StartRequest(r, gameObject, "DataSavedOK", null, null, true);
        }
    }

    /// <summary>
    /// Starts the fade back to Menu and flags user data for reloading.
    /// </summary>
    void DataSavedOK()
    {
        fadeToMenu = SHUTTER_T;

        GameCurrentData.ReloadUserData = true;
    }
}

/// <summary>
/// Data for one subdivision of a grid cell: its rectangle, target and occupant characters, a unit
/// id and full and target flags.
/// </summary>
public class SubGridCell 
{
    public Rect r;

    bool _isTarg = false;

    bool _isFull = false;

    public GameObject debugV1;
    public GameObject debugV2;

    public GameCharacter targObj;
    public GameCharacter fillObj;

    public int UnitID;

    public bool isFull
    {
        get { return _isFull; }
        set { _isFull = value; }
    }

    public bool isTarg
    {
        get { return _isTarg; }
        set { _isTarg = value; }
    }
}

/// <summary>
/// Data for one grid cell: its objects, position and center, open flag, rectangle and subdivisions.
/// </summary>
public class GridCell
{
    public GameObject go;
    public GameObject mapGO;
    public Vector3 p;
    public Vector3 center;
    public bool isOpen = true;

    public Rect r;

    public SubGridCell[] sub;
}
