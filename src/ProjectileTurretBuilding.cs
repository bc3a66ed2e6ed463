/*
 * Fires pooled turret bullets as homing effects that resolve hits through collision events instead
 * of per-frame updates. FireBullet cycles through the bullet pool, tags each bullet with its
 * target index and a pre-rolled hit, and subscribes once per bullet object. ProcBulletHit applies
 * damage and returns the bullet slot to waiting.
 */
using UnityEngine;
using System.Collections.Generic;


public class ProjectileTurretBuilding : TurretBuilding
{
	/// <summary>
	/// Records which bullet objects already have a collision handler, so a reused bullet is not
	/// subscribed twice.
	/// </summary>
	private readonly HashSet<GameObject> hookedBullets = new HashSet<GameObject>();
	protected override void FireBullet (int u)
	{
		int i = bullet_index;
		if (bullets[i].state == BULLET_STATE.WAITING)
		{
			bullets[i].tf.position = firePoint.transform.position;
			bullets[i].go.SetActive (true);
			
			bullets[i].state = BULLET_STATE.FIRING;
			bullets[i].fire_time = 0;
			bullets[i].hitCheckTime = 0;

			// Hit or miss is rolled at fire time from 0 to 99, so an atk_accuracy of 70 hits 70%
			// of the time.
			bullets[i].hit = (Random.Range (0, 100) < atk_accuracy);
			bullets[i].idx = u;
			bullets[i].tf.LookAt (atk_target[u].transform.position);

			// The pool index wraps around: with nBullets 4, index 3 goes back to 0.
			bullet_index = (bullet_index + 1) % nBullets;

			EffectSettings setting = bullets[i].go.GetComponent<EffectSettings>();
			setting.Target = atk_target[u].gameObject;
			setting.IsHomingMove = true;
			// The distance is measured from the turret's own position, not from the fire point.
			setting.MoveDistance = Vector3.Distance (atk_target[u].transform.position, this.transform.position);
			// The handler captures this slot i and reads the slot's current target index; it is
			// added once per bullet object.
			if (hookedBullets.Add (bullets[i].go))
			{
				setting.CollisionEnter += (object sender, CollisionInfo e) => 
				{ 
            		ProcBulletHit (atk_target[bullets[i].idx], i);
				};
			}
            ProjectileCollisionBehaviourEx PCEx = bullets[i].go.transform.Find("Core").GetComponent<ProjectileCollisionBehaviourEx>();
            // Requires a "Core" child; its behaviour is refreshed on every fire.
            PCEx.Refresh();
		}
		else
		{
			// A busy slot is skipped, so this call fires nothing.
			bullet_index = (bullet_index + 1) % nBullets;
		}
	}
	
	/// <summary>
	/// Bullets stay FIRING until their collision callback frees them.
	/// </summary>
	protected override void ProcBullets()
	{
		//have effect handle this
	}
	
	private void ProcBulletHit(GameCharacter targ, int i)
	{
		// The target is looked up at collision time through the bullet's stored index. A missed
		// roll deals no damage but still frees the slot.
		if (targ != null && bullets[i].hit)
		{
			targ.TakeDamage (atk_dmg, null, this, 0f, 50f);
		}
		bullets[i].state = BULLET_STATE.WAITING;
	}
}
