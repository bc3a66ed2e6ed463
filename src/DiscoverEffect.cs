/*
 * Reuses the AmbushEffect timeline unchanged, adding no members of its own.
 */
using UnityEngine;

public class DiscoverEffect : AmbushEffect
{
}
