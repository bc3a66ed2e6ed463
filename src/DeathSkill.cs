/*
 * Kills enemy characters one at a time. After a 2-second wait, every 0.1 s it picks a random
 * living, non-hiding enemy within Radius, deals float.MaxValue damage to it and spawns DeathEffect
 * above it. Damage is read as the number of kills, so Damage 3 stops after three kills.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeathSkill : GameSkill
{
	private float kDelay = 2.0f;
	private int unitsKilled;
	
	public GameObject DeathEffect;
	
	public override void Proc()
	{
		dt = Time.deltaTime;			
		
		kDelay -= dt;
		
		// unitsKilled grows only when a target is found, so a check that finds no one is retried
		// 0.1 s later. This Proc does not call base.Proc, so elap and isFinished stay as Init left
		// them.
		if(kDelay<0 && unitsKilled < Damage)
		{
			
						List <GameCharacter> targets = CharManager.instance.GetTargets(side);
				float dist=0.0f;
				Vector3 r_pos = tf.position;
				r_pos.y = 0.0f;
				Vector3 c_pos;
				List<GameCharacter> possibleTargets = new List<GameCharacter>();
				foreach( GameCharacter target in targets) 
				{
					if( target.state==CHAR_STATE.DEAD || target.myUnit.status==UNIT_STATUS.HIDING )
						continue;
					c_pos = target.ground_tf.position;
					c_pos.y = 0.0f;
					dist = Vector3.Distance( r_pos, c_pos);
					if( dist<Radius) {
						possibleTargets.Add(target);
					}			
				}
				
				if(possibleTargets.Count > 0){
				
				unitsKilled =  unitsKilled +1;
				
					
					int rndNum = Random.Range(0, possibleTargets.Count);
					possibleTargets[rndNum].TakeDamage(float.MaxValue);
					
					// The effect appears 8 units above the victim's transform.
					Instantiate(DeathEffect, possibleTargets[rndNum]._transform.position + Vector3.up*8.0f, Quaternion.identity);
				}
			
			kDelay = 0.1f;
		}
	}
}
