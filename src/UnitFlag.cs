/*
 * Draws the marker above a unit on the grid: a ring whose color shows selection and whose rotation
 * shows facing, an icon whose size and tilt follow camera height, a health gauge, and an indicator
 * pinned to the screen edge when the icon leaves view. Start copies the ring material and sets the
 * first color and direction, so the selected setter, Highlight and Update rely on it having run.
 * ScaleRing records the icon's current transform and computes targets, and Update tweens toward
 * them after a random delay. Update also pulses the ring while selected and checks every 0.3 s
 * whether the icon is off screen, placing the indicator through GetOffScreenIcon.
 */
using UnityEngine;
using System;

public class UnitFlag : MonoBehaviour
{
    public Color selCol = new Color (0.3f, 1f, 0.3f, 0.5f);
    public Color offCol = new Color (0.1f, 0.2f, 0.7f, 0.5f);
    public Color hlCol = new Color (0.9f, 0.2f, 0.2f, 0.7f);
    public Color enemyPick = new Color (1f, 0f, 0f, 0.5f);
    public Color enemyOff = new Color (1f, 0f, 0f, 0f);
    public bool enabled = true;
    /// <summary>
    /// Read from PlayerPrefs in Start and UpdateDisplay; any value other than ON hides the icon's
    /// renderer.
    /// </summary>
    int IconShowOn = (int)TOGGLE_TYPE.ON;
    float iconY = 100f;

    public UnitObject unit;
    public GameObject icon;
    public GameObject hata;
    public GameObject ring;
    public SkillDragDrop3D skilldrag;
    public GameObject offscreen;
    public GameObject offscreenBalloon;
    Material ringMat;
    public CHAR_SIDE side;
    public shadowText rarity;

    public xUIGauge health;

    // default transform
    float f_iconz;
    float f_iconscl;
    float f_iconpos;
    float f_iconrot;
    // changed transform
    float _iconz;
    float _iconscl;
    float _iconpos;
    float _iconrot;
    /// <summary>
    /// Countdown in seconds for the icon tween; Update moves the icon only once it drops below 1.
    /// </summary>
    public float _icontwn;

    // default transform
    float f_skillscl;
    float f_skillpos;
    float f_skillrot;
    // changed transform
    float _skillscl;
    float _skillpos;
    float _skillrot;

    public bool boss;
    private bool _sel;
    float iconX;
    public float ringRot;
    float elap;

    /// <summary>
    /// Starts at 0, so the first enabled frame only counts it below zero and the first check runs
    /// on the next frame.
    /// </summary>
    float icon_screen_check_time;
    Vector3 icon_tweenTo = Vector3.zero;
    bool icon_offscreen;
    
    public bool selected
    {
        get
        {
            return _sel;
        }
        set
        {
            _sel = value;
            // Forwards the change to skilldrag, then calls AddSkillPower with 0 on the unit's
            // card.
            skilldrag.OnFlagSelected(value);
            if (unit != null)
            {
                unit.uiCard.AddSkillPower(0, unit.side);
                if (value)
                {
                    elap = 0f;
                    // Enemy rings use enemyOff, whose alpha is 0, so they stay transparent in both
                    // states until Update pulses them while selected; a flag with no unit gets
                    // offCol.
                    ringMat.color = unit.side == CHAR_SIDE.ATTACKER ? selCol : enemyOff;
                }
                else {

                    ringMat.color = unit.side == CHAR_SIDE.ATTACKER ? offCol : enemyOff;
                }
            }
            else
            {
                ringMat.color = offCol;
            }
        }
    }

    public void InitHealth(int ct)
    {
        // Starts the gauge full at ct without bar animation and shows it; UpdateMaxHealth does the
        // same with a separate current value but leaves visibility as it is.
        health.SetMaxValue(ct);
        health.InitValue(ct);
        health.AnimateBar = false;
        health.gameObject.SetActive(true);
    }

    public void UpdateMaxHealth(int max, int val)
    {
        health.SetMaxValue(max);
        health.InitValue(val);
        health.AnimateBar = false; 
    }

    public void healthUpdate(int aliv)
    {
        health.SetValue(aliv);
    }

    public void Highlight()
    {
        // Needs unit to be set; attackers get hlCol, enemies enemyPick.
        ringMat.color = unit.side == CHAR_SIDE.ATTACKER ? this.hlCol : enemyPick;
    }

    public void SetRingDirection(float deg)
    {
        ringRot = deg;
        if (unit != null)
        {
            if (unit.side == CHAR_SIDE.ATTACKER)
            {
                // Attackers rotate by -deg - 90 and others by -deg + 90 about z, so at deg 0 the
                // two sides face 180 degrees apart.
                ring.transform.rotation = Quaternion.Euler(90f, 0f, -deg - 90f);
            }
            else
            {
                ring.transform.rotation = Quaternion.Euler(90f, 0f, -deg + 90f);
            }
        }
    }

    /// <summary>
    /// Same mapping for flags without a unit, with the side supplied by the caller.
    /// </summary>
    public void SetRingDirection(CHAR_SIDE side, float deg)
    {
        ringRot = deg;
        if (side == CHAR_SIDE.ATTACKER)
        {
            ring.transform.rotation = Quaternion.Euler(90f, 0f, -deg - 90f);
        }
        else
        {
            ring.transform.rotation = Quaternion.Euler(90f, 0f, -deg + 90f);
        }
    }

    public void ScaleRing(float cam_ht, bool donow=false)
    {
        // Scene 2 uses the defense range; otherwise camera set mode 0 picks the mode 0 range and
        // any other mode keeps mode 1.
        float lowest = GameCurrentData.CAM_MODE_1_LOW;
        float zrng = GameCurrentData.CAM_MODE_1_HIGH;
        if (GameCurrentData.SceneID == 2)
        {
            lowest = GameCurrentData.DEF_0_LOW;
            zrng = GameCurrentData.DEF_0_HIGH;
        }
        else if (RTSCam3.instance.camSetMode == 0)
        {
            lowest = GameCurrentData.CAM_MODE_0_LOW;
            zrng = GameCurrentData.CAM_MODE_0_HIGH;
        }
        // The ring factor comes from val and is multiplied by 150; at cam_ht 2 or below it becomes
        // 0.0000001, so the ring all but vanishes.
        float val = Mathf.Clamp((cam_ht - lowest) / zrng, 0f, 1f);
        float scl = TweenFunc.linear(1.0f, 2.8f, val);
        if (cam_ht <= 2) scl = 0.0000001f;
        ring.transform.localScale = Vector3.one * (scl * 150);
        val = Mathf.Clamp((cam_ht - lowest) / zrng, 0f, 1f);
        // The icon's current transform becomes the tween start, so a rescale during a running
        // tween continues from wherever the icon is.
        f_iconscl = icon.transform.localScale.x;
        f_iconrot = icon.transform.localEulerAngles.x;
        f_iconpos = icon.transform.localPosition.y;
        f_iconz = icon.transform.localPosition.z;
        if (_sel)
        {
            // Selected icons get a larger upper scale (8 rather than 7, times 15) and sit at z
            // -10.5 rather than -1.5.
            _iconscl = TweenFunc.linear(1.0f, 8f, val)*15f;
        } else {
            _iconscl = TweenFunc.linear(1.0f, 7f, val)*15f;
        }
        _iconrot = TweenFunc.linear(0f, 10f, val);
        // A random 1.2 to 1.4 s countdown gives Update 0.2 to 0.4 s of waiting before the 0.3 s
        // tween, so flags rescaled together start at slightly different times.
        _icontwn = UnityEngine.Random.Range(1.2f, 1.4f);
        if (_sel)
        {
            _iconz = -10.5f;
        }
        else {
            _iconz = -1.5f;
        }
        // Start and target y are both iconY, so the tween does not move the icon vertically.
        _iconpos = f_iconpos = iconY;
        _skillscl = TweenFunc.linear(1.0f, 4f, val);
        _skillpos = TweenFunc.linear(103f, 290f, val);
        // donow applies the targets at once and zeroes the countdown, so Update does not tween
        // afterwards.
        if (donow)
        {
            _icontwn = 0f;
            icon.transform.localScale = Vector3.one * _iconscl;
            icon.transform.localEulerAngles = new Vector3(_iconrot, 0f, 0f);
            icon.transform.localPosition = new Vector3(iconX, _iconpos, -1.5f);
            skilldrag.transform.parent.localEulerAngles = new Vector3(_iconrot, 0f, 0f);
        }
    }

    public void SetVisible(bool vis)
    {
        if (vis)
        {
            hata.SetActive(true);
            icon.SetActive(true);
            ring.SetActive(true);
            // Showing the flag passes the current camera height to the camera's receiver.
            RTSCam3.instance.reciever.OnScaleChanged(RTSCam3.instance.cam_height);
        }
        else {
            hata.SetActive(false);
            ring.SetActive(false);
            icon.SetActive(false);
        }
    }

    void Start()
    {
		IconShowOn = PlayerPrefs.GetInt("GAME_SETTING_UNITICON_SHOW", (int)TOGGLE_TYPE.ON);
        // A copy of the shared material lets each flag color its ring without changing other
        // rings.
        ringMat = new Material(ring.GetComponent<Renderer>().sharedMaterial);
        ring.GetComponent<Renderer>().material = ringMat;

        // Runs the selected setter once to give the ring its unselected color.
        selected = false;
        gameObject.transform.localEulerAngles = new Vector3(40f, 180f, 0);
        if (unit != null)
        {
            SetRingDirection(0f);
        }
        else
        {
            SetRingDirection(side, 0f);
        }
        // The off-screen indicator moves under the GUI root, so its local position is in the GUI
        // units that GetOffScreenIcon returns.
        offscreen.transform.parent = BaseMain.binst.gui.transform;
        offscreen.transform.localScale = Vector3.one * 40f;
        offscreen.transform.localRotation = Quaternion.identity;
        offscreen.SetActive(false);
        icon_offscreen = false;
        if (IconShowOn != (int)TOGGLE_TYPE.ON) {
            icon.GetComponent<Renderer>().enabled = false;
            iconX = 0f;
        }
        if (skilldrag != null && skilldrag.uiCard != null)
        {
            // iconY is taken from the card's UnitObject when skilldrag and its card exist;
            // otherwise it stays 100.
            iconY = skilldrag.uiCard.unitObject.iconY;
        }
    }

    public void UpdateDisplay()
    {
		IconShowOn = PlayerPrefs.GetInt("GAME_SETTING_UNITICON_SHOW", (int)TOGGLE_TYPE.ON);
        if (IconShowOn != (int)TOGGLE_TYPE.ON) {
            icon.GetComponent<Renderer>().enabled = false;
            iconX = 0f;
        }
        else {
            icon.GetComponent<Renderer>().enabled = true;
            iconX = 0f;
        }
    }

    // Update is called once per frame
    void Update()
    {
        float dt = Time.deltaTime;
        elap += dt;
        if (selected)
        {
            // Alpha pulses between 0.5 and 0.9 at 8 radians per second of elap, replacing the
            // setter's color on every frame for either side.
            hlCol.a = 0.7f + Mathf.Sin(elap * 8f) * 0.2f;
            ringMat.color = hlCol;
        }

        if (_icontwn > 0f)
        {
            _icontwn -= dt;
            if (_icontwn < 0f)
            {
                _icontwn = 0f;
            }
            if (_icontwn < 1f)
            {
                // val ramps from 0 to 1 over the last 0.3 s below 1: a countdown of 0.85 gives
                // 0.5, and 0.7 or less gives 1.
                float val = (1f - _icontwn) / 0.3f;
                if (val > 1f) val = 1f;
                icon.transform.localScale = Vector3.one * TweenFunc.easeOutCirc(f_iconscl, _iconscl, val);
                icon.transform.localEulerAngles = new Vector3(TweenFunc.easeOutCirc(f_iconrot, _iconrot, val), 0f, 0f);
                icon.transform.localPosition = new Vector3(iconX, TweenFunc.easeOutCirc(f_iconpos, _iconpos, val), TweenFunc.easeOutCirc(f_iconz, _iconz, val));
                skilldrag.transform.parent.localEulerAngles = new Vector3(TweenFunc.easeOutCirc(f_iconrot, _iconrot, val), 0f, 0f);
            }
        }

        if (enabled)
        {
            // check if icon is offscreen
            if (icon_screen_check_time < 0f)
            {
                icon_screen_check_time = 0.3f;
                
                Vector3 vp = RTSCam3.instance.GetComponent<Camera>().WorldToViewportPoint(icon.transform.position);
                if (icon_offscreen)
                {
                    // The visible bounds are x from -0.1 to 1.1 and y from 0 to 1.3 in viewport
                    // space, the same for leaving and returning; while outside, only the
                    // indicator's target is refreshed.
                    if (
                        vp.x >= -0.1f && vp.x <= 1.1f && vp.y >= 0f && vp.y <= 1.3f)
                    {
                        icon_offscreen = false;
                        offscreen.SetActive(false);
                    }
                    else {
                        icon_tweenTo = GetOffScreenIcon(vp);
                    }
                }
                else
                {
                    if (
                        vp.x < -0.1f || vp.x > 1.1f || vp.y < 0f || vp.y > 1.3f)
                    {
                        icon_offscreen = true;
                        offscreen.SetActive(true);
                        icon_tweenTo = GetOffScreenIcon(vp);
                        // On leaving the screen the indicator jumps straight to its spot; later
                        // targets are approached by 10% of the gap per frame.
                        offscreen.transform.localPosition = icon_tweenTo;
                    }
                }
            }
            else
            {
                icon_screen_check_time -= dt;
            }

            if (icon_offscreen)
            {
                // tween to position
                offscreen.transform.localPosition = Vector3.Lerp(offscreen.transform.localPosition, icon_tweenTo, 0.1f);
            }
        }
    }

    Vector3 GetOffScreenIcon(Vector3 vppoint)
    {
        // The GUI is treated as 480 plus MarginAdd on each side horizontally and 320 on each side
        // vertically, with the indicator kept radius 40 inside the edge.
        float radius = 40f;
        float ytmp = 0f, xtmp = 0f;

        if (vppoint.x < 0)
        {
            xtmp = -(480f + BaseMain.MarginAdd - radius);
        }
        else if (vppoint.x > 1f)
        {
            xtmp = 480f + BaseMain.MarginAdd - radius;
        }
        else {

            // Inside the horizontal range x is spread linearly: with MarginAdd 0, vp.x 0 gives
            // -440, 0.5 gives 0 and 1 gives 440.
            xtmp = -(480f + BaseMain.MarginAdd - radius) + ((480f * 2f + BaseMain.MarginAdd * 2f) - radius * 2f) * vppoint.x;
        }

        if (vppoint.y < 0f)
        {
            ytmp = -(320f - radius);
        }
        else if (vppoint.y > 1f)
        {
            ytmp = 320f - radius;
        }
        else {

            // Likewise y runs from -280 at vp.y 0 to 280 at vp.y 1, and stays at those values
            // outside.
            ytmp = -(320f - radius) + (320f * 2f - radius * 2f) * vppoint.y;
        }
        
        // The balloon turns 0 degrees for left, 180 for right, 90 for bottom and 270 for top;
        // horizontal checks win at corners, and a point inside both ranges leaves the rotation
        // unchanged.
        if (vppoint.x < 0)
        {
            offscreenBalloon.transform.localEulerAngles = new Vector3(0, 0, 0);
        }
        else if (vppoint.x > 1f)
        {
            offscreenBalloon.transform.localEulerAngles = new Vector3(0, 0, 180);
        }
        else if (vppoint.y < 0f)
        {
            offscreenBalloon.transform.localEulerAngles = new Vector3(0, 0, 90);
        }
        else if (vppoint.y > 1f)
        {
            offscreenBalloon.transform.localEulerAngles = new Vector3(0, 0, 270);
        }

        return new Vector3(xtmp, ytmp, 5f);
    }
}
