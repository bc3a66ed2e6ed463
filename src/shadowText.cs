using UnityEngine;

/// <summary>
/// A text label drawn with a drop shadow: it holds its text, its front and shadow colours and its
/// size.
/// </summary>
public class shadowText : MonoBehaviour
{
	public string text = "";
	/// <summary>The front colour.</summary>
	public Color fColor = Color.white;
	/// <summary>The shadow colour.</summary>
	public Color sColor = Color.black;
	public float size = 1f;

	public void SetText(string t)
	{
		text = t;
	}

	public void SetColor(Color front, Color shadow)
	{
		fColor = front;
		sColor = shadow;
	}

	public void SetSize(float s)
	{
		size = s;
	}
}
