/// <summary>
/// What the stage editor builds (StageMaker.makety); anything else is an event stage.
/// </summary>
public enum STAGE_MAKE_TYPE
{
	STAGE,
}
