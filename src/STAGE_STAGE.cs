/// <summary>
/// Shown state of a stage button; "state &lt;= LOCKED" means not yet open.
/// </summary>
public enum STAGE_STAGE
{
	INVISIBLE,
	LOCKED,
}
