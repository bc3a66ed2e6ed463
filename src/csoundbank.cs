using UnityEngine;

/// <summary>
/// Base of the sound effect bank: its audio sources and its clips by number, filled by soundbank.
/// Each clip played takes the next source in turn.
/// </summary>
public class csoundbank : MonoBehaviour {
	protected AudioSource[] audiosrc;
	protected int nSrc;
	protected AudioClip[] aclips;
	public bool loaded;
	private int nextSrc;

	/// <summary>
	/// Plays clip id at pos; numbers with no clip, or a bank not loaded yet, play nothing.
	/// </summary>
	public void Play(int id, Vector3 pos) {
		if (!loaded || aclips == null || id < 0 || id >= aclips.Length || aclips[id] == null) return;
		if (audiosrc == null || nSrc == 0) return;
		if (nextSrc >= nSrc) nextSrc = 0;
		AudioSource src = audiosrc[nextSrc];
		nextSrc++;
		src.transform.position = pos;
		src.clip = aclips[id];
		src.Play();
	}
}
