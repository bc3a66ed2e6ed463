/*
 * Shows the stats of a party card beside a replacement card found by its unique ID. The choice is
 * reported through ret: 2 for confirm, 1 for cancel.
 */
using UnityEngine;
using System.Collections.Generic;

public class DLGPartySwapConfirm : CommonPopup {
	public shadowText cur_name;
	public shadowText cur_target;
	public shadowText cur_level;
	public shadowText cur_hp;
	public shadowText cur_attack;
	public shadowText cur_def;
	public shadowText cur_speed;
	public GameObject cur_icon;
	
	public shadowText chg_name;
	public shadowText chg_target;
	public shadowText chg_level;
	public shadowText chg_hp;
	public shadowText chg_attack;
	public shadowText chg_def;
	public shadowText chg_speed;
	public GameObject chg_icon;
	
	
	public void SetData(CardManager origcard,int repl_orig_id) {
		List<userCharData> charlist = DataMaster.instance.userData.charData.charList;
		userCharData swcard = null;
		charCardDataObject card_swcard = null;
		// Scans the whole list, so with duplicate IDs the last match is used. With no match, no
		// labels are filled in.
		foreach(userCharData uc in charlist) {
			if (uc.uniqueID == repl_orig_id) {
				swcard = uc;	
				card_swcard = DataMaster.instance.charData.GetCardDataByID(swcard.cardID);
			}
		}
		
		if (swcard != null) {
			// Stat arrays are indexed by level minus one, so level 1 reads entry 0.
			int cur_lvl = origcard.level-1;
			cur_name.SetText(origcard.data.name);
			cur_target.SetText(origcard.data.targetType==1?LocalStrings.getText("GROUND")+"&"+LocalStrings.getText("AIR"):LocalStrings.getText("GROUND"));
			cur_level.SetText(origcard.level.ToString());
			// Displayed HP is base HP times ucount(level)/12, truncated to an int. For example, HP
			// 1000 with a ucount of 6 shows 500.
			float ucount = origcard.data.ucount(origcard.level)/12f;
			cur_hp.SetText(((int)(origcard.data.hp[cur_lvl]*ucount)).ToString());
			cur_attack.SetText((origcard.data.attack[cur_lvl]).ToString());
			cur_def.SetText((origcard.data.defense[cur_lvl]).ToString());
			cur_speed.SetText((origcard.data.speed[cur_lvl]).ToString());
			CardManager.SetIconTexture(origcard.id,cur_icon,true);
			
			int lvlchg = swcard.level;
			chg_name.SetText(card_swcard.name);
			chg_target.SetText(card_swcard.targetType==1?LocalStrings.getText("GROUND")+"&"+LocalStrings.getText("AIR"):LocalStrings.getText("GROUND"));
			chg_level.SetText(lvlchg.ToString());
			float ucountchg = card_swcard.ucount(lvlchg)/12f;
			chg_hp.SetText(((int)(card_swcard.hp[lvlchg-1]*ucountchg)).ToString());
			chg_attack.SetText((card_swcard.attack[lvlchg-1]).ToString());
			chg_def.SetText((card_swcard.defense[lvlchg-1]).ToString());
			chg_speed.SetText((card_swcard.speed[lvlchg-1]).ToString());
			CardManager.SetIconTexture(swcard.cardID,chg_icon,true);
			
		}
	}
	public void Confirmed() {
		ret = 2;
		Close();
	}
	public void Canceled() {
		ret = 1;
		Close();
	}
}
