/*
 * Makes one damage pass against nearby living, non-hiding enemy characters and standing enemy
 * buildings on the first tick after Delay. It also shakes the camera briefly at 0.7 s on the
 * skill's clock.
 */
using UnityEngine;
using System.Collections.Generic;


public class RockFallSkill : GameSkill
{
	private bool DamageTaken;
	private bool shakeDone;
	public override void Proc()
	{
		dt = Time.deltaTime;			
		// DamageTaken closes this window after the first pass, so later ticks never start. With
		// the default starting ict, the pass comes about 0.1 s after Delay.
		if( elap>Delay && elap<Duration && !DamageTaken) 
		{
			ict += dt;
			if( ict>=inc) 
			{
				DamageTaken = true;
				List <GameCharacter> targets = CharManager.instance.GetTargets(side);
				float dist=0.0f;
				Vector3 r_pos = tf.position;
				r_pos.y = 0.0f;
				Vector3 c_pos;
				foreach( GameCharacter target in targets) 
				{
					if( target.state==CHAR_STATE.DEAD || target.myUnit.status==UNIT_STATUS.HIDING )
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
					if( dist<=Radius) 					
						targetBuilding.TakeDamage( Damage);					
				}															
				ict = 0;					
			}
		}
		
		// The shake runs on its own timer, whether or not the damage pass has happened.
		if(elap > 0.7f && !shakeDone)
		{
			shakeDone = true;
			RTSCam3.instance.Shake(.3f, 3.0f, 0.0f);
		}
		
		base.Proc();
	}
}
