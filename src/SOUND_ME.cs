/// <summary>
/// Sound effect numbers (clip SE_n of the sound bank) of the popups. The area clear crystals
/// use 89, the sound the header plays when crystals come in.
/// </summary>
public enum SOUND_ME
{
	DLG_OPEN = 1,
	DLG_CLOSE = 2,
	AREA_CLEAR_CRYSTAL = 89,
}
