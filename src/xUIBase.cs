using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base of the scene mains (TopMain, MenuMain, VisitMain, StageMaker, BaseMain). Once EnableDrag
/// has run, every frame's touches from Input become TouchDownGUI, TouchMoveGUI and TouchUpGUI
/// calls, plus drag, hold (charging) and pinch events. The base TouchXxxGUI pass a touch that
/// lands on an xUITouchable to it; a short touch that barely moves is a tap and calls its OnTap.
/// </summary>
public class xUIBase : MonoBehaviour
{
	/// <summary>The main of the running scene.</summary>
	public static xUIBase inst;

	public const float SHUTTER_T = 0.5f;
	// A touch shorter than TAP_TIME that moves less than TAP_DIST pixels is a tap; one held
	// longer than HOLD_TIME without moving starts charging.
	const float TAP_TIME = 0.5f;
	const float TAP_DIST = 20f;
	const float HOLD_TIME = 0.5f;

	public Camera guicamera;
	/// <summary>Shutter panels that cover the screen between scenes; [0] is the root that is shown and hidden.</summary>
	public GameObject[] shutters;

	[HideInInspector] public float dt;
	[HideInInspector] public float felap;
	[HideInInspector] public float load_level_t;

	/// <summary>Something is being dragged, so the camera must not pan.</summary>
	[HideInInspector] public bool isDragOn;
	[HideInInspector] public bool isDragging;
	[HideInInspector] public bool isDraggable;
	[HideInInspector] public bool isPinching;
	[HideInInspector] public bool isZoomOn;

	class TouchState
	{
		public Vector2 startPos;
		public Vector2 lastPos;
		public float startTime;
		public float maxDist;
		public bool dragging;
		public bool charging;
		public xUITouchable touchable;
		public DragInfo drag = new DragInfo();
		public ChargedInfo charge = new ChargedInfo();
	}

	Dictionary<int, TouchState> touchStates = new Dictionary<int, TouchState>();
	float lastPinchDist = -1f;
	Coroutine touchLoop;
	Vector3[] shutterHome;

	protected virtual void Update()
	{
		dt = Time.deltaTime;
	}

	/// <summary>Starts taking touches. The subclasses call it from Start.</summary>
	public virtual void EnableDrag()
	{
		inst = this;
		if (touchLoop == null) {
			touchLoop = StartCoroutine(TouchLoop());
		}
	}

	public virtual void DisableDrag()
	{
		if (touchLoop != null) {
			StopCoroutine(touchLoop);
			touchLoop = null;
		}
		touchStates.Clear();
		isDragging = false;
		isPinching = false;
	}

	IEnumerator TouchLoop()
	{
		while (true) {
			ProcessTouches();
			yield return null;
		}
	}

	void ProcessTouches()
	{
		int count = Input.touchCount;
		for (int i = 0; i < count; i++) {
			Touch touch = Input.GetTouch(i);
			int index = touch.fingerId;
			Vector2 pos = touch.position;
			TouchState ts;
			if (!touchStates.TryGetValue(index, out ts)) {
				// A touch seen first in any phase starts here, so a one-frame tap still goes down
				// before it goes up.
				ts = new TouchState();
				ts.startPos = pos;
				ts.lastPos = pos;
				ts.startTime = Time.time;
				touchStates[index] = ts;
				TouchDownGUI(ScreenRay(pos), index, pos);
			}
			if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
				EndTouch(index, ts, pos);
				touchStates.Remove(index);
			} else {
				MoveTouch(index, ts, pos);
			}
		}
		// Touches that Input no longer reports were lifted.
		if (touchStates.Count > count) {
			List<int> gone = new List<int>();
			foreach (KeyValuePair<int, TouchState> kv in touchStates) {
				bool found = false;
				for (int i = 0; i < count; i++) {
					if (Input.GetTouch(i).fingerId == kv.Key) {
						found = true;
					}
				}
				if (!found) {
					gone.Add(kv.Key);
				}
			}
			foreach (int index in gone) {
				TouchState ts = touchStates[index];
				EndTouch(index, ts, ts.lastPos);
				touchStates.Remove(index);
			}
		}
		ProcessPinch(count);
		if (touchStates.Count == 0) {
			isPinching = false;
			lastPinchDist = -1f;
		}
	}

	Ray ScreenRay(Vector2 pos)
	{
		Camera cam = guicamera != null ? guicamera : Camera.main;
		if (cam == null) {
			return new Ray(new Vector3(pos.x, pos.y, 0f), Vector3.forward);
		}
		return cam.ScreenPointToRay(pos);
	}

	void MoveTouch(int index, TouchState ts, Vector2 pos)
	{
		float held = Time.time - ts.startTime;
		float dist = Vector2.Distance(pos, ts.startPos);
		if (dist > ts.maxDist) {
			ts.maxDist = dist;
		}
		if (pos != ts.lastPos) {
			TouchMoveGUI(index, pos);
			if (!isPinching) {
				ts.drag.index = index;
				ts.drag.startPos = ts.startPos;
				ts.drag.delta = pos - ts.lastPos;
				ts.drag.pos = pos;
				if (!ts.dragging && ts.maxDist >= TAP_DIST) {
					ts.dragging = true;
					isDragging = true;
					OnDraggingStart(ts.drag);
				}
				if (ts.dragging) {
					OnDragging(ts.drag);
				}
			}
			ts.lastPos = pos;
		}
		if (!ts.dragging && !isPinching && held >= HOLD_TIME) {
			ts.charge.index = index;
			ts.charge.pos = pos;
			if (!ts.charging) {
				ts.charging = true;
				ChargingGUI(ts.charge, 0, held, ts.maxDist);
				if (ts.touchable != null) {
					ts.touchable.OnHeld(ts.charge);
				}
			} else {
				ChargingGUI(ts.charge, 1, held, ts.maxDist);
			}
		}
	}

	void EndTouch(int index, TouchState ts, Vector2 pos)
	{
		if (pos != ts.lastPos) {
			MoveTouch(index, ts, pos);
		}
		float held = Time.time - ts.startTime;
		TapType ty = TapType.NONE;
		if (!isPinching && !ts.dragging && !ts.charging && held < TAP_TIME && ts.maxDist < TAP_DIST) {
			ty = TapType.SINGLE;
		}
		if (ts.charging) {
			ts.charge.pos = pos;
			ChargingGUI(ts.charge, 2, held, ts.maxDist);
		}
		TouchUpGUI(index, pos, ty);
		if (ts.dragging) {
			ts.drag.pos = pos;
			OnDraggingEnd(ts.drag);
			isDragging = false;
			foreach (TouchState other in touchStates.Values) {
				if (other != ts && other.dragging) {
					isDragging = true;
				}
			}
		}
	}

	void ProcessPinch(int count)
	{
		if (count < 2) {
			lastPinchDist = -1f;
			return;
		}
		isPinching = true;
		float d = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
		if (lastPinchDist >= 0f && d != lastPinchDist) {
			PinchInfo pi = new PinchInfo();
			// In pixels, positive when the fingers close.
			pi.magnitude = lastPinchDist - d;
			OnPinch(pi);
		}
		lastPinchDist = d;
	}

	/// <summary>
	/// A touch went down. Returns true when it landed on an enabled xUITouchable, which then gets
	/// the touch until it is lifted.
	/// </summary>
	protected virtual bool TouchDownGUI(Ray guiray, int index, Vector2 pos)
	{
		TouchState ts;
		if (!touchStates.TryGetValue(index, out ts)) {
			return false;
		}
		// The GUI first, then touchables placed in the world (seen by the main camera).
		xUITouchable t = HitTouchable(guiray);
		Camera main = Camera.main;
		if (t == null && main != null && main != guicamera) {
			t = HitTouchable(main.ScreenPointToRay(pos));
		}
		ts.touchable = t;
		if (t != null) {
			t.OnTouchDown(index, pos);
			return true;
		}
		return false;
	}

	static xUITouchable HitTouchable(Ray ray)
	{
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, Mathf.Infinity) && hit.collider != null) {
			return FindTouchable(hit.collider.gameObject);
		}
		return null;
	}

	protected virtual bool TouchMoveGUI(int index, Vector2 pos)
	{
		TouchState ts;
		if (touchStates.TryGetValue(index, out ts) && ts.touchable != null) {
			ts.touchable.OnTouchMove(index, pos);
			return true;
		}
		return false;
	}

	protected virtual bool TouchUpGUI(int index, Vector2 pos, TapType ty)
	{
		TouchState ts;
		if (touchStates.TryGetValue(index, out ts) && ts.touchable != null) {
			xUITouchable t = ts.touchable;
			ts.touchable = null;
			t.OnTouchUp(index, pos, ty);
			if (ty == TapType.SINGLE && t.enabled && t.gameObject.activeInHierarchy) {
				t.OnTap(index, pos);
			}
			return true;
		}
		return false;
	}

	// The first enabled touchable on the hit object or above it. GetComponents does not give a
	// placeholder object a component it lacks.
	static xUITouchable FindTouchable(GameObject go)
	{
		for (Transform t = go.transform; t != null; t = t.parent) {
			xUITouchable[] list = t.gameObject.GetComponents<xUITouchable>();
			for (int i = 0; i < list.Length; i++) {
				if (list[i].enabled) {
					return list[i];
				}
			}
		}
		return null;
	}

	protected virtual void OnPinch(PinchInfo PI)
	{
	}

	/// <summary>A touch held still: state 0 when the hold starts, 1 while it lasts, 2 when it is lifted.</summary>
	protected virtual void ChargingGUI(ChargedInfo cInfo, int state, float time, float dragdist)
	{
	}

	protected virtual void OnDraggingStart(DragInfo dragInfo)
	{
	}

	protected virtual void OnDragging(DragInfo dragInfo)
	{
	}

	protected virtual void OnDraggingEnd(DragInfo dragInfo)
	{
	}

	/// <summary>
	/// Slides the shutter panels: t runs from 0 to total; open moves them out to the sides, and
	/// closed moves them back over the screen. margin is the extra half width of a wide screen.
	/// </summary>
	public void TweenShutters(float t, bool open, float margin, float total)
	{
		if (shutters == null || shutters.Length == 0) {
			return;
		}
		if (shutterHome == null) {
			shutterHome = new Vector3[shutters.Length];
			for (int i = 0; i < shutters.Length; i++) {
				if (shutters[i] != null) {
					shutterHome[i] = shutters[i].transform.localPosition;
				}
			}
		}
		float r = total > 0f ? Mathf.Clamp01(t / total) : 1f;
		float away = open ? TweenFunc.easeInCubic(0f, 1f, r) : TweenFunc.easeOutCubic(1f, 0f, r);
		float width = 480f + margin;
		// Panels after the root alternate between the left and the right side.
		for (int i = 1; i < shutters.Length; i++) {
			if (shutters[i] == null) {
				continue;
			}
			float side = (i % 2 == 1) ? -1f : 1f;
			shutters[i].transform.localPosition = shutterHome[i] + Vector3.right * (side * width * away);
		}
	}
}
