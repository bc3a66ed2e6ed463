/// <summary>
/// Facing of a sprite-sheet character. AnimatedCharacter gives its sheet rows tx2 to tx8 the
/// facings N to W in this order and leaves tx1 at the default, so E comes first.
/// </summary>
public enum ANIM_DIRECTION
{
	E,
	N,
	NE,
	NW,
	S,
	SE,
	SW,
	W,
}
