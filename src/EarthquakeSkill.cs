/*
 * Shakes the camera for the skill's Duration. On ticks while elap is between Delay and Duration,
 * it damages grounded enemy characters within Radius and hits enemy buildings in range for BldMult
 * times Damage.
 */
using UnityEngine;
using System.Collections.Generic;



public class EarthquakeSkill : DamageSkill
{
	public int BldMult=4;
	
	private bool shakeCam;
	
	public override void Proc()
	{
		// Runs on the first Proc call only.
		if(!shakeCam){
			shakeCam = true;
			RTSCam3.instance.Shake(Duration, 3.0f, 0.0f);
		}
	
		dt = Time.deltaTime;			
		if( elap>Delay && elap<Duration) 
		{
			ict += dt;
			if( ict>=inc) 
			{				
				List <GameCharacter> targets = CharManager.instance.GetTargets(side);
				float dist=0.0f;
				Vector3 r_pos = tf.position;
				r_pos.y = 0.0f;
				Vector3 c_pos;
				foreach( GameCharacter target in targets) 
				{
					// Air targets are skipped here, unlike in DamageSkill.
					if( target.state==CHAR_STATE.DEAD || target.myUnit.status == UNIT_STATUS.HIDING || target.targetType == TARGET_TYPE.AIR )
						continue;
					c_pos = target.ground_tf.position;
					
					
					c_pos.y = 0.0f;
					dist = Vector3.Distance( r_pos, c_pos);
					if( dist<Radius) 
						target.TakeDamage( Damage);
				}
				
				
					
				List <MapBuilding> targetBuildings = BuildingManager.instance.GetAllTargets(side);

				for( int i=0; i<targetBuildings.Count; ++i) 
				{
					MapBuilding targetBuilding = targetBuildings[i];
					if( targetBuilding.state>=BLD_STATE.DESTROYED ) 
						continue;
					dist = Vector3.Distance( targetBuilding.center, r_pos);
					// With BldMult 4 and Damage 3, each building hit deals 12.
					if( dist<=Radius) 					
						targetBuilding.TakeDamage( Damage*BldMult);					
				}															
				ict = 0;					
			}
		}
		
		// base.Proc here is DamageSkill.Proc. It also adds dt to ict and may run its own pass,
		// without the air filter or BldMult, before GameSkill.Proc advances elap.
		base.Proc();
	}
}
