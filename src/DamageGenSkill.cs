/*
 * Spawns randomized copies of prefabs around the skill's position at an even rate, gives each copy
 * this skill's damage and side through its DamageSkillPart, and can slide the whole skill toward
 * MoveTarget. Init works out the spawn interval and the optional movement. Proc, called each
 * frame, spawns at most one copy, moves the skill and then advances the base timer.
 */
using UnityEngine;

public class DamageGenSkill : GameSkill 
{
	public GameObject[] createThis;
	private int rndNr;

	public float xWidth = 200.0f;
	public float yWidth = 0.0f;
	public float zWidth = 200.0f;	
	public float xRotMax = 0.0f;
	public float yRotMax = 180.0f;
	public float zRotMax = 0.0f;
	
	private bool allRotationDecided;
	public bool allUseSameRotation = true;
	
	public bool detachToWorld = false;
	
	public bool isDirectionMove;
	private float x_cur;
	private float y_cur;
	private float z_cur;
	
	private float xRotCur;
	private float yRotCur;
	private float zRotCur;

	public int thisManyTimes = 10;
	public float overThisTime = 1.0f;

	public float setScaleX = 1.0f;
	public float setScaleY = 1.0f;
	public float setScaleZ = 1.0f;
	
	private float timeCounter = 0.0f;
	private int effectCounter = 0;
	private float trigger;
	
	public override void Init( CHAR_SIDE _side)
	{
		base.Init (_side);
		// Spawn interval in seconds: with the defaults, 1.0/10 gives a copy every 0.1 s. A
		// thisManyTimes of zero gives an infinite interval, so nothing spawns.
		trigger = overThisTime/(float)thisManyTimes;
		if( isDirectionMove)
		{
			// Halving Duration makes base.Proc mark the skill finished at half the set time, and
			// mvspd is chosen so the skill reaches MoveTarget at that moment.
			Duration = Duration/2.0f;
			
	 		origPos = transform.position;
			dir = MoveTarget-origPos;
			mvdist = dir.magnitude;
			dir.Normalize();
			mvspd = mvdist/Duration;
		}
	}
	private Vector3 dir;
	private Vector3 origPos;
	private float mvspd;
	private float mvdist;
	
	public override void Proc()
	{
		dt = Time.deltaTime;			
		if( elap>Delay && elap<Duration) 
		{
			ict += dt;
		}
		// generate all aoe effects for this skill
		
		timeCounter = timeCounter + Time.deltaTime;
		
		// Subtracting trigger below, instead of zeroing, keeps the leftover time, so after a long
		// frame the next copy comes sooner; still, at most one copy spawns per frame. The <= check
		// lets counts 0 through thisManyTimes pass, so up to thisManyTimes+1 copies spawn.
		if(timeCounter > trigger && effectCounter <=thisManyTimes){

			// With a single prefab, rndNr keeps its default of 0.
			if(createThis.Length > 1){
			rndNr = Random.Range(0,createThis.Length);
			}
			
			//position of the effect copy
			x_cur = transform.position.x + Random.value* xWidth - xWidth*0.5f;
			// Each axis, x on the line above included, is offset uniformly up to half its width
			// either way. xWidth 200 gives x within [-100, 100] of the skill, and yWidth 0 keeps
			// copies at the skill's height.
			y_cur = transform.position.y + Random.value* yWidth - yWidth*0.5f;
			z_cur = transform.position.z + Random.value* zWidth - zWidth*0.5f;
			
			// In direction-move mode with shared rotation, the tilt comes from the move direction
			// and is recomputed for each copy; the flag then stops the random branch below from
			// replacing it.
			if(isDirectionMove && allUseSameRotation){
				yRotCur = 0;
				xRotCur  = transform.rotation.x+ 10*dir.z;
				zRotCur  = transform.rotation.z+10*dir.x;
				allRotationDecided = true;
			}
			
			//rotation
			if(!allUseSameRotation || !allRotationDecided){
				// allRotationDecided makes a shared random rotation be drawn once, at the first
				// copy, and reused for every later one.
				xRotCur = transform.rotation.x + Random.value* xRotMax *2.0f - xRotMax;
				yRotCur = transform.rotation.y + Random.value* yRotMax *2.0f - yRotMax;
				zRotCur = transform.rotation.z + Random.value* zRotMax *2.0f - zRotMax;
				allRotationDecided = true;
			}
			
		
		
			GameObject clone = Instantiate(createThis[rndNr], new Vector3(x_cur,y_cur,z_cur), transform.rotation) as GameObject;
			
			// The direction-move tilt is set as absolute local angles; otherwise the random angles
			// are applied on top of the skill rotation copied at Instantiate.
			if(isDirectionMove && allUseSameRotation){
				clone.transform.localEulerAngles =new Vector3(xRotCur, yRotCur, zRotCur);
			}else{
				clone.transform.Rotate(xRotCur, yRotCur, zRotCur);
			}
			
			
			clone.transform.localScale = new Vector3(setScaleX,setScaleY,setScaleZ);
			
			// The prefab must carry a DamageSkillPart, and the copy takes this skill's damage and
			// side instead of its own defaults.
			DamageSkillPart skillClone = clone.GetComponent<DamageSkillPart>() as DamageSkillPart;
			skillClone.Damage 		= Damage;
			skillClone.side = side;
			
			// A parented copy follows the skill as it moves, while a detached one stays where it
			// spawned.
			if(!detachToWorld){
				clone.transform.parent = transform;
			}
			
			timeCounter = timeCounter - trigger;
			effectCounter = effectCounter+1;
		}
		// Move as a whole:	
		if(isDirectionMove){
			transform.position += dir*(mvspd*Time.deltaTime);
		}
		
		base.Proc();
	}
}
