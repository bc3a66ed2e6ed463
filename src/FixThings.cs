/*
 * At startup, localizes the scene when LocalStrings.LANG is nonzero. shadowText and TextMesh
 * labels get translated strings by key, and renderers get textures from Resources under
 * images/Localize with the language suffix added. Each key array pairs with its component array by
 * index, so it must be at least as long.
 */
using UnityEngine;

public class FixThings : MonoBehaviour {

	public shadowText[] localize_st;
	public string[] localize_keys;
	public Renderer[] localize_rd;
	public TextMesh[] localize_tm;
	public string[] localize_tm_keys;

	void Start () {
		if (LocalStrings.LANG != 0) {
			if (localize_st != null && localize_st.Length > 0) {
				for (int i=0; i<localize_st.Length; i++) {
					localize_st[i].SetText(LocalStrings.getText(localize_keys[i]));
				}
			}
			if (localize_rd != null && localize_rd.Length > 0) {
				for (int i=0; i<localize_rd.Length; i++) {
					// Reading Renderer.material gives this renderer its own material instance, so
					// the texture swap affects only this object.
					string texName = localize_rd[i].material.mainTexture.name;
					Texture2D tex = Resources.Load("images/Localize/" + texName + LocalStrings.LANG_EXT) as Texture2D;
					// A missing localized texture only logs an error and leaves the original
					// texture in place.
					if (tex == null) {
						Debug.LogError(localize_rd[i].name + " not found images/Localize/" + texName + LocalStrings.LANG_EXT);
					} else {
						localize_rd[i].material.mainTexture = tex;
					}
				}
			}
			if (localize_tm != null && localize_tm.Length > 0) {
				for (int i=0; i<localize_tm.Length; i++) {
					localize_tm[i].text = LocalStrings.getText(localize_tm_keys[i]);
				}
			}
		}
	}
}
