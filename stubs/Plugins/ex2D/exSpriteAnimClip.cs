// Stand-in for the ex2D sprite plug-in's exSpriteAnimClip: one named clip asset and its length in seconds.
using UnityEngine;

public class exSpriteAnimClip : Object
{
	public float length;
}
