// Stand-in for the ex2D sprite plug-in's exSprite: a sprite image, its frame taken from an atlas.
using UnityEngine;
using ex2D.Detail;

public class exSprite : exSpriteBase
{
	public exAtlas atlas;
	public string spriteName = "";
}
