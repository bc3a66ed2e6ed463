/*
 * Keeps the active skill objects for both sides. Activate loads a skill's prefab from Resources
 * (cached by id), instantiates it, configures its CharSkill and files it under the attacker or
 * enemy list. Proc, called each frame, ticks every skill, destroys those that reach END, and
 * reports through isWaitForInput whether an attacker skill is waiting for a position. An attacker
 * skill disables the card UI until SetInput supplies a drop point; a 0.5-second timer in Proc then
 * re-enables it. Init must run first, since it creates the lists and sets the static instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using ex2D;

public class SkillManager
{
		public List<CharSkill> AttackSkill;
		public List<CharSkill> EnemySkill;
		/// <summary>
		/// Loaded skill prefabs keyed by skill id as a string.
		/// </summary>
		private Hashtable SkillResource;
		public bool isWaitForInput;
		private bool UIEnabled=true;
		private float renableUI = 0f;
		/// <summary>
		/// Drop points stored per side for the OnIntroFinished callbacks.
		/// </summary>
		private Vector3 dropPoint;
		private Vector3 dropPointE;
		private CHAR_SIDE skill_side;

		public static SkillManager instance = null;
        public void Init()
        {
            instance = this;
            AttackSkill = new List<CharSkill>();
            EnemySkill = new List<CharSkill>();
            SkillResource = new Hashtable();
            UIEnabled = true;
            renableUI = 0f;
        }
        /// <summary>
        /// The path zero-pads the id to four digits, e.g. id 12 loads "skp_0012"; a failed load is
        /// not cached, so it is retried on every call and no skill is created.
        /// </summary>
        public void Activate(int char_id, int skillID, int grade, int level, int elem, CHAR_SIDE side, Vector3 dropp, Texture pic, Vector3 mtarg)
        {
            GameObject sk_modelObject = null;
            if (!SkillResource.ContainsKey(skillID.ToString()))
            {
                string path = "prefabs/skill/char/skp_" + skillID.ToString("D4");
                sk_modelObject = Resources.Load(path) as GameObject;

                if (sk_modelObject != null)
                {
                    sk_modelObject.transform.localPosition = new Vector3(0, 9999, 0);
                    SkillResource.Add(skillID.ToString(), sk_modelObject);
                }
            }
            else
            {
                sk_modelObject = SkillResource[skillID.ToString()] as GameObject;
            }

            skill_side = side;

            // The event is recorded in scene 1 before the prefab check, so it is recorded even
            // when no skill spawns.
            if (GameCurrentData.SceneID == 1 && HomeMain.home.recorder != null)
            {
                HomeMain.home.recorder.AddSkillEvent(char_id, skillID, grade, level, elem, side, dropp, mtarg);
            }

            if (sk_modelObject != null)
            {
                GameObject skill_go = (GameObject)UnityEngine.Object.Instantiate(sk_modelObject);

                skill_go.GetComponent<CharSkill>().CharID = char_id;
                skill_go.GetComponent<CharSkill>().ElemID = elem;

                skill_go.transform.localPosition = new Vector3(0, 0, 0);
                CharSkill skill = skill_go.GetComponent<CharSkill>();
                skill.InitSkillData(skillID, grade);
                skill.side = side;
                skill.pic = pic;
                skill.MoveTarget = mtarg;
                if (side == CHAR_SIDE.ATTACKER)
                {
                    AttackSkill.Add(skill);
                }
                else if (side == CHAR_SIDE.ENEMY)
                {
                    EnemySkill.Add(skill);
                }
                // Only attacker skills disable the card UI; it stays off until SetInput starts the
                // re-enable timer or RemoveAllSkills restores it.
                if (side == CHAR_SIDE.ATTACKER)
                {
                    UIEnabled = false;
                    if (GameCurrentData.SceneID == 1)
                    {
                        HomeMain.home.cardHolder.EnableAll(UIEnabled);
                    }
                    this.dropPoint = dropp;
                    // The callback reads the dropPoint field when the intro finishes, so a later
                    // Activate on the same side replaces the point it uses.
                    skill.OnIntroFinished = () => {
                        SetInput(dropPoint, side);
                    };
                }
                else
                {
                    this.dropPointE = dropp;
                    skill.OnIntroFinished = () => {
                        SetInput(dropPointE, side);
                    };
                }
            }
        }
		/// <summary>
		/// Every side other than ATTACKER gets the enemy list.
		/// </summary>
		public List<CharSkill> GetSkills(CHAR_SIDE side)
		{
				if (side == CHAR_SIDE.ATTACKER) {
						return AttackSkill;
				} else {
						return EnemySkill;
				}
		}
		/// <summary>
		/// Only skills in the POSITION state take the point; the 0.5 s UI re-enable timer starts
		/// for either side.
		/// </summary>
		public void SetInput (Vector3 hpt, CHAR_SIDE side)
		{
				if (side == CHAR_SIDE.ATTACKER) {
						foreach (CharSkill sk in AttackSkill) {
								if (sk.state == CHAR_SKILL_STATE.POSITION)
										sk.SetPosition (hpt);
						}
				} else if (side == CHAR_SIDE.ENEMY) {
						foreach (CharSkill sk in EnemySkill) {
								if (sk.state == CHAR_SKILL_STATE.POSITION)
										sk.SetPosition (hpt);
						}
				}
				renableUI = 0.5f;
		}
		/// <summary>
		/// Destroys every skill on both sides, re-enables the card UI at once and resets
		/// Time.timeScale to 1.
		/// </summary>
		public void RemoveAllSkills ()
		{
				for (int i = AttackSkill.Count-1; i >= 0; i--)
				{
						CharSkill sk = AttackSkill [i];
						AttackSkill.Remove (sk);
						UnityEngine.Object.Destroy (sk.gameObject);
				}

				for (int i = EnemySkill.Count-1; i >= 0; i--) {
						CharSkill sk = EnemySkill [i];
						EnemySkill.Remove (sk);			
						UnityEngine.Object.Destroy (sk.gameObject);
				}
				if (!UIEnabled) {
						UIEnabled = true;
						if (GameCurrentData.SceneID == 1)
						{
								HomeMain.home.cardHolder.EnableAll (UIEnabled);
						}
						renableUI = 0;
				}
				Time.timeScale = 1f;
		}

		/// <summary>
		/// Both lists are walked from the end so removing a finished skill doesn't skip the next
		/// one; only attacker skills set isWaitForInput.
		/// </summary>
		public void Proc ()
		{
				this.isWaitForInput = false;
				for (int i = AttackSkill.Count-1; i >= 0; i--)
				{
						CharSkill sk = AttackSkill [i];
						sk.Proc ();
						if (sk.state == CHAR_SKILL_STATE.POSITION)
						{
								this.isWaitForInput = true;
						}
						if (sk.state == CHAR_SKILL_STATE.END)
						{
								AttackSkill.Remove (sk);
								UnityEngine.Object.Destroy (sk.gameObject);
						}
				}
				for (int i = EnemySkill.Count-1; i >= 0; i--)
				{
						CharSkill sk = EnemySkill [i];
						sk.Proc ();
						if (sk.state == CHAR_SKILL_STATE.END)
						{
								EnemySkill.Remove (sk);
								UnityEngine.Object.Destroy (sk.gameObject);
						}
				}
		
				if (renableUI > 0) {
						renableUI -= Time.deltaTime;
						if (renableUI <= 0) {
								UIEnabled = true;
								if (GameCurrentData.SceneID == 1)
								{
										HomeMain.home.cardHolder.EnableAll (UIEnabled);
								}
								renableUI = 0;
						}
				}
		}
		/// <summary>
		/// Clears only the static reference; the lists and skills are left as they are.
		/// </summary>
		public void Destroy ()
		{
				instance = null;
		}
}
