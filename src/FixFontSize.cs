/*
 * At startup, for any language index above 0, gives each shadowText the size stored at the same
 * index in FontSize.
 */
using UnityEngine;

public class FixFontSize : MonoBehaviour {

	public shadowText[] TextObject;
	public int[] FontSize;

	void Start () {
		if (LocalStrings.LANG > 0 && TextObject != null) {
			for (int i=0; i<TextObject.Length; i++) {
				TextObject[i].SetSize(FontSize[i]);
			}
		}
	}
}
