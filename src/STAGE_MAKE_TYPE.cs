/// <summary>
/// What the stage editor builds (StageMaker.makety): a story stage or an event stage.
/// </summary>
public enum STAGE_MAKE_TYPE
{
	STAGE,
	EVENT,
}
