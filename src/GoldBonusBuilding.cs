/*
 * A destructible building that adds its gold value to the home bonus gold when destroyed, then
 * zeroes that value.
 */
using UnityEngine;

public class GoldBonusBuilding : MapBuilding
{
	public int getGold = 1000;

	protected override void OnDestroyed()
	{
		base.OnDestroyed();
		HomeMain.home.BonusGoldGet += getGold;
		getGold = 0;
	}

	public void SetAttrib(float gold, float _hp)
	{
		HP = _hp;
		hp = HP;

		getGold = (int)gold;
	}
}
