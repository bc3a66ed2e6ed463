/// <summary>
/// What an animal is doing; AnimalController picks one of these three at random.
/// </summary>
public enum ANIMAL_STATE
{
	IDLE,
	WALK,
	RUN,
}
