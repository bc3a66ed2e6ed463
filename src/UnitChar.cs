/*
 * Pairs a character with its grid and local positions and with timing and endpoints for a spawn
 * move.
 */
using UnityEngine;

public class UnitChar
{
    public GameCharacter gchar;
    public Vector3 gridPos;
    public Vector3 localPos;

    public float spawn = 0;
    public float spawnTime = 0;
    public Vector3 spawnToPos;
    public Vector3 spawnFromPos;
}
