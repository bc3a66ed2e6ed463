/*
 * Per-model tuning values kept as serialized public fields on a character prefab: offsets, speeds,
 * scale, attack effects and particles, camera shake and projectile settings, each with a default.
 */
using UnityEngine;

public class CharModelAttributes : MonoBehaviour {

    public float rotateSpeed = 0.0f;

    public float HitForward = 3.0f;
    public float HP_Y = 10.0f;
    public float attackBuffer = 10.0f; //ATTACK DISTANCE OFFSET
	
    public float detailShotScale = 25.0f;

    public float HitY = 10.0f;

    public GameObject attackEffect;
    public ParticleSystem[] attackParticle;
    public ParticleSystem[] autoSkillParticle;

    public float camShake = 0.0f;

    public float projectileSpin = 0.0f; //if 0, no spin. 
            
    public int splitNum = 0;

}
