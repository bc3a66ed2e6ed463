/*
 * Instantiates GUI prefabs from Resources by numeric id and renames each clone to a fixed name.
 */
using System;
using UnityEngine;

public class ResourceMan {
	public const int SRC_GO_BUILDING_UI = 0;
	public const int SRC_GO_CHAR_UI = 1;
	public const int SRC_GO_MP_UI = 2;
	public const int SRC_GO_CHAR_UI_E = 3;

	public static GameObject Load_GUIGO(int rsrc) {
		// Unknown ids return null. The rename drops the "(Clone)" suffix that Instantiate adds,
		// and both character ids get the name c_ui_3d.
		switch(rsrc) {
			case SRC_GO_BUILDING_UI: {var lo = (GameObject)Load("gui/game/building/bld_ui_3d"); lo.name = "bld_ui_3d"; return lo;}
			case SRC_GO_CHAR_UI: {var lo = (GameObject)Load("gui/game/char/c_ui_3d"); lo.name = "c_ui_3d"; return lo;}
			case SRC_GO_MP_UI: {var lo = (GameObject)Load("gui/game/building/mp_ui"); lo.name = "mp_ui"; return lo;}
			case SRC_GO_CHAR_UI_E: {var lo = (GameObject)Load("gui/game/char/c_ui_3d_e"); lo.name = "c_ui_3d"; return lo;}
		}
		return null;
	}
	
	public static Texture Load_TEX(int rsrc) {
		return null;
	}
	
	public static AudioClip Load_SE(int rsrc) {
		return null;
	}
	
	private static UnityEngine.Object Load(string nm) {
		// For a path with no asset, Resources.Load returns null and Instantiate then throws. A
		// non-GameObject asset fails the cast in Load_GUIGO.
		return GameObject.Instantiate(Resources.Load(nm));
	}
}
