/*
 * On each tick between Delay and Duration, freezes living, non-hiding enemy characters within
 * Radius that are not already stunned.
 */
using UnityEngine;
using System.Collections.Generic;

public class FreezeSkill : GameSkill
{
	
	public override void Proc()
	{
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
					if( target.state==CHAR_STATE.DEAD || target.myUnit.status==UNIT_STATUS.HIDING )
						continue;
					c_pos = target.ground_tf.position;
					c_pos.y = 0.0f;
					// Freeze time is the remaining skill time plus 0.5 s; at elap 0.5 with
					// Duration 2 it is 2 s.
					dist = Vector3.Distance( r_pos, c_pos);
					// Characters still stunned are not frozen again, so a freeze never refreshes.
					if( dist<Radius && target.stun_time <= 0) 
						target.Freeze( Duration-elap+0.5f);
				}
				ict = 0;
			}
		}
		
		base.Proc();
	}
}
