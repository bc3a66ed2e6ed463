/// <summary>
/// What a villager is doing; VillagerController picks one of these three at random.
/// </summary>
public enum VILLAGER_STATE
{
	IDLE,
	WALK,
	WAVE,
}
