/*
 * Skill panel. Init zeroes the gauge, dims and disables both level buttons, and wires their taps
 * to ExecuteSkill. SetSkill swaps in the icon for a card. ExecuteSkill checks the card's unit
 * count against its minimum and shows a shortage message when it falls short.
 */
using UnityEngine;

public class SkillUI : MonoBehaviour
{
	public xUIVertGauge skill_gauge;
	
	public GameObject SkillIcon;
	exSprite skillIconSpr;
	
	public xUIButton SkillLevel1;
	public xUIButton SkillLevel2;
	
	GameObject skillGO;
	
	CardHolderCard uiCard;
	
	float skill1Value = 25;
	float skill2Value = 49;
	
	public void Init ()
	{
		skill_gauge.Init (50);
		skill_gauge.InitValue (0);
		SkillLevel1.enabled = false;
		SkillLevel2.enabled = false;
		SkillLevel1.transform.GetComponent<exSprite>().color = new Color(1,1,1,0.2f);
		SkillLevel2.transform.GetComponent<exSprite>().color = new Color(1,1,1,0.2f);
		// Each call to Init adds another pair of tap handlers.
		SkillLevel1.doOnTap += (t) => ExecuteSkill (1);
		SkillLevel2.doOnTap += (t) => ExecuteSkill (2);
		
	}
	
	public void SetSkill (CardHolderCard _uiCard)
	{
		// Only one skill icon lives under SkillIcon at a time; the previous one is destroyed
		// first.
		if (skillGO != null) {
			Destroy (skillGO);
		}
		uiCard = _uiCard;
		CardManager card = uiCard.card;
		skillGO = Instantiate (Resources.Load ("prefabs/util/skill_base")) as GameObject;		
		skillGO.transform.parent = SkillIcon.transform;
		skillGO.transform.localPosition = Vector3.zero;
		skillGO.transform.localScale = Vector3.one;	
		
		
		
		skillIconSpr = skillGO.GetComponent<exSprite> ();
		Renderer r = skillGO.GetComponent<Renderer> ();
		
		
		Texture2D t = DownloadManager.LoadTexture ("images/skill/icon/sk_" + card.data.skillID.ToString ("D4"), 1) as Texture2D;
		if (t != null) {
			
			Material m = new Material (r.sharedMaterial);	
			
			
			m.mainTexture = t;
			r.material = m;	
			// When a texture loads, the icon sprite starts fully transparent.
			skillIconSpr.color = new Color (1, 1, 1, 0);
		}
		CardManager.SetIconTexture (card.id, skillGO.transform.Find ("char_icon").gameObject, false);
		
	}	
	
	public void ExecuteSkill (int sl)
	{
		if (uiCard != null) {
			int ev = HomeMain.home.charMan.GetTargetCount (CHAR_SIDE.ATTACKER, uiCard.card.id);
			if (ev >= uiCard.card.data.skillMinUnitCount) {
			} else {
				// With 3 of 5 required units, the message reads 部隊が足りません「3/5」.
				HomeMain.home.SetScreenMessage ("部隊が足りません「" + ev + "/" + uiCard.card.data.skillMinUnitCount + "」", 2f);
				return;
			}
		} else
			return;
		
	}
	
	public void Proc ()
	{
		
	}

}
