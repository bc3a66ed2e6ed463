/*
 * Sweeps the skill toward MoveTarget and hits each enemy character at most once, when the moving
 * skill passes within Radius. Standing enemy buildings in range take Damage on every tick. Init
 * takes a snapshot of living, non-hiding enemies, and Proc, on ticks of inc seconds during the
 * halved Duration, checks them against the current position and removes those it hits.
 */
using UnityEngine;
using System.Collections.Generic;

public class DirectionDamageSkill2 : GameSkill
{

	public GameObject mEffect;
	
	private Vector3 dir;
	private Vector3 origPos;
	private float mvspd;
	private float mvdist;
	
	private float DamageDur = 1.0f;
	
	private List<GameCharacter> possibleTarg;
	
	
	public override void Init( CHAR_SIDE _side)
	{
		base.Init(_side);
		DamageDur = Duration;
		
		Duration = Duration/2.0f;
		
 		origPos = transform.position;
		dir = MoveTarget-origPos;
		mvdist = dir.magnitude;
		dir.Normalize();
		mvspd = mvdist/Duration;
		
		
		// Characters that appear after Init are never in this list, so they cannot be hit.
		possibleTarg = new List<GameCharacter>();
		List <GameCharacter> targets = CharManager.instance.GetTargets(side);
		foreach( GameCharacter target in targets) 
		{
			if( target.state==CHAR_STATE.DEAD || target.myUnit.status==UNIT_STATUS.HIDING )
				continue;
		
			possibleTarg.Add(target);
                }
	}
	// do this skill
	public override void Proc()
	{	
		dt = Time.deltaTime;			
		if( elap<Duration) 
		{
		
			ict += dt;
			if( ict >= inc ) 
			{							
				float dist=0.0f;
					Vector3 c_pos;
					// Iterating backward lets RemoveAt drop a hit character without skipping the
					// next one.
					for(int i = possibleTarg.Count-1; i>=0; i--)
					{
						GameCharacter target = possibleTarg[i];
						// Dead or hiding characters stay in the list and are checked again on
						// later ticks.
						if( target.state==CHAR_STATE.DEAD || target.myUnit.status==UNIT_STATUS.HIDING )
							continue;
						c_pos = target.ground_tf.position;
						c_pos.y = 0.0f;
						
						// c_pos has its height zeroed but transform.position keeps its own, so the
						// skill's height adds to the measured distance.
						dist = Vector3.Distance( c_pos, transform.position);
						if( dist<Radius) 
						{	
							// Removing the character after the hit is what limits each character
							// to one hit.
							target.TakeDamage( Damage, null, null, 0.8f, 50);
							possibleTarg.RemoveAt(i);
						}			
					}
				
				List <MapBuilding> targetBuildings = BuildingManager.instance.GetAllTargets(side);
				
				for( int i=0; i<targetBuildings.Count; ++i) 
				{
					MapBuilding targetBuilding = targetBuildings[i];
					if( targetBuilding.state>=BLD_STATE.DESTROYED ) 
						continue;

					// Buildings are never removed, so a building in range is hit on every tick.
					dist = Vector3.Distance( targetBuilding.center, transform.position);
					if( dist<=Radius) 					
						targetBuilding.TakeDamage( Damage);					
				}															
	        
	        
                                    ict = 0;
			}
		}
		
		transform.position += dir*(mvspd*Time.deltaTime);
		
		
		
		base.Proc();
	}
}
