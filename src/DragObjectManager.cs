/// <summary>
/// Keeps whether a map object is being dragged in the editors (defense set-up, stage maker).
/// </summary>
public class DragObjectManager
{
	public static DRAG_STATE dragState = DRAG_STATE.FREE;
}
