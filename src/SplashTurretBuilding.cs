/*
 * Runs a turret whose shots burst at their destination rather than on contact. ProcBullets moves
 * each firing bullet straight along its forward and retires it once it outlives bullet_life. For
 * bullets that can hit, it checks every 0.1 s whether the bullet has passed its fire_dest, then
 * calls AttackExplode there. AttackTarget turns toward each tracked target and fires one bullet or
 * a burst when in range. It drops targets that are dead, have just been shot at, or stay out of
 * range past giveUpTime.
 */
using UnityEngine;

public class SplashTurretBuilding : TurretBuilding {

public SplashTurretBuilding()
{

}

protected override void ProcBullets()
{
	float hitdist = 2f;
	float dt = Time.deltaTime;
	
	for (int i = 0; i < nBullets; i++)
	{
		if (this.bullets[i].state == BULLET_STATE.FIRING)
		{
			float fwd = bullet_speed * dt;
			Vector3 pos = this.bullets[i].tf.position + (this.bullets[i].tf.forward * fwd);
			bullets[i].fire_trav += fwd;
			
			this.bullets[i].tf.position = pos;
			this.bullets[i].tf.LookAt(pos);
				
			this.bullets[i].fire_time += dt;

			if (bullets[i].fire_time > bullet_life)
			{
				this.bullets[i].state = BULLET_STATE.WAITING;
				this.bullets[i].go.SetActive(false);
			}
			else if (bullets[i].hit==true)
			{
				if (bullets[i].hitCheckTime <= 0)
				{
					if (atk_target[bullets[i].idx] != null) {
						// Measures from a point 2 units ahead of the bullet. A negative dot
						// product with its forward means fire_dest is behind that point, so the
						// bullet has arrived.
						Vector3 bDiff = bullets[i].fire_dest - (bullets[i].tf.position + bullets[i].tf.forward*hitdist);
				       	if (Vector3.Dot(bDiff, bullets[i].tf.forward) < 0)
				       	{
				         	this.bullets[i].state = BULLET_STATE.EXPLODING;
				       	}
				       	else {
				       		bullets[i].hitCheckTime = 0.1f;
				       	}
					}
					else {
						// With its target gone, the bullet explodes at once instead of flying on.
						this.bullets[i].state = BULLET_STATE.EXPLODING;
					}
				}
				else {
					bullets[i].hitCheckTime -= dt;
				}
			}
		}
		if (this.bullets[i].state == BULLET_STATE.EXPLODING)
		{
			// The blast is always placed at fire_dest, not at the bullet's current position.
			AttackExplode(bullets[i].fire_dest);
			
			this.bullets[i].state = BULLET_STATE.WAITING;
			this.bullets[i].go.SetActive(false);
		}
	}
}

protected virtual void AttackTarget() {

	if (state >= BUILDING_STATE.DESTROY) return;

	// The break after a shot means at most one bullet is fired per call.
	for (int i=0; i<MAX_TARG; i++) {
                 
 	   	if (atk_target[i] != null && atk_target[i].state == CHAR_STATE.DEAD) {
	    	atk_target[i] = null;
	    	continue;
		}

 	   	if (atk_target[i] == null) continue;
			
    	float dt = Time.deltaTime;
                    
    	atk_target_dir = atk_target[i].transform.position - mTf.position;
    	atk_target_dir.y = 0;
    	Vector3 mdir = mTf.forward;
    	mdir.y = 0;
    	mdir.Normalize();
                    
    	atk_target_dist = atk_target_dir.magnitude;

	    atk_target_dir.Normalize();
    	if (doesRotate == true)
    	{
    	    atk_target_ang[i] = Vector3.Angle(mdir,atk_target_dir);
            Vector3 atk_cross = Vector3.Cross(mdir,atk_target_dir);

            // Above 2 degrees the turn is rate-limited by atk_rotate_spd; within 2 degrees it
            // snaps the rest of the way.
            if (atk_target_ang[i] > 2)
            {
	             if (atk_cross.y > 0) rot.y += atk_rotate_spd * dt;
                 else rot.y -= atk_rotate_spd * dt;
             }
			 else {
	             if (atk_cross.y > 0) rot.y += atk_target_ang[i];
                 else rot.y -= atk_target_ang[i];
                 atk_target_ang[i] = 0;
             }
             mTf.localEulerAngles = rot;

    	}
                    
    	if (nBullets > 0)
    	{
	    	// Firing needs facing within 2 degrees (or a non-rotating turret), a distance between
	    	// atk_inside and atk_range, and the atk_ctime cooldown at zero. The target is then
	    	// cleared.
	    	if ((atk_target_ang[i] < 2 || doesRotate == false) && atk_target_dist < atk_range && atk_target_dist >= atk_inside)
	        	{
	            if (atk_ctime <= 0)
	            {
	                FireBullet(i);
	                atk_ctime = atk_inc;
	                atk_target[i] = null;
                	break;
	            }
	        } else if (atk_target_dist > atk_range || atk_target_dist < atk_inside)
	        {
	            // giveUpTime is shared by all target slots.
	            giveUpTime -= dt;
	            if (giveUpTime <= 0) {
	                atk_target[i] = null;
	            }
	        }
	    }
		if (burst != null && burst.state == BURST_STATE.WAITING) {
			// A waiting burst fires on range alone, without the facing check.
			if (atk_target_dist < atk_range && atk_target_dist >= atk_inside)
	    	{
	    	     		FireBurst();
	    	     		atk_target[i] = null;
	    	} else
	                {
	                    giveUpTime -= dt;
	                    if (giveUpTime <= 0) {
	                        atk_target[i] = null;
	                    }
	    	}
		}
	}
                 
}

}
