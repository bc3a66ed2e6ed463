/*
 * Drives a single-mode camera: the parent rig is panned by touch, and the child camera is zoomed
 * by moving it along its view direction. Input is gated by enabled, which only a finished reset or
 * tween turns on, and by locked. A missing reciever stops all work after the base update. Each
 * move calls OnCameraMoved, which raycasts FocusPoint onto the ground and lets BoundCheck push the
 * rig back into a rectangle that narrows as the camera rises.
 */
using UnityEngine;

public class RTSCam4 : xTouchable
{
	private const float M_THRESH = 30f;
	
	public static RTSCam4 instance;
	
	private float dist;
	private float camOutDist;
	private float zoomSpeed;
	
	public float zoomSpeedModifier = 5;
	public float zoomThreshHigh = 300;
	public float zoomThreshLow = 50;
	
	public float panSpeedModifier = 1;
	/// <summary>
	/// This field hides Behaviour.enabled, so clearing it gates input without stopping Update.
	/// </summary>
	public bool enabled;
	public bool locked;
	
	public float CAM_MAXX = 3000;
	public float CAM_MINX;
	public float CAM_MINY = -500;
	public float CAM_MAXY = 1000;

	/// <summary>
	/// Serialized, so a start value can be set in the inspector. AnimateFromToCam also overwrites
	/// it.
	/// </summary>
	[SerializeField]
	private float zoomDist;
	
	private float zoomHT;
	private float zoomFWD;
	
	public Camera _camera;
	public Transform _tf;
	public Transform _camtf;
	private Vector3 orig_pos;
	private Vector3 PrevPos;
	public Vector3 FocusPoint;
	
	private float camResetTime;
	private static float CAM_RESET = 0.4f;
	private Vector3 camResetFrom;
	
	public float cam_height;
	
	public xUIBase reciever;

	void Start()
	{
		instance = this;
		enabled = false;
		locked = false;
		
		_tf = transform.parent;
		_camtf = transform;
		orig_pos = _tf.transform.position;
		dist = _tf.localPosition.z;
		PrevPos = _tf.localPosition;
		OnCameraMoved();
		cam_height = _camtf.position.y;
		SetPanSpeed();
		
		csound.listener = this.gameObject;
	}
	
	public void AnimateCamFocusTo(Vector3 topt, float time) {
		
	}
	
	public void ResetCam()
	{
		camResetTime = CAM_RESET;
		camResetFrom = _camtf.localPosition;
		enabled = false;
		SetPanSpeed();
	}
	
	protected override void Update()
	{
		base.Update();
		// Without a reciever, even a running tween or reset stops advancing.
		if (reciever == null) return;
		AnimateCam();
		float dt = Time.deltaTime;
		// A non-positive frame time is replaced by 0.002 s.
		if (dt <= 0) dt = 0.002f;
		if (camResetTime > 0)
		{
			float p = TweenFunc.easeOutSine(0, 1, 1-(camResetTime/CAM_RESET));
			_camtf.localPosition = Vector3.Lerp(camResetFrom, Vector3.zero, p);
			// LookAt sets the full rotation toward FocusPoint.
			_camtf.LookAt(FocusPoint);

			camResetTime -= dt;
			if (camResetTime <= 0)
			{
				camResetTime = 0;
				enabled = true;
			}
		}
		if (!enabled) return;
		if (locked) return;
		if (!reciever.isDragOn) {
			
			// Zoom is relative: when the clamp bites, diffDist is cut to what reaches the limit.
			// With zoomDist 280, a limit of 300 and a step of 50, zoomDist ends at 300 and the
			// camera moves 20 * 0.8 = 16 units.
			float diffDist = dt * zoomSpeed;
			float pmx = zoomDist;
			zoomDist += diffDist;
			// A zoomDist that starts below zoomThreshLow is pulled up on the first frame, which
			// moves the camera even without input.
			if (zoomDist < zoomThreshLow)
			{
				zoomDist = zoomThreshLow;
				diffDist = zoomThreshLow - pmx;
			}
			else if (zoomDist > zoomThreshHigh)
			{
				zoomDist = zoomThreshHigh;
				diffDist = zoomThreshHigh - pmx;
			}

			if (diffDist != 0)
			{
				// Moves in world space along the camera's forward, so height changes and pan speed
				// and bounds are recomputed.
				_camtf.position += _camtf.forward*(diffDist*0.8f);
				cam_height = _camtf.position.y;
				SetPanSpeed();
				OnCameraMoved();
			}
		
			zoomSpeed = 0;
			if (Application.isEditor)
			{
				zoomSpeed += Input.GetAxis("Mouse ScrollWheel") * 10000 * zoomSpeedModifier;
			}
			// Per-frame pan from the base's deltaTouch, scaled by dt and panSpeedModifier.
			// doMovedTouch also pans directly.
			if (deltaTouch.x != 0 || deltaTouch.y != 0)
			{
				float moveY = deltaTouch.y * dt;
				float moveX = deltaTouch.x * dt;
				
				float cmoveY = moveY;
				float cmoveX = moveX;
				
				cmoveY *= panSpeedModifier;
				cmoveX *= panSpeedModifier;
				
				_tf.Translate(new Vector3(cmoveX, 0, cmoveY));
				OnCameraMoved();
			}
			cam_height = _camtf.position.y;
		}
	}
	
	private void SetPanSpeed()
	{
		// The fraction is clamped, so TweenFunc.linear always gets a value from 0 to 1 between its
		// ends of 1.4 and 10. Heights at or below 5313.434 give fraction 0.
		panSpeedModifier = TweenFunc.linear(1.4f, 10, Mathf.Clamp01((cam_height-5313.434f)/28273.74f));
	}
	
	protected override void doStartTouch(Vector2 touch)
	{
		// Touch events reach the base only with a reciever present, input on, not locked and no
		// drag active.
		if (reciever == null || !enabled) return;
		if (locked) return;
		if (reciever.isDragOn)
		{
			return;
		}
		base.doStartTouch(touch);
	}
	
	protected override void doMovedTouch(Vector2 touch)
	{
		if (reciever == null || !enabled) return;
		if (locked) return;
		if (reciever.isDragOn)
		{
			return;
		}
		base.doMovedTouch(touch);
		CameraMove(deltaTouch.x, deltaTouch.y);
	}
	
	private void CameraMove(float mx, float my, bool checkThresh = true)
	{
		float moveY = my;
		float moveX = mx;
		
		moveY *= panSpeedModifier;
		moveX *= panSpeedModifier;
		
		_tf.Translate(new Vector3(moveX, 0, moveY));
		OnCameraMoved();
	}
	
	private void OnCameraMoved()
	{
		Ray ray = new Ray(_camera.transform.position, _camera.transform.forward);
		RaycastHit hitinfo;
		if (Physics.Raycast(ray, out hitinfo, float.PositiveInfinity, BaseMain.MASK_GROUND))
		{
			FocusPoint = hitinfo.point;
		}
		BoundCheck();
	}
	
	private void BoundCheck()
	{
		float camgndhgt = 0;
		float camminx = 0, camminy = 0, cammaxx = 0, cammaxy = 0;
		float FOVM = 0;
		float ycenter = 0, xcenter = 0;
		camminx = CAM_MINX;
		camminy = CAM_MINY;
		cammaxx = CAM_MAXX;
		cammaxy = CAM_MAXY;
		// Uses a fixed 10-degree angle, a ground level of 6700, and cam_height rather than the
		// live position. At cam_height 12700, rf = 0.176 * 6000 = 1058, so with the defaults
		// 0..3000, x must stay within 1058..1942.
		FOVM = 10f;
		FOVM *= Mathf.Deg2Rad;
		camgndhgt = 6700;

		ycenter = (camminy+cammaxy)/2;
		xcenter = (camminx+cammaxx)/2;
			
		float rf = Mathf.Tan(FOVM)*(cam_height-camgndhgt);
		camminx += rf;
		cammaxx -= rf;
		
		camminy += rf;
		cammaxy -= rf;

		if (camminy > cammaxy)
		{
			camminy = cammaxy = ycenter;
		}
		if (camminx > cammaxx)
		{
			camminx = cammaxx = xcenter;
		}
		bool bound_late_touch = false;
		Vector3 fp = FocusPoint;
		if (FocusPoint.x < camminx)
		{
			fp.x = camminx;
			bound_late_touch = true;
		}
		else if (FocusPoint.x > cammaxx)
		{
			fp.x = cammaxx;
			bound_late_touch = true;
		}
		if (FocusPoint.z < camminy)
		{
			fp.z = camminy;
			bound_late_touch = true;
		}
		else if (FocusPoint.z > cammaxy)
		{
			fp.z = cammaxy;
			bound_late_touch = true;
		}
		if (bound_late_touch)
		{
			MoveFocus(fp);
		}
	}
	
	
	/// <summary>
	/// Shifts the rig by nfocus minus FocusPoint. FocusPoint itself is left for the next
	/// OnCameraMoved raycast to refresh.
	/// </summary>
	public void MoveFocus(Vector3 nfocus)
	{
		Vector3 fp = FocusPoint;
		Vector3 diff = nfocus - fp;
		_tf.position += diff;
	}
	    
	protected override void doEndTouch(Vector2 touch)
	{
		if (reciever == null || !enabled) return;
		if (locked) return;
		if (reciever.isDragOn)
		{
			return;
		}
		base.doEndTouch(touch);
	}
	
	public void OnPinching(PinchInfo pi)
	{
		if (!enabled) return;
		if (locked) return;
		
		// The negated magnitude times 2000 goes into zoomSpeed, which the zoom step in Update uses
		// and then clears.
		zoomSpeed += -pi.magnitude * 2000;
	}
	
	private Vector3 anim_to;
	private Vector3 anim_y_to;
	private float anim_time;
	private Vector3 anim_from;
	private Vector3 anim_y_from;
	
	private Vector3 anim_z_to;
	private Vector3 anim_z_from;
	
	private float anim_duration = 1;
	
	/// <summary>
	/// Places the rig at frompos and the camera at fromzoom at once, then tweens to topos, pitch
	/// y_ang and tozoom over dur. Input stays off until the tween ends, and zoomDist takes
	/// zoomDistance so later zoom clamps from there.
	/// </summary>
	public void AnimateFromToCam(Vector3 frompos, Vector3 topos, Vector3 fromzoom, Vector3 tozoom, float y_ang, float dur, float zoomDistance)
	{
		anim_from = frompos;
		_tf.transform.position = anim_from;
		anim_y_from = _camtf.transform.localEulerAngles;
		anim_to = topos;
		anim_y_to = anim_y_from;
		anim_y_to.x = y_ang;
		anim_z_to = tozoom;
		anim_z_from = fromzoom;
		_camtf.transform.localPosition = anim_z_from;
		anim_duration = dur;
		anim_time = 0;
		isAnimateCam = true;
		enabled = false;
		zoomDist = zoomDistance;
	}

	private bool isAnimateCam = false;
	private void AnimateCam()
	{
		if (!isAnimateCam) return;
		float prog = Mathf.Clamp01(anim_time / anim_duration);
		_tf.transform.position = Vector3.Lerp(anim_from, anim_to, TweenFunc.easeOutCirc(0, 1, prog));
		_camtf.transform.localEulerAngles = Vector3.Lerp(anim_y_from, anim_y_to, TweenFunc.easeOutCirc(0, 1, prog));
		_camtf.transform.localPosition = Vector3.Lerp(anim_z_from, anim_z_to, TweenFunc.easeOutCirc(0, 1, prog));
		if (prog >= 1)
		{
			_tf.transform.position = anim_to;
			_camtf.transform.localEulerAngles = anim_y_to;
			_camtf.transform.localPosition = anim_z_to;
			isAnimateCam = false;
			enabled = true;
		}
		// Height and pan speed follow the camera on every tween frame.
		cam_height = _camtf.position.y;
		anim_time += Time.deltaTime;
		SetPanSpeed();
	}
	
	private void OnDestroy() {
		instance = null;
		csound.listener = null;
	}
}
