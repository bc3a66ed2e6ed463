/// <summary>
/// The tutorial script line DLGTutorial is carrying out.
/// </summary>
public enum TUT_INSTRUCTION
{
	NONE,
	ENABLE,
	NAV,
	TAP,
	INPUT,
	POPUP,
	SCREEN,
	DELAY,
	ANIMATE,
	CAM3,
	CAM4,
	EVENT,
	COMMAND,
	DISPLAY,
	MOVE,
}
