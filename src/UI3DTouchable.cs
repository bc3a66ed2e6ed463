/*
 * Base touch handler that records where and when a touch began and tracks the straight-line
 * distance from that point as the touch moves. The index argument is not used here.
 */
using UnityEngine;

public class UI3DTouchable : MonoBehaviour
{
	protected Vector2 touchStart;
	protected float dragDist;
	protected float touchTime;
	
	protected bool dragStarted;
	protected float dragTimeStart;

	public virtual void OnTouchDown(int index, Vector2 p)
	{
		touchStart = p;
		touchTime = Time.time;
		dragStarted = false;
		dragTimeStart = Time.time;
	}

	public virtual void OnTouchUp(int index, Vector2 p)
	{
		dragStarted = false;
	}

	public virtual void OnTouchMove(int index, Vector2 p)
	{
		dragDist = Vector2.Distance( p, touchStart );
	}
}
