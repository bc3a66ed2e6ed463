/*
 * Acts as a drag handle: once a drag passes 10, its parent follows the grid point under the touch,
 * and OnPostionUp fires on each such move and on release.
 */
using UnityEngine;

public class CatapultTargetSet : UI3DTouchable {

	public System.Action OnPostionUp;
	Vector3 drag_hpt;

	public override void OnTouchDown(int index, Vector2 p) {
		base.OnTouchDown(index, p);
		BaseMain.binst.isDragOn = true;
		HomeMain.home.ShowCancel(true);
	}

	public override void OnTouchUp(int index, Vector2 p) {
		base.OnTouchUp(index, p);

		if (OnPostionUp != null) {
			OnPostionUp();
		}

		BaseMain.binst.isDragOn = false;
		HomeMain.home.ShowCancel(false);
	}


	public override void OnTouchMove(int index, Vector2 p) {
		base.OnTouchMove(index, p);

		if (!dragStarted && dragDist > 10) {
			dragStarted = true;
		}

		if (dragStarted) {

			Ray mouseRay = Camera.main.ScreenPointToRay((Vector3)p);
			RaycastHit hit;
			// Only hits on the grid layer count, so the target stays put over anything else.
			if (Physics.Raycast(mouseRay, out hit, Mathf.Infinity, BaseMain.MASK_GRID)) {
				this.transform.parent.position = hit.point;
				if (OnPostionUp != null) {
					OnPostionUp();
				}
			}
		}
	}
}
