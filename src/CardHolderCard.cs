/*
 * Holds the battle state of one unit card: its scene objects, the unit it controls, its status
 * icons and its skill readiness. AddSkillPower feeds hit-based charge into the owning side's
 * shared power pool, and on the attacker side it marks the card ready once that pool covers the
 * unit's skill cost. UseSkill spends the cost and clamps the pool at zero. Setting skillReady
 * updates the skill icon and, through skillTouchOn, the unit flag's skill drag.
 */
using UnityEngine;

public class CardHolderCard {

	public static int SKILL1_CHARGE = 25;
	public static int SKILL2_CHARGE = 100;
	

	public GameObject go;
	public uint uid;
	public int level;
	public int id;
	public xUISwitch touchable;
	public userCharData cd;
	public CardManager card;
	public exSprite exsprite;
	public GameObject unittouch;
	public UnitDragDrop unitddrop;
	public int skillUsed;
	public float skillCharge;
	
	public GameObject STwalk;
	public GameObject STattack;
	public GameObject STdead;
	public GameObject STshield;
	public GameObject STskill;
	public GameObject STmod;
	public GameObject rarity;

	public UnitObject unitObject;
	public int units;
	private UNIT_STATUS _ustat = UNIT_STATUS.ATTACKING;

	int _skillReady;
	bool _skillTouchOn;

	public void ShowCard(bool vis) {
		if (go != null) go.SetActive(vis);
		if (touchable != null) touchable.SetSwitchEffect();
	}

	/// <summary>
	/// Adds skillChargeRate × hit to the side's pool; for example, rate 0.5 and hit 10 add 5. The
	/// method returns true only on the frame the attacker's card changes from not ready to ready.
	/// Enemy-side calls always return false.
	/// </summary>
	public bool AddSkillPower(float hit, CHAR_SIDE side) {
		bool isReady = false;
		if (side == CHAR_SIDE.ATTACKER) {
			PlayerManager.instance.AddPower(card.data.skillChargeRate * hit);
			if (PlayerManager.instance.power_units >= unitObject.SkillCost) {
				if (skillReady == 0) {
					isReady = true;
					skillReady = 1;
				}
			} else {
				if (skillReady != 0) {
					skillReady = 0;
				}
				
			}
		} else {
			if (EnemyManager.enemy != null) {
				EnemyManager.enemy.AddPower(card.data.skillChargeRate * hit);
			}
		}


		return isReady;
	}

	public void SetUnitStatus(UNIT_STATUS ustat) {
		// A null STattack means that the card has no status icons. When it is set, the other icons
		// are used without null checks.
		if (STattack == null) return;
		// A repeated status is ignored. Because _ustat starts at ATTACKING, the first ATTACKING
		// call changes nothing.
		if (_ustat == ustat) return;
		_ustat = ustat;
		
		switch(ustat) {
		case UNIT_STATUS.ATTACKING:
			STwalk.SetActive(false);
			STdead.SetActive(false);
			STattack.SetActive(true);
			STshield.SetActive(false);
			break;
		case UNIT_STATUS.MOVING:
			STwalk.SetActive(true);
			STdead.SetActive(false);
			STattack.SetActive(false);
			break;
		case UNIT_STATUS.DEAD:
			STwalk.SetActive(false);
			STdead.SetActive(true);
			STattack.SetActive(false);
			STshield.SetActive(false);
			STmod.SetActive(false);
			STskill.SetActive(false);
			break;
		default:
			STwalk.SetActive(false);
			STdead.SetActive(false);
			STattack.SetActive(false);
			break;
		}
	}

	public void SetRarity(int rid) {
		if (rarity == null) return;
		shadowText st = rarity.GetComponent<shadowText>();
		if (st != null) {
			rarityDataObject robj = DataMaster.instance.systemData.GetRarityObjectByID(rid);
			if (robj != null) {
				st.text = robj.name;
			}
		}
	}

	public void SetMod(bool isON) {
		if (STmod != null) STmod.SetActive(isON);
	}

	public void SetShield(bool isOn) {
		if (STshield != null) STshield.SetActive(isOn);
	}
	public void SetSkill(bool isOn) {
		if (STskill != null) STskill.SetActive(isOn);
	}
	/// <summary>
	/// Clears charge and readiness, which also hides the skill icon. The cost is then subtracted
	/// and the pool clamped at zero, so 30 power against a cost of 50 leaves 0.
	/// </summary>
	public void UseSkill(CHAR_SIDE side) {
		skillCharge = 0;
		skillReady = 0;
		
		if (side == CHAR_SIDE.ATTACKER) {
			PlayerManager.instance.power_units -= unitObject.SkillCost;
			if (PlayerManager.instance.power_units < 0) {
				PlayerManager.instance.power_units = 0;
			}
			PlayerManager.instance.UpdateSkillText();
		} else {
			EnemyManager.enemy.power_units -= unitObject.SkillCost;
			if (EnemyManager.enemy.power_units < 0) {
				EnemyManager.enemy.power_units = 0;
			}

		}
	}

	public int skillReady {
		get {return _skillReady;}
		set {
		    _skillReady = value;
		    // Once every unit is dead the value is still stored, but the icon and the touch state
		    // are left unchanged.
		    if (!unitObject.isAllDead) {
		      if (unitObject != null && unitObject.flag != null) {
		        if (_skillReady <= 0) {
		          skillTouchOn = false;
		        } else {
		          skillTouchOn = true;
		        }
		      }
		      SetSkill(_skillReady > 0);
		    }
		}
	}

	public bool skillTouchOn {
		get {return _skillTouchOn;}
		set {
			_skillTouchOn = value;
			// Passes the new readiness on to the flag's skill drag handler when a flag exists.
			if (unitObject != null && unitObject.flag != null) {
				unitObject.flag.skilldrag.OnSkillReady(value);
			}
		}
	}
}
