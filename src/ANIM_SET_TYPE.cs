/// <summary>
/// The animation a sprite-sheet character plays. AnimatedCharacter indexes MAT_DEF { 0, 1, 0 }
/// with the playing set, so IDLE and WALK share sheet 0 and ATTACK has sheet 1; NONE stops the
/// animation and is never used as an index.
/// </summary>
public enum ANIM_SET_TYPE
{
	IDLE,
	ATTACK,
	WALK,
	NONE,
}
