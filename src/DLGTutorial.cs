/*
 * Runs a scripted tutorial as a popup, reading one instruction file for the current tutorial step
 * and stepping through it with a per-frame state machine. Start loads the script and sets tstate
 * to GET. Each Proc call then does the work of the current state: NextInst parses the next "#"
 * line into current, ProcInst dispatches it, and each handler either finishes at once through
 * EndInst or moves to a waiting state (DELAY, ANIMATE, TEXT_FEED, DISPLAY, INPUTWAIT). A waiting
 * state returns to GET when its timer runs out, when a game callback registered by the handler
 * fires, or when TapBack or CloseDisplay is called from outside. The handlers share the parsed
 * tokens in words, the parsed floats in numbers and the script index line. Running past the last
 * line, or reaching "#end", calls Complete, which advances DataManager.inst.tutorial_step and
 * closes the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The inherited fade object serves as the dimming layer: SetPath and SetRegionBarrier hide it
/// while the player must act on the game underneath, and EndInst shows it again.
/// </summary>
public class DLGTutorial : CommonPopup {
    /// <summary>
    /// Shown or hidden by "#enable on|off fuku" and animated by "#animate fuku ..."; its active
    /// state also gates the blinking next arrow in ProcInputWait.
    /// </summary>
    public exSpriteBorder fuku;
    /// <summary>
    /// Receives the typed-out text from ProcTextFeed; "#nav cleartext" empties it.
    /// </summary>
    public shadowText fuku_text;
    /// <summary>
    /// Hand hint: it follows the drag path in ProcInputWait or sits beside a tap region placed by
    /// SetRegionBarrier, and EndInst hides it.
    /// </summary>
    public exSprite tap;
    /// <summary>
    /// Its texture is swapped by "#nav pic" through navmat.
    /// </summary>
    public exSprite navigator;

    /// <summary>
    /// A copy of the navigator's shared material, so "#nav pic" can change its texture without
    /// touching the shared asset used by other renderers.
    /// </summary>
    private Material navmat;

    /// <summary>
    /// Parent of the region frame; it is rotated and placed at the region centre, so the offsets in
    /// region_parts are relative to that centre.
    /// </summary>
    public GameObject regions;
    /// <summary>
    /// SetRegionBarrier indexes eight entries: 0 to 3 are the right, left, top and bottom edges and
    /// 4 to 7 are the corners, so the array needs at least eight elements.
    /// </summary>
    public exSprite[] region_parts;
    /// <summary>
    /// Sized to the region's full width and height in SetRegionBarrier.
    /// </summary>
    public exSpriteBorder region_spot;
    public GameObject skipall;
    public GameObject display;
    public exSprite dispimage;
    public exSpriteBorder dispbg;
    /// <summary>
    /// Blinks while a tap is awaited and the fuku panel is visible, and is hidden again by TapBack.
    /// </summary>
    public exSprite nextArrow;
    public GameObject tapCircle;
    public GameObject dragLineParent;
    /// <summary>
    /// One sprite per path segment; paths with more segments than this array holds are cut off in
    /// SetPath.
    /// </summary>
    public exSpriteBorder[] dragLine;
    /// <summary>
    /// One dot per path point; SetPath uses entry j + 1 for segment j, so this array must hold one
    /// more entry than the segments drawn.
    /// </summary>
    public exSprite[] dragDot;

    /// <summary>
    /// Tutorial step read once in Start; it picks the script file and does not change when
    /// tutorial_step is incremented later.
    /// </summary>
    private int tutorial;
    /// <summary>
    /// Index of the next script line to read; NextInst advances it by one per line and RollText
    /// moves it past a whole text block.
    /// </summary>
    private int line;
    /// <summary>
    /// Script lines split on "\n" with empty entries dropped, so blank lines never reach NextInst.
    /// </summary>
    private string[] tscript;
    private TUT_STATE tstate;
    /// <summary>
    /// Set by NextInst and read by ProcInst; NONE means the line was handled at once or was not an
    /// instruction.
    /// </summary>
    private TUT_INSTRUCTION current;
    /// <summary>
    /// Frame time used by every timer here, with a fixed 0.016 s substitute when Unity reports
    /// zero.
    /// </summary>
    private float dt;
    /// <summary>
    /// Grows every frame in Proc; ProcInputWait uses it as a one-second pulse clock for the tap
    /// hint and resets it at 1.
    /// </summary>
    private float tutorial_elap;
    /// <summary>
    /// Space-separated tokens of the current line; words[0] is the "#command" and later tokens are
    /// its arguments, read by position.
    /// </summary>
    private string[] words;
    /// <summary>
    /// Floats parsed from the current line; for a drag it holds the x, y pairs of the path, which
    /// ProcInputWait reads every frame.
    /// </summary>
    private float[] numbers;
    private float display_time;
    /// <summary>
    /// 1 while the picture grows, -1 while it shrinks, 0 when idle.
    /// </summary>
    private int display_dir;

    private float dragTime;
    private bool isDrag;
    /// <summary>
    /// Number of drawn path segments, i.e. points minus one, as computed in SetPath.
    /// </summary>
    private int nLines;
    /// <summary>
    /// Index into numbers of the x of the segment start the hint is crossing; steps by 2 because
    /// each point is an x, y pair.
    /// </summary>
    private int dragAnimateIx;
    /// <summary>
    /// Only TapBack clears this flag.
    /// </summary>
    private bool isWaitTap;
    /// <summary>
    /// Blink clock: its integer part flips parity every 0.1 s.
    /// </summary>
    private float tapBlink;
    private float delayTime;
    private float delayLength;
    private float rollTimer;
    /// <summary>
    /// Index in rollText of the next character to type.
    /// </summary>
    private int feedChar;

    /// <summary>
    /// Where SetRegionBarrier puts the tap hint; only BELOW and LEFT place it, and ABOVE, RIGHT and
    /// NONE leave it hidden.
    /// </summary>
    TUT_TAPPOS tapShowPos = TUT_TAPPOS.NONE;
    /// <summary>
    /// Resting position of the tap hint, which ProcInputWait offsets from.
    /// </summary>
    Vector3 tapShowVec = Vector3.zero;

    private GameObject animate_obj;
    private Vector3 animate_from;
    private Vector3 animate_to;
    /// <summary>
    /// Easing name from the "#animate" line; unknown names leave the progress linear.
    /// </summary>
    private string animate_func;
    /// <summary>
    /// SetAnimate always passes false, so animations run once.
    /// </summary>
    private bool animate_repeat;
    private float animate_time;
    private float animate_length;
    private TUT_ANIM animate_t;
    /// <summary>
    /// Token from which animate_t is set.
    /// </summary>
    private string animate_type;
    /// <summary>
    /// Holds up to ten "---"-separated segments of one text block; further segments are dropped.
    /// </summary>
    private string[] rollTextArray = new string[10];
    private string rollText = string.Empty;
    private string feedText = string.Empty;

    protected override void Start() {
        base.Start();

        tutorial = DataManager.inst.tutorial_step;

        // The material is copied once here and reused by every "#nav pic".
        navmat = new Material(navigator.gameObject.GetComponent<Renderer>().sharedMaterial);

        tap.gameObject.SetActive(false);
        navigator.gameObject.SetActive(false);
        fuku_text.gameObject.SetActive(false);
        fuku.gameObject.SetActive(false);
        fade.gameObject.SetActive(true);
        fadePct = 0.5f;
        // Keeps the navigator at a far z position until an "#animate navigator move" line sets its
        // position.
        navigator.transform.localPosition = new Vector3(0, 0, -100000000);

        fuku_text.SetText(string.Empty);
        // Scale zero keeps the panel invisible until a "#animate fuku scale" line grows it.
        fuku.transform.localScale = Vector3.zero;

        // A downloaded copy, e.g. "tutorial/tutorial_3.txt" for step 3, takes priority; only a
        // null or empty result falls back to the built-in asset "tutorial/tutorial_3", whose name
        // Resources.Load takes without an extension.
        string allText = DownloadManager.LoadTextFile("tutorial/tutorial_" + tutorial + ".txt");
        if (allText != null && allText.Length>0) {
            tscript = allText.Split("\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        } else {
            TextAsset allTextAsset = (TextAsset)Resources.Load("tutorial/tutorial_" + tutorial);
            tscript = allTextAsset.text.Split("\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        }
        regions.SetActive(false);
        display.SetActive(false);
        nextArrow.gameObject.SetActive(false);
        dragLineParent.SetActive(false);

        // The skip-all button stays available only from step 2 on.
        if (DataManager.inst.tutorial_step < 2) {
            skipall.SetActive(false);
        }

        tstate = TUT_STATE.GET;
    }

    /// <summary>
    /// Advances the state machine by exactly one state step per call, so a plain line and each
    /// instruction take at least one frame.
    /// </summary>
    public override void Proc() {
        base.Proc();

        dt = Time.deltaTime;
        // Time.deltaTime is zero when Time.timeScale is 0, which "#timescale 0" can set; the
        // fallback keeps tutorial timers moving at about 60 frames per second.
        if (dt <= 0) {
            dt = 0.016f;
        }

        // END has no case, so after Complete or "#destroy" each call does nothing but the
        // elapsed-time update.
        switch (tstate) {
            case TUT_STATE.GET:
                NextInst();
                break;
            case TUT_STATE.PROC:
                ProcInst();
                break;
            case TUT_STATE.ANIMATE:
                ProcAnimate();
                break;
            case TUT_STATE.DELAY:
                // Example: "#delay 1.5" returns to GET on the first frame the running sum exceeds
                // 1.5 s.
                delayTime += dt;
                if (delayTime > delayLength) {
                    tstate = TUT_STATE.GET;
                }
                break;
            case TUT_STATE.TEXT_FEED:
                ProcTextFeed();
                break;

            case TUT_STATE.INPUTWAIT:
                ProcInputWait();
                break;

            case TUT_STATE.DISPLAY:
                ProcDisplayWin();
                break;
        }
        tutorial_elap += dt;
    }

    /// <summary>
    /// Parses one script line. Commands that need follow-up work set current and switch to PROC;
    /// the others act here and leave tstate at GET, so the next line is read on the next frame.
    /// </summary>
    void NextInst() {
        // Running off the end completes the tutorial just like "#end".
        if (line >= tscript.Length) {
            Complete();
            return;
        }
        string thisline = tscript[line];
        current = TUT_INSTRUCTION.NONE;
        words = thisline.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        // Lines without a leading "#" (such as text outside a "#nav start" block) are skipped with
        // no other effect.
        if (words[0][0] == '#') {
            string word1 = words[0].Substring(1).ToLower();
            // The trimmed token still matches when a line from a CRLF file ends in "\r".
            switch (word1.Trim().ToLower()) {
                case "enable":
                    current = TUT_INSTRUCTION.ENABLE;
                    break;
                case "nav":
                    current = TUT_INSTRUCTION.NAV;
                    break;
                case "tap":
                    current = TUT_INSTRUCTION.TAP;
                    break;
                case "input":
                    current = TUT_INSTRUCTION.INPUT;
                    break;
                case "popup":
                    current = TUT_INSTRUCTION.POPUP;
                    break;
                case "screen":
                    current = TUT_INSTRUCTION.SCREEN;
                    break;
                case "delay":
                    current = TUT_INSTRUCTION.DELAY;
                    break;
                case "animate":
                    current = TUT_INSTRUCTION.ANIMATE;
                    break;
                case "cam3":
                    current = TUT_INSTRUCTION.CAM3;
                    break;
                case "cam4":
                    current = TUT_INSTRUCTION.CAM4;
                    break;

		        case "event":
                    current = TUT_INSTRUCTION.EVENT;
                    break;
                case "command":
                    current = TUT_INSTRUCTION.COMMAND;
                    break;
                case "display":
                    current = TUT_INSTRUCTION.DISPLAY;
                    break;
                case "moveobject":
                    current = TUT_INSTRUCTION.MOVE;
                    break;
                case "end":
                    // Complete sets END, and because current stays NONE the state is not changed
                    // back to PROC below.
                    Complete();
                    break;
                case "loaduser":
                    LoadUser();
                    break;
                case "tstep":
                    DataManager.inst.tutorial_step++;
                    break;
                case "destroy":
                    // Closes without the tutorial_step increment that Complete makes.
                    tstate = TUT_STATE.END;
                    this.Close("");
                    break;
                case "timescale":
                    // Example: "#timescale 0" freezes game time; the dt fallback in Proc keeps the
                    // tutorial running.
                    Time.timeScale = float.Parse(words[1]);
                    break;
                case "fade":
                    // "#fade 0.5" sets the dimming layer to half alpha; 0 hides it.
                    float f1 = float.Parse(words[1]);
                    fade.color = new Color(1, 1, 1, f1);
                    fade.gameObject.SetActive((f1>0));
                    break;
            }
        }
        // Advances for every line, including the ones handled immediately above.
        line++;
        if (current != TUT_INSTRUCTION.NONE) {
            tstate = TUT_STATE.PROC;
        }
    }

    /// <summary>
    /// Runs while tstate is PROC; each handler either calls EndInst or moves tstate to a waiting
    /// state.
    /// </summary>
    void ProcInst() {
        switch (current) {
            case TUT_INSTRUCTION.ENABLE:
                ProcEnable();
                break;
            case TUT_INSTRUCTION.NAV:
                ProcNav();
                break;
            case TUT_INSTRUCTION.DELAY:
                ProcDelay();
                break;
            case TUT_INSTRUCTION.ANIMATE:
                SetAnimate();
                break;
            case TUT_INSTRUCTION.INPUT:
                ProcInput();
                break;
            case TUT_INSTRUCTION.CAM3:
                ProcCam(3);
                break;
            case TUT_INSTRUCTION.CAM4:
                ProcCam(4);
                break;
            case TUT_INSTRUCTION.DISPLAY:
                ProcDisplay();
                break;

            case TUT_INSTRUCTION.EVENT:
                ProcEvent();
                break;

            case TUT_INSTRUCTION.COMMAND:
                ProcCommand();
                break;

            case TUT_INSTRUCTION.MOVE:
                ProcMove();
                break;

            case TUT_INSTRUCTION.POPUP:
                ProcPopup();
                break;

            case TUT_INSTRUCTION.SCREEN:
                ProcScreen();
                break;

            case TUT_INSTRUCTION.TAP:
                // Plain "#tap" waits until TapBack clears it.
                isWaitTap = true;
                tstate = TUT_STATE.INPUTWAIT;
                break;
        }
    }

    /// <summary>
    /// "#screen scroll &lt;value&gt;" scrolls the first xUIScroll under the current screen and
    /// "#screen lock" sets its scrollLocked; the step ends whether or not a scroll was found.
    /// </summary>
    private void ProcScreen() {
        UIScreen scr = MenuMain.inst.Screen;
        if (scr != null) {
            string cbk1 = words[1].Trim().ToLower();
            switch (cbk1) {
                case "scroll":
                    xUIScroll scroll = scr.gameObject.GetComponentInChildren<xUIScroll>();
                    if (scroll != null) {
                        scroll.ScrollTo(float.Parse(words[2]));
                    }
                    break;
                case "lock":
                    xUIScroll scrollLock = scr.gameObject.GetComponentInChildren<xUIScroll>();
                    if (scrollLock != null) {
                        scrollLock.scrollLocked = true;
                    }
                    break;
            }
        }
        EndInst();
    }

    /// <summary>
    /// Same as ProcScreen but applied to the current screen's popup.
    /// </summary>
    void ProcPopup() {
        CommonPopup popup = MenuMain.inst.Screen.PopupScript;
        if (popup != null) {
            string cbk1 = words[1].Trim().ToLower();
            switch (cbk1) {
                case "scroll":
                    xUIScroll scroll = popup.gameObject.GetComponentInChildren<xUIScroll>();
                    if (scroll != null) {
                        scroll.ScrollTo(float.Parse(words[2]));
                    }
                    break;
                case "lock":
                    xUIScroll scrollLock = popup.gameObject.GetComponentInChildren<xUIScroll>();
                    if (scrollLock != null) {
                        scrollLock.scrollLocked = true;
                    }
                    break;
            }
        }
        EndInst();
    }

    /// <summary>
    /// "#moveobject &lt;name&gt; x y z" sets the local position of the object GameObject.Find
    /// returns for that name; GameObject.Find only finds active objects, so an inactive one is
    /// skipped and the step still ends.
    /// </summary>
    void ProcMove() {
        string objname = words[1];
        GameObject go = GameObject.Find(words[1].Trim());
        if (go != null) {
            go.transform.localPosition = new Vector3(float.Parse(words[2]), float.Parse(words[3]), float.Parse(words[4]));

            // Units are told to move their troops so they follow the new position.
            UnitObject unit = go.GetComponent<UnitObject>();
            if (unit != null) {
                unit.unitDrag3d.MoveTroopsToPosition();
            }
        }

        EndInst();
    }

    /// <summary>
    /// "#display &lt;image&gt;" loads "images/tutorial/&lt;image&gt;" into a fresh copy of the
    /// picture's material, then stays in DISPLAY until CloseDisplay starts the closing animation.
    /// </summary>
    void ProcDisplay() {
        string img = words[1].ToLower();
        Material m = new Material(dispimage.gameObject.GetComponent<Renderer>().sharedMaterial);
        m.mainTexture = DownloadManager.LoadTexture("images/tutorial/" + img);

        dispimage.gameObject.GetComponent<Renderer>().material = m;

        display.SetActive(true);
        // Starting at scale zero lets ProcDisplayWin grow the picture in.
        display.transform.localScale = Vector3.zero;
        display_time = 0;
        display_dir = 1;
        tstate = TUT_STATE.DISPLAY;
    }

    /// <summary>
    /// "#command addskillpower" fills skill power by POWER_MAX; any other command only ends the
    /// step.
    /// </summary>
    void ProcCommand() {
        string cmd = words[1].ToLower();
        switch (cmd.Trim().ToLower()) {
            case "addskillpower":
                PlayerManager.instance.AddPower(PlayerManager.instance.POWER_MAX);
                break;
        }
        EndInst();
    }

    /// <summary>
    /// Waits for a game event named in words[1]. This method leaves tstate at PROC, so while
    /// waiting it runs again every frame, adding the handler again; the first firing calls EndInst
    /// and clears the delegate field.
    /// </summary>
    void ProcEvent() {
        string cond = words[1].ToLower();
        switch (cond.Trim().ToLower()) {
            case "gamestart":
                HomeMain.home.doOnGameStart += delegate () {
                    EndInst();
                    HomeMain.home.doOnGameStart = null;
                };
                break;

            case "skillcanuse":
                HomeMain.home.OnSelectedUnitSkillCharged += delegate () {
                    EndInst();
                    HomeMain.home.OnSelectedUnitSkillCharged = null;
                };
                break;

            case "catapultcanuse":
                HomeMain.home.catapult.OnCatapultReady += delegate () {
                    EndInst();
                    HomeMain.home.catapult.OnCatapultReady = null;
                };
                break;
            case "enhancecomplete":

                UIScreenEnhanceResult enhanceresult = MenuMain.inst.Screen as UIScreenEnhanceResult;
                if (enhanceresult != null) {
                    enhanceresult.OnFuseComplete += delegate () {
                        EndInst();
                        enhanceresult.OnFuseComplete = null;
                    };
                } else {
                    EndInst();
                }
                break;
            case "requestokfuse":
                UIScreenConfirmChooseMaterial chooseMat = MenuMain.inst.Screen as UIScreenConfirmChooseMaterial;
                // With no matching screen nothing is registered and no EndInst is made, so the
                // check repeats on every frame until that screen is current.
                if (chooseMat != null) {
                    chooseMat.OnFuseOK += delegate () {
                        EndInst();
                        chooseMat.OnFuseOK = null;
                    };
                }
                break;
            case "fuseanimate":
                UIScreenEnhanceAnimate fuseAnim = MenuMain.inst.Screen as UIScreenEnhanceAnimate;
                if (fuseAnim != null) {
                    fuseAnim.OnAnimateFinished += delegate () {
                        EndInst();
                        fuseAnim.OnAnimateFinished = null;
                    };
                }
                break;

            // Unknown event names end the step at once.
            default:
                EndInst();
                break;
        }
    }

    /// <summary>
    /// "#input" sets up what the player must do: event, tap, drag or region. It waits in
    /// INPUTWAIT, so progress depends on a registered callback or on TapBack calling EndInst; an
    /// event whose screen is absent calls EndInst at once and goes on.
    /// </summary>
    void ProcInput() {
        // Set first, so unlike ProcEvent this method runs once per instruction and handlers are
        // added only once.
        tstate = TUT_STATE.INPUTWAIT;
        // Token layout: words[1] is the mode; for drag, words[2] is the trigger and words[3..] the
        // path; for region, words[2] the hint side, words[3] the horizontal binding, words[4] the
        // trigger and words[5..] the rectangle.
        string cmd = words[1];
        tapShowPos = TUT_TAPPOS.NONE;
        switch (cmd.Trim().ToLower()) {
            case "event":
                string cond = words[2].Trim().ToLower();
                // Only "summondone" is handled; any other condition registers nothing.
                switch (cond) {
                    case "summondone":
                        UIScreenGachaAnimate animScreen = MenuMain.inst.Screen as UIScreenGachaAnimate;
                        if (animScreen != null) {
                            animScreen.OnFinishGacha += delegate () {
                                EndInst();
                                animScreen.OnFinishGacha = null;
                            };
                        }
                        else {
                            EndInst();
                        }
                        break;
                }
                break;

            case "tap":
                isWaitTap = true;
                break;

            case "drag":
                // Example: "#input drag moveunit 0 0 100 50 200 0" gives numbers of six values,
                // three points, and SetPath draws two segments.
                isDrag = true;
                dragTime = 0;
                dragAnimateIx = 0;
                tap.gameObject.SetActive(true);
                numbers = GetFloatParams(words, 3);
                tapCircle.SetActive(false);
                dragLineParent.gameObject.SetActive(true);
                string dgtype = words[2].ToLower();
                switch (dgtype.Trim().ToLower()) {
                    case "moveunit":
                        // Every enemy-side unit gets a handler; the first one moved ends the step
                        // and clears the handler on all enemy units.
                        List<UnitObject> escUnit = UnitManager.instance.GetTargetUnits(CHAR_SIDE.ENEMY);
                        foreach (UnitObject u in escUnit) {
                            u.unitDrag3d.doOnUnitMoved += delegate () {
                                EndInst();
                                List<UnitObject> escUnitx = UnitManager.instance.GetTargetUnits(CHAR_SIDE.ENEMY);
                                foreach (UnitObject u2 in escUnitx) {
                                    u2.unitDrag3d.doOnUnitMoved = null;
                                }
                            };
                        }
                        break;

                    case "pathset":
                        List<UnitObject> escUnit2 = UnitManager.instance.GetTargetUnits(CHAR_SIDE.ENEMY);
                        foreach (UnitObject u in escUnit2) {
                            u.doOnDragpathSet += delegate () {
                                List<UnitObject> escUnitx = UnitManager.instance.GetTargetUnits(CHAR_SIDE.ENEMY);
                                foreach (UnitObject u2 in escUnitx) {
                                    u2.doOnDragpathSet = null;
                                }
                                EndInst();
                            };
                        }
                        break;

                    case "firecatapult":
                        HomeMain.home.catapult.OnFireCatapult += delegate () {
                            EndInst();
                            HomeMain.home.catapult.OnFireCatapult = null;
                        };
                        // Shifts only the x of the first path point by the screen margin.
                        numbers[0] += BaseMain.MarginAdd;
                        break;
                }

                // dragLineParent was just activated, so SetPath draws the path rather than taking
                // its EndInst branch.
                SetPath(numbers, 0);
                break;

            case "region":
                string prty = words[2];

                tapCircle.SetActive(true);
                dragLineParent.SetActive(false);
                switch (prty.Trim().ToLower()) {
                    case "above":
                        tapShowPos = TUT_TAPPOS.ABOVE;
                        break;
                    case "below":
                        tapShowPos = TUT_TAPPOS.BELOW;
                        break;
                    case "left":
                        tapShowPos = TUT_TAPPOS.LEFT;
                        break;
                    case "right":
                        tapShowPos = TUT_TAPPOS.RIGHT;
                        break;

                    case "none":
                        tapShowPos = TUT_TAPPOS.NONE;
                        break;
                }

                // Horizontal offset that binds the region to a screen edge, e.g. "right" adds
                // BaseMain.MarginAdd to the region x.
                float offsetX = 0;
                string bindmode = words[3];
                switch (bindmode.Trim().ToLower()) {
                    case "left":
                        offsetX = -BaseMain.MarginAdd;
                        break;
                    case "right":
                        offsetX = BaseMain.MarginAdd;
                        break;
                    case "center":
                        offsetX = 0;
                        break;
                    case "menuleft":
                        offsetX = -MenuMain.MarginAdd;
                        break;
                    case "menuright":
                        offsetX = MenuMain.MarginAdd;
                        break;
                }

                string tgt = words[4];
                switch (tgt.Trim().ToLower()) {
                    case "pathbutton":
                        // Registers no handler, so this step waits for TapBack (if a tap is
                        // pending) or another EndInst.
                        break;

                    case "battlebutton":
                        // Unlike the other triggers this one replaces doOnTap and puts the
                        // previous handler back after the first tap, instead of clearing the
                        // field.
                        Action<int> oldAction = HomeMain.home.battleStart.doOnTap;
                        Action<int> battlebutton = delegate (int x) {
                            EndInst();
                            HomeMain.home.battleStart.doOnTap = oldAction;
                        };
                        HomeMain.home.battleStart.doOnTap = battlebutton;
                        break;

                    case "openskill":
                        HomeMain.home.OnSkillUIOpen += delegate () {
                            EndInst();
                            HomeMain.home.OnSkillUIOpen = null;
                        };
                        break;

                    case "attackbutton":
                        HomeMain.home.OnZenGunTogeki += delegate () {
                            EndInst();
                            HomeMain.home.OnZenGunTogeki = null;
                        };
                        break;

                    case "skillfinish":
                        HomeMain.home.OnSkillFinish += delegate () {
                            EndInst();
                            HomeMain.home.OnSkillFinish = null;
                        };
                        break;

                    case "chariconskill":
                        // Sets power to 15 and clears the card selection before the player selects
                        // a unit.
                        PlayerManager.instance.SetPower(15);

                        CardHolder.instance.SelectCardByUnit(null);
                        HomeMain.home.OnSelectUnit += delegate () {
                            EndInst();
                            HomeMain.home.OnSelectUnit = null;
                        };
                        break;

                    case "selectunit":

                        HomeMain.home.OnSelectUnit += delegate () {
                            EndInst();
                            HomeMain.home.OnSelectUnit = null;
                        };
                        break;
                    case "buildlot":
                        UIScreenHome village = MenuMain.inst.Screen as UIScreenHome;
                        if (village != null) {
                            village.OnSelectBuildBlock += delegate () {
                                EndInst();
                                village.OnSelectBuildBlock = null;
                            };
                        }
                        break;
                    case "buildupgrade":
                        village = MenuMain.inst.Screen as UIScreenHome;
                        if (village != null) {
                            village.OnSelectBuildUpgrade += delegate () {
                                EndInst();
                                village.OnSelectBuildUpgrade = null;
                            };
                        }
                        break;
                    case "buildfinish":
                        village = MenuMain.inst.Screen as UIScreenHome;
                        if (village != null) {
                            village.OnSelectBuildFinish += delegate () {
                                EndInst();
                                village.OnSelectBuildFinish = null;
                            };
                        }
                        break;

                    case "tabclick":
                        // The tab name passed to the handler is not used.
                        MenuMain.inst.OnChageTab += delegate (string props) {
                            EndInst();
                            MenuMain.inst.OnChageTab = null;
                        };
                        break;
                    case "playevent":
                        UIScreenMap mapScreen = MenuMain.inst.Screen as UIScreenMap;
                        if (mapScreen != null) {
                            mapScreen.OnOpenEvents += delegate () {
                                EndInst();
                                mapScreen.OnOpenEvents = null;
                            };
                        }
                        else {
                            // When the map screen is not current the step ends at once; several
                            // triggers below do the same, while the others register nothing and
                            // leave the step waiting.
                            EndInst();
                        }
                        break;
                    case "closeevent":
                        mapScreen = MenuMain.inst.Screen as UIScreenMap;
                        if (mapScreen != null) {
                            mapScreen.OnCloseEvents += delegate () {
                                EndInst();
                                mapScreen.OnCloseEvents = null;
                            };
                        }
                        else {
                            EndInst();
                        }
                        break;
                    case "multiplayergame":
                        mapScreen = MenuMain.inst.Screen as UIScreenMap;
                        if (mapScreen != null) {
                            mapScreen.OnGoMulti += delegate () {
                                EndInst();
                                mapScreen.OnGoMulti = null;
                            };
                        }
                        else {
                            EndInst();
                        }
                        break;
                    case "closedetail":
                        UIScreenGachaAnimate animScreen = MenuMain.inst.Screen as UIScreenGachaAnimate;
                        if (animScreen != null) {
                            animScreen.OnFinishGacha += delegate () {
                                EndInst();
                                animScreen.OnFinishGacha = null;
                            };
                        }
                        else {
                            EndInst();
                        }
                        break;
                    case "setpage":
                        UIScreen cScreen = MenuMain.inst.Screen;
                        if (cScreen != null) {
                            cScreen.OnSetPage += delegate () {
                                EndInst();
                                cScreen.OnSetPage = null;
                            };
                        }
                        break;
                    case "openicon":
                        UIScreenParty partyScreen = MenuMain.inst.Screen as UIScreenParty;
                        if (partyScreen != null) {
                            partyScreen.pCanvases[0].OnOpenIcon += delegate () {
                                EndInst();
                                partyScreen.pCanvases[0].OnOpenIcon = null;
                            };
                        }
                        break;

                    case "replacechar":
                        partyScreen = MenuMain.inst.Screen as UIScreenParty;
                        if (partyScreen != null) {
                            partyScreen.pCanvases[0].OnSelectReplaceChar += delegate () {
                                EndInst();
                                partyScreen.pCanvases[0].OnSelectReplaceChar = null;
                            };
                        }
                        break;
                    case "choosechar":
                        UIScreenSelectChar charScreen = MenuMain.inst.Screen as UIScreenSelectChar;
                        if (charScreen != null) {
                            charScreen.OnSelectChar += delegate () {
                                EndInst();
                                charScreen.OnSelectChar = null;
                            };
                        }
                        break;
                    case "startevolve":
                        charScreen = MenuMain.inst.Screen as UIScreenSelectChar;
                        if (charScreen != null) {
                            charScreen.OnStartEvolve += delegate () {
                                EndInst();
                                charScreen.OnStartEvolve = null;
                            };
                        }
                        break;
                    case "startenhance":
                        charScreen = MenuMain.inst.Screen as UIScreenSelectChar;
                        if (charScreen != null) {
                            charScreen.OnStartEnhance += delegate () {
                                EndInst();
                                charScreen.OnStartEnhance = null;
                            };
                        }
                        break;
                    case "openpickmaterial":
                        UIScreenConfirmChooseMaterial chooseMat = MenuMain.inst.Screen as UIScreenConfirmChooseMaterial;
                        if (chooseMat != null) {
                            chooseMat.OnOpenChoose += delegate () {
                                EndInst();
                                chooseMat.OnOpenChoose = null;
                            };
                        }
                        break;
                    case "selectmaterial":
                        chooseMat = MenuMain.inst.Screen as UIScreenConfirmChooseMaterial;
                        if (chooseMat != null && chooseMat.charDialog != null) {
                            chooseMat.charDialog.onTapChar += delegate () {
                                EndInst();
                                chooseMat.charDialog.onTapChar = null;
                            };
                        }
                        else {
                            EndInst();
                        }
                        break;
                    case "endselectmaterial":
                        chooseMat = MenuMain.inst.Screen as UIScreenConfirmChooseMaterial;
                        if (chooseMat != null) {
                            chooseMat.OnFinishChoose += delegate () {
                                EndInst();
                                chooseMat.OnFinishChoose = null;
                            };
                        }
                        break;
                    case "commitfuse":
                        chooseMat = MenuMain.inst.Screen as UIScreenConfirmChooseMaterial;
                        if (chooseMat != null) {
                            chooseMat.OnFuseCommit += delegate () {
                                EndInst();
                                chooseMat.OnFuseCommit = null;
                            };
                        }
                        break;
                    case "fuseexit":
                        UIScreenEnhanceResult enhanceresult = MenuMain.inst.Screen as UIScreenEnhanceResult;
                        if (enhanceresult != null) {
                            enhanceresult.OnFuseExit += delegate () {
                                EndInst();
                                enhanceresult.OnFuseExit = null;
                            };
                        }
                        else {
                            EndInst();
                        }
                        break;
                    case "confirmreplace":
                        partyScreen = MenuMain.inst.Screen as UIScreenParty;
                        if (partyScreen != null) {
                            partyScreen.pCanvases[0].OnConfirmReplace += delegate () {
                                EndInst();
                                partyScreen.pCanvases[0].OnConfirmReplace = null;
                            };
                        }
                        break;

                    case "selectarea":
                        UIScreenMap areaScreen = MenuMain.inst.Screen as UIScreenMap;
                        if (areaScreen != null) {
                            areaScreen.OnSelectArea += delegate () {
                                EndInst();
                                areaScreen.OnSelectArea = null;
                            };
                        }
                        break;
                    case "selectstage":
                        UIScreenMap stageScreen = MenuMain.inst.Screen as UIScreenMap;
                        if (stageScreen != null) {
                            stageScreen.stagePopup.OnSelectStage += delegate () {
                                EndInst();
                                stageScreen.stagePopup.OnSelectStage = null;
                            };
                        }
                        break;
                    case "startbattle":
                        UIScreenSelectParty pselectScreen = MenuMain.inst.Screen as UIScreenSelectParty;
                        if (pselectScreen != null) {
                            pselectScreen.OnStartBattle += delegate () {
                                EndInst();
                                pselectScreen.OnStartBattle = null;
                            };
                        }
                        break;
                    case "singleget":
                        UIScreenGacha gachaScreen = MenuMain.inst.Screen as UIScreenGacha;
                        if (gachaScreen != null) {
                            gachaScreen.OnSelectGacha += delegate (int ty) {
                                EndInst();
                                gachaScreen.OnSelectGacha = null;
                            };
                        }
                        break;
                    case "summonstart":
                        UIScreenGacha usg2 = MenuMain.inst.Screen as UIScreenGacha;
                        DLGGachaConfirm gconfirm = usg2.confirm;
                        if (gconfirm != null) {
                            gconfirm.OnStartGacha += delegate () {
                                EndInst();
                                gconfirm.OnStartGacha = null;
                            };
                        } else {
                            EndInst();
                        }
                        break;
                    case "fusestart":
                        UIScreenMonster monsterScreen = MenuMain.inst.Screen as UIScreenMonster;
                        if (monsterScreen != null) {
                            monsterScreen.OnStartFuse += delegate () {
                                EndInst();
                                monsterScreen.OnStartFuse = null;
                            };
                        }
                        else {
                            EndInst();
                        }
                        break;
                    case "buildupok":
                        UIScreenHome village2 = MenuMain.inst.Screen as UIScreenHome;
                        if (village2 != null) {
                            village2.OnSelectBuildUpgradeOK += delegate () {
                                EndInst();
                                village2.OnSelectBuildUpgradeOK = null;
                            };
                        }
                        break;

                    case "openlot":
                        UIScreenHome village3 = MenuMain.inst.Screen as UIScreenHome;
                        if (village3 != null) {
                            village3.OnSelectEmptyBlock += delegate () {
                                EndInst();
                                village3.OnSelectEmptyBlock = null;
                            };
                        }
                        break;
                    case "catapultopen":
                        HomeMain.home.OnOpenCatapult += delegate () {
                            EndInst();
                            HomeMain.home.OnOpenCatapult = null;
                        };
                        break;
                    case "kansei":
                        UIScreenHome village4 = MenuMain.inst.Screen as UIScreenHome;
                        if (village4 != null) {
                            village4.OnFinishKansei += delegate () {
                                EndInst();
                                village4.OnFinishKansei = null;
                            };
                        }
                        break;

                    case "buybuild":
                        DLGBuildList blist = MenuMain.inst.Screen.PopupScript as DLGBuildList;
                        if (blist != null) {
                            blist.doOnConfirm += delegate () {
                                EndInst();
                                blist.doOnConfirm = null;
                            };
                        }
                        break;
                    case "buildok":
                        DLGBuildList blist2 = MenuMain.inst.Screen.PopupScript as DLGBuildList;
                        if (blist2 != null) {
                            blist2.doOnPurchase += delegate () {
                                EndInst();
                                blist2.doOnPurchase = null;
                            };
                        }
                        break;
                    case "setdefender":
                        UIDefenseParty defParty = DefenseMain.inst.defense_party;
                        if (defParty != null) {
                            defParty.OnSetUnit += delegate () {
                                EndInst();
                                defParty.OnSetUnit = null;
                            };
                        }
                        break;
                    case "decidedefender":
                        defParty = DefenseMain.inst.defense_party;
                        if (defParty != null) {
                            defParty.OnDecideUnit += delegate () {
                                EndInst();
                                defParty.OnDecideUnit = null;
                            };
                        }
                        break;
                }

                // Example: "#input region below center battlebutton 0 -200 300 80" gives a 300 by
                // 80 region centred at (0, -200) with no rotation, and the hint placed at y -200 -
                // 40 - 20 = -260.
                numbers = GetFloatParams(words, 5);
                float rot = 0;
                // A fifth number is the optional rotation in degrees.
                if (numbers.Length > 4) {
                    rot = numbers[4];
                }
                SetRegionBarrier(numbers[0] + offsetX, numbers[1], numbers[2], numbers[3], rot);
                break;
        }
    }

    /// <summary>
    /// "#cam3" and "#cam4" lines: "disable" and "enable" switch the camera on or off (RTSCam3
    /// through enabled, RTSCam4 through locked), and "position x y z" moves the camera rig to a
    /// world position.
    /// </summary>
    void ProcCam(int camn) {
        string cmd = words[1];
        switch (cmd.Trim().ToLower()) {
            case "disable":
                if (camn == 3) {
                    RTSCam3.instance.enabled = false;
                }
                if (camn == 4) {
                    RTSCam4.instance.locked = true;
                }
                EndInst();
                break;
            case "enable":
                if (camn == 3) {
                    RTSCam3.instance.enabled = true;
                }
                if (camn == 4) {
                    RTSCam4.instance.locked = false;
                }
                EndInst();
                break;
            case "position":
                numbers = GetFloatParams(words, 2);
                if (camn == 3) {
                    RTSCam3.instance._tf.position = new Vector3(numbers[0], numbers[1], numbers[2]);
                    RTSCam4.instance._camtf.localPosition = Vector3.zero;
                }
                if (camn == 4) {
                    RTSCam4.instance._tf.position = new Vector3(numbers[0], numbers[1], numbers[2]);
                    RTSCam4.instance._camtf.localPosition = Vector3.zero;
                }
                EndInst();
                break;

        }
    }

    /// <summary>
    /// Draws the drag path from arr, read as x, y pairs from startix. Each segment sprite is placed
    /// at its end point, sized to the segment length and turned toward the previous point.
    /// </summary>
    void SetPath(float[] arr, int startix) {
        if (dragLineParent.activeSelf) {
            dragLineParent.transform.localPosition = new Vector3(0, 0, 0);
            for (int j = 0; j < dragLine.Length; j++) {
                dragLine[j].gameObject.SetActive(false);
            }
            for (int j = 0; j < dragDot.Length; j++) {
                dragDot[j].gameObject.SetActive(false);
            }

            int datalen = arr.Length - startix;
            // n points give n - 1 segments: six values from index 0 give (6 - 2) / 2 = 2.
            nLines = (datalen - 2) / 2;

            int nn = startix;
            Vector3 start = new Vector3(arr[nn], arr[nn + 1]);
            dragDot[0].gameObject.SetActive(true);
            dragDot[0].transform.localPosition = start;
            for (int j = 0; j < nLines; j++) {
                if (j >= dragLine.Length) {
                    break;
                }
                dragLine[j].gameObject.SetActive(true);
                dragLine[j].transform.localPosition = new Vector3(arr[nn + 2], arr[nn + 3], 0);

                Vector3 vec = start - dragLine[j].transform.localPosition;
                float ln = vec.magnitude;
                dragLine[j].width = ln;
                dragLine[j].height = 5;
                vec.Normalize();
                // Vector3.Angle is unsigned (0 to 180), so the sign is taken from the cross
                // product's z, which is -vec.y here: a segment from (0,0) to (100,0) gives vec
                // (-100,0), length 100, angle 180, z 0 and rotation 180.
                float ang = Vector3.Angle(vec, Vector3.right);
                Vector3 cross = Vector3.Cross(vec, Vector3.right);
                int sgn = cross.z > 0 ? -1 : 1;
                dragLine[j].transform.localEulerAngles = new Vector3(0, 0, ang * sgn);

                start = dragLine[j].transform.localPosition;
                dragDot[j + 1].gameObject.SetActive(true);
                dragDot[j + 1].transform.localPosition = dragLine[j].transform.localPosition;
                nn += 2;
            }
            // Path mode and region mode don't show together, and the dimming layer is hidden while
            // the player drags.
            regions.SetActive(false);
            fade.gameObject.SetActive(false);
        }
        else {
            // When the path parent is inactive no path is drawn and the step ends.
            EndInst();
        }
    }

    /// <summary>
    /// Frames a wt by ht region centred at (px, py) and rotated by rot degrees, and places the tap
    /// hint beside it.
    /// </summary>
    void SetRegionBarrier(float px, float py, float wt, float ht, float rot = 0) {
        Vector3 regionCenter = new Vector3(px, py);
        regions.transform.localEulerAngles = new Vector3(0, 0, rot);
        regions.transform.localPosition = regionCenter;
        // Edge offsets are half sizes: for a 300 by 80 region the right and left edges sit at x =
        // 150 and -150, the top and bottom at y = 40 and -40.
        region_parts[0].transform.localPosition = new Vector3(wt / 2, 0, 0);
        region_parts[1].transform.localPosition = new Vector3(-wt / 2, 0, 0);
        region_parts[2].transform.localPosition = new Vector3(0, ht / 2, 0);
        region_parts[3].transform.localPosition = new Vector3(0, -ht / 2, 0);

        region_parts[2].width = wt;
        region_parts[2].gameObject.GetComponent<BoxCollider>().size.Set(wt, 2000, 0.2f);
        region_parts[2].gameObject.GetComponent<BoxCollider>().center.Set(wt / 2, 0, 0.2f);

        region_parts[3].width = wt;
        region_parts[3].gameObject.GetComponent<BoxCollider>().size.Set(wt, 2000, 0.2f);
        region_parts[3].gameObject.GetComponent<BoxCollider>().center.Set(-wt / 2, 0, 0.2f);

        region_parts[1].height = ht;
        region_parts[1].gameObject.GetComponent<BoxCollider>().size.Set(2000, ht, 0.2f);
        region_parts[1].gameObject.GetComponent<BoxCollider>().center.Set(2000, ht / 2, 0.2f);

        region_parts[0].height = ht;
        region_parts[0].gameObject.GetComponent<BoxCollider>().size.Set(2000, ht, 0.2f);
        region_parts[0].gameObject.GetComponent<BoxCollider>().center.Set(2000, -ht / 2, 0.2f);

        // Corners 4 to 7 are top-left, top-right, bottom-left and bottom-right.
        region_parts[4].transform.localPosition = new Vector3(-wt / 2, ht / 2, 0);
        region_parts[5].transform.localPosition = new Vector3(wt / 2, ht / 2, 0);
        region_parts[6].transform.localPosition = new Vector3(-wt / 2, -ht / 2, 0);
        region_parts[7].transform.localPosition = new Vector3(wt / 2, -ht / 2, 0);

        // Commit is called on every part after its position and size change.
        for (int i = 0; i < region_parts.Length; i++) {
            region_parts[i].Commit();
        }

        region_spot.width = wt;
        region_spot.height = ht;
        region_spot.Commit();

        if (tapShowPos == TUT_TAPPOS.BELOW) {
            tap.gameObject.SetActive(true);
            // Below the region: half the height plus 20 units under the centre.
            tapShowVec = regionCenter + new Vector3(0, -ht / 2 - 20, 0);
            tap.transform.localPosition = tapShowVec;
            tap.transform.localEulerAngles = new Vector3(0, 0, 0);
        }
        else if (tapShowPos == TUT_TAPPOS.LEFT) {
            tap.gameObject.SetActive(true);
            // For LEFT the hint sits 40 units right of the centre and half the height plus 10
            // above it, turned 125 degrees.
            tapShowVec = regionCenter + new Vector3(40, ht / 2 + 10, 0);
            tap.transform.localPosition = tapShowVec;
            tap.transform.localEulerAngles = new Vector3(0, 0, 125);
        }
        regions.SetActive(true);
        // The dimming layer is hidden while a region is shown; EndInst restores it.
        fade.gameObject.SetActive(false);
    }

    /// <summary>
    /// Scales the picture over about 0.1 s; after growing it stays in DISPLAY with direction 0
    /// until CloseDisplay sets -1, and only the end of shrinking deactivates it and ends the step.
    /// </summary>
    void ProcDisplayWin() {
        float pct = Mathf.Clamp01(display_time / 0.1f);
        if (display_dir == 1) {
            display.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, TweenFunc.linear(0, 1, pct));
            if (pct >= 1) {
                display_dir = 0;
            }
        } else if (display_dir == -1) {
            display.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, TweenFunc.linear(0, 1, pct));
            if (pct >= 1) {
                display_dir = 0;
                display.SetActive(false);
                EndInst();
            }
        }
        display_time += dt;
    }

    /// <summary>
    /// Animates the hints while a step waits for input; the step itself ends only through EndInst.
    /// </summary>
    void ProcInputWait() {
        if (isWaitTap && fuku.gameObject.activeSelf) {
            tapBlink += dt * 10;
            // tapBlink grows by 10 per second, so the arrow toggles every 0.1 s.
            nextArrow.gameObject.SetActive(((int)tapBlink) % 2 == 0);
        }

        if (isDrag) {
            float tw = dragTime;
            tap.transform.localEulerAngles = new Vector3(0, 0, 0);
            // The hint moves from path point dragAnimateIx / 2 to the next one over one second,
            // drawn 5 units right, 55 units down and at z -1.
            tap.transform.localPosition = Vector3.Lerp(new Vector3(numbers[dragAnimateIx] + 5, numbers[dragAnimateIx + 1] - 55, -1), new Vector3(numbers[dragAnimateIx + 2] + 5, numbers[dragAnimateIx + 3] - 55, -1), Mathf.Clamp01(tw));
            dragTime += dt;
            if (dragTime > 1.0f) {
                dragAnimateIx += 2;
                // With two segments dragAnimateIx runs 0, 2, then 4 / 2 = 2 reaches nLines and the
                // hint starts over at the first point.
                if (dragAnimateIx / 2 >= nLines) {
                    dragAnimateIx = 0;
                }
                dragTime = 0;
            }
        } else {
            if (tapShowPos == TUT_TAPPOS.BELOW) {
                float tw = tutorial_elap;
                // Both Lerp ends are the same point, so the hint stays at a fixed offset from
                // tapShowVec while its scale shrinks from 1 to 0.5 once per second.
                tap.transform.localPosition = Vector3.Lerp(tapShowVec + Vector3.right * 15 + Vector3.up * 25, tapShowVec + Vector3.right * 15 + Vector3.up * 25, Mathf.Clamp01(tw));
                tap.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 0.5f, Mathf.Clamp01(tw));
                if (tw >= 1.0f) {
                    tutorial_elap = 0;
                }
            } else if (tapShowPos == TUT_TAPPOS.LEFT) {
                float tw = tutorial_elap;
                tap.transform.localPosition = Vector3.Lerp(tapShowVec + Vector3.left * 15 + Vector3.down * 25, tapShowVec + Vector3.left * 15 + Vector3.down * 25, Mathf.Clamp01(tw));
                tap.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 0.5f, Mathf.Clamp01(tw));
                if (tw >= 1.0f) {
                    tutorial_elap = 0;
                }
            }
        }
    }

    /// <summary>
    /// "#delay &lt;seconds&gt;" records the length; Proc counts delayTime up in the DELAY state.
    /// </summary>
    void ProcDelay() {
        delayTime = 0;
        numbers = GetFloatParams(words, 1);
        delayLength = numbers[0];
        tstate = TUT_STATE.DELAY;
    }

    /// <summary>
    /// "#enable on navigator fuku" shows both parts; any first argument other than "on" (in any
    /// case) hides the listed parts, and unknown names are ignored.
    /// </summary>
    void ProcEnable() {
        bool fl = words[1].ToUpper().Equals("ON");
        for (int i = 2; i < words.Length; i++) {
            switch (words[i].Trim().ToLower()) {
                case "navigator":
                    navigator.gameObject.SetActive(fl);
                    break;
                case "fuku":
                    fuku.gameObject.SetActive(fl);
                    break;
                case "text":
                    fuku_text.gameObject.SetActive(fl);
                    break;
                case "tap":
                    tap.gameObject.SetActive(fl);
                    break;
                case "lockguiaction":
                    // Also the switch for HomeMain's lockGUIAction flag.
                    HomeMain.home.lockGUIAction = fl;
                    break;
            }
        }
        EndInst();
    }

    /// <summary>
    /// Only starts the closing animation; the step ends when ProcDisplayWin finishes shrinking.
    /// </summary>
    public void CloseDisplay() {
        display_dir = -1;
        display_time = 0;
    }

    /// <summary>
    /// Ends the current step from any handler or callback: tstate goes back to GET so the next line
    /// is read on the next Proc, and the drag, region and hint visuals are reset.
    /// </summary>
    public void EndInst() {
        tstate = TUT_STATE.GET;
        isDrag = false;
        regions.SetActive(false);
        tap.gameObject.SetActive(false);
        fade.gameObject.SetActive(true);
        dragLineParent.SetActive(false);
    }

    /// <summary>
    /// "#nav start" types the text block that follows, "#nav cleartext" empties the text, "#nav pic
    /// &lt;name&gt;" loads "tutorial/nav_&lt;name&gt;" into the navigator.
    /// </summary>
    void ProcNav() {
        if (words != null && words.Length < 2) {
            EndInst();
            return;
        }
        string nword = words[1].Trim().ToLower();
        switch (nword) {
            case "start":
                RollText();
                break;
            case "cleartext":
                fuku_text.SetText(string.Empty);
                EndInst();
                break;
            case "pic":
                navmat.mainTexture = DownloadManager.LoadTexture("tutorial/nav_" + words[2]);
                navigator.gameObject.GetComponent<Renderer>().material = navmat;
                EndInst();
                break;
            default:
                // Unknown subcommands go back to GET without EndInst, so current visuals are kept.
                tstate = TUT_STATE.GET;
                break;
        }
    }

    /// <summary>
    /// Consumes the script lines after "#nav start" up to and including a line "EOT"; "---" lines
    /// split the block into language segments. Example: "A", "---", "B", "EOT" shows A when
    /// LocalStrings.LANG is 0 and B for any higher value.
    /// </summary>
    void RollText() {
        for (int i = 0; i < rollTextArray.Length; i++) {
            rollTextArray[i] = string.Empty;
        }
        int seg = 0;
        string txt = string.Empty;
        // The limit stops before the script's last line, which is therefore never read here.
        while (!txt.Trim().ToUpper().Equals("EOT") && line < tscript.Length - 1) {
            txt = tscript[line++];
            if (txt.Trim().Equals("---")) {
                seg++;
            } else if (!txt.Trim().ToUpper().Equals("EOT")) {
                if (seg < rollTextArray.Length) {
                    // Each line keeps a trailing "\n", so a segment always ends in a newline.
                    rollTextArray[seg] += (txt + "\n");
                }
            }
        }
        int lnn = LocalStrings.LANG;
        // Languages above 1 share segment 1.
        if (lnn > 1) {
            lnn = 1;
        }
        rollText = rollTextArray[lnn];
        if (rollText.Length == 0) {
            rollText = "...";
        }
        feedText = string.Empty;
        tstate = TUT_STATE.TEXT_FEED;
        fuku_text.SetText(string.Empty);
        rollTimer = 0;
        feedChar = 0;
    }

    /// <summary>
    /// Appends one character every 0.03 s or more of frame time. The loop stops once feedChar
    /// reaches Length - 1, so the last character (for RollText output the trailing newline) is not
    /// appended; the state then returns to GET without waiting for a tap.
    /// </summary>
    void ProcTextFeed() {
        rollTimer += dt;
        if (rollTimer > 0.03f) {
            rollTimer = 0;
            feedText += rollText[feedChar].ToString();
            fuku_text.SetText(feedText);
            feedChar++;
            if (feedChar >= rollText.Length - 1) {
                tstate = TUT_STATE.GET;
            }
        }
	}

    /// <summary>
    /// Parses every token from start on with float.Parse, which follows the current culture's
    /// number format. Returns null when no tokens remain.
    /// </summary>
    float[] GetFloatParams(string[] w, int start) {
        int np = w.Length - start;

        if (np <= 0) {
            return null;
        }

        float[] res = new float[w.Length - start];
        for (int i = 0; i < np; i++) {
            res[i] = float.Parse(w[i + start]);
        }
        return res;
    }

    /// <summary>
    /// num[0] is the duration in seconds, num[1..3] the start vector, num[4..6] the end vector.
    /// Example: "#animate fuku scale easeoutcirc 0.3 0 0 0 1 1 1" grows the panel from zero to full
    /// size in 0.3 s.
    /// </summary>
    void AnimateObject(float[] num, bool rep) {
        animate_from = new Vector3(num[1], num[2], num[3]);
        animate_to = new Vector3(num[4], num[5], num[6]);
        animate_repeat = rep;
        animate_time = 0;
        animate_length = num[0];
        tstate = TUT_STATE.ANIMATE;
    }

    /// <summary>
    /// "#animate &lt;object&gt; &lt;move|scale|rotate&gt; &lt;easing&gt; &lt;numbers&gt;"; an
    /// unknown type leaves animate_t as it was.
    /// </summary>
    void SetAnimate() {
        if (words != null && words.Length < 2) {
            EndInst();
            return;
        }
        string obj = words[1];
        switch (obj.Trim().ToLower()) {
            case "navigator":
                animate_obj = navigator.gameObject;
                break;
            case "fuku":
                animate_obj = fuku.gameObject;
                break;
            default:
                tstate = TUT_STATE.GET;
                break;

        }
        animate_type = words[2].ToLower();
        switch (animate_type.Trim().ToLower()) {
            case "move":
                animate_t = TUT_ANIM.MOVE;
                break;
            case "scale":
                animate_t = TUT_ANIM.SCALE;
                break;
            case "rotate":
                animate_t = TUT_ANIM.ROTATE;
                break;
        }

        animate_func = words[3].ToLower();
        numbers = GetFloatParams(words, 4);
        AnimateObject(numbers, false);
    }

    /// <summary>
    /// Once the time passes the length the state returns to GET, but this frame still applies with
    /// pct clamped to 1, so the object ends exactly at animate_to.
    /// </summary>
    void ProcAnimate() {
        animate_time += dt;
        if (animate_time > animate_length) {
            if (animate_repeat) {
                animate_time = 0;
            } else {
                tstate = TUT_STATE.GET;
            }
        }
        float pct = Mathf.Clamp01(animate_time / animate_length);
        // Unknown easing names keep the linear progress.
        float pct2 = pct;
        switch (animate_func.Trim().ToLower()) {
            case "linear":
                pct2 = TweenFunc.linear(0, 1, pct);
                break;
            case "easeincirc":
                pct2 = TweenFunc.easeInCirc(0, 1, pct);
                break;
            case "easeoutcirc":
                pct2 = TweenFunc.easeOutCirc(0, 1, pct);
                break;
        }

        switch (animate_t) {
            case TUT_ANIM.MOVE:
                animate_obj.transform.localPosition = Vector3.Lerp(animate_from, animate_to, pct2);
                break;
            case TUT_ANIM.SCALE:
                animate_obj.transform.localScale = Vector3.Lerp(animate_from, animate_to, pct2);
                break;
            case TUT_ANIM.ROTATE:
                // Rotation interpolates each Euler angle separately.
                animate_obj.transform.localEulerAngles = Vector3.Lerp(animate_from, animate_to, pct2);
                break;
        }
    }

    /// <summary>
    /// Called from outside on a tap: it ends a pending tap wait, or while text is typing shows the
    /// whole text at once and moves on.
    /// </summary>
    public void TapBack() {
        if (isWaitTap) {
            EndInst();
            isWaitTap = false;
            nextArrow.gameObject.SetActive(false);
        }

        // isWaitTap is set only by "#tap" and "#input tap", and stays set while other steps run
        // until a tap here clears it.
        if (tstate == TUT_STATE.TEXT_FEED) {
            // When isWaitTap was set, EndInst above has already moved tstate to GET, so this
            // branch only runs for taps with no tap wait pending.
            feedText = rollText;
            fuku_text.SetText(feedText);
            tstate = TUT_STATE.GET;
        }
    }

    public void TapRegion() {
        Debug.Log("TapRegion");
    }

    /// <summary>
    /// Shared end of the script: advances the stored tutorial step, stops the state machine and
    /// closes the popup.
    /// </summary>
    void Complete() {
        DataManager.inst.tutorial_step++;
        tstate = TUT_STATE.END;
        Close();
    }

    /// <summary>
    /// "#loaduser" refreshes user data only in the home scene; elsewhere it does nothing.
    /// </summary>
    private void LoadUser() {
        if (GameCurrentData.SceneID == (int)SCENE_ID.HOME) {
            MenuMain.inst.RefreshUserData(false);
        }
    }

    /// <summary>
    /// Shows a confirm dialog; only close code 2 sets the tutorial step to 99, and only in the home
    /// scene does it also reload the "Boot" scene.
    /// </summary>
    public void SkipTutorial() {
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("gui/popup/DLGConfirmDeny"));
        if (go != null) {
            CommonPopup cp = go.GetComponent<CommonPopup>();
            if (cp != null) {
                cp.zPosition = -1850;
                cp.SetMessage(LocalStrings.getText("ASK_SKIPTUTORIAL"));
                cp.OnClose += delegate (int ret2) {
                    if (ret2 == 2) {
                        DataManager.inst.tutorial_step = 99;
                        if (GameCurrentData.SceneID == (int)SCENE_ID.HOME) {
                            Application.LoadLevel("Boot");
                        }
                    }
                };
            }
        }
    }
}
