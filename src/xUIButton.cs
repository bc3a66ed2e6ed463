using UnityEngine;

/// <summary>
/// A push button: an xUITouchable whose sprite and label can be coloured or dimmed.
/// </summary>
public class xUIButton : xUITouchable
{
	static readonly Color DIM_COLOR = new Color(0.5f, 0.5f, 0.5f, 1f);

	public void SetColor(Color c)
	{
		if (sprite != null) {
			sprite.color = c;
		}
	}

	/// <summary>Colours the labels under the button.</summary>
	public void SetTextColor(Color c)
	{
		foreach (shadowText st in GetComponentsInChildren<shadowText>(true)) {
			st.fColor = c;
		}
	}

	/// <summary>Greys the button out and stops it taking taps.</summary>
	public void DimDisable()
	{
		enabled = false;
		SetColor(DIM_COLOR);
		SetTextColor(DIM_COLOR);
	}

	public float getSprHeight()
	{
		exSpriteBorder[] borders = GetComponents<exSpriteBorder>();
		if (borders.Length > 0) {
			return borders[0].height;
		}
		if (sprite != null) {
			return sprite.height;
		}
		return 0f;
	}
}
