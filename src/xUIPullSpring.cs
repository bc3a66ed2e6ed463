using UnityEngine;
using System;

/// <summary>
/// A slingshot grip. A touch that starts within the radius of the grip holds it; while held,
/// dragVec points from the finger back to the grip (the way a shot flies) and dragDist is how far
/// the finger has pulled. Screen points become GUI points by adding toCenter.
/// </summary>
public class xUIPullSpring : xUITouchable
{
	/// <summary>Added to a screen point to give the GUI point (the GUI's origin is the screen centre).</summary>
	public Vector2 toCenter = new Vector2(-480f, -320f);
	public bool isHolding;
	public Vector2 dragVec;
	public float dragDist;

	public Action<int, Vector2> doOnTouchDown;
	public Action<int, Vector2> doOnTouchMove;
	public Action<int, Vector2> doOnTouchUp;

	Transform grip;
	float radius;

	public void SetTouchPosition(Transform t, float r)
	{
		grip = t;
		radius = r;
	}

	Vector2 GripPoint()
	{
		if (grip == null) {
			return Vector2.zero;
		}
		return new Vector2(grip.position.x, grip.position.y);
	}

	void Pull(Vector2 p)
	{
		Vector2 d = GripPoint() - (p + toCenter);
		dragDist = d.magnitude;
		dragVec = dragDist > 0f ? d / dragDist : Vector2.zero;
	}

	public override void OnTouchDown(int index, Vector2 p)
	{
		base.OnTouchDown(index, p);
		dragDist = 0f;
		dragVec = Vector2.zero;
		isHolding = grip != null && Vector2.Distance(p + toCenter, GripPoint()) <= radius;
		if (doOnTouchDown != null) {
			doOnTouchDown(index, p);
		}
	}

	public override void OnTouchMove(int index, Vector2 p)
	{
		base.OnTouchMove(index, p);
		if (isHolding) {
			Pull(p);
		}
		if (doOnTouchMove != null) {
			doOnTouchMove(index, p);
		}
	}

	public override void OnTouchUp(int index, Vector2 p, TapType ty)
	{
		base.OnTouchUp(index, p, ty);
		if (isHolding) {
			Pull(p);
		}
		if (doOnTouchUp != null) {
			doOnTouchUp(index, p);
		}
		isHolding = false;
	}
}
