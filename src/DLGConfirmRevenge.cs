using UnityEngine;

/// <summary>
/// Popup that previews a revenge attack on a defender: its name, rank, rewards, guild and summed
/// party stats.
/// </summary>
public class DLGConfirmRevenge : CommonPopup
{
	public int shieldtime;

	public GameObject shieldIcon;

	public void SetRevenge(multipStageDataItem mpdat)
	{
		GameObject gameObject = base.gameObject;
		Transform transform = gameObject.transform.Find("name");
		Transform transform2 = gameObject.transform.Find("rank");
		Transform transform3 = gameObject.transform.Find("rings");
		Transform transform4 = gameObject.transform.Find("guild");
		Transform transform5 = gameObject.transform.Find("coins");
		Transform transform6 = gameObject.transform.Find("crystal");
		Transform transform7 = gameObject.transform.Find("ore");
		Transform transform8 = gameObject.transform.Find("gicon");
		transform.GetComponent<shadowText>().SetText(mpdat.defenderName);
		transform2.GetComponent<shadowText>().SetText(LocalStrings.getText("RANK") + "：" + mpdat.defenderRank);
		// Rings read as gain/-loss. For example, 30 and 10 show "30/-10".
		transform3.GetComponent<shadowText>().SetText(string.Empty + mpdat.getrings + "/-" + mpdat.loserings);
		transform4.GetComponent<shadowText>().SetText(mpdat.defenderGuild.gname);
		transform5.GetComponent<shadowText>().SetText(mpdat.getcoin.ToString());
		transform7.GetComponent<shadowText>().SetText(mpdat.getlumber.ToString());
		transform6.GetComponent<shadowText>().SetText(mpdat.getcrystal.ToString());
		float num = 0f;
		float num2 = 0f;
		float num3 = 0f;
		// Eight party slots. Slots past the defender count are hidden. Only slot 0 gets a
		// downloaded icon texture.
		for (int i = 0; i < 8; i++)
		{
			if (i < mpdat.defense.defenders.Count)
			{
				int char_id = mpdat.defense.defenders[i].char_id;
				int level = mpdat.defense.defenders[i].level;
				charCardDataObject cardDataByID = DataMaster.instance.charData.GetCardDataByID(char_id);
				// Party HP adds each defender's hp scaled by ucount/12. Attack and defense add
				// unscaled. Levels are 1-based indices.
				float num4 = (float)cardDataByID.ucount(level) / 12f;
				num += cardDataByID.attack[level - 1];
				num2 += (float)cardDataByID.hp[level - 1] * num4;
				num3 += cardDataByID.defense[level - 1];
				if (i == 0)
				{
					Transform transform9 = gameObject.transform.Find("party/cicon" + (i + 1) + "/icon");
					exSprite component = transform9.GetComponent<exSprite>();
					// A copy of the shared material is textured so other sprites using that
					// material keep their own texture.
					Material material = new Material(component.gameObject.GetComponent<Renderer>().sharedMaterial);
					material.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_" + char_id.ToString("D7"), 1, false);
					component.gameObject.GetComponent<Renderer>().material = material;
				}
			}
			else
			{
				Transform transform10 = gameObject.transform.Find("party/cicon" + (i + 1) + "/icon");
				transform10.gameObject.SetActive(false);
			}
		}
		Transform transform11 = gameObject.transform.Find("party/hp_bg/V_hp");
		transform11.GetComponent<shadowText>().SetText(((int)num2).ToString());
		Transform transform12 = gameObject.transform.Find("party/atk_bg/V_atk");
		transform12.GetComponent<shadowText>().SetText(((int)num).ToString());
		Transform transform13 = gameObject.transform.Find("party/def_bg/V_def");
		transform13.GetComponent<shadowText>().SetText(((int)num3).ToString());
		// guild_id 0 means no guild, so the guild symbol is hidden.
		if (mpdat.defenderGuild.guild_id == 0)
		{
			transform8.gameObject.SetActive(false);
		}
		else
		{
			exSprite bg = transform8.GetComponent<exSprite>();
			Material material = new Material(bg.gameObject.GetComponent<Renderer>().sharedMaterial);
			material.mainTexture = DownloadManager.LoadTexture("images/guild/guild_" + mpdat.defenderGuild.gsymbol, 1, false);
			transform8.GetComponent<Renderer>().material = material;
		}
		// Defaults to 0 so closing without GoRevenge reads as no attack.
		ret = 0;
		shieldIcon.SetActive(shieldtime > 0);
	}

	public void GoRevenge(string v)
	{
		// 3 tells the caller a shield is still active, and 2 means a plain revenge.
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
