/*
 * Drives an RTS camera: touch drags pan it over the ground, and pinch or the editor scroll wheel
 * add to a one-frame zoom speed that moves it along its forward axis within limits. Every pan
 * raycasts forward onto the BaseMain.MASK_BOTTOM layers to update FocusPoint and then reverts any
 * move that leaves the bounds. Input is ignored until enabled is set true, and instance exposes
 * the live camera until it is destroyed.
 */
using UnityEngine;

public class RTSCam2 : xTouchable
{
   
    /// <summary>
    /// Pan steps whose vectors reach 30 units in a frame are thrown away, which filters out sudden
    /// jumps in touch delta.
    /// </summary>
    const float M_THRESH = 30f;

    public static RTSCam2 instance;

    float dist;

	float setXRot;
	float setYRot;

	float camOutDist;
	float zoomSpeed;
    public bool enabled;

    float zoomDist;

    public float rotXSpeedModifier = 0.25f;
    public float rotYSpeedModifier = 0.25f;
    public float zoomSpeedModifier = 5f;
    public float minRotX = -180f;
    public float maxRotX = 180f;

    public float zoomThreshHigh = 300f;
    public float zoomThreshLow = 50f;
    float panSpeedModifier = 100f;

    public Camera _camera;

    public Transform ul_t;

    public Transform lr_t;

    public bool hitLeftBound = false;
    public bool hitRightBound = false;
    public bool hitTopBound = false;
    public bool hitBottomBound = false;

    float hitLeftX;
    float hitRightX;
    float hitTopY;
    float hitBottomY;
    public float CAM_MINX;
    public float CAM_MAXX = 3000;

    public float CAM_MINY = -500;
    public float CAM_MAXY = 1000;
    
    Transform _tf;
    void Start()
    {
        instance = this;
        enabled = false;

        _tf = transform;

        dist = _tf.localPosition.z;
		
        setXRot = _tf.rotation.eulerAngles.x;
        setYRot = _tf.rotation.eulerAngles.y;

        // Scaling by 280/Screen.height keeps drag speed relative to screen size; at 1120 pixels
        // high this gives 25.
        panSpeedModifier = 100f * (280f / Screen.height);

        PrevPos = _tf.localPosition;

        _camera = Camera.main;
       
    }

    public void AnimateCamFocusTo(Vector3 topt, float time)
    {
    }

    protected override void Update()
    {
        base.Update();
        if (!enabled) return;

        float deltaTime = Time.deltaTime;
        // A zero frame time would make every zoom and pan step zero, so a small step is used
        // instead.
        if (deltaTime <= 0)
            deltaTime = 0.002f;

        if (!BaseMain.binst.isDragOn)
        {
			

            float moveZoom = deltaTime * zoomSpeed;

            // zoomDist is the total distance moved along forward. Past a limit the step becomes
            // the correction back to it: at zoomDist 60 with a low threshold of 50 the step is
            // -10. The check uses zoomDist before this frame's step, so an overshoot is undone on
            // the next frame.
            if (zoomDist > zoomThreshLow)
            {
                moveZoom = zoomThreshLow - zoomDist;
                zoomSpeed = 0;
            }
            else if (zoomDist < -zoomThreshHigh)
            {
                moveZoom = -zoomDist - zoomThreshHigh;
                zoomSpeed = 0;
            }

            zoomDist += moveZoom;
            _tf.position += _tf.forward * moveZoom;
            // Zoom speed is cleared every frame, so pinch and scroll only push for one frame; the
            // scroll input read next is applied on the following frame.
            zoomSpeed = 0f;
            if (Application.isEditor)
            {

                zoomSpeed += Input.GetAxis("Mouse ScrollWheel") * 10000f * zoomSpeedModifier;
               
            }
            if (deltaTouch.x != 0 || deltaTouch.y != 0)
            {
                float mx = (deltaTouch.x * deltaTime);
                float my = (deltaTouch.y * deltaTime);
                // Only the yaw is kept so panning follows the ground whatever the camera's pitch;
                // InverseTransformDirection turns it into local space because Translate moves in
                // local space by default.
                Quaternion historicalRotation = Quaternion.Euler(0f, _tf.rotation.eulerAngles.y, 0f);
                Vector3 moveUpDown = _tf.InverseTransformDirection(historicalRotation * Vector3.forward * -my);
                moveUpDown *= panSpeedModifier * 0.016f;
                Vector3 moveLeftRight = _tf.InverseTransformDirection(historicalRotation * Vector3.right * -mx);
                moveLeftRight *= panSpeedModifier * deltaTime;

                if (moveUpDown.magnitude < M_THRESH && moveLeftRight.magnitude < M_THRESH)
                {
                    if (my != 0 && moveUpDown.x != float.NaN && moveUpDown.x != float.PositiveInfinity && moveUpDown.x != float.NegativeInfinity)
                    {
                        _tf.Translate(moveUpDown);
                    }
                    if (mx != 0 && moveLeftRight.x != float.NaN && moveLeftRight.x != float.PositiveInfinity && moveLeftRight.x != float.NegativeInfinity)
                    {
                        _tf.Translate(moveLeftRight * panSpeedModifier * 0.016f);
                    }
                    OnCameraMoved();
                }
            }
        }
    }


    protected override void doStartTouch(Vector2 touch)
    {
        if (!enabled) return;

        base.doStartTouch(touch);
    }
    
	protected override void doMovedTouch(Vector2 touch) {
		if (!enabled) return;

		// No pan while BaseMain reports a drag, so dragging something does not also move the
		// camera.
		if(BaseMain.binst.isDragOn) return;

        base.doMovedTouch(touch);
        CameraMove(deltaTouch.x, deltaTouch.y, true);
	}
    private void CameraMove(float mx,float my,bool checkThresh=true)
    {
        Quaternion historicalRotation = Quaternion.Euler(0f, _tf.rotation.eulerAngles.y, 0f);
        Vector3 moveUpDown = _tf.InverseTransformDirection(historicalRotation * Vector3.forward * -my);
        Vector3 moveLeftRight = _tf.InverseTransformDirection(historicalRotation * Vector3.right * -mx);
        moveUpDown *= panSpeedModifier * 0.016f;
        moveLeftRight *= panSpeedModifier * 0.016f;

        // checkThresh false lets a move through regardless of size.
        if ((moveUpDown.magnitude < M_THRESH && moveLeftRight.magnitude < M_THRESH) || !checkThresh)
        {
            if (moveUpDown.x != float.NaN && moveUpDown.x != float.PositiveInfinity && moveUpDown.x != float.NegativeInfinity)
            {
                _tf.Translate(moveUpDown);
            }
            if (moveLeftRight.x != float.NaN && moveLeftRight.x != float.PositiveInfinity && moveLeftRight.x != float.NegativeInfinity)
            {
                _tf.Translate(moveLeftRight);
            }
            OnCameraMoved();
        }
    }
    void OnCameraMoved()
    {
        Ray ray = new Ray(_camera.transform.position, _camera.transform.forward);
        RaycastHit rayHit = new RaycastHit();
        if (Physics.Raycast(ray, out rayHit, Mathf.Infinity, BaseMain.MASK_BOTTOM))
        {
            FocusPoint = rayHit.point;
        }

        

        BoundCheck();

    }
    Vector3 PrevPos;
    public Vector3 FocusPoint;
    void BoundCheck()
    {
        // Local X is checked against CAM_MINX and CAM_MAXX and local Z against CAM_MINY and
        // CAM_MAXY; any breach puts the camera back at PrevPos, the position at the last check.
        if (_tf.localPosition.x < CAM_MINX )
        {
            _tf.localPosition = PrevPos;
        }
        else if (_tf.localPosition.x > CAM_MAXX)
        {
            _tf.localPosition = PrevPos;
        }
        if (_tf.localPosition.z < CAM_MINY )
        {
            _tf.localPosition = PrevPos;
        }
        else if (_tf.localPosition.z > CAM_MAXY)
        {
            _tf.localPosition = PrevPos;
        }

        PrevPos = _tf.localPosition;
    }

    protected override void doEndTouch(Vector2 touch)
    {
        if (!enabled) return;

        base.doEndTouch(touch);
    }

    public void OnPinching(PinchInfo pi)
    {
        if (!enabled) return;

        // A pinch adds its magnitude times 70, negated, to the zoom speed used in the next Update.
        zoomSpeed += -pi.magnitude * 70f;
    }

    void OnDestroy()
    {
        instance = null;
    }
}
