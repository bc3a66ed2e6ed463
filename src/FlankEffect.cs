using UnityEngine;

/// <summary>
/// Same behaviour as AmbushEffect and used for flanking, with its own prefab.
/// </summary>
public class FlankEffect : AmbushEffect
{
}
