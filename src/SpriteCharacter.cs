/*
 * Animates a 2D sprite character with ex2D's exSpriteAnimation, using clips laid out in blocks of
 * eight, one per facing direction. FacePostion turns the target's direction, measured against the
 * camera's horizontal forward, into one of eight 45-degree sectors, and that sector picks the clip
 * within each action block. Proc counts down the stun and death timers, and ProcAttack times
 * swings and the hit moment through attackHitT. FallDown and OnDestroyed play the directional down
 * and dead clips.
 */
using UnityEngine;
using System.Collections.Generic;
using ex2D;

public class SpriteCharacter : GameCharacter
{

				protected string[] anim_name = null;
		
				protected float current_angle=0;
		
				private int cur_direction_n=0;//0 east,1 north east,2 north,3 north west,4 west,5 south west,6 south, 7 south east

				/// <summary>
				/// Set to STUN_LENGTH by FallDown; Proc counts it down and then resumes walk or
				/// idle, and attacks and movement wait while it is positive.
				/// </summary>
				protected float stun_time = 0;
		
				//Animation Variables 
				protected GameObject shadow;
				private exSpriteAnimation spranimate;
				private List<exSpriteAnimClip> spranimations;
		
		public int curAnimPlaying=0;
		public float animPlayTime=0;
		
		protected bool didAttackDamage=false;
		

		/// <summary>
		/// Clip indices: walk 0-7, attack 8-15, idle 16-23, dead 24-31, down 32-39 and victory 40,
		/// so the animation list needs at least 41 clips in this order; index n within a block is
		/// cur_direction_n.
		/// </summary>
		private int[] ANIM_ID_WALK_DIR = new int[] {		0, 1, 2, 3, 4, 5, 6, 7};
		private int[] ANIM_ID_ATTACK_DIR = new int[] {	8, 9, 10, 11, 12, 13, 14, 15};
		private int[] ANIM_ID_IDLE_DIR = new int[] {	16, 17, 18, 19, 20, 21, 22, 23};
		private int[] ANIM_ID_DEAD_DIR = new int[] {	24, 25, 26, 27, 28, 29, 30, 31};
		private int[] ANIM_ID_DOWN_DIR = new int[] {	32, 33, 34, 35, 36, 37, 38, 39};
		private int	 ANIM_ID_VICTORY = 40;

        protected ANIM_DIRECTION current_dir = ANIM_DIRECTION.N;
		/// <summary>
		/// Seconds spent in DYING before the unit switches to TENGOKU and is deactivated.
		/// </summary>
		protected float dieTime=2f;
		protected int display_M=-1;//1,2
		/// <summary>
		/// ptype of the last PlayAnim.
		/// </summary>
		public int curAnimType = -1;
		private float animLength=1f;
		protected float STUN_LENGTH = 0.3f;

		/// <summary>
		/// A clip counts as finished once animPlayTime reaches its length, or at once when it was
		/// played with type 1; e.g. a 0.6 s attack clip (type 0) lets ProcAttack switch to idle
		/// after 0.6 s.
		/// </summary>
		bool animPlayFinished
		{
			get
			{
				return animPlayTime >= animLength || curAnimType == 1;
			}
		}
		
		/// <summary>
		/// Clip names are collected before base.Init; the object is tilted -40 degrees on X.
		/// </summary>
		public override void Init (charCardDataObject _card, int level, CHAR_SIDE _side, CHAR_THINK _think = CHAR_THINK.CHARGE)
		{
				spranimate=GetComponent<exSpriteAnimation>();
		
				spranimations=spranimate.animations;
        
				anim_name=new string[spranimations.Count];
        
		        for(int n=0;n<spranimations.Count;n++) 
				{
					anim_name[n]=spranimations[n].name;
		        }
        
				base.Init (_card, level, _side, _think);
        
				Transform shadt=this.transform.Find("shadow");
				if (shadt!=null) this.shadow=shadt.gameObject;

				curAnimPlaying=-1;
				curAnimType=-1;
				animPlayTime=0;
				this.gameObject.transform.localEulerAngles=new Vector3(-40,0,0);
		}
		
		
		/// <summary>
		/// The clip length is cached so animPlayFinished can compare animPlayTime against it.
		/// </summary>
		protected void PlayAnim (int anim, int ptype=0, float fade=0)
		{
				string animN=spranimations[anim].name;
				spranimate.Play (animN);
				curAnimPlaying=anim;
				curAnimType=ptype;
				animPlayTime=0;
				animLength=spranimate.animations[anim].length;
		}
		
		protected void PlayIdle ()
		{
				PlayAnim (ANIM_ID_IDLE_DIR[cur_direction_n], 1, 0.2f);
		}
				
		
		public override void Proc ()
		{
				base.Proc ();

				float tim=Time.deltaTime;
				// When the stun expires, a moving unit resumes walking and a still one idles, both
				// in the current direction.
				if (stun_time>0) {
						stun_time-=tim;
						if (stun_time<=0){
								if (mv_isMoving)
					PlayAnim (ANIM_ID_WALK_DIR[cur_direction_n], 1, 0.2f);
								else PlayIdle ();
						}
				}
				switch (curAction) {
				case CHAR_MODE.ATTACKING:
						this.mv_isMoving = false;
						ProcAttack ();
						break;
				// When dieTime runs out the object is deactivated; Revive reactivates it.
				case CHAR_MODE.DYING:
						dieTime-=tim;
						if (dieTime<=0)
						{
							curAction=CHAR_MODE.TENGOKU;
							this.gameObject.SetActive(false);
						}
					break;
				}
				animPlayTime+=tim;
		}
				
		#region ATTACK
		/// <summary>
		/// Swings use type 0, so idle only replaces the attack clip after its full length; target
		/// validity is checked after the swing logic, and only when canAttack passes.
		/// </summary>
		protected void ProcAttack ()
		{
				if (state==CHAR_STATE.DEAD) {
						curAction=CHAR_MODE.DYING;
						return;
				}
			if (!mapObjectTarget && !charTarget)
			{
				EndTargetAttack();
				return;
			}

				if (stun_time>0) {
						return;
				}
        
				if (attackT <= 0) {
						if (canAttack()) {
								attackT = UnityEngine.Random.Range (attackWait - 0.1f, attackWait + 0.1f);
						
			print("cur_direction_n "+cur_direction_n+" "+ANIM_ID_ATTACK_DIR.Length);

								PlayAnim (ANIM_ID_ATTACK_DIR [cur_direction_n], 0, 0.2f);
								didAttackDamage=false;
								attackHitT=attackHitTime;
						} else {
								if (animPlayFinished) {
										PlayIdle ();
								}
								return;
						}
				} else {
									
						if (animPlayFinished) {
								PlayIdle ();
						}
				}
		
				if (canAttack()) {
			if (mapObjectTarget && mapObjectTarget.state >= OBJECT_STATE.DESTROYING)
			{
				EndTargetAttack();
				return;
			}
			if (attackType == ATTACK_TYPE.HEAL && charTarget) {

				if (charTarget.hp == charTarget.HP) {
					EndTargetAttack();
					return;
				}
			}
			if (charTarget != null)
			{
				if (charTarget.state == CHAR_STATE.DEAD)
				{
					EndTargetAttack();
					return;
				}
			}
		}

		// Hit timing works as in the rigged character: the hit fires once, on the frame attackHitT
		// drops below zero.
		bool _dodmg=false;
		if (!didAttackDamage)
		{
						if (attackHitT > 0) {
								attackHitT -= Time.deltaTime;
								if (attackHitT < 0) {
										didAttackDamage = true;
										_dodmg = true;
								}
						}
		}
		if (_dodmg)
		{
			
			if (burst != null)
			{
				FireBurst();
			}
			else if (nBullets > 0) // > 0
			{
				FireProjectile();
			}
			else
			{
				// A melee hit lands 3 units ahead of the unit.
				AttackHit(_transform.position + (_transform.forward*3));
			}
			
			if (charTarget != null)
			{
				FacePostion(charTarget.transform.position);
			}
			else if (mapObjectTarget != null)
			{
				FacePostion(mapObjectTarget.center);
			}
			attackTimes++;
		}
				
		}
		#endregion

		public override void Revive ()
		{
				base.Revive ();
				this.gameObject.SetActive(true);
		}
		public override void SetVictory ()
		{
				base.SetVictory ();
				if (Random.Range (0, 100) > 50) {
						PlayAnim (ANIM_ID_VICTORY, 0, 0.2f);
				}else{
						PlayIdle ();
				}
		}
		public override void SetIdle ()
		{
				PlayIdle ();
		}
		
		//Move Methods
        public override void SetGoTarget(Vector3 target, bool doTarget = true)		
		{
				FacePostion (target);
				base.SetGoTarget (target, doTarget);
				if (this.curAction == CHAR_MODE.MOVING && this.mv_isMoving)
				{
						PlayAnim (ANIM_ID_WALK_DIR [cur_direction_n], 1, 0.2f);
				}
		}

		/// <summary>
		/// Vector3.Angle gives 0..180; when cross.y is positive the angle becomes 360 minus it, so
		/// 90 degrees on that side maps to 270, sector 6. The walk or idle clip for the new sector
		/// is then replayed.
		/// </summary>
		public override	void FacePostion (Vector3 p, bool force = false)
		{
				base.FacePostion (p, force);
				Vector3 direction=p - _transform.position;
				//forward
				direction.Normalize();

				Vector3 cameraProj=new Vector3(cam.transform.forward.x, 0, cam.transform.forward.z);
				Vector3 characterProj=new Vector3(direction.x, 0, direction.z);
				
				Vector3 cross=Vector3.Cross(cameraProj, characterProj);

				current_angle=Vector3.Angle(cameraProj, characterProj);
				if (cross.y > 0) current_angle=-current_angle+360;

				SetDirectionFromDegrees(current_angle);

				if (mv_isMoving) 
				{
					PlayAnim (ANIM_ID_WALK_DIR[cur_direction_n], 1, 0.2f);
				}
				else
				{
					PlayAnim (ANIM_ID_IDLE_DIR[cur_direction_n], 1, 0.2f);
				}
		}

				/// <summary>
				/// Sectors are 45 degrees wide and centered on multiples of 45; below 22.5 or from
				/// 337.5 up gives 0, and e.g. 100 gives 2.
				/// </summary>
				private void SetDirectionFromDegrees (float deg)
				{
						int n = 0;
						
						if (deg < 22.5f)
								n = 0;
						else if (deg < 67.5f)
								n = 1;
						else if (deg < 112.5f)
								n = 2;
						else if (deg < 157.5f)
								n = 3;
						else if (deg < 202.5f)
								n = 4;
						else if (deg < 247.5f)
								n = 5;
						else if (deg < 292.5f)
								n = 6;
						else if (deg < 337.5f)
								n = 7;
						else
								n = 0;
						
						cur_direction_n = n;
				}

				protected override void procMove ()
				{
						if (stun_time > 0) {
								return;
						}
						
						base.procMove ();
				}

		public override void FallDown(float time = 0f)
		{
				// Only a unit not already stunned falls; stun_time is 0 or below when no stun
				// is active.
				if (stun_time<=0f)
				{
						this.stun_time = STUN_LENGTH;
						PlayAnim (ANIM_ID_DOWN_DIR [cur_direction_n], 0, 0.2f);
		}
		}
		/// <summary>
		/// Plays the dead clip for the current direction and restarts the 2-second dying countdown.
		/// </summary>
		protected override void OnDestroyed ()
		{
				base.OnDestroyed ();
				PlayAnim (ANIM_ID_DEAD_DIR[cur_direction_n], 0, 0.2f);
				dieTime=2f;
		}
}
