/*
 * Offers crystals to cover a gold or lumber shortfall: the caller fills one cost row with
 * SetGoldAmount or SetOreAmount, which hides the other row, and the popup closes with ret 2 on
 * purchase or 1 on cancel.
 */
using UnityEngine;

public class DLGBuyWithCrystal : CommonPopup
{
	public shadowText oreCost;
	public shadowText goldCost;
	public shadowText crystalCost;
	public shadowText msg1;

	public void SetGoldAmount(int gold, int crystal)
	{
		oreCost.transform.parent.gameObject.SetActive(false);
		// N0 adds group separators, so 1800 shows as +1,800.
		goldCost.SetText("+" + gold.ToString("N0"));
		crystalCost.SetText(crystal.ToString("N0"));
		msg1.SetText(LocalStrings.getText("NOT_ENOUGH_GOLD"));
	}

	public void SetOreAmount(int ore, int crystal)
	{
		goldCost.transform.parent.gameObject.SetActive(false);
		oreCost.SetText("+" + ore.ToString("N0"));
		crystalCost.SetText(crystal.ToString("N0"));
		msg1.SetText(LocalStrings.getText("NOT_ENOUGH_ORE"));
	}

	public void DoCrystalPurchase()
	{
		ret = 2;
		Close(string.Empty);
	}

	public void CancelPurchase()
	{
		ret = 1;
		Close(string.Empty);
	}
}
