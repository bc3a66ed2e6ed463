/*
 * Shows a unit's skill popup: name, grade, description and power against cost. The activate button
 * is greyed out while power_units is below the unit's SkillCost. DoSkill fires the skill through
 * skillMan at the flag's drop point and closes; CancelSkill just closes.
 */
using UnityEngine;

public class DLGSkillUI : CommonPopup {
		
	public shadowText sgrade;
	public shadowText stitle;
	public shadowText sdesc;
	public shadowText stpoint_V;

	UnitObject unitObj;
	
	public xUIButton activateButton;
	public exSpriteBorder buttonSprite;
	public shadowText buttonText;
	
	float checkPowerT = 0;
	
	public override void Init () {
		base.Init();
	}
		
	public void InitSkillData(UnitObject uobj) {
		unitObj = uobj;
		charCardDataObject charData = uobj.uiCard.card.data;
		skillDataCard skp = DataMaster.instance.skillData.GetCardDataByID(charData.skillID);
		// Grade comes from the card level, e.g. level 3 reads skillGrade[2]. The cost shown uses
		// cost[grade-1].
		int sgr = charData.skillGrade[uobj.uiCard.card.level-1];
		stitle.SetText(skp.name );
		sgrade.SetText(sgr.ToString() );
		sdesc.SetText( xUtil.ResolveTextSize(skp.desc, 20, 2, true, true, false ) );
		stpoint_V.SetText( PlayerManager.instance.power_units+"/"+skp.cost[sgr-1] );	
		if( PlayerManager.instance.power_units < uobj.SkillCost) {
			activateButton.enabled = false;
			buttonSprite.color = Color.gray;
			buttonText.fColor = Color.gray;
		}
	}

	public override void Proc() {
		// Nothing is rechecked while the game is paused.
		if(Time.timeScale>0) {
			checkPowerT -= Time.deltaTime;
			if(checkPowerT < 0) {
				if( PlayerManager.instance.power_units < unitObj.SkillCost) {
					activateButton.enabled = false;
					buttonSprite.color = Color.gray;
					buttonText.fColor = Color.gray;
				} else {
					activateButton.enabled = true;
					buttonSprite.color = Color.white;
					buttonText.fColor = Color.white;
				}
				// checkPowerT drains by scaled time, so dividing by timeScale keeps checks about
				// 0.3 real seconds apart, e.g. 0.15 at timeScale 2.
				checkPowerT = 0.3f/Time.timeScale;
				if ( PlayerManager.instance.power_units >= unitObj.SkillCost ) {
					// Called on every check while power is enough.
					HomeMain.home.OpenSkillUI(unitObj);	
				}
			}
		}
	}
			
	public void DoSkill() {
		// The drop point and move target come from the flag's skill drag.
		Vector3 dp = unitObj.flag.skilldrag.dropPoint;

		unitObj.uiCard.UseSkill(CHAR_SIDE.ATTACKER);
		// The grade passed is the one for the card's current level, as in InitSkillData.
		HomeMain.home.skillMan.Activate(		unitObj.uiCard.card.id, 
												unitObj.uiCard.card.data.skillID,
												unitObj.uiCard.card.data.skillGrade[unitObj.uiCard.card.level-1],
												1, 
												unitObj.uiCard.card.data.element,
												CHAR_SIDE.ATTACKER, dp,
												unitObj.uiCard.unitObject.cpicture,
												unitObj.flag.skilldrag.moveTarget
												);
		csound.SeReq(18);														
		Close(string.Empty);															
	}
	
	public void CancelSkill() {
		Close(string.Empty);															
	}
	
}
