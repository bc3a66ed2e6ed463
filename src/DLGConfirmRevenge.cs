/*
 * Popup showing an opponent's profile, possible rewards and defense party totals for a revenge
 * battle. SetRevenge fills every label from the match data. It must run after shieldtime is set,
 * since it shows shieldIcon from it. GoRevenge then closes with ret 3 when a shield is active or 2
 * otherwise, and any other close keeps the ret 0 set here.
 */
using UnityEngine;

public class DLGConfirmRevenge : CommonPopup
{
	public int shieldtime;

	public GameObject shieldIcon;

	public void SetRevenge(multipStageDataItem mpdat)
	{
		GameObject gameObject = base.gameObject;
		Transform nameText = gameObject.transform.Find("name");
		Transform rankText = gameObject.transform.Find("rank");
		Transform ringsText = gameObject.transform.Find("rings");
		Transform guildText = gameObject.transform.Find("guild");
		Transform coinsText = gameObject.transform.Find("coins");
		Transform crystalText = gameObject.transform.Find("crystal");
		Transform oreText = gameObject.transform.Find("ore");
		Transform guildIcon = gameObject.transform.Find("gicon");
		nameText.GetComponent<shadowText>().SetText(mpdat.defenderName);
		rankText.GetComponent<shadowText>().SetText(LocalStrings.getText("RANK") + "：" + mpdat.defenderRank);
		// Rings read as gained over lost; for example, getrings 15 and loserings 10 give "15/-10".
		ringsText.GetComponent<shadowText>().SetText(string.Empty + mpdat.getrings + "/-" + mpdat.loserings);
		guildText.GetComponent<shadowText>().SetText(mpdat.defenderGuild.gname);
		coinsText.GetComponent<shadowText>().SetText(mpdat.getcoin.ToString());
		oreText.GetComponent<shadowText>().SetText(mpdat.getlumber.ToString());
		crystalText.GetComponent<shadowText>().SetText(mpdat.getcrystal.ToString());
		float totalAttack = 0f;
		float totalHp = 0f;
		float totalDefense = 0f;
		// Eight party slots are walked. Slots past the defender count are hidden, and defenders
		// past the eighth are not counted. Only the first slot gets its icon texture loaded.
		for (int i = 0; i < 8; i++)
		{
			if (i < mpdat.defense.defenders.Count)
			{
				int char_id = mpdat.defense.defenders[i].char_id;
				int level = mpdat.defense.defenders[i].level;
				charCardDataObject cardDataByID = DataMaster.instance.charData.GetCardDataByID(char_id);
				// Each defender's HP is scaled by ucount(level) / 12 before being added. The
				// totals are truncated to int only once, when they are displayed.
				float hpScale = cardDataByID.ucount(level) / 12f;
				totalAttack += cardDataByID.attack[level - 1];
				totalHp += cardDataByID.hp[level - 1] * hpScale;
				totalDefense += cardDataByID.defense[level - 1];
				if (i == 0)
				{
					Transform icon = gameObject.transform.Find("party/cicon" + (i + 1) + "/icon");
					exSprite component = icon.GetComponent<exSprite>();
					// Copying sharedMaterial gives this renderer its own material, so setting
					// mainTexture does not change other objects that use the shared one.
					// ToString("D7") zero-pads the id to seven digits, so 123 becomes 0000123.
					Material material = new Material(component.gameObject.GetComponent<Renderer>().sharedMaterial);
					material.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_" + char_id.ToString("D7"), 1, false);
					component.gameObject.GetComponent<Renderer>().material = material;
				}
			}
			else
			{
				Transform icon = gameObject.transform.Find("party/cicon" + (i + 1) + "/icon");
				icon.gameObject.SetActive(false);
			}
		}
		Transform hpText = gameObject.transform.Find("party/hp_bg/V_hp");
		hpText.GetComponent<shadowText>().SetText(((int)totalHp).ToString());
		Transform atkText = gameObject.transform.Find("party/atk_bg/V_atk");
		atkText.GetComponent<shadowText>().SetText(((int)totalAttack).ToString());
		Transform defText = gameObject.transform.Find("party/def_bg/V_def");
		defText.GetComponent<shadowText>().SetText(((int)totalDefense).ToString());
		if (mpdat.defenderGuild.guild_id == 0)
		{
			guildIcon.gameObject.SetActive(false);
		}
		else
		{
			exSprite bg = guildIcon.GetComponent<exSprite>();
			Material material = new Material(bg.gameObject.GetComponent<Renderer>().sharedMaterial);
			material.mainTexture = DownloadManager.LoadTexture("images/guild/guild_" + mpdat.defenderGuild.gsymbol, 1, false);
			guildIcon.GetComponent<Renderer>().material = material;
		}
		ret = 0;
		shieldIcon.SetActive(shieldtime > 0);
	}

	public void GoRevenge(string v)
	{
		if (shieldtime > 0)
		{
			ret = 3;
		}
		else
		{
			ret = 2;
		}
		Close(string.Empty);
	}
}
