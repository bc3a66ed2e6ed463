/*
 * Plain data holders for a character's attack objects: the GameObject and transform plus particle
 * systems, and, for ranged kinds, the firing state, timing and target positions. AttackExplosive
 * extends the bullet with explosion particles, flags for damage and completion, and a spawner.
 */
using UnityEngine;

/// <summary>
/// Melee game object.melee weapons variables
/// </summary>
public class AttackMelee {
	public GameObject		go;
	public Transform		tf;
	public ParticleSystem[]	particleSys;
}

public class AttackBurst {
	public GameObject			go;
	public Transform			tf;
	public BULLET_STATE			state;
	public float				fire_t;
	public float				fire_time;
	public Vector3				burst_target;
	
	public float				dmg_inc;
	public float				dmg_rate;
	public float				dmg_delay;
	public float 				burstRadius;
	public ParticleSystem[]		particleSys;
}

public class AttackBullet {
	public GameObject			go;
	public Transform			tf;
	public BULLET_STATE			state;
	public float				fire_t;
	public float				fire_time;
	public Vector3				originV;
	public Vector3				targetV;
	public ParticleSystem[]		particleSys;

	public TrailRenderer trail;
}

public class AttackExplosive : AttackBullet {
	public ParticleSystem[]		particles;
	
	public bool					damageTaken;
	public bool					explodeFinished;
	
	public GameObject			spawner;
}
