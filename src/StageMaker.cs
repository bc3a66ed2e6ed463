/*
 * Controls a stage or event layout editor. Start turns the 1-based inspector indices into 0-based
 * ones and marks edit mode. Update waits for the top screen to finish loading, then sends a single
 * open request, and OnStageOpenOK reveals the game scene. The touch handlers drag map objects onto
 * grid cells and, after MoveEnemy, let the user drag out attacker unit paths. SaveChanges sends
 * enemy unit positions, rotations and paths plus every building's position under an edit request.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class StageMaker : xUIBase
{
	public STAGE_MAKE_TYPE makety;
	
	public int AreaIndex;
	public int StageIndex;
	
	public int EventID;
	public int EventArIndex;
	
	public BATTLE_TYPE battle;
	public int FriendID = 1;
	public int FriendMonsterID = 1;
	public int FriendMonsterLVL = 1;
	public int PartyID = 1;
	
	public HomeMain main;
	public TopMain top;
	
	public GameObject gui;

	public float start_game;
	
    private bool gameLoaded;

	public RTSCam3 rtscam;

	private bool isMovingEnemy;
	private bool enemyDragEnabled;

	private UnitObject selectedUnit;

	private UI3DTouchable touch3dobj;

	private UnitObject draggingUnit;
	private int dragIndex = -1;
	private int touchIndex = -1;
	private bool is2Touch;

    private bool isDraggingObject;
    private MapObject _mSelectedObj;

    private Vector3 previousPosition = Vector3.zero;
    private bool canDropHere;

	private void Start() {
		// Inspector values are 1-based; for example, AreaIndex 1 becomes 0 and indexes the first
		// area.
		StageIndex -= 1;
		AreaIndex -= 1;
		GameCurrentData.StageIndex = this.StageIndex;
		GameCurrentData.AreaIndex = this.AreaIndex;
		GameCurrentData.EventID = this.EventID;
		GameCurrentData.IsEditMode = true;
		
		Debug.Log("Start Edit");
		
		start_game = 2.0f;
		EnableDrag();
	}
	
	private void Update() {
	
		if (top.isFinishedLoading == true)
		{
			// gameLoaded ensures the open request goes out only once.
			if (gameLoaded == false)
			{
				gameLoaded = true;
				DataRequest request = null;
				if(this.makety == STAGE_MAKE_TYPE.STAGE)
				{
					request = new DataRequest(DataRequest.REQUEST_NAME.STAGE_OPEN);
                    GameCurrentData.battle = BATTLE_TYPE.STAGE;
				}
				else
				{
					request = new DataRequest(DataRequest.REQUEST_NAME.EVENT_OPEN);
                    GameCurrentData.battle = BATTLE_TYPE.EVENT;
				}
				
				stageOpenParam param = new stageOpenParam();
				param.AreaID = DataMaster.instance.userData.stageData.areas[this.AreaIndex].id;
				param.StageID = DataMaster.instance.userData.stageData.areas[this.AreaIndex].stages[this.StageIndex].id;
				param.FriendID = this.FriendID;
				param.EventID = this.EventID;
				param.FriendMonsterID = this.FriendMonsterID;
				param.PartyID = this.PartyID;
				
				gameDataObject dao = new gameDataObject();
				
				request.SetParam(param);
				request.dataObject = dao;
				
				// The reply is delivered by name to OnStageOpenOK on this game object.
				DataControl.inst.StartRequest(request, this.gameObject, "OnStageOpenOK");
			}
		}
		
        // Once play begins, this object deactivates, which stops its Update and touch handling. In
        // set-up, drag icons are enabled once.
        if (HomeMain.home != null) {
            if (HomeMain.home.game_state == GAME_STATE.PLAY) {
                this.gameObject.SetActive(false);
            } else if (HomeMain.home.game_state == GAME_STATE.SET) {
                if (enemyDragEnabled == false) {
                    HomeMain.home.eManager.EnableDragIcons();
                    enemyDragEnabled = true;
                }
            }
        }
	}
	
	private void OnStageOpenOK()
	{
		GameCurrentData.StageIndex = StageIndex;
		GameCurrentData.AreaIndex = AreaIndex;
		
		//ok game will start here!
		GameCurrentData.friendCharID = FriendMonsterID;
		GameCurrentData.friendCharLvl = FriendMonsterLVL;
		
		Destroy(top.gameObject);
		
		main.gameObject.SetActive(true);
		gui.SetActive(true);
		rtscam.gameObject.SetActive(true);
	}

	/// <summary>
	/// Shows each enemy unit, draws its drag lines and restarts its AI path from a copy of
	/// goOnPath. Each character is parented under the unit's centerObj so it moves with it. Setting
	/// isMovingEnemy then enables unit path dragging in the touch handlers.
	/// </summary>
	public void MoveEnemy(string v) {

		for (int i = 0; i < UnitManager.instance.enemyUnits.Count; i++) {
			UnitObject u = UnitManager.instance.enemyUnits[i];
			u.UnHideUnit();
			u.MakeDragLines();
			u.SetAIPath(new List<Vector3>(u.goOnPath));
			for (int j = 0; j < u.units.Count; j++) {
				u.units[j].gchar.gameObject.transform.parent = u.centerObj.transform;
			}
		}
		isMovingEnemy = true;

		UnitManager.instance.EndPlaceTroops();

		UnitManager.instance.OnScaleChanged(RTSCam3.instance.cam_height, true);
	}

	protected override bool TouchDownGUI(Ray guiray, int index, Vector2 pos) {

        // The base GUI gets the first chance to consume the touch, then map objects, then unit
        // dragging.
        if (base.TouchDownGUI(guiray, index, pos) == true) {
            return true;
        }

        #region "test2"
        Ray r = Camera.main.ScreenPointToRay(pos);
        RaycastHit rhit;
        // A map object is picked only while the camera is enabled and no other drag is on.
        // Disabling the camera keeps the drag from also panning. The hit collider is assumed to
        // carry a MapObject.
        if(RTSCam3.instance.enabled && (BaseMain.binst.isDragOn == false) && Physics.Raycast(r, out rhit, Mathf.Infinity, BaseMain.MASK_MAPOBJ))
        {
            MapObject mymo = rhit.collider.gameObject.GetComponent<MapObject>();
            
            RTSCam3.instance.enabled = false;
            isDraggingObject = true;
            DragObjectManager.dragState = DRAG_STATE.DRAGGABLE;
            _mSelectedObj = mymo;
            previousPosition = _mSelectedObj.transform.position;
            GridManager.instance.ToggleCells(_mSelectedObj.grids, true);
            
            return true;
        }
        #endregion

		if (isMovingEnemy == false)
			return false;
		
		RTSCam3.instance.enabled = true;
		
        // A touch from a different finger drops the unit being dragged.
        if (draggingUnit != null && index != dragIndex) {
            draggingUnit = null;
            dragIndex = -1;
        } else if (RTSCam3.instance.enabled) {
            //pos cannot start off too far from own group

            //click unit or place
            Ray ray = Camera.main.ScreenPointToRay(pos);
            RaycastHit hit;

            // innerscalepos is 0 at camera height 100 or below and 1 at 3100 or above, so 1600
            // gives 0.5. That fraction goes to TweenFunc.linear between 70 and 280, and half the
            // result is the pick radius.
            float innerscalepos = Mathf.Clamp((RTSCam3.instance.cam_height - 100) / 3000f, 0, 1);
            float startdist = TweenFunc.linear(70f, 280f, innerscalepos) / 2;

            bool didhit = false;
            Vector3 enemypos = Vector3.zero;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, BaseMain.MASK_GRID)) {

                UnitObject closestUnit = null;
                enemypos = hit.point;
                List<UnitObject> units = HomeMain.home.unitManager.GetTargetUnits(CHAR_SIDE.ATTACKER);
                float d = 0;
                float min = float.MaxValue;
                // Picks the nearest living attacker unit within the pick radius of the tap; on a
                // tie, the first one found wins.
                foreach (UnitObject u in units) {
                    if (u.isAllDead == true)
                        continue;
                    d = Vector3.Distance(u.centerObj.transform.position, enemypos);
                    if (d <= startdist && d < min) {
                        min = d;
                        closestUnit = u;
                    }
                }
                //make sure no pathing happens after tapping up
                if (closestUnit != null) {
                    // The camera is turned off so the path drag does not pan the view.
                    RTSCam3.instance.enabled = false;

                    draggingUnit = closestUnit;
                    draggingUnit.DragPathStart(enemypos);
                    dragIndex = index;
                }
            }
        }

		return false;
	}

	protected override bool TouchMoveGUI(int index, Vector2 pos) {

		// Two-finger touches and pinches are left to camera handling.
		if (is2Touch)
			return false;

		if (isPinching == true)
            return false;
		
		bool b = base.TouchMoveGUI(index, pos);
        if (touch3dobj != null) {
            touch3dobj.OnTouchMove(index, pos);
        }

		if (isMovingEnemy == true)
		{
			if (draggingUnit != null)
			{
				Ray ray = Camera.main.ScreenPointToRay(pos);
		        RaycastHit hit;
		        if (Physics.Raycast(ray, out hit, Mathf.Infinity, BaseMain.MASK_GRID)) {
					draggingUnit.DragPathSet(hit.point);
		        }
			}
		}

        // Object dragging is abandoned if the shared drag flag turns on.
        if (isDraggingObject) {
            if (BaseMain.binst.isDragOn == false) {
                Obj1ToCursor(pos);
            } else {
                isDraggingObject = false;
            }
		}
		
		return false;
	}

    /// <summary>
    /// Moves the object to the parent of the grid cell under the finger. Hits that are not tagged
    /// "Grid" leave it where it is.
    /// </summary>
    private void Obj1ToCursor(Vector2 pos) {
        Ray r = Camera.main.ScreenPointToRay(pos);
        RaycastHit hit;
        if (Physics.Raycast(r, out hit, Mathf.Infinity, BaseMain.MASK_GRID))
        {
            if(hit.collider.gameObject.tag.Equals("Grid"))
            {
                _mSelectedObj.gameObject.transform.position = hit.collider.gameObject.transform.parent.position;
                return;
            }
        }
    }

	protected override bool TouchUpGUI(int index, Vector2 pos, TapType ty) {
        bool b = base.TouchUpGUI(index, pos, ty);

		// Touch state is cleared and the camera re-enabled before any early return.
		bool boldis2 = is2Touch;
		is2Touch = false;
		touchIndex = -1;

		RTSCam3.instance.enabled = true;
		
		if (isPinching == true || boldis2 == true)
			return b;
		
		if (isMovingEnemy == true)
		{	
			if (draggingUnit != null)
			{
                // A single tap discards the drawn path. Any other release ends the path at the
                // grid hit, or at Vector3.zero if the ray misses.
                if (ty == TapType.SINGLE) {
                    draggingUnit.DragPathClear();
                    draggingUnit = null;
                    dragIndex = -1;
                } else {
                    Vector3 enemypos = Vector3.zero;
                    //click unit or place
                    Ray ray = Camera.main.ScreenPointToRay(pos);
                    RaycastHit hit;
                    if (Physics.Raycast(ray, out hit, Mathf.Infinity, BaseMain.MASK_GRID)) {
                        enemypos = hit.point;
                    }
                    draggingUnit.DragPathEnd(enemypos, null, null);
                    draggingUnit = null;
                    dragIndex = -1;
					
					return b;
                }
			}
		}
		
		#region "test2"
		// Final placement moves the object to the cell under the finger, reverts to its starting
		// position if CheckCanDrop refuses, then snaps it to the grid.
		if(isDraggingObject)
		{
            Obj1ToCursor(pos);
            canDropHere = GridManager.instance.CheckCanDrop(_mSelectedObj);

            if (canDropHere == false) {
                _mSelectedObj.transform.position = previousPosition;
            }
            GridManager.instance.SnapToGrid(_mSelectedObj);
            
            isDraggingObject = false;
		}
		DragObjectManager.dragState = DRAG_STATE.FREE;
		#endregion

        return b;
	}

	public void SaveChanges(string v) {
        stageEditRequestParam param = new stageEditRequestParam();
        param.eventID = this.EventID;
        param.stageID = DataMaster.instance.userData.stageData.areas[this.AreaIndex].stages[this.StageIndex].id;
        // pos, rot and path are parallel lists in enemyUnits order. The rotation is truncated to
        // an int, so 179.9 becomes 179.
        param.nUnits = UnitManager.instance.enemyUnits.Count;
        int i = 0;
        foreach (UnitObject u in UnitManager.instance.enemyUnits) {
            Debug.Log("eu " + u.name + " " + i);
            Debug.Log("position: " + u.transform.position.x + " , " + u.transform.position.z);
            Debug.Log("rotation: " + u.centerObj.transform.localEulerAngles.y);
            Debug.Log("path: " + u.DragPathToString());
            param.pos.Add(u.transform.position);
            param.rot.Add((int)u.centerObj.transform.localEulerAngles.y);
            param.path.Add(u.DragPathToString());
            i++;
        }
        int kk = 0;
        // Attacker buildings come first, then enemy buildings, and nTowers counts both.
        List<MapBuilding> tlist = BuildingManager.instance.GetAllTargets(CHAR_SIDE.ATTACKER);
        foreach (MapBuilding t in tlist) {
            param.twr_uid.Add(t.uniqueID);
            param.twr_start.Add(t.transform.position);
            kk++;
        }
        tlist = BuildingManager.instance.GetAllTargets(CHAR_SIDE.ENEMY);
        foreach (MapBuilding t in tlist) {
            param.twr_uid.Add(t.uniqueID);
            param.twr_start.Add(t.transform.position);
            kk++;
        }
        param.nTowers = kk;

        DataRequest request = null;
        if (this.makety == STAGE_MAKE_TYPE.STAGE)
        {
            request = new DataRequest(DataRequest.REQUEST_NAME.STAGE_EDIT);
        }
        else
        {
            request = new DataRequest(DataRequest.REQUEST_NAME.EVENT_EDIT);
        }

        request.SetParam(param);
        request.dataObject = new DataObject();
        
        // The server reply is delivered by name to StageSavedOK.
        DataControl.inst.StartRequest(request, this.gameObject, "StageSavedOK");

	}

    private void StageSavedOK() {
        Debug.Log("stage saved");
    }
}
