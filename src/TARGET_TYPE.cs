/// <summary>
/// charCardDataObject.targetType and hitTargets: 0 ground, 1 air (DLGCharDetail).
/// </summary>
public enum TARGET_TYPE
{
	GROUND = 0,
	AIR = 1,
}
