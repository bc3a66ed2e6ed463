/*
 * Base for timed skills. Init sets the side and the tick timer. Each subclass Proc sets dt, does
 * its work and then calls base.Proc, which marks the skill finished once elap has passed Duration
 * and then advances elap by dt.
 */
using UnityEngine;

public class GameSkill : MonoBehaviour
{
	public float Radius = 50.0f;
	public float Damage = 3.0f;
	public float Duration = 2.0f;
	public float Rate = 3.0f;
	public float Delay = 0.3f;
	
	protected CHAR_SIDE side;
	public float CamShake;
	public float CamShakeTime;
	public float CamShakeDelay;
	public Vector3 MoveTarget;
	
	protected float elap;
	protected float dt;
	protected float inc;
	protected float ict;
	
	public bool GroundOnly;
	

	protected Transform tf;
	
	public bool isFinished;
	
	public virtual void Init( CHAR_SIDE _side)
	{
		side = _side;
		elap = 0;
		inc = 1.0f/Rate;
		// Starting ict 0.1 s short of inc makes the first tick come 0.1 s after counting begins;
		// Rate 3 gives an inc of 0.333 and a starting ict of 0.233.
		ict = inc-0.1f;
		tf = transform;
		isFinished = false;
	}
	
	public virtual void Proc()
	{		
		// The check runs before elap grows, so isFinished turns true one frame after elap passes
		// Duration; the caller must already have set dt.
		if(elap>Duration)
		{
			isFinished = true;
		}
		elap += dt;
		
	}
}
