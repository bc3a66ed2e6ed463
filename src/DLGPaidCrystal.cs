/*
 * Shows purchased crystals and free crystals, where free is the total minus purchased, clamped at
 * zero. For example, 50 total with 80 purchased shows 0.
 */
using UnityEngine;

public class DLGPaidCrystal : CommonPopup {
	public shadowText paid;
	public shadowText free;
	public override void Init() {
		base.Init();
		paid.SetText(LocalStrings.getText("NUMBER_CRYSTAL_PURCHASED")+"："+DataManager.inst.crystal_purchased);
		int free_c = (int)(DataManager.inst.crystals - DataManager.inst.crystal_purchased);
		if (free_c < 0) {
			free_c = 0;
		}
		free.SetText(LocalStrings.getText("FREE_CRYSTAL")+"："+free_c.ToString());
	}
}
