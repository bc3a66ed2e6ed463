using UnityEngine;

/// <summary>
/// A finger dragging over the screen: where it went down, where it is and its last move, in
/// screen points.
/// </summary>
public class DragInfo
{
	public int index;
	public Vector2 startPos;
	public Vector2 pos;
	public Vector2 delta;
}
