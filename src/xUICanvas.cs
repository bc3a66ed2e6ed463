using UnityEngine;

/// <summary>
/// A laid-out GUI panel (screens, popups): on Start it shows each object under it to StartChild,
/// where the subclass binds its parts by name, then calls Init.
/// </summary>
public class xUICanvas : MonoBehaviour
{
	/// <summary>The z of a canvas's own plane; parts are placed in front of it with negative offsets.</summary>
	public const float xUIOrigin = 0f;

	protected virtual void Start()
	{
		StartChildren(transform);
		Init();
	}

	void StartChildren(Transform t)
	{
		for (int i = 0; i < t.childCount; i++) {
			Transform child = t.GetChild(i);
			StartChild(child);
			StartChildren(child);
		}
	}

	protected virtual void StartChild(Transform child)
	{
	}

	public virtual void Init()
	{
	}

	/// <summary>Closes the canvas: a popup plays its closing, any other canvas goes at once.</summary>
	public void Close()
	{
		CommonPopup popup = this as CommonPopup;
		if (popup != null) {
			popup.Close(string.Empty);
		} else {
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Puts the labels under the canvas into the player's language: a label whose text is a key of
	/// LocalStrings gets that key's text; other texts stay.
	/// </summary>
	protected void localizing()
	{
		Localize(transform);
	}

	static void Localize(Transform t)
	{
		foreach (shadowText st in t.gameObject.GetComponents<shadowText>()) {
			if (!string.IsNullOrEmpty(st.text)) {
				st.SetText(LocalStrings.getText(st.text));
			}
		}
		for (int i = 0; i < t.childCount; i++) {
			Localize(t.GetChild(i));
		}
	}
}
