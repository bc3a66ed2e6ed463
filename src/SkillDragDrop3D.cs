/*
 * Skill icon in the 3D scene that shows itself only while both selected and ready; it grows in
 * over 0.3 s, then pulses its colour. Init must run before any other call: it copies the material,
 * loads the icon texture and skill data, and creates the hit-area and aim-line objects. Touch
 * moves supply a ground hit point. Update turns that point into an aim line from the unit's centre
 * and a drop point kept within the skill's drop range. Releasing, or calling EndSkillDrop, hides
 * both helpers.
 */
using UnityEngine;

public class SkillDragDrop3D : UI3DTouchable
{

	public Vector3 dropPoint;
	
	public GameObject effectArea;
	
	public CardHolderCard uiCard;
	
	public GameObject skillLine;
	public exSpriteBorder skillLineBorder;
	
	public skillDataCard skillDat;
	Material m;
	Color matCol;
	Vector3 origPos;
	Vector3 lowPos;
	Vector3 curPos;
	public bool isActive = false;
	public bool isSelected = false;
	float animUpTime;
	bool isAnimUp = false;
	public Vector3 moveTarget = Vector3.zero;
	float elap = 0;
	private ParticleSystem psys;
	private Vector3 drag_hpt;

	void Awake ()
	{
		// The grow animation runs from unit scale up to the scale the object starts with.
		lowPos = Vector3.one;
		origPos = transform.localScale;
		matCol = new Color (1, 1, 1, 1);
		isActive = false;
	}
	
	void Update ()
	{
		float dt = Time.deltaTime;
		elap += dt;
		if (isAnimUp) {
			animUpTime += dt;
			// Alpha follows t linearly while the scale eases in, so both finish together at 0.3 s.
			float t = Mathf.Clamp01 (animUpTime / 0.3f);
			curPos = Vector3.Lerp (lowPos, origPos, TweenFunc.easeInCirc (0, 1, t));
			transform.localScale = curPos;
			matCol.a = t;
			m.color = matCol;
			if (t >= 1) {
				isAnimUp = false;
				transform.localScale = origPos;
				matCol.a = 1;
				m.color = matCol;
			}
		}

		if (isSelected && isActive && !isAnimUp) {
	matCol.a = 0.8f;
				// Holds alpha at 0.8 and drives red and green together from the sine of elapsed
				// time.
				matCol.r = matCol.g =.7f + TweenFunc.easeInOutSine (0, 1, Mathf.Sin (elap * 5)) * .3f;
			m.color = matCol;
		}
		
		
		if (dragStarted) {
		
			
			// Clamps the aim point to droprange from the unit centre: with droprange 400, a hit
			// 500 away is pulled back to 400 along the same direction.
			Vector3 normvec = drag_hpt - uiCard.unitObject.centerObj.transform.position;
		float mag = normvec.magnitude;
		normvec.Normalize ();
		if (mag > skillDat.droprange) {
			drag_hpt = uiCard.unitObject.centerObj.transform.position + normvec * skillDat.droprange;
			mag = skillDat.droprange;
		}
					
		Vector3 forw = Vector3.right;
		float ang = Vector3.Angle (forw, normvec);
		
		//クロス積などを用いた300°と60°の解決
		Vector3 cross = Vector3.Cross (forw, normvec);
		// Vector3.Angle is unsigned, so the sign of the cross product's y separates the two sides;
		// the angle is positive when the aim points toward negative z.
		ang = (cross.y > 0.0f) ? ang : -ang;
			
			skillLine.transform.position = uiCard.unitObject.centerObj.transform.position + Vector3.up * 3;
			skillLine.transform.localEulerAngles = new Vector3 (90, ang, 0);
			// The line stops short of the hit radius: mag 300 and radius 50 give width 260.
			skillLineBorder.width = mag - skillDat.radius [0]+10;
			skillLineBorder.height = 15;
		
			//時転なら方向も回転させる
			if (skillDat.shapet == 1)
		{
				// The area is anchored at the unit centre and turned to the aim angle. moveTarget
				// lies at full drop range along the aim, whatever the drag length.
				effectArea.transform.position =  uiCard.unitObject.centerObj.transform.position;
		effectArea.transform.localEulerAngles = new Vector3 (0, ang+90 , 0);
		psys.startRotation = ang * Mathf.Deg2Rad;	
				dropPoint = effectArea.transform.position;
		dropPoint.y = 0;
		moveTarget = uiCard.unitObject.centerObj.transform.position + normvec * skillDat.droprange;
		} else {
			// The area is placed at the stored drop point, which is then refreshed from the
			// clamped hit point with y set to 0.
			effectArea.transform.position = dropPoint;
			dropPoint = drag_hpt;
			dropPoint.y = 0;
		}
		}
	}
	
	public void Init (CardHolderCard _uiCard)
	{
		uiCard = _uiCard;
		
		Renderer r = gameObject.GetComponent<Renderer> ();
		if (r != null) {
			m = new Material (r.sharedMaterial);	
			// D4 pads the id to four digits, so skill 12 loads sk_0012.
			m.mainTexture = DownloadManager.LoadTexture ("images/skill/icon/sk_" + uiCard.card.data.skillID.ToString ("D4"), 1);
			r.material = m;	
		}
		gameObject.SetActive (false);
		
		
			
		skillDat = DataMaster.instance.skillData.GetCardDataByID (uiCard.card.data.skillID);	
	
			
		// Shape 1 gets the box area prefab; any other shape gets the round one.
		if (skillDat.shapet == 1) {
			effectArea = Instantiate (Resources.Load ("prefabs/util/skill_hit_area_box")) as GameObject;
			effectArea.SetActive (false);
		} else {
			effectArea = Instantiate (Resources.Load ("prefabs/util/skill_hit_area")) as GameObject;
			effectArea.SetActive (false);
		}
		
			psys = effectArea.GetComponent<ParticleSystem> ();
		
		if (skillDat.shapet == 0)
		{
		// Shape 0 scales particle size with the hit radius. Other shapes stretch lifetime with
		// range instead: 1.2 s at droprange 400 and 0.6 s at 200.
		psys.startSize = skillDat.radius [0] *2.7f;
		}
		else
		{
			psys.startLifetime = 1.2f * (skillDat.droprange / 400f);
		}
		
		
		skillLine = Instantiate (Resources.Load ("prefabs/util/skillLine")) as GameObject;
		skillLineBorder = skillLine.GetComponent<exSpriteBorder> ();
		skillLine.SetActive (false);
	}
	
	public void OnFlagSelected (bool sel)
	{
		isSelected = sel;
		if (!sel) {
			gameObject.SetActive (false);
		} else {
			if (isActive) {
				AnimateSkillOn ();
			}
		}
	}

	public void OnSkillReady (bool ready)
	{
		isActive = ready;
		if (ready) {
			AnimateSkillOn ();
		} else {
			gameObject.SetActive (false);
		}
	}
	
	void AnimateSkillOn ()
	{
		// If not selected, a ready signal only records isActive; a later OnFlagSelected(true)
		// starts the animation.
		if (isSelected) {
		gameObject.SetActive (true);
		isAnimUp = true;
		curPos = lowPos;
		animUpTime = 0;
		transform.localScale = curPos;
		matCol.a = 0;
		m.color = matCol;
		}
	}
	
	public override void OnTouchDown (int index, Vector2 p)
	{
		base.OnTouchDown (index, p); 
		// Moving the area to the origin clears the last aim before a new drag.
		effectArea.transform.position = Vector3.zero;
		BaseMain.binst.isDragOn = true;
	}
	
	
	public override void OnTouchUp (int index, Vector2 p)
	{
		base.OnTouchUp (index, p); 
		
			EndSkillDrop ();
	
	}
	
	public void EndSkillDrop ()
	{
		
		BaseMain.binst.isDragOn = false;
		effectArea.SetActive (false);	
		skillLine.SetActive (false);
	}
	
	
	public override void OnTouchMove (int index, Vector2 p)
	{
		base.OnTouchMove (index, p); 
		
		if (!dragStarted && dragDist > 10) {
			dragStarted = true;
			effectArea.SetActive (true);
			skillLine.SetActive (true);
			
			skillLine.transform.position = uiCard.unitObject.centerObj.transform.position + Vector3.up * 3;
		}
		if (dragStarted) {
			
			Ray ray = Camera.main.ScreenPointToRay (p);
			RaycastHit hit;
			if (Physics.Raycast (ray, out hit, Mathf.Infinity, BaseMain.MASK_GRID)) {
				// A miss keeps the previous aim point.
				drag_hpt = hit.point;
			}
		}
	}
	
	public void FakeTouchMove (int index, Vector2 p)
	{
		// Starts the drag at once, skipping the 10-unit distance check.
		dragStarted = true;
		effectArea.SetActive (true);
		skillLine.SetActive (true);
		skillLine.transform.position = uiCard.unitObject.centerObj.transform.position + Vector3.up * 3;
		
		if (dragStarted) {
			
			Ray ray = Camera.main.ScreenPointToRay (p);
			RaycastHit hit;
			if (Physics.Raycast (ray, out hit, Mathf.Infinity, BaseMain.MASK_GRID)) {
				drag_hpt = hit.point;
			}
		}
	}
}
