using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Announcement button of the menu header. Its badge counts the announcements sent after the newest
/// one the player has read (ANNOUNCE_LAST_STAMP, written by the announcement dialogs).
/// </summary>
public class UIAnnounce : xUIButton
{
	public exSprite nbg;
	public shadowText postN;

	public void Init()
	{
		List<announceDataObject> msgs = DataMaster.instance.systemData.announceItems;
		int lastStamp = PlayerPrefs.GetInt("ANNOUNCE_LAST_STAMP", 0);
		int countNew = 0;
		if (msgs != null) {
			for (int i = 0; i < msgs.Count; i++) {
				if (msgs[i].sentstamp > lastStamp) {
					countNew++;
				}
			}
		}
		SetNewMessageCount(countNew);
	}

	public void SetNewMessageCount(int nm)
	{
		if (nm == 0) {
			nbg.gameObject.SetActive(false);
			postN.text = string.Empty;
		} else {
			nbg.gameObject.SetActive(true);
			postN.text = nm.ToString();
		}
	}
}
