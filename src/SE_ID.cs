/// <summary>
/// Sound effect numbers (clip SE_n of the sound bank) that the replay names; the live battle
/// requests the same sounds by number: 31 troops formed up, 90 flank, 91 ambush.
/// </summary>
public enum SE_ID
{
	TROOP_SQUARE = 31,
	EF_FORMATION = 90,
	EF_FORMATION_AMBUSH = 91,
}
