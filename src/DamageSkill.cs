/*
 * Deals Damage on each tick to living, non-hiding enemy characters and to standing enemy buildings
 * within Radius of the skill, with distance measured on the ground plane.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageSkill : GameSkill
{	
	
	public override void Proc()
	{
		dt = Time.deltaTime;			
		if( elap>Delay && elap<Duration) 
		{
			ict += dt;
			// ict counts up to inc, which is one over Rate, and restarts from zero after each
			// pass, so passes happen every inc seconds while elap is between Delay and Duration.
			if( ict>=inc) 
			{				
				List <GameCharacter> targets = CharManager.instance.GetTargets(side);
				float dist=0.0f;
				Vector3 r_pos = tf.position;
				// Heights are zeroed so that only horizontal distance counts.
				r_pos.y = 0.0f;
				Vector3 c_pos;
				foreach( GameCharacter target in targets) 
				{
					if( target.state==CHAR_STATE.DEAD || target.myUnit.status==UNIT_STATUS.HIDING )
						continue;
					c_pos = target.ground_tf.position;
					c_pos.y = 0.0f;
					dist = Vector3.Distance( r_pos, c_pos);
					if( dist<Radius) {
						target.TakeDamage( Damage);
					}			
				}
					
				List <MapBuilding> targetBuildings = BuildingManager.instance.GetAllTargets(side);
				// Buildings are measured from their center to the flattened skill position, and
				// the edge counts as inside (<=), unlike the strict test for characters.
				c_pos = r_pos;
				for( int i=0; i<targetBuildings.Count; ++i) 
				{
					MapBuilding targetBuilding = targetBuildings[i];
					if( targetBuilding.state>=BLD_STATE.DESTROYED ) 
						continue;
					dist = Vector3.Distance( targetBuilding.center, c_pos);
					if( dist<=Radius) 					
						targetBuilding.TakeDamage( Damage);					
				}															
				ict = 0;					
			}
		}

		base.Proc();
	}
}
