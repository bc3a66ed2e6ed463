/*
 * Drives a two-mode strategy camera. The parent rig is panned by touch drags, and the camera child
 * is zoomed along its view, reset, shaken or tweened. SetCameraMode loads either the mode-0 or the
 * other-mode start pose, field of view and zoom limits. Every move ends in OnCameraMoved, which
 * raycasts FocusPoint onto the ground and lets BoundCheck push the rig back when that point leaves
 * the allowed rectangle. Start leaves input off, and it turns on only when a reset, a shake or a
 * focus move finishes.
 */
using UnityEngine;

public class RTSCam3 : xTouchable
{
	private const float M_THRESH = 30f;
	
	public static RTSCam3 instance;
	public BaseMain reciever;
	public GameObject lookpoint;
	
	private float dist;
	private float camOutDist;
	private float zoomSpeed;
	
	public float zoomSpeedModifier = 5;
	public float zoomThreshHigh = 300;
	public float zoomThreshLow = 50;
	
	public float panSpeedModifier = 1;
	/// <summary>
	/// Input gate for touches, zoom and pan. As a field it hides Behaviour.enabled, so setting it
	/// never stops Unity from calling Update.
	/// </summary>
	public bool enabled;
	
	public float CAM_MAXX = 3000;
	public float CAM_MINX;
	public float CAM_MINY = -500;
	public float CAM_MAXY = 1000;
	
	public float gameZoomThreshHigh = 300;
	public float gameZoomThreshLow = -1500;
	
	public float preZoomThreshHigh = 5000;
	
	public float PRE_CAM_MAXX = 3000;
	public float PRE_CAM_MINY = -500;
	public float PRE_CAM_MAXY = 1000;

	public float PRE_fov = 10;
	public float GAME_fov = 25;
	private float zoomDist;
	
	private float zoomHT;
	private float zoomFWD;

	public Camera _camera;
	public Transform _tf;
	public Transform _camtf;
	private Vector3 orig_pos;
	public Vector3 cam_orig_pos;
	public Vector3 cam_orig_euler;
	private float cam_ang;
	
	public Vector3 FocusPoint;
	
	private float camResetTime;
	private static float CAM_RESET = 0.4f;
	private Vector3 camResetFrom;

	public Vector3 gameStartPosition; // start point
	public Vector3 gameStartEuler;
	public Vector3 preStartPosition; // start point
	public Vector3 preStartEuler;

	public float preZoomThreshLow;
	public float PRE_CAM_MINX;
	public int camSetMode;
	
	public float cam_height;
	/// <summary>
	/// Camera local position that a shake oscillates around. Zoom and SetCameraMode keep it
	/// current.
	/// </summary>
	private Vector3 plocalPos;
	
	/// <summary>
	/// Half the camera's pixel size, cached by SetCameraMode for WorldVecToGUIVec. Both stay zero
	/// until that call.
	/// </summary>
	private float c_pixelhw, c_pixelhh;
	private bool isAnimateMove;
	private Vector3 animMoveTarget;
	private Vector3 animFromTarget;
	private float ANIM_MOVE_TIME = 0.3f; // seconds
	private float animMoveTime;
	
	void Start()
	{
		instance = this;
		enabled = false;
		
		// The script sits on the camera, and its parent is the rig that panning, focus moves and
		// bounds translate.
		_tf = transform.parent;
		_camtf = transform;
		cam_orig_pos = _camtf.localPosition;
		cam_orig_euler = _camtf.localEulerAngles;
		
		// SetPanSpeed overwrites this once SetCameraMode runs.
		panSpeedModifier = 240f/Screen.height;
		_camera = Camera.main;
		csound.listener = lookpoint;
	}
	
	public void InitPosition()
	{
		// This runs before SetCameraMode, so it raycasts and bound-checks with whatever pose and
		// mode are current. SetCameraMode then repeats the step for the new pose.
		OnCameraMoved();
		SetCameraMode(0);
	}
	
	public void SetCameraMode(int mode)
	{
		camSetMode = mode;
		// Mode 0 takes the PRE_ start pose, field of view and zoom limits, and any other value
		// takes the game set.
		if (camSetMode == 0)
		{
			_tf.position = preStartPosition;
			_camtf.localEulerAngles = preStartEuler;
			GetComponent<Camera>().fieldOfView = PRE_fov;
			zoomThreshHigh = preZoomThreshHigh;
			zoomThreshLow = preZoomThreshLow;
			
		}
		else
		{
			_tf.position = gameStartPosition;
			_camtf.localEulerAngles = gameStartEuler;
			GetComponent<Camera>().fieldOfView = GAME_fov;
			zoomThreshHigh = gameZoomThreshHigh;
			zoomThreshLow = gameZoomThreshLow;
		}
		// Angle of the view from straight down, in radians. A pitch of 60 degrees gives 30
		// degrees, which OnCameraMoved uses to place lookpoint.
		cam_ang = (90 - _camtf.localEulerAngles.x) * Mathf.Deg2Rad;
		zoomDist = 0;
		
		orig_pos = _tf.transform.position;
		dist = _tf.localPosition.z;
		
		// The camera child returns to its Start-time local offset, matching zoomDist 0.
		_camtf.localPosition = cam_orig_pos;
		cam_orig_euler = _camtf.localEulerAngles;
		plocalPos = _camtf.localPosition;
		
		Ray ray = new Ray(_camera.transform.position, _camera.transform.forward);
		RaycastHit hitinfo;
		// On a miss, FocusPoint keeps its earlier value.
		if (Physics.Raycast(ray, out hitinfo, float.PositiveInfinity, BaseMain.MASK_BOTTOM))
		{
			FocusPoint = hitinfo.point;
		}
		c_pixelhw = _camera.pixelWidth/2f;
		c_pixelhh = _camera.pixelHeight/2f;

		cam_height = _camtf.position.y;
		reciever.OnScaleChanged(cam_height);

		SetPanSpeed();
		OnCameraMoved();
	}
	
	private void SetPanSpeed()
	{
		// The fraction of cam_height between the two mode heights is not clamped. Heights outside
		// that span pass fractions below 0 or above 1 to TweenFunc.linear, whose ends are 0.33 and
		// 2.2 in mode 0 and 0.38 and 1.4 otherwise.
		if (camSetMode == 0)
		{
			panSpeedModifier = TweenFunc.linear(0.33f, 2.2f, (cam_height-1037.617f)/(6759.304f-1037.617f));
		}
		else
		{
			panSpeedModifier = TweenFunc.linear(0.38f, 1.4f, (cam_height-412.7f)/(1515.804f-412.7f));
		}
	}
	
	public void ResetCam()
	{
		// Update eases the camera's local offset from its current value to zero over CAM_RESET
		// seconds. Input stays off until the reset ends.
		camResetTime = CAM_RESET;
		camResetFrom = _camtf.localPosition;
		enabled = false;
	}
	
	protected override void Update()
	{
		base.Update();
		// While paused nothing below runs, so tweens, shake and reset all freeze.
		if (reciever.isGamePaused) return;

		// These run even while input is off, since the tweens and shake switch input off
		// themselves.
		ProcAnimateMove();
		AnimateCam();
		ProcShake();
		// The reset below runs while it keeps the input locked.
		if (!enabled && camResetTime <= 0) return;
		
		float dt = Time.deltaTime;
		// A non-positive frame time is replaced by 0.02 s so the reset countdown still advances.
		if (dt <= 0) dt = 0.02f;
		if (camResetTime > 0)
		{
			// Progress runs from 0 to 1 as time drains. With 0.1 s left of 0.4, the fraction
			// passed in is 0.75.
			float p = TweenFunc.easeOutSine(0, 1, 1-(camResetTime/CAM_RESET));
			_camtf.localPosition = Vector3.Lerp(camResetFrom, Vector3.zero, p);
			_camtf.LookAt(FocusPoint);
			// Keeps the pitch from LookAt but forces yaw to 180 and roll to 0.
			_camtf.localEulerAngles = new Vector3(_camtf.localEulerAngles.x, 180, 0);

			camResetTime -= dt;
			if (camResetTime <= 0)
			{
				camResetTime = 0;
				enabled = true;
			}
		}
		// Zoom and pan wait while a drag is on or a shake is running.
		if (!reciever.isDragOn && shake_time <= 0)
		{
			if (reciever.isZoomOn)
			{
				// zoomSpeed holds what pinches and the editor scroll wheel added since it was last
				// cleared below. zoomDist is an absolute distance clamped to the mode's limits,
				// for example -1500 to 300 with the game defaults.
				float diffDist = dt * zoomSpeed;
				zoomDist += diffDist;
				if (zoomDist < zoomThreshLow)
				{
					zoomDist = zoomThreshLow;
				}
				else if (zoomDist > zoomThreshHigh)
				{
					zoomDist = zoomThreshHigh;
				}
				
				if (diffDist != 0)
				{
					// This sets the offset rather than adding to it: 0.8 times zoomDist along the
					// camera's world forward, used as a local offset under the rig.
					_camtf.localPosition = _camtf.forward*(zoomDist*0.8f);
					_camtf.localEulerAngles = new Vector3(_camtf.localEulerAngles.x, 180, 0);
					cam_height = _camtf.position.y;
					plocalPos = _camtf.localPosition;
					// lookpoint, which Start hands to csound as the listener, is kept 750 units
					// ahead of the camera.
					lookpoint.transform.position = _camtf.position + _camtf.forward*750;
					
					reciever.OnScaleChanged(cam_height);
					SetPanSpeed();
					OnCameraMoved();
				}
			}
			
			zoomSpeed = 0;
		
			if (Application.isEditor)
			{
				// Editor scroll is scaled by 50000 in mode 0 and by 10000 in other modes.
				zoomSpeed += Input.GetAxis("Mouse ScrollWheel") * (camSetMode == 0 ? 50000 : 10000) * zoomSpeedModifier;
			}
			// deltaTouch comes from the xTouchable base. Here it is applied each frame, scaled by
			// dt and panSpeedModifier, in addition to the direct pan in doMovedTouch.
			if (deltaTouch.x != 0 || deltaTouch.y != 0)
			{
				float moveY = deltaTouch.y * dt;
				float moveX = deltaTouch.x * dt;
				
				float cmoveY = moveY;
				float cmoveX = moveX;
				
				cmoveY *= panSpeedModifier;
				cmoveX *= panSpeedModifier;

				// A NaN step is dropped, so the rig position does not take NaN from it.
				if (!float.IsNaN(cmoveX) && !float.IsNaN(cmoveY))
				{
					_tf.Translate(new Vector3(cmoveX, 0, cmoveY));
					OnCameraMoved();
				}
			}
		}
	}
	
	private void ProcShake()
	{
		// Under a near-zero time scale the camera is pinned to plocalPos and the shake countdown
		// waits.
		if (Time.timeScale < 0.1f)
		{
			_camtf.localPosition = plocalPos;
			return;
		}
		float dt = Time.deltaTime;
		if (shake_time > 0)
		{
			if (shake_delay > 0)
			{
				shake_delay -= dt;
			}
			else
			{
			// Each frame picks a fresh random x and z offset within plus or minus shake_amt around
			// plocalPos, leaving y unchanged.
			_camtf.localPosition = plocalPos + new Vector3(Random.Range(-shake_amt, shake_amt), 0, Random.Range(-shake_amt, shake_amt));
			shake_time -= dt;
			// At the end the camera returns to plocalPos and input comes back on.
			if (shake_time <= 0)
			{
				shake_time = 0;
				enabled = true;
				_camtf.localPosition = plocalPos;
			}
			}
		}
	}
		
	protected override void doStartTouch(Vector2 touch)
	{
		// Touch events reach the base only while input is on and no drag is active.
		if (!enabled) return;
		if (reciever.isDragOn)
		{
			return;
		}
		base.doStartTouch(touch);
	}
	
	protected override void doMovedTouch(Vector2 touch)
	{
		if (!enabled) return;
		if (reciever.isDragOn)
		{
			return;
		}
		base.doMovedTouch(touch);
		// Pans at once by the touch delta, with no dt factor, on top of the per-frame pan in
		// Update.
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
		if (Physics.Raycast(ray, out hitinfo, float.PositiveInfinity, BaseMain.MASK_BOTTOM))
		{
			FocusPoint = hitinfo.point;
		}
		
		BoundCheck();
		
		// A lookpoint below y 0 is moved along the view to the slant distance to ground level. For
		// example, a height of 866 at a 30-degree cam_ang gives 866 / 0.866 = 1000 units.
		if (lookpoint.transform.position.y < 0)
		{
			lookpoint.transform.position = _camtf.position + _camtf.forward*(cam_height/Mathf.Cos(cam_ang));
		}
	}
	
	/// <summary>
	/// Keeps FocusPoint inside the mode's x and z rectangle. The rectangle is shrunk on every side
	/// by tan(fov) times the camera's height above a fixed ground level, and the rig is moved by
	/// any overshoot.
	/// </summary>
	private void BoundCheck()
	{
		float camgndhgt = 0;
		float camminx = 0, camminy = 0, cammaxx = 0, cammaxy = 0;
		float FOVM = 0;
		float ycenter = 0, xcenter = 0;
		if (camSetMode == 0)
		{
			camminx = PRE_CAM_MINX;
			camminy = PRE_CAM_MINY;
			cammaxx = PRE_CAM_MAXX;
			cammaxy = PRE_CAM_MAXY;
			FOVM = PRE_fov * Mathf.Deg2Rad;
			camgndhgt = 2400;
		}
		else
		{
			camminx = CAM_MINX;
			camminy = CAM_MINY;
			cammaxx = CAM_MAXX;
			cammaxy = CAM_MAXY;
			FOVM = GAME_fov * Mathf.Deg2Rad;
			camgndhgt = 500;
		}

		ycenter = (camminy+cammaxy)/2;
		xcenter = (camminx+cammaxx)/2;
			
		// With game defaults CAM_MINX 0, CAM_MAXX 3000 and 25 degrees, a camera at y 1500 gives rf
		// = 0.466 * 1000 = 466, so x must stay within 466..2534. Below the ground level rf is
		// negative and the rectangle widens.
		float rf = Mathf.Tan(FOVM)*(_camtf.position.y-camgndhgt);
		camminx += rf;
		cammaxx -= rf;
		
		camminy += rf;
		cammaxy -= rf;
		
		// If shrinking crosses the limits, that axis collapses to its centre and FocusPoint is
		// pinned there.
		if (camminy > cammaxy)
		{
			camminy = cammaxy = ycenter;
		}
		if (camminx > cammaxx)
		{
			camminx = cammaxx = xcenter;
		}
		bool bound_late_touch = false;
		// FocusPoint's z is checked against the y limits.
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
			// MoveFocus shifts the rig by the correction and sets FocusPoint to the clamped point.
			MoveFocus(fp);
		}
	}
	
	public void AnimateToFocusPosition(Vector3 target, float mtim = 0.3f)
	{
		// A call made while a move is running is ignored.
		if (isAnimateMove) return;
		ANIM_MOVE_TIME = mtim;
		animFromTarget = _tf.position;
		Vector3 fp = FocusPoint;
		Vector3 diff = target - fp;
		// The rig moves by target minus FocusPoint, so target ends where FocusPoint was.
		// FocusPoint is set to target at once, before the tween.
		animMoveTarget = _tf.position + diff;
		animMoveTime = 0;
		isAnimateMove = true;
		enabled = false;
		FocusPoint = target;
	}
	
	private void ProcAnimateMove()
	{
		if (!isAnimateMove) return;
		// Time is added after use, so the first frame draws progress 0. Input returns once
		// progress reaches 1.
		float prog = Mathf.Clamp01(animMoveTime / ANIM_MOVE_TIME);
		_tf.position = Vector3.Lerp(animFromTarget, animMoveTarget, TweenFunc.easeOutSine(0f, 1f, prog));
		if (prog >= 1)
		{
			isAnimateMove = false;
			enabled = true;
		}
		animMoveTime += Time.deltaTime;
	}
	
	public void MoveFocus(Vector3 nfocus)
	{
		// Translates the rig by the same amount the focus changes, which keeps the framing.
		Vector3 fp = FocusPoint;
		Vector3 diff = nfocus - fp;
		_tf.position += diff;
		FocusPoint = nfocus;
	}
	
	public void SetFocusUnitPos(Vector3 fp)
	{
		// Only x and z differences from this reference point move gameStartPosition, because the
		// height is copied and cancels. The change shows on the next SetCameraMode with a nonzero mode.
		Vector3 origfp = new Vector3(524.4f, 0, 614.7f);
		fp.y = origfp.y;
		Vector3 nval = fp - origfp;
		gameStartPosition += nval;
	}
	
	protected override void doEndTouch(Vector2 touch)
	{
		if (!enabled) return;
		if (reciever.isDragOn)
		{
			return;
		}
		base.doEndTouch(touch);
	}
	
	public void OnPinching(PinchInfo pi)
	{
		if (!enabled) return;
		
		zoomSpeed += -pi.magnitude * (camSetMode == 0 ? 800 : 100);
	}
	
	public Vector3 WorldVecToGUIVec(Vector3 p)
	{
		// Reads the camera of the static instance.
		Vector3 p1 = instance.GetComponent<Camera>().WorldToScreenPoint(p);
		
		float mcx = p1.x - c_pixelhw;
		float mcy = p1.y - c_pixelhh;
		// Maps the screen position to -1..1 from the centre, then scales it to a frame with
		// half-extents of 480 + MarginAdd by 320. A point at the right screen edge gives x = 480 +
		// MarginAdd.
		float rx = mcx / c_pixelhw;
		float ry = mcy / c_pixelhh;
		
		mcx = (480f+BaseMain.MarginAdd)*rx;
		mcy = 320*ry;
		return new Vector3(mcx, mcy, 0);
	}
	
	void OnDestroy()
	{
		instance = null;
		csound.listener = null;
	}
	
	private float shake_time = 0;
	private float shake_delay = 0;
	private float shake_amt = 1;
	public void Shake(float tim, float amt, float delay = 0)
	{
		// Input stays off until the shake ends. The current local position becomes the rest point
		// that the shake returns to.
		enabled = false;
		plocalPos = _camtf.localPosition;
		shake_delay = delay;
		shake_time = tim;
		shake_amt = amt;
	}
	private Vector3 anim_to;
	private Vector3 anim_y_to;
	private float anim_duration = 1;
	private float anim_time;
	private Vector3 anim_from;
	private Vector3 anim_y_from;
	
	private Vector3 anim_z_to;
	private Vector3 anim_z_from;
	
	public void AnimateToCam(Vector3 pos, Vector3 zoom, float y_ang, float dur)
	{
		anim_from = _tf.transform.position;
		anim_y_from = _camtf.transform.localEulerAngles;
		anim_to = pos;
		anim_y_to = anim_y_from;
		anim_y_to.x = y_ang;
		anim_z_to = zoom;
		anim_z_from = _camtf.transform.localPosition;
		anim_duration = dur;
		anim_time = 0;
		isAnimateCam = true;
	}

	private bool isAnimateCam = false;
	private void AnimateCam()
	{
		if (!isAnimateCam) return;
		float prog = Mathf.Clamp01(anim_time / anim_duration);
		_tf.transform.position = Vector3.Lerp(anim_from, anim_to, TweenFunc.easeOutCirc(0, 1, prog));
		// Euler angles are lerped as plain numbers, so a pitch going from 350 to 10 sweeps through
		// 180 rather than across 0.
		_camtf.transform.localEulerAngles = Vector3.Lerp(anim_y_from, anim_y_to, TweenFunc.easeOutCirc(0, 1, prog));
		_camtf.transform.localPosition = Vector3.Lerp(anim_z_from, anim_z_to, TweenFunc.easeOutCirc(0, 1, prog));
		// The final frame snaps to the exact targets.
		if (prog >= 1)
		{
			_tf.transform.position = anim_to;
			_camtf.transform.localEulerAngles = anim_y_to;
			_camtf.transform.localPosition = anim_z_to;
			isAnimateCam = false;
		}
		anim_time += Time.deltaTime;
	}
}
