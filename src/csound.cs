using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sound effect requests. A scene calls Prepare at the start of each frame; a sound already
/// played in the frame is not played again unless asked. Plain requests play at the listener,
/// positioned ones where they happen.
/// </summary>
public static class csound {
	public static GameObject listener;
	static csoundbank bank;
	static List<int> played = new List<int>();

	public static void Init(GameObject go) {
		bank = go.GetComponent<csoundbank>();
	}

	public static void Prepare() {
		played.Clear();
	}

	public static void SeReq(int id) {
		SeReq(id, listener != null ? listener.transform.position : Vector3.zero, false);
	}

	/// <summary>
	/// again lets a sound already played this frame play once more.
	/// </summary>
	public static void SeReq(int id, Vector3 pos, bool again) {
		if (id < 0) return;
		if (!again && played.Contains(id)) return;
		played.Add(id);
		if (bank != null) {
			bank.Play(id, pos);
		}
	}

	public static void SeReq(SE_ID id) {
		SeReq((int)id);
	}

	public static void SeReq(SOUND_ME id) {
		SeReq((int)id);
	}

	public static void SeReq(sfx id) {
		SeReq((int)id);
	}
}
