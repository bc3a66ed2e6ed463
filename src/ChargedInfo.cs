using UnityEngine;

/// <summary>
/// A finger held still on the screen: which finger and where, in screen points.
/// </summary>
public class ChargedInfo
{
	public int index;
	public Vector2 pos;
}
