// Stand-in for the ex2D sprite plug-in's exSpriteFont: a bitmap-font label holding its text.
using UnityEngine;
using ex2D.Detail;

public class exSpriteFont : exSpriteBase
{
	public string text = "";
}
