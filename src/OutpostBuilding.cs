/*
 * On destruction in scene 1, updates type-1 stars and the outpost-loss count for the building's
 * side.
 */
using UnityEngine;

public class OutpostBuilding : MapBuilding
{
	protected override void OnDestroyed ()
	{
		base.OnDestroyed ();
		if (GameCurrentData.SceneID==1)
		{
			if ( side == CHAR_SIDE.ATTACKER )
			{
				HomeMain.home.RemStar (center, 1);
				// Attacker losses and losses on the other side are counted separately.
				BuildingManager.instance.attackerOutpostDestroyed++;
			}
			else
			{
				HomeMain.home.AddStar (center, 1);
				BuildingManager.instance.enemyOutpostDestroyed++;
			}
		}
	}
}
