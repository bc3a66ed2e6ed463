// Stand-in for the ex2D sprite plug-in's exSpriteAnimation: plays named clips, keeping which one runs.
using System.Collections.Generic;
using UnityEngine;

public class exSpriteAnimation : MonoBehaviour
{
	public List<exSpriteAnimClip> animations = new List<exSpriteAnimClip>();

	exSpriteAnimClip playing;

	// An unknown name stops the clip that was playing, and nothing else runs.
	public void Play(string name)
	{
		playing = null;
		foreach (exSpriteAnimClip clip in animations)
		{
			if (clip != null && clip.name == name)
			{
				playing = clip;
				break;
			}
		}
	}
}
