/*
 * Moves the skill in a straight line toward MoveTarget. It also hits, once, every living,
 * non-hiding enemy character and standing building near the line through the start point and
 * MoveTarget. Init halves Duration for the trip and keeps the full value as a damage multiplier,
 * while Proc moves the skill each frame and deals the hit on the first frame past the halved
 * Duration.
 */
using UnityEngine;
using System.Collections.Generic;

public class DirectionDamageSkill : GameSkill
{

	public GameObject mEffect;
	
	private Vector3 dir;
	private Vector3 origPos;
	private float mvspd;
	private float mvdist;
	
	private float DamageDur = 1.0f;
	
	public override void Init( CHAR_SIDE _side)
	{
		base.Init(_side);
		// The original Duration multiplies Damage, so Damage 3 with Duration 2 hits for 6 while
		// the trip lasts 1 s.
		DamageDur = Duration;
		
		Duration = Duration/2.0f;
		
 		origPos = transform.position;
		dir = MoveTarget-origPos;
		mvdist = dir.magnitude;
		dir.Normalize();
		mvspd = mvdist/Duration;
	}
	
	public float DistFromLine(Vector3 point)
	{	
	   // Perpendicular distance in the x-z plane from point to the infinite line through origPos
	   // and MoveTarget: the cross-product magnitude divided by the segment length. Points beyond
	   // either end still count. If both points share x and z, the result is NaN and fails every <
	   // test.
	   return Mathf.Abs((origPos.x-MoveTarget.x)*(MoveTarget.z-point.z)-(MoveTarget.x-point.x)*(origPos.z-MoveTarget.z))/Mathf.Sqrt(Mathf.Pow((origPos.x-MoveTarget.x),2.0f)+Mathf.Pow((origPos.z-MoveTarget.z),2.0f));
	}

	
	// do this skill
	public override void Proc()
	{	
		dt = Time.deltaTime;			
		
		// base.Proc sets isFinished on the same frame that elap first passes Duration, after this
		// block has run, so the hit happens exactly once.
		if(elap>Duration && !isFinished) 
		{

				List <GameCharacter> targets = CharManager.instance.GetTargets(side);
				float dist=0.0f;
				Vector3 c_pos;
				foreach( GameCharacter target in targets) 
				{
					if( target.state==CHAR_STATE.DEAD || target.myUnit.status==UNIT_STATUS.HIDING )
						continue;
					c_pos = target.ground_tf.position;
					c_pos.y = 0.0f;
					dist = DistFromLine(c_pos);
					if( dist<Radius) 
					{
						target.TakeDamage( Damage*DamageDur);
					}			
				}
				
					
				List <MapBuilding> targetBuildings = BuildingManager.instance.GetAllTargets(side);
				
				for( int i=0; i<targetBuildings.Count; ++i) 
				{
					MapBuilding targetBuilding = targetBuildings[i];
					if( targetBuilding.state>=BLD_STATE.DESTROYED ) 
						continue;

					dist = DistFromLine( targetBuilding.center);
					if( dist<=Radius) 					
						targetBuilding.TakeDamage( Damage*DamageDur);					
				}																	
		}
		
		// Movement continues every frame, also after the hit, at the speed that covers the
		// distance in the halved Duration.
		transform.position += dir*(mvspd*Time.deltaTime);
		
		
		
		base.Proc();
	}
}
