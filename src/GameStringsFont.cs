using UnityEngine;

/// <summary>
/// A label in the game's bitmap font (prices, counts): it holds its text.
/// </summary>
public class GameStringsFont : MonoBehaviour
{
	public string text = "";
}
