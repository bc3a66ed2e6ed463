/*
 * Runs one spawned damage effect on its own clock. It makes a single area hit after DamageTime,
 * spawns an optional follow-up object at genThisSeconds or at the end of its life, and can destroy
 * itself once seconds have passed. DamageGenSkill sets Damage and side right after Instantiate,
 * before the first Update reads them.
 */
using UnityEngine;
using System.Collections.Generic;


public class DamageSkillPart : MonoBehaviour
{
	public float seconds = 2.0f;
	public float  DamageTime = 0.5f;
	
	public float DamageRadius;
	public float Damage;
	private bool isDestroyed;
	
	private bool isDamaged;
	
	public GameObject genThis;
	public float genThisSeconds;
	private bool genThisDone;
	
	public bool destroyAfter;
	
	private float elap;
	
	public CHAR_SIDE side = CHAR_SIDE.ATTACKER;
		
	public bool groundTargetOnly;
	
	void Start () {
		elap = 0;
		isDestroyed = false;
	}
	
	// Update is called once per frame
	void Update () 
	{
		elap += Time.deltaTime;
		
		// isDamaged limits the hit to one. A DamageRadius or Damage of zero skips the hit but
		// still marks it done.
		if(elap > DamageTime && !isDamaged){
			isDamaged = true;
			
			
			//Check for damage
			if(DamageRadius > 0 && Damage > 0){
				DamageArea();
			}
		}
		
		// A positive genThisSeconds spawns genThis at that time; otherwise the spawn waits for the
		// end of the lifetime below.
		if(genThisSeconds > 0 && !genThisDone && elap >= genThisSeconds){
			Instantiate(genThis, transform.position, transform.rotation);
			genThisDone = true;
		}

		
		if(elap >= seconds)
		{
			// isDestroyed keeps this end step to a single run, even when destroyAfter is false and
			// the object lives on.
			if(!isDestroyed){
				isDestroyed = true;
				if(genThis != null && !genThisDone){
					Instantiate(genThis, transform.position, transform.rotation);
				}
				if(destroyAfter){
					Destroy(gameObject);
				}
			}
		}
	}
	
	
	
	
	// DAMAGE
	
	private void DamageArea()
	{		
				List <GameCharacter> targets = CharManager.instance.GetTargets(side);
				float dist=0.0f;
				Vector3 r_pos = transform.position;
				r_pos.y = 0.0f;
				Vector3 c_pos;
				foreach( GameCharacter target in targets) 
				{
					// && binds tighter than ||, so with groundTargetOnly set, air targets are
					// skipped along with dead and hiding ones.
					if( target.state==CHAR_STATE.DEAD || target.myUnit.status==UNIT_STATUS.HIDING || this.groundTargetOnly && target.targetType == TARGET_TYPE.AIR )
						continue;
					c_pos = target.ground_tf.position;
					c_pos.y = 0.0f;
					dist = Vector3.Distance( r_pos, c_pos);
					if( dist< DamageRadius) {
						target.TakeDamage( Damage);
					}			
				}
					
				List <MapBuilding> targetBuildings = BuildingManager.instance.GetAllTargets(side);
				// Buildings use the same flattened position and count the edge as inside.
				c_pos = r_pos;
				for( int i=0; i<targetBuildings.Count; ++i) 
				{
					MapBuilding targetBuilding = targetBuildings[i];
					if( targetBuilding.state>=BLD_STATE.DESTROYED ) 
						continue;
					dist = Vector3.Distance( targetBuilding.center, c_pos);
					if( dist<=DamageRadius) 					
						targetBuilding.TakeDamage( Damage);					
				}	
	}
}
