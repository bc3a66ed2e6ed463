using UnityEngine;
using System;

/// <summary>
/// A scrolling list. Its items are the children of canvas, laid downwards from the top (or to the
/// right for a horizontal list); dragging moves canvas along the axis within what Calc found.
/// With tickSize set the list moves by whole ticks (pages) and reports the one it rests on.
/// </summary>
public class xUIScroll : xUITouchable
{
	/// <summary>The z of the list's plane; items are placed in front of it with negative offsets.</summary>
	public const float xUIOrigin = 0f;

	/// <summary>The object that holds the items.</summary>
	public GameObject canvas;
	/// <summary>The size of the visible window.</summary>
	public float canvasWt = 640f;
	public float canvasHt = 400f;
	public bool isHorizontal;
	public float tickSize;
	/// <summary>Ticks count the other way along the axis: a horizontal page list counts to the right.</summary>
	public bool TickIsReverse;
	public Action<int> OnTickChanged;
	public bool scrollLocked;
	/// <summary>The list does not move when all its items fit in the window.</summary>
	public bool LockScrollIfFit;
	/// <summary>How far canvas is moved from its resting place along the axis.</summary>
	public float scrollMoved;

	float scrollMin;
	float scrollMax;
	float scrollTarget;
	bool animating;
	bool dragging;
	Vector2 lastTouch;
	Vector3 canvasBase;
	int tickIndex;

	protected override void Awake()
	{
		base.Awake();
		if (canvas == null) {
			Transform t = transform.Find("canvas");
			if (t != null) {
				canvas = t.gameObject;
			} else {
				canvas = new GameObject("canvas");
				canvas.transform.parent = transform;
				canvas.transform.localPosition = Vector3.zero;
			}
		}
		canvasBase = canvas.transform.localPosition;
		InsertCanvasData();
		Calc();
	}

	/// <summary>Fills canvas with the list's items; called from Awake.</summary>
	protected virtual void InsertCanvasData()
	{
	}

	protected override void Update()
	{
		base.Update();
		if (animating && !dragging) {
			scrollMoved += (scrollTarget - scrollMoved) * 0.3f;
			if (Mathf.Abs(scrollMoved - scrollTarget) < 0.5f) {
				scrollMoved = scrollTarget;
				animating = false;
			}
			Apply();
		}
	}

	/// <summary>Widens (or heightens) the window, for the extra margin of a wide screen.</summary>
	public void AdjustSize(float w, float h)
	{
		canvasWt += w;
		canvasHt += h;
	}

	/// <summary>Works out how far the list can move from where its items lie.</summary>
	public void Calc()
	{
		float extent = 0f;
		Transform ct = canvas.transform;
		for (int i = 0; i < ct.childCount; i++) {
			Vector3 p = ct.GetChild(i).localPosition;
			float e = isHorizontal ? p.x : -p.y;
			if (e > extent) {
				extent = e;
			}
		}
		float room;
		if (tickSize > 0f) {
			room = Mathf.Floor(extent / tickSize) * tickSize;
		} else {
			room = Mathf.Max(0f, extent - (isHorizontal ? canvasWt : canvasHt));
		}
		// A vertical list moves up to show what is below; a horizontal one moves left.
		if (isHorizontal) {
			scrollMin = -room;
			scrollMax = 0f;
		} else {
			scrollMin = 0f;
			scrollMax = room;
		}
		scrollMoved = Mathf.Clamp(scrollMoved, scrollMin, scrollMax);
		scrollTarget = scrollMoved;
		Apply();
	}

	/// <summary>Removes every item and puts the list back at its start.</summary>
	public void ClearCanvasData()
	{
		Transform ct = canvas.transform;
		while (ct.childCount > 0) {
			Transform child = ct.GetChild(0);
			// Taken out at once, so that a Calc in the same frame does not count it.
			child.parent = null;
			Destroy(child.gameObject);
		}
		ResetCanvasScroll();
	}

	public void ResetCanvasScroll()
	{
		scrollMoved = 0f;
		scrollTarget = 0f;
		animating = false;
		Apply();
	}

	public void ScrollTo(float pos)
	{
		scrollMoved = Mathf.Clamp(pos, scrollMin, scrollMax);
		scrollTarget = scrollMoved;
		animating = false;
		Apply();
	}

	/// <summary>Whether the item lies in the window (within an icon's size of it).</summary>
	public bool itemIsVisible(GameObject item)
	{
		if (item == null) {
			return false;
		}
		const float SLACK = 100f;
		Vector3 p = canvas.transform.InverseTransformPoint(item.transform.position);
		if (isHorizontal) {
			float x = p.x + scrollMoved;
			return x >= -SLACK && x <= canvasWt + SLACK;
		}
		float y = p.y + scrollMoved;
		return y <= SLACK && y >= -canvasHt - SLACK;
	}

	public bool isScrollIdle()
	{
		return !dragging && !animating;
	}

	public int GetTickIndex()
	{
		return tickIndex;
	}

	/// <summary>Moves the list to the tick, at once or gliding; a new tick is reported to OnTickChanged.</summary>
	public void SetTickIndex(int index, bool animate)
	{
		int old = tickIndex;
		tickIndex = index;
		scrollTarget = (TickIsReverse ? -1f : 1f) * index * tickSize;
		if (animate) {
			animating = true;
		} else {
			scrollMoved = scrollTarget;
			animating = false;
			Apply();
		}
		if (index != old && OnTickChanged != null) {
			OnTickChanged(index);
		}
	}

	void Apply()
	{
		if (canvas == null) {
			return;
		}
		canvas.transform.localPosition = canvasBase + (isHorizontal ? Vector3.right : Vector3.up) * scrollMoved;
	}

	public override void OnTouchDown(int index, Vector2 p)
	{
		base.OnTouchDown(index, p);
		if (scrollLocked || (LockScrollIfFit && scrollMin == scrollMax)) {
			return;
		}
		dragging = true;
		animating = false;
		lastTouch = p;
	}

	public override void OnTouchMove(int index, Vector2 p)
	{
		base.OnTouchMove(index, p);
		if (!dragging) {
			return;
		}
		Vector2 d = (p - lastTouch) * UnitsPerPixel();
		lastTouch = p;
		scrollMoved = Mathf.Clamp(scrollMoved + (isHorizontal ? d.x : d.y), scrollMin, scrollMax);
		Apply();
	}

	public override void OnTouchUp(int index, Vector2 p, TapType ty)
	{
		base.OnTouchUp(index, p, ty);
		if (!dragging) {
			return;
		}
		dragging = false;
		if (tickSize > 0f) {
			int tick = Mathf.RoundToInt(scrollMoved / tickSize * (TickIsReverse ? -1f : 1f));
			SetTickIndex(tick < 0 ? 0 : tick, true);
		}
	}

	// GUI units per screen pixel, from the GUI camera.
	static float UnitsPerPixel()
	{
		if (xUIBase.inst != null && xUIBase.inst.guicamera != null && Screen.height > 0) {
			return xUIBase.inst.guicamera.orthographicSize * 2f / Screen.height;
		}
		return 1f;
	}
}
