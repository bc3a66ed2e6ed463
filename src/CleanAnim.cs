/*
 * When the object is destroyed, stops its Animation and removes each distinct clip name once, from
 * last to first, ignoring any exception RemoveClip throws.
 */
using System.Collections.Generic;
using UnityEngine;

public class CleanAnim : MonoBehaviour {

	void OnDestroy ()
	{
		Animation anim = GetComponent<Animation>();
		string[] animstr = new string[anim.GetClipCount()];
		int ix = 0;
		foreach (AnimationState state in anim) {
			animstr[ix] = state.name;
			ix ++;
		}
		anim.Stop();

		List<string> anims = new List<string>();
		for (int i = animstr.Length-1; i >= 0; i --) {
			if (!anims.Contains(animstr[i])) {
				anims.Add(animstr[i]);
				try {
					anim.RemoveClip(animstr[i]);
				} catch(System.Exception) {

				}
			}
		}
	}
}
