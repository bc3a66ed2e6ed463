/// <summary>
/// Whether a map object is being dragged (DRAGGABLE) or not (FREE).
/// </summary>
public enum DRAG_STATE
{
	FREE,
	DRAGGABLE,
}
