/// <summary>
/// RiggedCharacter reads charCardDataObject.gridn at the SPECIAL index, which must stay inside
/// that per-level array, so it is the first entry.
/// </summary>
public enum GROWTH_TYPE
{
	SPECIAL = 0,
}
