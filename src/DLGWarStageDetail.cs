/*
 * Fills the war stage detail popup from one stage record: name, rewards, up to eight enemy icons
 * with their summed attack, HP and defense, the attack button, and the best-record panel with
 * stars and a replay button. GoReplay and GoAttack both close the popup, and ret tells the caller
 * which choice was made.
 */
using UnityEngine;
using System;

public class DLGWarStageDetail : CommonPopup {
	public int shieldtime;
	
	int wargame_id = 0;

	public void SetWarDetail(userStageDataObjectStage mpdat,int stars,int num,bool canAttack) {
		GameObject o = gameObject;
		Transform bname=o.transform.Find("name");
		Transform brank=o.transform.Find("rank");
		Transform bguild=o.transform.Find("guild");
		Transform bcoin=o.transform.Find("coins");
		Transform bcry=o.transform.Find("crystal");
		Transform bore=o.transform.Find("ore");
		Transform bguildico=o.transform.Find("gicon");
		Transform[] st=new Transform[5];

		bname.GetComponent<shadowText> ().SetText(num.ToString()+"."+mpdat.name);
		bcoin.GetComponent<shadowText> ().SetText(mpdat.getcoin.ToString());
		bore.GetComponent<shadowText> ().SetText(mpdat.getlumber.ToString());
		bcry.GetComponent<shadowText> ().SetText(mpdat.getcrystal.ToString());
		float att=0;
		float hp=0;
		float def=0;

		// There are eight party slots, and slots past the enemy count hide their icon. Stat arrays
		// are read at level minus one, so a level 3 enemy reads index 2.
		for (int n=0;n<8;n++) {
			if (n < mpdat.enemy.Count) {
				int cID = mpdat.enemy [n].id;
				int cLvl = mpdat.enemy [n].level;
				charCardDataObject cd = DataMaster.instance.charData.GetCardDataByID (cID);
				// Only HP is scaled, by ucount(level)/12, while attack and defense are summed
				// unscaled; a ucount of 6 adds half the card's HP.
				float count=cd.ucount (cLvl)/12.0f;
				att+=cd.attack[cLvl-1];
				hp+=cd.hp[cLvl-1]*count;
				def+=cd.defense[cLvl-1];
				Transform partyico=o.transform.Find ("party/cicon" + (n+1) +"/icon");
				exSprite spr=partyico.GetComponent<exSprite> ();
				// The icon gets its own copy of the shared material, so setting this texture does
				// not change other sprites that use the same material.
				Material m=new Material(spr.gameObject.GetComponent<Renderer>().sharedMaterial);
				m.mainTexture=DownloadManager.LoadTexture("images/monster/icon/ico_" + cID.ToString("D7"), 1, false);			
				spr.gameObject.GetComponent<Renderer>().material=m;	
			} else {
				Transform partyico=o.transform.Find ("party/cicon" + (n+1) +"/icon");
				partyico.gameObject.SetActive(false);
			}
		}
		Transform ohp=o.transform.Find("party/hp_bg/V_hp");
		ohp.GetComponent<shadowText>().SetText(((int)hp).ToString());
		Transform oatt=o.transform.Find("party/atk_bg/V_atk");
		oatt.GetComponent<shadowText>().SetText(((int)att).ToString());
		Transform odef=o.transform.Find("party/def_bg/V_def");
		odef.GetComponent<shadowText>().SetText(((int)def).ToString());

		Transform battack=o.transform.Find("button_attack");
		battack.gameObject.SetActive(canAttack);
		Transform breplay=o.transform.Find("button_replay");
		Transform bst=o.transform.Find("bestbg");
		if (mpdat.history != null && mpdat.history.Count > 0) {
			// display
			Transform bsn=bst.Find("bestname");
			bsn.GetComponent<shadowText>().SetText(mpdat.history[0].nickname);
			// A star is lit while n < stars, so stars = 3 lights the first three of five.
			for (int n=0;n<5;n++) {
				st[n]=o.transform.Find("bestbg/stars/star"+(n+1)).GetChild(0); 
				st[n].gameObject.SetActive ((n<stars));
			}

			breplay.gameObject.SetActive(mpdat.history[0].has_replay==1);
			// GoReplay uses this id and only watches a replay when it is above zero.
			wargame_id=mpdat.history[0].warstage_game_id;
		} else {
			bst.gameObject.SetActive(false);
			breplay.gameObject.SetActive(false);
		}
		// Defaults to 0; GoAttack sets it to 2.
		ret = 0;
	}
	public void GoReplay(string v) {
		GameCurrentData.NextArena=2;
		// NextArena is set whatever the id, and the popup closes in both cases.
		if (wargame_id>0) {				
			MenuMain.inst.WatchReplay (3,wargame_id);				
		}
		Close(string.Empty);
	}
	public void GoAttack(string v) {
		ret=2;
		Close(string.Empty);
	}
}
