/*
 * Pays this building's ore into HomeMain's bonus total when the building is destroyed.
 */
using UnityEngine;

public class OreBonusBuilding : MapBuilding
{
	public int getOre = 1000;
	
	protected override void OnDestroyed ()
	{
		base.OnDestroyed ();
		// getOre is zeroed after payment, so a repeated call adds nothing.
		HomeMain.home.BonusOreGet += getOre;
		getOre = 0;
	}

	public void SetAttrib (float gold, float _hp)
	{
		HP = _hp;
		hp = HP;
		// The gold value is truncated to an int.
		getOre = (int)gold;
	}

}
