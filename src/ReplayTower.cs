/*
 * Plain data for one replayed tower: its id, level, position and map building.
 */
using UnityEngine;

public class ReplayTower
{
    public int tower_id;
    public int level;
    public Vector3 pos;

    public MapBuilding mapBuild;

    public ReplayTower() {}
}
