/*
 * Makes a touch into a select gesture: while it is held the drag flag and cancel button are on,
 * and on release OnSelect fires if the touch moved little.
 */
using UnityEngine;

public class CatapultSelector : UI3DTouchable {


	public System.Action OnSelect;
	Vector3 drag_hpt;

	public override void OnTouchDown(int index, Vector2 p) {
		base.OnTouchDown(index, p);
		BaseMain.binst.isDragOn = true;
		HomeMain.home.ShowCancel(true);
	}

	public override void OnTouchUp(int index, Vector2 p) {
		base.OnTouchUp(index, p);

		float td = Time.time - dragTimeStart;

		// It counts as a select only if held longer than 0.01 s and dragged less than 20.
		if (td > 0.01f && dragDist < 20) {
			if (OnSelect != null) {
				OnSelect();
			}
		}

		BaseMain.binst.isDragOn = false;
		HomeMain.home.ShowCancel(false);
	}


	public override void OnTouchMove(int index, Vector2 p) {
		base.OnTouchMove(index, p);
	}
}
