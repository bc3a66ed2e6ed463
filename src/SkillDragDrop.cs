/*
 * Drag handler for a skill card. A press resets the effect area to the origin. Moving past 10
 * screen units shows the area and snaps it to the grid hit point. On release, the skill fires
 * through the card and the skill manager if the hold lasted over half a second and the area left
 * the origin; otherwise the card is marked ready again.
 */
using UnityEngine;

public class SkillDragDrop : xUITouchable
{
	private Vector2 touchStart;
	private float dragDist;
	private Vector3 dropPoint;
	private float touchTime;
	private bool dragStarted = false;
	
	private Color tpcol;
	private Color origCol;
	private float dragTimeStart;
	
	protected override void Awake ()
	{
		base.Awake ();
		origCol = sprite.color;
		tpcol = new Color (1, 1, 1, 0);
	}
	
	public GameObject effectArea;
	
	public CardHolderCard uiCard;
	
	Vector3 moveTarget = Vector3.zero;
	
	
	public override void OnTouchDown (int index, Vector2 p)
	{
		base.OnTouchDown (index, p); 
		touchStart = p;
		touchTime = Time.time;
		dragStarted = false;
		BaseMain.binst.isDragOn = true;
		dragTimeStart = Time.time;
		// The origin marks that no grid hit has happened yet; OnTouchUp fires only when the area
		// has moved off it.
		effectArea.transform.position = Vector3.zero;
		uiCard.skillReady = 0;
		
	}
	
	//tapは使えない。クールタイムあるから。
	public override void OnTouchUp (int index, Vector2 p, TapType tap)
	{
		base.OnTouchUp (index, p, tap); 
		float d = Time.time - dragTimeStart;
		if (d > 0.5f && effectArea.transform.position != Vector3.zero) {
			uiCard.UseSkill (CHAR_SIDE.ATTACKER);
			// Card level counts from 1 here, so level 1 reads skillGrade[0].
			HomeMain.home.skillMan.Activate (uiCard.card.id, 
				uiCard.card.data.skillID, 
				uiCard.card.data.skillGrade [uiCard.card.level - 1], 
				1, uiCard.card.data.element,
				CHAR_SIDE.ATTACKER,
				dropPoint, 
				uiCard.unitObject.cpicture, moveTarget);
		} else
			uiCard.skillReady = 1;	
		dragStarted = false;
		effectArea.SetActive (false);	
		BaseMain.binst.isDragOn = false;
	}
	
	public override void OnTouchMove (int index, Vector2 p)
	{
		base.OnTouchMove (index, p); 
		dragDist = Vector2.Distance (p, touchStart);
		if (!dragStarted && dragDist > 10) {
			dragStarted = true;
			effectArea.SetActive (true);
		}
		if (dragStarted) {
			Ray ray = Camera.main.ScreenPointToRay (p);
			RaycastHit hit;
			if (Physics.Raycast (ray, out hit, Mathf.Infinity, BaseMain.MASK_GRID)) {
				dropPoint = hit.point;
				// Flattened so the skill lands on the plane y = 0.
				dropPoint.y = 0;
				effectArea.transform.position = dropPoint;
			}
		}
	}
}
