/*
 * Tracks one timed status effect on a character, plus a fixed set of kuni bonuses. The constructor
 * sums the kuni bonuses for all units, for the element and for the race. Set turns a status and a
 * power into fractional modifiers and a flasher effect, and the Get methods apply both sets as
 * percentages to base stats. Proc, called each frame, deals periodic damage for POISONED and
 * PLAUGE; when timeToLive runs out, it switches to the after status with afterPow and no time
 * limit.
 */
using UnityEngine;

public class CharStatus {

	// params
	public	float		timeToLive;
	/// <summary>
	/// Proc applies after and afterPow when timeToLive expires.
	/// </summary>
	public CHAR_BEING	being;
	public CHAR_BEING	after;
	public float		afterPow;
	GameObject flasher = null;
	
	public float addAttack;
	public float addDef;
	public float addSpeed;
	public float addRate;
	
	public float drain = 0;
	
	public float kuniAttack;
	public float kuniDef;
	public float kuniSpeed;
	public float kuniRate;
	
	Transform parent;

	ELEMENT 	element;

	public	float		setY = 1;

	// proc
	float				procDel = 0;

	public CharStatus(Transform t,ELEMENT elem,int race, CHAR_SIDE side ) {
		parent 	= t;
		element	= elem;
		
		// calc kuni
		KuniPowerUp	kuni;
		// Only scene 1 reads stored bonuses: from DataManager for the attacker and from
		// EnemyManager otherwise. Other scenes use a freshly reset KuniPowerUp.
		if( GameCurrentData.SceneID == 1 ) {
			if( side == CHAR_SIDE.ATTACKER ) {
				kuni = DataManager.inst.KuniPower;
			}
			else {//army
				kuni = EnemyManager.enemy.KuniPower;
			}
		}
		else {
			kuni = new KuniPowerUp();
			kuni.Reset();
		}
		
		kuniAttack	= kuni.KuniAll.attack;
		kuniDef		= kuni.KuniAll.defend;
		kuniSpeed	= kuni.KuniAll.speed;
		kuniRate	= kuni.KuniAll.rate;
		switch( element ) {
		case ELEMENT.DARK:
			kuniAttack	+= kuni.KuniDark.attack;
			kuniDef		+= kuni.KuniDark.defend;
			kuniSpeed	+= kuni.KuniDark.speed;
			kuniRate	+= kuni.KuniDark.rate;
			break;
		case ELEMENT.EARTH:
			kuniAttack	+= kuni.KuniEarth.attack;
			kuniDef		+= kuni.KuniEarth.defend;
			kuniSpeed	+= kuni.KuniEarth.speed;
			kuniRate	+= kuni.KuniEarth.rate;
			break;
		case ELEMENT.FIRE:
			kuniAttack	+= kuni.KuniFire.attack;
			kuniDef		+= kuni.KuniFire.defend;
			kuniSpeed	+= kuni.KuniFire.speed;
			kuniRate	+= kuni.KuniFire.rate;
			break;
		case ELEMENT.LIGHT:
			kuniAttack	+= kuni.KuniLight.attack;
			kuniDef		+= kuni.KuniLight.defend;
			kuniSpeed	+= kuni.KuniLight.speed;
			kuniRate	+= kuni.KuniLight.rate;
			break;
		case ELEMENT.WATER:
			kuniAttack	+= kuni.KuniWater.attack;
			kuniDef		+= kuni.KuniWater.defend;
			kuniSpeed	+= kuni.KuniWater.speed;
			kuniRate	+= kuni.KuniWater.rate;
			break;
		}
		// race indexes KuniRace directly, so it has to be a valid index.
		kuniAttack	+= kuni.KuniRace[race].attack;
		kuniDef		+= kuni.KuniRace[race].defend;
		kuniSpeed	+= kuni.KuniRace[race].speed;
		kuniRate	+= kuni.KuniRace[race].rate;
	}
	/// <summary>
	/// Each case sets the modifiers as fractions of the base stat; for example, RAGE with pow 0.2
	/// raises attack, speed and rate by 20%. POISONED, ACID and PLAUGE divide pow by 100, so pow 20
	/// means -20%. procDel is reset, so a damage-over-time status hits on the first Proc.
	/// </summary>
	public void Set( CHAR_BEING _b,  float ttl, float pow ) {
		being		= _b;
		timeToLive	= ttl;
		procDel		= 0;

		switch( being ) {
		case CHAR_BEING.OK:
			addAttack 	= 0;
			addDef		= 0;
			addSpeed	= 0;
			addRate		= 0;
			SetFlasher(false);
			break;
		case CHAR_BEING.RAGE:
			addAttack 	= pow;
			addDef		= 0;
			addSpeed	= pow;
			addRate		= pow;
			SetFlasher(true);
			break;
		case CHAR_BEING.INSPIRE:
			addAttack 	= pow * 0.75f;
			addDef		= pow * 0.30f;
			addSpeed	= 0;
			addRate		= 0;
			SetFlasher(true);
			break;
		case CHAR_BEING.DEAF://deaf
			SetFlasher(true,5);
			addAttack 	= 0;
			addDef		= 0;
			addSpeed	= 0;
			addRate		= 0;
			break;
		case CHAR_BEING.POISONED:
			addAttack 	= -(pow/100f);
			addDef		= -(pow/100f);
            addSpeed = -(pow / 100f);
            addRate = 0;
			drain		= pow;
			SetFlasher(true,3);
			break;

        case CHAR_BEING.ACID:
			addAttack 	= -(pow/100f);
			addDef		= 0;
            addSpeed = -(pow / 100f);
            addRate = 0;
			SetFlasher(true,3);
			break;

		case CHAR_BEING.WEAK:
			addAttack 	= -pow;
			addDef		= -pow/2f;
			addSpeed	= -pow;
			addRate		= -pow;
			break;
		case CHAR_BEING.INVINCIBLE:
			addAttack 	= 0;
			addDef		= 9999999f;
			addSpeed	= 0;
			addRate		= 0;
			SetFlasher(true,1);
			break;
		case CHAR_BEING.FLANKED:
			addDef		= -pow;
			addAttack	= -pow/2;
			addSpeed	= 0;
			addRate		= 0;
			SetFlasher(true,2);
			break;
		case CHAR_BEING.AMBUSHED:
			addDef		= -pow;
			addAttack	= -pow/2;
			addSpeed	= 0;
			addRate		= 0;
			SetFlasher(true,2);
			break;
		case CHAR_BEING.CHARGEDON:
			addDef		= -pow;
			addSpeed	= 0;
			addRate		= 0;
			addAttack	= 0;
			SetFlasher(true,2);
			break;
		case CHAR_BEING.CHARGEDFROM:
			addDef		= -pow;
			addSpeed	= 0;
			addRate		= 0;
			addAttack	= 0;
			SetFlasher(true,2);
			break;
		case CHAR_BEING.DISCOVERED:
			addDef		= pow/2f;
			addAttack	= pow;
			addSpeed	= 1;
			addRate		= 1;
			SetFlasher(true,2);
			break;
			
		case CHAR_BEING.ATTAKCKBOOST:
			addAttack	= pow * 0.75f;
			addDef		= 0;
			addSpeed	= 0;
			addRate		= 0;
			SetFlasher(true);
			break;
		case CHAR_BEING.DEFENSEBOOST:
			addAttack	= 0;
			addDef		= pow;
			addSpeed	= 0;
			addRate		= 0;
			SetFlasher(true);
			break;
			
		case CHAR_BEING.FREEZE:
			addAttack	= 0;
			addDef		= 0;
			addSpeed	= 0;
			addRate		= 0;
			SetFlasher(true, 4);
			break;
		case CHAR_BEING.PLAUGE:
			addAttack	= 0;
			addDef		= -pow/100f;
			addSpeed	= 0;
			addRate		= 0;
			SetFlasher(true,3);
			drain		= pow;
			break;
		// HASTE changes only addSpeed; the other three modifiers keep the values from the previous
		// status.
		case CHAR_BEING.HASTE:
			addSpeed	= pow;
			SetFlasher(true, 6);
			break;
		}
	}
	
	/// <summary>
	/// Keeps at most one flasher. Adding while one exists keeps the existing object, even if
	/// flasherid differs; removing destroys it.
	/// </summary>
	public void SetFlasher(bool add, int flasherid = 0) {
		if( add ) {
			if( flasher == null ) {
				flasher	= (GameObject)MonoBehaviour.Instantiate( GamePreloaded.instance.flasher[flasherid] );
				flasher.transform.parent	= parent;
				flasher.transform.localPosition	= new Vector3( 0, setY, 0 );
			}
		}else {
			if( flasher != null ) {
				MonoBehaviour.Destroy( flasher );
				flasher	= null;
			}
		}
	}
	
	/// <summary>
	/// The two bonuses are applied in sequence, so they compound: 100 with addAttack 0.5 and
	/// kuniAttack 0.1 gives 150, then 165. Attack and speed never go below 1.
	/// </summary>
	public float GetAttack( float v ) {
		v	+= v * addAttack;
		v	+= v * kuniAttack;

		return v < 1 ? 1 : v;
	}
	public float GetSpeed( float v ) {
		v	+= v * addSpeed;
		v	+= v * kuniSpeed;

		return v < 1 ? 1 : v;
	}
	/// <summary>
	/// Defence has no lower bound and can turn negative.
	/// </summary>
	public float GetDef( float v ) {
		v	+= v * addDef;
		v	+= v * kuniDef;

		return v;
	}
	/// <summary>
	/// Rate modifiers shorten the wait. A 2 s wait with addRate 0.5 and kuniRate 0.1 becomes 1 s,
	/// then 0.9 s, and never drops below 0.2 s.
	/// </summary>
	public float GetRate( float wait ) {
		wait	-= wait * addRate;
		wait	-= wait * kuniRate;
		
		return wait < 0.2f ? 0.2f : wait;
	}
	
	public void Proc( GameCharacter me ) {

		float	dt	= Time.deltaTime;
		
		// Only a status with time left ticks. The follow-up status from after gets ttl 0, so it
		// neither ticks nor expires.
		if( timeToLive > 0 ) {
			switch( being ) {
			case CHAR_BEING.RAGE:
				break;
			case CHAR_BEING.INSPIRE:
				break;
			case CHAR_BEING.POISONED:
				procDel -= dt;
				// POISONED hits for drain every 1 s and PLAUGE every 0.5 s, so a 3 s poison deals
				// about three hits.
				if( procDel <= 0 ) {
					me.TakeDamage( drain, null, null );
					procDel	= 1.0f;
				}
				break;
			case CHAR_BEING.PLAUGE:
				procDel -= dt;
				if( procDel <= 0 ) {
					me.TakeDamage( drain, null, null );
					procDel	= 0.5f;
				}
				break;
			case CHAR_BEING.WEAK:
				break;
			}

			timeToLive -= dt;
			if( timeToLive <= 0 ) {
				Set( after, 0, afterPow );
			}
		}
	}
}
