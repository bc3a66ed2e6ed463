/// <summary>
/// Steps of DLGTutorial: get a line, carry it out, then wait as the line asks.
/// </summary>
public enum TUT_STATE
{
	GET,
	PROC,
	ANIMATE,
	DELAY,
	TEXT_FEED,
	INPUTWAIT,
	DISPLAY,
	END,
}
