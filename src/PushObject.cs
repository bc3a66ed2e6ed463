/*
 * Slides the object from its current position along direction for distance units, with a circular
 * ease-out over time seconds. Every 0.3 seconds, starting on the first frame, it applies
 * CHAR_BEING.DEAF with values 5 and 1 to each living, visible character that CharManager returns
 * for side within 280 units. Init must run first to fix the endpoints.
 */
using UnityEngine;
using System.Collections.Generic;

public class PushObject : MonoBehaviour
{
	public Vector3 direction;
	public float time = 1;
	public float distance = 30;
	
	private Vector3 startP;
	private Vector3 endP;
	
	public CHAR_SIDE side;
	
	public void Init()
	{
		direction.Normalize();
		startP = transform.position;
		endP = startP + direction * distance;
		
		stop = false;
		elap = 0;
	}
	
	private float elap = 0;
	private bool stop = false;
	
	private float inc = 0;
	void Update()
	{
		float dt = Time.deltaTime;
		if( !stop )
		{
			// Clamping elap to time makes the final frame land exactly on endP.
			if( elap > time ) 
			{
				elap = time;
				
				stop = true;
			}
			transform.position = Vector3.Lerp( startP, endP, TweenFunc.easeOutCirc(0, 1, Mathf.Clamp01(elap/time)) );
		}
		
		elap += dt;
		
		inc -= dt;
		if( inc <= 0 )
		{
			List<GameCharacter> clist = CharManager.instance.GetTargets( side );
			foreach( GameCharacter c in clist )
			{
				if( c.state == CHAR_STATE.DEAD || !c.curVis )
				{
					continue;
				}
				
				float d = Vector3.Distance( transform.position, c._transform.position );
				if( d <= 280f )
				{
					c.being.Set( CHAR_BEING.DEAF, 5, 1 );
					
				}
			}
			inc = 0.3f;
		}
	}
}
