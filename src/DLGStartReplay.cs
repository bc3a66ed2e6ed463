/*
 * Fills the replay intro with attacker and defender names, league badges and guild details from a
 * replayDataObject. SetPlayerData treats both sides alike. Each badge gets a new Material cloned
 * from the renderer's shared material and given a downloaded texture, so the shared material
 * itself is not retextured. A side with no guild hides its guild name and symbol instead of
 * loading them.
 */
using UnityEngine;

public class DLGStartReplay : CommonPopup
{
	public shadowText attackName;

	public shadowText attackGuild;

	public exSprite attackGuildSym;

	public exSprite attackLeague;

	public shadowText defendName;

	public shadowText defendGuild;

	public exSprite defendGuildSym;

	public exSprite defendLeague;

	public DLGStartReplay()
	{
	}

	public void SetPlayerData(replayDataObject rData)
	{
		this.attackName.SetText(rData.attackerNickname);
		Material material = new Material(this.attackLeague.GetComponent<Renderer>().sharedMaterial);
		// The league number is zero-padded to four digits, so league 7 loads
		// "images/league/lea_0007".
		Texture mainTexture = DownloadManager.LoadTexture("images/league/lea_" + rData.attackerLeague.ToString("D4"), 1, false);
		material.mainTexture = mainTexture;
		this.attackLeague.GetComponent<Renderer>().material = material;
		if (rData.attackerGuild != null)
		{
			this.attackGuild.SetText(rData.attackerGuild.gname);
			Material material2 = new Material(this.attackGuildSym.GetComponent<Renderer>().sharedMaterial);
			// Unlike the league number, the guild symbol is appended without padding.
			Texture mainTexture2 = DownloadManager.LoadTexture("images/guild/guild_" + rData.attackerGuild.gsymbol, 1, false);
			material2.mainTexture = mainTexture2;
			this.attackGuildSym.GetComponent<Renderer>().material = material2;
		}
		else
		{
			this.attackGuild.gameObject.SetActive(false);
			this.attackGuildSym.gameObject.SetActive(false);
		}
		this.defendName.SetText(rData.defenderNickname);
		Material material3 = new Material(this.defendLeague.GetComponent<Renderer>().sharedMaterial);
		Texture mainTexture3 = DownloadManager.LoadTexture("images/league/lea_" + rData.defenderLeague.ToString("D4"), 1, false);
		material3.mainTexture = mainTexture3;
		this.defendLeague.GetComponent<Renderer>().material = material3;
		// Guild parts hidden here are never re-enabled by this class, so calling SetPlayerData
		// again on the same dialog will not show them.
		if (rData.defenderGuild != null)
		{
			this.defendGuild.SetText(rData.defenderGuild.gname);
			Material material4 = new Material(this.defendGuildSym.GetComponent<Renderer>().sharedMaterial);
			Texture mainTexture4 = DownloadManager.LoadTexture("images/guild/guild_" + rData.defenderGuild.gsymbol, 1, false);
			material4.mainTexture = mainTexture4;
			this.defendGuildSym.GetComponent<Renderer>().material = material4;
		}
		else
		{
			this.defendGuild.gameObject.SetActive(false);
			this.defendGuildSym.gameObject.SetActive(false);
		}
	}
}
