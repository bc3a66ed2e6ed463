/*
 * On each tick between Delay and Duration, gives HASTE to living, non-hiding allied characters
 * within Radius.
 */
using UnityEngine;
using System.Collections.Generic;

public class HasteSkill : GameSkill
{
	
	public override void Proc()
	{
		dt = Time.deltaTime;			
		if( elap>Delay && elap<Duration) 
		{
			ict += dt;
			if( ict>=inc) 
			{				
				List <GameCharacter> targets = CharManager.instance.GetAllies(side);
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
					// The effect lasts 10 s past the skill's remaining time, so Duration 2 at elap
					// 0.5 gives 11.5. Its strength is Damage/10, so Damage 3 gives 0.3.
					if( dist<Radius) 						
						target.being.Set( CHAR_BEING.HASTE, Duration-elap+10, Damage/10.0f);
				}
				ict = 0;
			}
		}
		
		base.Proc();
	}
}
