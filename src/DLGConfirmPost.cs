/*
 * Popup that previews a board message and offers to post it or send a troop request, both closing
 * with ret 2, or to cancel with ret 0. The request button is blocked while the guild has pending
 * sendChars or fewer than 300 seconds have elapsed, and req_wait then shows FULL or a countdown.
 * Proc rechecks once a second until the button unlocks, and canRequestTroop then stops further
 * checks.
 */
using UnityEngine;

public class DLGConfirmPost : CommonPopup
{
	public xUIButton MessageButton;

	public xUIButton RequestButton;

	public shadowText messageObj;

	public shadowText req_wait;

	public string post_message = string.Empty;

	private bool canRequestTroop;

	private float upddelay;

	private Color reqcoloron = new Color(0f, 1f, 0.8353f, 1f);

	private Color reqcoloff = new Color(0f, 0.19f, 0.19f, 1f);

	public override void Init()
	{
		base.Init();
		req_wait.gameObject.SetActive(false);
		RequestButton.enabled = true;
		RequestButton.SetColor(reqcoloron);
		int elapsed = (DataMaster.instance.userData.guildData != null ? DataMaster.instance.userData.guildData.lastrequestval : 0) + (int)(Time.time - DataMaster.instance.userData.time);
		canRequestTroop = false;
		DoRequestTimer();
		messageObj.SetText(xUtil.ResolveTextSize(post_message, 26, 4, true, true, false));
	}

	private void DoRequestTimer()
	{
		if (canRequestTroop)
		{
			return;
		}
		// elapsed is the stored lastrequestval plus the whole seconds since userData.time. With no
		// guild data the stored part counts as 0.
		int elapsed = (DataMaster.instance.userData.guildData != null ? DataMaster.instance.userData.guildData.lastrequestval : 0) + (int)(Time.time - DataMaster.instance.userData.time);
		// Without guild data or a sendChars list nothing here changes the button, and
		// canRequestTroop stays false, so the check repeats.
		if (DataMaster.instance.userData.guildData != null && DataMaster.instance.userData.guildData.sendChars != null)
		{
			if (DataMaster.instance.userData.guildData.sendChars.Count > 0 || elapsed < 300)
			{
				RequestButton.enabled = false;
				RequestButton.SetColor(reqcoloff);
				req_wait.gameObject.SetActive(true);
				// The first shadowText under the button is treated as its label, and the search
				// includes inactive objects. The label is hidden while req_wait is shown.
				RequestButton.GetComponentsInChildren<shadowText>(true)[0].gameObject.SetActive(false);
				if (DataMaster.instance.userData.guildData.sendChars.Count > 0)
				{
					req_wait.SetText(LocalStrings.getText("FULL"));
				}
				else if (elapsed < 300)
				{
					// Remaining time is split into minutes and seconds. For example, elapsed 130
					// leaves 170 seconds, shown as 2 min 50 sec.
					int seconds = 300 - elapsed;
					int minutes = seconds / 60;
					seconds -= minutes * 60;
					if (minutes > 0)
					{
						req_wait.SetText(minutes + LocalStrings.unit_min[LocalStrings.LANG] + seconds + LocalStrings.unit_sec[LocalStrings.LANG]);
					}
					else
					{
						req_wait.SetText(seconds + LocalStrings.unit_sec[LocalStrings.LANG]);
					}
				}
			}
			else
			{
				RequestButton.enabled = true;
				RequestButton.GetComponentsInChildren<shadowText>(true)[0].gameObject.SetActive(true);
				RequestButton.SetColor(reqcoloron);
				req_wait.gameObject.SetActive(false);
				canRequestTroop = true;
			}
		}
	}

	public override void Proc()
	{
		upddelay -= Time.deltaTime;
		// upddelay starts at 0, so the first Proc call runs the check at once.
		if (upddelay < 0f)
		{
			upddelay = 1f;
			DoRequestTimer();
		}
	}

	public void DoPostMessage()
	{
		MenuMain.inst.keijiban.SendKeiMessage(post_message, 0);
		ret = 2;
		Close(string.Empty);
	}

	public void SendTroopRequest()
	{
		MenuMain.inst.keijiban.SendKeiMessage(post_message, 1);
		ret = 2;
		Close(string.Empty);
	}

	public void Cancel()
	{
		ret = 0;
		Close(string.Empty);
	}
}
