/*
 * On each tick between Delay and Duration, sets PLAUGE with strength Damage on living, non-hiding
 * enemy characters within Radius that are not already in that state.
 */
using UnityEngine;
using System.Collections.Generic;


public class PlaugeSkill : GameSkill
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
					dist = Vector3.Distance( r_pos, c_pos);
					// Characters already in PLAUGE are not set again by later ticks; the length is
					// the remaining skill time plus 0.5 s.
					if( dist<Radius && target.being.being!=CHAR_BEING.PLAUGE) 
					{
						float dur = Duration-elap;
						if( dur<1.0f)
							dur = 1.0f;
						target.being.Set( CHAR_BEING.PLAUGE, Duration-elap+0.5f, Damage);
					}
				}
				ict = 0;
			}
		}
		
		base.Proc();
	}
}
