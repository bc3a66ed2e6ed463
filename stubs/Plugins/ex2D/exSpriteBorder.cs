// Stand-in for the ex2D sprite plug-in's exSpriteBorder: a nine-sliced sprite, sized by width and height.
using UnityEngine;
using ex2D.Detail;

public class exSpriteBorder : exSpriteBase
{
}
