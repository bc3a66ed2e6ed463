/*
 * Tracks one side's power. Proc adds one point per regen interval through AddPower, and each
 * overflow past POWER_MAX becomes a power unit. UsePower spends points. Init must run first: it
 * builds a 5 by 14 grid of attack slots, which SetCharInLine hands out and FreeLineIndex reopens.
 * On the player side, Init also hooks the home screen's gauge fill, unit counter and particle
 * effect, and registers itself as the static instance. UpdateGauge redraws the fill after each
 * power change, and AnimatePowerText pops the counter and times out the effect on each Proc.
 */
using UnityEngine;


public class PlayerManager
{
		public const int ATTACK_GRID_X = 5;
		public const int ATTACK_GRID_Y = 14;
		/// <summary>
		/// Set only by Init on the player side, and cleared by Destroy.
		/// </summary>
		public static PlayerManager instance;
		
		public exSprite power_gauge_fill;
		Material power_gauge_mat;
		Vector3 fscale;
		float origScale;
		SpriteNum red_num;
		protected float gauge_max_w;
		public float POWER_MAX;
		public float POWER_REGEN;
		protected float regen_inc;
		/// <summary>
		/// Seconds left until the next power point; each time it is refilled it gains regen_inc,
		/// which is 1 / POWER_REGEN.
		/// </summary>
		protected float regen_ct;
		public int power_units;
		public float power;
		public float front_x;//前線
		public AttackLineSpot[] attackLines;//攻撃ライン
		/// <summary>
		/// Texture scale for the gauge fill: x stays 1 and y tracks the fill fraction.
		/// </summary>
		Vector2 offset = Vector2.zero;
		public bool isPlayer = true; 
		protected float elap;
		float powerTextAnim;

		float POWER_TEXT_ANIM_T = 0.8f;
		float effectOff;
	
		GameObject numeffect;
		ParticleSystem[] nEffects;
		
	

		
		public virtual void Init (float pmax, float pregen)
		{
				power = 0;
		
				if (isPlayer)
						instance = this;
				elap = 0;
				power_units = 0;
				POWER_MAX = pmax;
				POWER_REGEN = pregen;
				regen_inc = (1f / POWER_REGEN);
				regen_ct = 0;

				if (isPlayer) {
						Transform pfill = HomeMain.home.powergauge.transform.Find ("fill");
						if (pfill != null) {
								power_gauge_fill = pfill.GetComponent<exSprite> ();
								// A private copy of the material, so changing its texture scale
								// affects only this gauge.
								power_gauge_mat = new Material (power_gauge_fill.gameObject.GetComponent<Renderer> ().sharedMaterial);
								power_gauge_fill.gameObject.GetComponent<Renderer> ().material = power_gauge_mat;
								gauge_max_w = power_gauge_fill.width;
								offset = new Vector2 (1, 1);
								fscale = power_gauge_fill.transform.localScale;
								origScale = fscale.y;
						}

						Transform rumTrans = HomeMain.home.powergauge.transform.Find ("rnums");
						if (rumTrans != null) {
								red_num = rumTrans.GetComponent<SpriteNum> ();
								if (red_num != null)
										red_num.SetText (0);
						}

						Transform neffectTra = HomeMain.home.powergauge.transform.Find ("numeffect");

						if (neffectTra != null) {
				
								numeffect = neffectTra.gameObject;
				
								nEffects = numeffect.GetComponentsInChildren<ParticleSystem> (true);
								if (numeffect != null) {
					
										numeffect.SetActive (false);
								}
						}
		
						UpdateGauge ();
				} else
						red_num = null;

				// Player slots start at x 265 and step left by 25 per column; enemy slots start at
				// 1215 and step right.
				front_x = (isPlayer) ? 265 : 1215;
				float xoff = (isPlayer) ? -25 : 25;
				float yoff = 25f;
				float ybase = 260f;
		
				int ixx = 0;
				attackLines = new AttackLineSpot[(ATTACK_GRID_X * ATTACK_GRID_Y)];
				for (int i = 0; i < ATTACK_GRID_X; i++) {
						for (int j = 0; j < ATTACK_GRID_Y; j++) {
								AttackLineSpot al = new AttackLineSpot ();
								// Rows fan out from z 260 in alternating steps of 25: j = 1, 2, 3,
								// 4 give 235, 285, 210, 310, and j = 13 reaches 85.
								al.pos = new Vector3 (front_x + i * xoff, 0f, (j == 0) ? ybase : ybase + ((j % 2 == 0) ? ((j + 1) / 2 * yoff) : (-(j + 1) / 2 * yoff)));//横軸は左詰め、それ以降はジグザグで行かせたい。手間だよね。
								al.isOpen = true;
								al.index = ixx;
				
								// The slot at i * 14 + j gets an index equal to that position, so
								// index and array position match.
								attackLines [i * ATTACK_GRID_Y + j] = al;
								ixx++;
						}
				}
		
		}
		
		
		//攻撃キャラクタの配置場所を、ラインから探す。
		public bool SetCharInLine (out Vector3 p, out int index)
		{
		
				p = Vector3.zero;
				index = -1;
				bool fnd = false;
				// Scans in array order, so column 0 fills centre-out before column 1. When every
				// slot is taken it returns false, with a zero position and index -1.
				for (int i=0; i<attackLines.Length; i++) {
						if (attackLines [i].isOpen) {
								p = attackLines [i].pos;
								index = attackLines [i].index;
								attackLines [i].isOpen = false;
								fnd = true;
								break;
			
						}
				}
		
				return fnd;
		}
		//ラインをフリーする
		public void FreeLineIndex (int ix)
		{
				for (int i=0; i<attackLines.Length; i++) {
						// An index that no slot has leaves every slot unchanged.
						if (attackLines [i].index == ix) {
								attackLines [i].isOpen = true;
								break;
						}
				}
		}

		
		public virtual void Proc (bool isgame = true)
		{
				float dt = Time.deltaTime;
		
				if (isgame) {
						//POWER SUPPLY

						if (regen_ct <= 0) {
								AddPower (1f);
								regen_ct += (regen_inc);
				
						} else {
								regen_ct -= dt;
						}
				}
				AnimatePowerText ();
		}
		
		public void AddPower (float amt)
		{
				power += amt;
		
				// Overflow is not carried: adding 1 to power 60 with POWER_MAX 60 gives 61, which
				// resets to 0 and adds one unit.
				if (power > POWER_MAX) {
						power = 0;
						power_units ++;
						if (isPlayer) {
								UpdateSkillText ();
								HomeMain.home.OnPlayerSkillRaised ();
						}
				}
				UpdateGauge ();
		}
		
		public void SetPower (int x)
		{//Mainから強制的に設定する
				// Drops any partial power and sets the unit count outright.
				power = 0;
				power_units = x;
				if (isPlayer) {
						UpdateSkillText ();
						HomeMain.home.OnPlayerSkillRaised ();
				}
				UpdateGauge ();
		}
		
		public void UpdateSkillText ()
		{
				if (red_num != null) {
						red_num.SetText (power_units);
				}
				// Starts the 0.8 s pop. effectOff keeps the effect object shown for the first
				// particle system's duration.
				powerTextAnim = POWER_TEXT_ANIM_T;
		
		
				if (nEffects != null) {
						for (int i=0; i<nEffects.Length; i++) {
								nEffects [i].time = 0;
								nEffects [i].Play ();
						}
						effectOff = nEffects [0].duration;
						numeffect.SetActive (true);
				}
		}

		void AnimatePowerText ()
		{
				float dt = Time.deltaTime;
				if (powerTextAnim > 0) {
		
						// For the first 0.4 s the counter grows from scale 1 to 2, then springs
						// back to 1. For example, at powerTextAnim 0.6, t is (0.8 - 0.6) / 0.4 =
						// 0.5.
						if (powerTextAnim > 0.4f) {
								float t = Mathf.Clamp01 ((POWER_TEXT_ANIM_T - powerTextAnim) / 0.4f);
				
								red_num.transform.localScale = Vector3.one * TweenFunc.easeOutCirc (1, 2, t);
						} else {
								float t = Mathf.Clamp01 ((0.4f - powerTextAnim) / 0.4f);
				
								red_num.transform.localScale = Vector3.one * TweenFunc.spring (2, 1, t);
						}
						powerTextAnim -= dt;
						if (powerTextAnim <= 0) {
								powerTextAnim = 0;
								red_num.transform.localScale = Vector3.one;
						}
				}
		
		
				if (effectOff > 0) {
						effectOff -= dt;
						if (effectOff <= 0) {
				
								numeffect.SetActive (false);
						}
				}
		}

		
		//特能発動に消費する
		public bool UseSkill (SKILL_ID skill)
		{
		
				return true;
		}
		
		//能力発動に消費する
		public bool UsePower (float _up)
		{
				// If the cost is above the current points, it fails and leaves power unchanged.
				if (power >= _up) {
						power -= _up;
						UpdateGauge ();
						return true;
				}		
				return false;
		}
		
		
	
		
		protected void UpdateGauge ()
		{
				if (power_gauge_fill == null)
						return;
		
				if (isPlayer) {
						
						// Fill fraction: power 30 of POWER_MAX 60 gives 0.5, which halves both the
						// texture scale y and the fill's y scale.
						float uv = Mathf.Clamp01 (power / POWER_MAX);
						if (uv * gauge_max_w < 0) {
								power_gauge_fill.gameObject.SetActive (false);
							
						} else {
								if (!power_gauge_fill.gameObject.activeSelf)
										power_gauge_fill.gameObject.SetActive (true);
								offset.y = uv;
			
								power_gauge_mat.SetTextureScale ("_MainTex", offset);
								fscale.y = origScale * uv;
								power_gauge_fill.gameObject.transform.localScale = fscale;
						}
				}
		}
		
		public void RecalcPowerRegen (CHAR_SIDE side)
		{
				// Only the attacker side reads a new rate from BuildingManager; any other side
				// keeps its current rate.
				if (side == CHAR_SIDE.ATTACKER) {
						POWER_REGEN = BuildingManager.instance.GetEnergyStat (side);
						regen_inc = (1f / POWER_REGEN);
				}
		}
		
		public virtual void Destroy ()
		{
				instance = null;
		}
}
