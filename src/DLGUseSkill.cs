/*
 * Popup that keeps one card reference, which each Init resets to null.
 */
using UnityEngine;

public class DLGUseSkill : CommonPopup {

	public CardHolderCard card;

	public override void Init() {
		base.Init ();		
		card = null;		
	}
	public void UseSkill() {
		if (card!=null) {
		}
	}
}
