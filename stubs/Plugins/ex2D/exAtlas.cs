// Stand-in for the ex2D sprite plug-in's exAtlas: the sprite sheet asset a sprite's frames come from.
using UnityEngine;

public class exAtlas : Object
{
}
