/*
 * Holds the kuni building catalogue and attribute types parsed from a response, and turns a
 * building's per-level attribute values into bonuses on a KuniPowerUp. ProcessObject fills
 * buildData and buildAttTypes. GetBuildById and GetBuildAttrType find entries by linear search.
 * ApplyBuildingParam feeds each of a building's five attribute slots at a level into ApplyParam,
 * which adds or sets the matching bonus. The catalogue must be parsed before the apply methods
 * run, because they read the lists it fills.
 */
using System.Collections.Generic;
using UnityEngine;

public class kuniDataObject : DataObject
{
	/// <summary>
	/// Null until Init or ProcessObject runs; both replace the list rather than append to it.
	/// </summary>
	public List<buildDataObject> buildData;
	public List<buildAttrTypeObject> buildAttTypes;

	public kuniDataObject()
	{
	}

	public override void Init()
	{
		buildData = new List<buildDataObject>();
		buildAttTypes = new List<buildAttrTypeObject>();
	}


	override public void ProcessObject(object obj){

		// A direct cast, so a non-dictionary input throws here. buildlist and buildatts are
		// indexed without presence checks, so both keys must exist, though either may hold a
		// non-list and is then skipped.
		Dictionary< string, object > d = (Dictionary< string, object>)obj;

		buildData = new List<buildDataObject>();
		buildAttTypes = new List<buildAttrTypeObject>();
		
		foreach(KeyValuePair<string,object> pair in d)  {
			Debug.Log("key "+pair.Key);
		}

		List<object> klist = d["buildlist"] as List <object>;
		if (klist != null)
		{
			
			// The foreach casts each entry to a dictionary, and every field below is indexed
			// directly, so a missing key throws.
			foreach(Dictionary<string, object> sd in klist){
				
				buildDataObject bo = new buildDataObject();
				bo.build_id = ToInt (sd["build_id"]);
				bo.name = sd["name"] as string;
				bo.desc = sd["desc"] as string;
				bo.maxlevel = ToInt (sd["maxlevel"]);
				bo.rankreq = ToInt (sd["rankreq"]);
				bo.pay_type = ToInt (sd["pay_type"]);
								
				bo.att_type1 = ToInt (sd["att_type1"]);
				bo.att_type2 = ToInt (sd["att_type2"]);
				bo.att_type3 = ToInt (sd["att_type3"]);
				bo.att_type4 = ToInt (sd["att_type4"]);
				bo.att_type5 = ToInt (sd["att_type5"]);
				
				bo.att_show1 = ToInt (sd["att_show1"]);
				bo.att_show2 = ToInt (sd["att_show2"]);
				bo.att_show3 = ToInt (sd["att_show3"]);
				bo.att_show4 = ToInt (sd["att_show4"]);
				bo.att_show5 = ToInt (sd["att_show5"]);

				bo.build_type = ToInt (sd["build_type"]);

				// attrib must exist and be a dictionary. Without att_val1 inside it, the value
				// arrays, payment and buildtime keep their defaults.
				Dictionary< string, object > adic = sd["attrib"] as Dictionary< string, object >;
								
				// Once att_val1 is present, att_val2 to att_val5, payment and buildtime are
				// indexed directly, so all seven keys must come together as lists.
				if(adic.ContainsKey("att_val1")){
					bo.att_val1	=	ToFloatArray((List<object>)adic["att_val1"]);
					bo.att_val2	=	ToFloatArray((List<object>)adic["att_val2"]);
					bo.att_val3	=	ToFloatArray((List<object>)adic["att_val3"]);
					bo.att_val4	=	ToFloatArray((List<object>)adic["att_val4"]);
					bo.att_val5	=	ToFloatArray((List<object>)adic["att_val5"]);
					// invert negative attributes
					if(bo.att_val1 != null && bo.att_val1.Length>0){
						// A negative value v is replaced by 1000 divided by its magnitude: -4
						// becomes 250 and -2000 becomes 0.5. Zero and positive values are kept,
						// and the same rule runs for all five arrays.
						for(int i=0;i < bo.att_val1.Length;i++){
							if(bo.att_val1[i]<0)
								bo.att_val1[i] = 1000/-bo.att_val1[i];
						}
					}

					if(bo.att_val2 != null && bo.att_val2.Length>0){
						for(int i=0;i < bo.att_val2.Length;i++){
							if(bo.att_val2[i]<0)
								bo.att_val2[i] = 1000/-bo.att_val2[i];
						}
					}

					if(bo.att_val3 != null && bo.att_val3.Length>0){
						for(int i=0;i < bo.att_val3.Length;i++){
							if(bo.att_val3[i]<0)
								bo.att_val3[i] = 1000/-bo.att_val3[i];
						}
					}
					
					if(bo.att_val4 != null && bo.att_val4.Length>0){
						for(int i=0;i < bo.att_val4.Length;i++){
							if(bo.att_val4[i]<0)
								bo.att_val4[i] = 1000/-bo.att_val4[i];
						}
					}

					if(bo.att_val5 != null && bo.att_val5.Length>0){
						for(int i=0;i < bo.att_val5.Length;i++){
							if(bo.att_val5[i]<0)
								bo.att_val5[i] = 1000/-bo.att_val5[i];
						}
					}

					bo.payment = ToIntArray((List<object>)adic["payment"]);
					bo.buildtime = ToIntArray((List<object>)adic["buildtime"]);
				
				}


				buildData.Add(bo);
			}


		}

		List<object> klist1 = d["buildatts"] as List <object>;
		if (klist1 != null)
		{

			foreach(Dictionary<string, object> sd in klist1){
				
				buildAttrTypeObject bo = new buildAttrTypeObject();
				// The id is taken from build_attr_type_id, and ApplyParam matches on this id.
				bo.id = ToInt (sd["build_attr_type_id"]);
				bo.name = sd["name"] as string;
				bo.desc = sd["desc"] as string;
				buildAttTypes.Add(bo);
			}
		}
	}

	/// <summary>
	/// Returns the first entry with the id, or null. ApplyParam ignores attribute ids that have no
	/// entry here.
	/// </summary>
	public buildAttrTypeObject GetBuildAttrType(int id)
	{
		for(var i=0;i < buildAttTypes.Count;i++ ){
			if(buildAttTypes[i].id == id)
			{
				return buildAttTypes[i];
			}
		}
	
		return null;

	}

	/// <summary>
	/// Returns the first building with the id, or null; when ids are duplicated, later entries are
	/// never reached.
	/// </summary>
	public buildDataObject GetBuildById(int bid)
	{
		foreach(buildDataObject b in buildData)
		{
			if(b.build_id == bid)
				return b;
		}
		return null;
	}

	/// <summary>
	/// Adds a building's bonuses at a level to DataManager.inst.KuniPower, and does nothing for an
	/// unknown id. level is 1-based: level 3 reads index 2 of all five att_val arrays, so each
	/// array needs at least level entries.
	/// </summary>
	public virtual void ApplyBuildingParam(int id, int level)
	{

		buildDataObject bo = GetBuildById(id);
		if (bo == null)
			return;
		ApplyParam(bo.att_type1,bo.att_val1[(level-1)], DataManager.inst.KuniPower);
		ApplyParam(bo.att_type2,bo.att_val2[(level-1)], DataManager.inst.KuniPower);
		ApplyParam(bo.att_type3,bo.att_val3[(level-1)], DataManager.inst.KuniPower);
		ApplyParam(bo.att_type4,bo.att_val4[(level-1)], DataManager.inst.KuniPower);
		ApplyParam(bo.att_type5,bo.att_val5[(level-1)], DataManager.inst.KuniPower);

	}

	/// <summary>
	/// Acts only when pmid matches a parsed attribute type, then switches on its id.
	/// Percentage-style ids add val/100, so a value of 15 adds 0.15. Count-style ids add val
	/// truncated to int, so 2.9 adds 2. Some ids assign instead of add, so only the last value
	/// applied survives. Ids without a case are ignored.
	/// </summary>
	public void ApplyParam(int pmid, float  val,KuniPowerUp kuniPower ){

		buildAttrTypeObject bao = GetBuildAttrType(pmid);

		if (bao != null) {
			switch(bao.id)
			{
				// HP all
			case 30:
				kuniPower.KuniAll.hp	+= val/100;
				break;
				
				// HP Fire
			case 31:
				kuniPower.KuniFire.hp += val/100;
				break;
				
				// HP Water
			case 32:
				kuniPower.KuniWater.hp += val/100;
				break;
				
				// HP Earth
			case 33:
				kuniPower.KuniEarth.hp += val/100;
				break;
				
				// HP Light
			case 34:
				kuniPower.KuniLight.hp += val/100;
				break;
				
				// HP Dark
			case 35:
				kuniPower.KuniDark.hp += val/100;
				break;
				
				// Speed all
			case 36:
				kuniPower.KuniAll.speed	+= val/100;
				break;
				
				// Speed Fire
			case 37:
				kuniPower.KuniFire.speed += val/100;
				break;
				
				// Speed Water
			case 38:
				kuniPower.KuniWater.speed += val/100;
				break;
				
				// Speed Earth
			case 39:
				kuniPower.KuniEarth.speed += val/100;
				break;
				
				// Speed Light
			case 40:
				kuniPower.KuniLight.speed += val/100;
				break;
				
				// Speed Dark
			case 41:
				kuniPower.KuniDark.speed += val/100;
				break;
								
				// Attack all
			case 42:
				kuniPower.KuniAll.attack += val/100;
				break;
				
				// Attack Fire
			case 43:
				kuniPower.KuniFire.attack += val/100;
				break;
				
				// Attack Water
			case 44:
				kuniPower.KuniWater.attack += val/100;
				break;
				
				// Attack Earth
			case 45:
				kuniPower.KuniEarth.attack += val/100;
				break;
				
				// Attack Light
			case 46:
				kuniPower.KuniLight.attack += val/100;
				break;
				
				// Attack Dark
			case 47:
				kuniPower.KuniDark.attack += val/100;
				break;
				
				// cost of char
			case 48:
				kuniPower.kuni_cost += (int)val;
				break;
				
				// box size
			case 49:
				kuniPower.kuni_box_size += (int)val;
				break;
				
				// Defense all
			case 57:
				kuniPower.KuniAll.defend += val/100;
				break;
				
				// Defend Fire
			case 58:
				kuniPower.KuniFire.defend += val/100;
				break;
				
				// Defend Water
			case 59:
				kuniPower.KuniWater.defend += val/100;
				break;
				
				// Defend Earth
			case 60:
				kuniPower.KuniEarth.defend += val/100;
				break;
				
				// Defend Light
			case 61:
				kuniPower.KuniLight.defend += val/100;
				break;
				
				// Defend Dark
			case 62:
				kuniPower.KuniDark.defend += val/100;
				break;
				
			// HP Male
			case 63:
				kuniPower.KuniMale.hp += val/100;
				break;

			// Speed Male
			case 64:
				kuniPower.KuniMale.speed += val/100;
				break;
			
			// Attack Male
			case 65:
				kuniPower.KuniMale.attack += val/100;
				break;
			
			// Defend Male
			case 66:
				kuniPower.KuniMale.defend += val/100;
				break;

			// HP Female
			case 67:
				kuniPower.KuniFemale.hp += val/100;
				break;
			
			// Speed Female
			case 68:
				kuniPower.KuniFemale.speed += val/100;
				break;
			
			// Attack Female
			case 69:
				kuniPower.KuniFemale.attack += val/100;
				break;
			
			// Defend Female
			case 70:
				kuniPower.KuniFemale.defend += val/100;
				break;
			
			// Gold Storage
			case 71:
				kuniPower.kuni_gold_storage += (int)val;
				break;

			// Lumber Storage
			case 72:
				kuniPower.kuni_lumber_storage += (int)val;
				break;

			// Builders
			case 73:
				kuniPower.kuni_builder += (int)val;
				break;

			// reinforce
			case 77:
				// Assigns rather than adds, as do cases 78, 80, 81 and 83.
				kuniPower.kuni_reinforce_cost = (int)val;
				break;
	
			// catapult
			case 78:
				kuniPower.kuni_catapult_lv = (int)val;
				break;
				
			// category+
			case 80:
				// Sets the slots to a base of 4 plus the value, so val 2 gives 6, replacing any
				// earlier value.
				kuniPower.kuni_slots = 4 + (int)val;
				break;
				
			// castle lv
			case 81:
				kuniPower.kuni_castle = (int)val;
				break;
				
			// max stamina
			case 83:
				// Starts from the system stamina maximum on each call instead of adding. If
				// MAX_STAMINA were 100, val 20 would give 120, and a later building would replace
				// that figure.
				kuniPower.maxStam = DataMaster.instance.systemData.MAX_STAMINA + (int)val;
				break;
			
			// Intelligent = Sorceres
			case 84:
				// Race bonuses index KuniRace directly, so the array must hold at least 20
				// entries; index 19 is the highest one used.
				kuniPower.KuniRace[3].attack += val/100;
				kuniPower.KuniRace[8].attack += val/100;
				kuniPower.KuniRace[10].attack += val/100;
				kuniPower.KuniRace[11].attack += val/100;
				kuniPower.KuniRace[15].attack += val/100;
				break;
			
			// Fast Beasts = Cat, Monkey
			case 85:
				kuniPower.KuniRace[4].attack += val/100;
				kuniPower.KuniRace[5].attack += val/100;
				kuniPower.KuniRace[17].attack += val/100;
				break;
			
			// Tough = Monster, Yamataro, Golem
			case 86:
				kuniPower.KuniRace[11].defend += val/100;
				kuniPower.KuniRace[7].defend += val/100;
				kuniPower.KuniRace[3].defend += val/100;
				break;
			
			// Manawork = Witch, Squash, Pumpkin
			case 87:
				kuniPower.KuniRace[0].speed += val/100;
				kuniPower.KuniRace[6].speed += val/100;
				kuniPower.KuniRace[14].speed += val/100;
				break;
			
			// Strong person = Centaur
			case 88:
				kuniPower.KuniRace[9].attack += val/100;
				kuniPower.KuniRace[9].defend += val/100;
				kuniPower.KuniRace[9].hp += val/100;
				break;
			
			// Flocky = Cat, Monkey
			case 89:
				kuniPower.KuniRace[17].attack += val/100;
				kuniPower.KuniRace[17].defend += val/100;
				break;

			// Mfemale = succubas
			case 90:
				kuniPower.KuniRace[19].attack += val/100;
				break;
			
			// Monster = slime
			case 91:
				kuniPower.KuniRace[15].attack += val/100;
				break;
						
			// Rider = Vampire
			case 92:
				kuniPower.KuniRace[12].attack += val/100;
				break;
			}
		}
	}

	public override void Process(DataResponse response){
		
		ProcessObject(response.data);
	}

}
