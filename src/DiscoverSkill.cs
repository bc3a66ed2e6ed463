/*
 * Once, after Delay, reveals hidden enemy units within Radius. Each hiding unit with an
 * enRouteTime of 0 is switched to IDLE and every member takes Damage, and foundEffect is shown if
 * any unit was found.
 */
using UnityEngine;
using System.Collections.Generic;


public class DiscoverSkill : GameSkill
{
	public GameObject foundEffect;
	private bool isSearched;
	
	//*** Initialization
	//*** Note that Init() receives character side (_side : CHAR_SIDE)
	
	public override void Init( CHAR_SIDE _side)
	{
		base.Init(_side);
		
		// The effect starts hidden and is shown only when the search finds something.
		foundEffect.SetActive(false);
		isSearched = false;
	}

	//*** This is where each skill are at work.

	public override void Proc()
	{		
		dt = Time.deltaTime;			
		if( elap>Delay && !isSearched) 
		{					
				List <UnitObject> targets = UnitManager.instance.GetTargetUnits(side);
				float dist=0.0f;
				Vector3 r_pos = tf.position;
				r_pos.y = 0.0f;
				Vector3 c_pos;
				foreach( UnitObject target in targets) 
				{					
					c_pos = target.centerObj.transform.position;
					c_pos.y = 0.0f;
					dist = Vector3.Distance( r_pos, c_pos);
					// Only units that are hiding and have enRouteTime equal to 0 qualify, and
					// distance is measured from the unit's centerObj on the ground plane.
					if( dist<Radius && target.status==UNIT_STATUS.HIDING && target.enRouteTime==0) 
					{
						target.status = UNIT_STATUS.IDLE;
						foreach(UnitChar unit in target.units)
						{
							unit.gchar.TakeDamage( Damage);
						}
                                                
                                                if(!foundEffect.activeSelf){
						foundEffect.SetActive(true);
                                                }
						
					}
				}
					

				// Set whether or not anything was found, so the search never repeats.
				isSearched = true;																				
		}
				
		base.Proc();
	}
}
