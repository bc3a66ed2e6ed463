/*
 * Holds one pooled shot's state for turret and catapult pools: its object, flight progress, forces
 * and hit-check timing.
 */
using UnityEngine;

public class TurretBullet {
public GameObject go;
public Transform tf;
public Transform model;
public BULLET_STATE state;
public float fire_time;
public float fire_dist;
public float fire_trav;
public float fire_ht;
public float fire_rad;
public float y_force;
public bool hit;
public float hitCheckTime;
public int idx;
public Vector3 fire_dir;
public Vector3 fire_dest;
public float fire_s_y;
public float fire_e_y;
}
