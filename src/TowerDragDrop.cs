/*
 * Drags a tower card onto the right half of the grid. Moving past 10 screen units makes the card
 * sprite transparent. The tower then snaps to each hovered grid cell that GridManager accepts, and
 * the first valid cell swaps the card for the tower. Release keeps the tower if the drag lasted
 * over 0.1 s and the spot still passes CheckCanDrop, and hands the card to DefenseMain. Otherwise
 * the tower hides and the card reappears. Once isDone is set, every touch is ignored.
 */
using UnityEngine;

public class TowerDragDrop : xUITouchable
{
	
	private Vector2 touchStart;
	private float dragDist;
	private Vector3 dropPoint;
	private float touchTime;
	private bool dragStarted = false;
	
	private Color tpcol;
	private Color origCol;
	
	public MapObject maptower;
	
	public BaseMain main;
	
	public GameObject uicard;
	
	
	protected override void Awake ()
	{
		base.Awake ();
		origCol = sprite.color;
		tpcol = new Color (1, 1, 1, 0);
		isDone = false;
		isOnMap = false;
	}
	
	float dragTimeStart;
	public bool isDone = false;
	public bool isOnMap = false;
	public override void OnTouchDown (int index, Vector2 p)
	{
		base.OnTouchDown (index, p);
		if(isDone)return;
		touchStart = p;
		touchTime = Time.time;
		dragStarted = false;
		
		main.isDragOn = true;
		dragTimeStart = Time.time;
	}
	
	public override void OnTouchUp (int index, Vector2 p, TapType ty)
	{
		base.OnTouchUp (index, p, ty); 
		
		if(isDone)return;
		main.isDragOn = false;
		dragStarted = false;
		
		// Restores the sprite colour that was made transparent when the drag began.
		sprite.color = origCol;
		float d = Time.time - dragTimeStart;
		if (d > 0.1f && isOnMap && maptower.transform.position != Vector3.zero) {	
			bool ok = GridManager.instance.CheckCanDrop (maptower);
			if (ok) {
				DefenseMain.inst.FixScrollList (uicard);
			} else {
				maptower.transform.parent.gameObject.SetActive (false);
				isOnMap = false;
				uicard.SetActive (true);
			}
		} else {
			maptower.transform.parent.gameObject.SetActive (false);
			isOnMap = false;
			uicard.SetActive (true);
		}
		
	}
	
	
	public override void OnTouchMove (int index, Vector2 p)
	{
		base.OnTouchMove (index, p);
		if(isDone)return;
		dragDist = Vector2.Distance (p, touchStart);
		if (!dragStarted && dragDist > 10) {
			dragStarted = true;
			sprite.color = tpcol;
		}
		if (dragStarted) {
			
			Ray ray = Camera.main.ScreenPointToRay (p);
			RaycastHit hit;
			
		if (Physics.Raycast (ray, out hit, Mathf.Infinity, BaseMain.MASK_GRID)) {
				if (hit.collider.gameObject.tag.Equals ("Grid")) {
					// Only cells whose parent lies past half the grid width, the right half,
					// accept the tower.
					if (hit.collider.gameObject.transform.parent.position.x > GridManager.instance.gridW / 2) {
						
					
						
						Vector3 pos_bk = maptower.transform.parent.position;
				
			
						dropPoint = hit.collider.gameObject.transform.parent.position;
						dropPoint.y = 0;
			
						maptower.transform.parent.position = dropPoint;
				
						
						bool ok = GridManager.instance.CheckCanDrop (maptower);
						// A rejected cell puts the tower back where it was, so a bad hover leaves
						// it in place.
						if (!ok) {
							dropPoint = pos_bk;
							maptower.transform.parent.position = pos_bk;
						} else {
							if (!isOnMap) {
				
								isOnMap = true;
								
								uicard.SetActive (false);
								maptower.transform.parent.gameObject.SetActive (true);		
							}
						}
			
						
					}
					
				}
			}
		}
	}
}
