/*
 * Draws a minimap on layer 8 with arrow markers for units, a marker for the selected unit and a
 * marker for the camera focus, all parented to this object. Init loads the prefabs and sets the
 * static instance, so it must run before Proc, AddUnit or selectUnit. Proc runs every frame but
 * moves markers only once per RefreshTime, mapping world x/z onto a MapW by MapH local rectangle
 * centred on the grid. A unit can request a flash by setting omapeffect, which the next refresh
 * consumes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Marker state. vis mirrors the GameObject's active flag so SetActive is called only on changes,
/// and col keeps the sprite's starting colour so it can be restored after a blink.
/// </summary>
public class OMapPeg{
	public GameObject go;	
	public GameCharacter chr;
	public bool vis;
	public UnitObject unit;
	/// <summary>
	/// Counts down by RefreshTime on each refresh, not by real time.
	/// </summary>
	public float blink_time = 0f;
	public exSprite spr;
	public Color col;
}

public class UnitPeg{
	public GameObject go;	
	public UnitObject uobj;
}

public class OverviewMap : MonoBehaviour {
	public const int OMAP_BLINK = 1;
	GameObject uPeg,ePeg;
	GameObject uUnitPeg,eUnitPeg;
	List<OMapPeg> uPegs;
	List<OMapPeg> ePegs;
	List<OMapPeg> uArrows;
	List<OMapPeg> eArrows;
	GameObject unitPeg;
	UnitPeg uselected;
	GameObject cameye;
	Color randCol;

	public static OverviewMap instance = null;
	void OnDestroy(){
		instance = null;
	}

	public float RefreshTime = 0.5f;
	float dt;
	/// <summary>
	/// Accumulates frame time. It resets to 0 rather than subtracting RefreshTime, so any time past
	/// the threshold is dropped.
	/// </summary>
	float inc;

	public float MapW = 200f;
	public float MapH = 105f;
	// Use this for initialization
	public void Init () {
		Debug.Log("Init overmap");
		instance = this;

		randCol = new Color(1f, 1f, 1f, 1f);

		uPeg = Resources.Load("gui/game/omap/uPeg") as GameObject;
		ePeg = Resources.Load("gui/game/omap/ePeg") as GameObject;
		uUnitPeg = Resources.Load("gui/game/omap/uUnitPeg") as GameObject;
		eUnitPeg = Resources.Load("gui/game/omap/eUnitPeg") as GameObject;

		uPegs = new List<OMapPeg>();
		ePegs = new List<OMapPeg>();

		uArrows = new List<OMapPeg>();
		eArrows = new List<OMapPeg>();

		unitPeg = Resources.Load("gui/game/omap/unitPeg") as GameObject;
		uselected = new UnitPeg();

		uselected.go = GameObject.Instantiate(unitPeg) as GameObject;
		uselected.go.SetActive(false);
		uselected.go.layer = 8;
		uselected.go.transform.parent = this.transform;
		uselected.uobj = null;

		cameye = GameObject.Instantiate(Resources.Load("gui/game/omap/cameye")) as GameObject;
		cameye.SetActive(true);
		cameye.layer = 8;
		cameye.transform.parent = this.transform;
	}

	public void Proc(){
		dt = Time.deltaTime;
		inc+=dt;
		if(inc > RefreshTime){
			inc = 0;
			foreach(var p in uArrows){
				SetUnitPegPos(p);
			}
			foreach(var p in eArrows){
				SetUnitPegPos(p);
			}

			if(uselected.uobj != null){
				SetUnitPos();
			}
			if(cameye != null){
				// Example with a 100 by 50 grid and the default 200 by 105 map: focus (x 75, z 10)
				// gives (75, 40), then (25, 15) after centring, then local (-50, 31.5). World x is
				// negated and world z is flipped against gridH.
				var pos = new Vector2(RTSCam3.instance.FocusPoint.x, GridManager.instance.gridH - RTSCam3.instance.FocusPoint.z);
				pos.x -= GridManager.instance.gridW/2;
				pos.y -= GridManager.instance.gridH/2;
				var perY = MapH / GridManager.instance.gridH;
				var perX = MapW / GridManager.instance.gridW;

				// z of -7 sits between character pegs at -5 and unit arrows at -10.
				cameye.transform.localPosition = new Vector3(-pos.x * perX, pos.y * perY, -7);
			}
		}
	}

	/// <summary>
	/// Linear scan that returns the first peg whose character has the given objID, or null.
	/// </summary>
	public OMapPeg GetPegByID(List<OMapPeg> l, int oid){
		foreach(var p in l){
			if(p.chr.objID == oid){
				return p;
			}
		}
		return null;
	}

	void SetUnitPos(){
		var pos = new Vector2(uselected.uobj.centerObj.transform.position.x, GridManager.instance.gridH - uselected.uobj.centerObj.transform.position.z);
		pos.x -= GridManager.instance.gridW/2;
		pos.y -= GridManager.instance.gridH/2;
		var perY = MapH / GridManager.instance.gridH;
		var perX = MapW / GridManager.instance.gridW;
		
		uselected.go.transform.localPosition = new Vector3(-pos.x * perX, pos.y * perY, -7);
	}
	public void SetScale(float cam_ht){
		if(cameye != null){
			float max = GameCurrentData.CAM_MODE_1_LOW;
			float min = GameCurrentData.CAM_MODE_1_HIGH;
			// Subtracts CAM_MODE_1_LOW from the height, divides by CAM_MODE_1_HIGH, and clamps the
			// result to 0..1 before passing it to TweenFunc.linear.
			float t = Mathf.Clamp((cam_ht - max) / min, 0f, 1f);

			float r = TweenFunc.linear(0.4f, 1.5f, t);
			cameye.transform.localScale = Vector3.one * r;
		}

	}
	void SetUnitPegPos(OMapPeg peg){
		// && binds tighter than ||, so only enemies are hidden while HIDING, but dead units of any
		// side are hidden. The early return also leaves a pending omapeffect untouched until the
		// unit is shown again.
		if(peg.unit.isAllDead || peg.unit.status == UNIT_STATUS.HIDING && peg.unit.side == CHAR_SIDE.ENEMY){
			if(peg.vis) { peg.go.SetActive(false); peg.vis = false; }
			return;
		}else{ if(!peg.vis) { peg.go.SetActive(true); peg.vis = true;}}

		if(peg.unit.omapeffect != 0){
			StartEffect(peg);
		}

		var pos = new Vector2(peg.unit.centerObj.transform.position.x, GridManager.instance.gridH - peg.unit.centerObj.transform.position.z);
		pos.x -= GridManager.instance.gridW/2;
		pos.y -= GridManager.instance.gridH/2;
		var perY = MapH / GridManager.instance.gridH;
		var perX = MapW / GridManager.instance.gridW;
		
		peg.go.transform.localPosition = new Vector3(-pos.x * perX, pos.y * perY, -10);
		// Attacker and non-attacker arrows face opposite ways, 180 degrees apart.
		if(peg.unit.side == CHAR_SIDE.ATTACKER){
			peg.go.transform.localEulerAngles = new Vector3(0, 0, -peg.unit.CurrentRotate);
		}else{
			peg.go.transform.localEulerAngles = new Vector3(0, 0, 180 -peg.unit.CurrentRotate);
		}
		
		// With 3.0 and RefreshTime 0.5, five refreshes show a random colour (2.5 down to 0.5), and
		// the sixth restores col. randCol is shared across pegs.
		if(peg.blink_time > 0f){
			peg.blink_time-=RefreshTime;
			randCol.r = UnityEngine.Random.Range(0f, 1f);
			randCol.g = UnityEngine.Random.Range(0f, 1f);
			randCol.b = UnityEngine.Random.Range(0f, 1f);
			peg.spr.color = randCol;
			if(peg.blink_time <= 0f){ 
				peg.blink_time = 0f; 
				peg.spr.color = peg.col;
			}
		}
	}
	void StartEffect(OMapPeg peg){
		// Only OMAP_BLINK has an effect, but any value is cleared so it fires once.
		int e = peg.unit.omapeffect;
		switch(e){
		case OMAP_BLINK:
			peg.blink_time = 3.0f;
			break;
		}
		peg.unit.omapeffect = 0;
	}
	void SetPegPos(OMapPeg peg){

		// The myUnit null check lets enemies without a unit stay visible.
		if(peg.chr.state == CHAR_STATE.DEAD || 
		   (peg.chr.side == CHAR_SIDE.ENEMY && peg.chr.myUnit != null && peg.chr.myUnit.status == UNIT_STATUS.HIDING)){
			if(peg.vis ){peg.go.SetActive(false); peg.vis = false;}
			return;
		}else{if(!peg.vis) { peg.go.SetActive(true); peg.vis = true;}}

		var pos = new Vector2(peg.chr.transform.position.x, GridManager.instance.gridH - peg.chr.transform.position.z);
		pos.x -= GridManager.instance.gridW/2;
		pos.y -= GridManager.instance.gridH/2;
		var perY = MapH / GridManager.instance.gridH;
		var perX = MapW / GridManager.instance.gridW;

		peg.go.transform.localPosition = new Vector3(-pos.x * perX, pos.y * perY, -5);
	}

	public void addChar(GameCharacter gc){
	}

	public void AddUnit(UnitObject unit){
		var uc = new OMapPeg();

		// Every side other than ATTACKER uses the enemy prefab and list.
		uc.go = GameObject.Instantiate(unit.side == CHAR_SIDE.ATTACKER ? uUnitPeg : eUnitPeg) as GameObject;

		uc.go.layer = 8;
		uc.go.transform.parent = this.transform;
		uc.unit = unit;
		uc.spr = uc.go.GetComponent<exSprite>();
		uc.col = uc.spr.color;

		// Positions the marker at once instead of waiting for the next refresh. col is already
		// captured, so a blink started here restores correctly.
		SetUnitPegPos(uc);

		if(unit.side == CHAR_SIDE.ATTACKER){
			uArrows.Add(uc);
		}else{
			eArrows.Add(uc);
		}
	}

	public void selectUnit(UnitObject uo){
		uselected.uobj = uo;
		// A null unit hides the marker. Its position only updates on the next refresh.
		uselected.go.SetActive(uo != null);

	}

	public void RemoveChar(GameCharacter gc){
	}
}
