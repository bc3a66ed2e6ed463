/*
 * Event picker that stacks one banner per event area in a scroll list, 115 units apart starting at
 * y = -65. Proc refreshes the countdown texts once a second. It downloads banner images one at a
 * time, starting the next 0.1 seconds after the previous one finishes. Tapping a banner opens that
 * event's screen and closes the popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class DLGEventSelect : CommonPopup
{
	public xUIScroll EventList;

	private List<userStageDataObjectArea> evareas;

	private List<shadowText> remaintm;

	private List<GameObject> eventBanners;

	private bool isDownloadingBanner;

	private int eventLoadId;

	private float loadTime;

	private float tmdelay;

	public override void Init()
	{
		base.Init();
		MenuMain main = MenuMain.inst;
		remaintm = new List<shadowText>();
		eventBanners = new List<GameObject>();
		float rowY = -65f;
		evareas = DataMaster.instance.userData.eventData.evareas;
		for (int i = 0; i < evareas.Count; i++)
		{
			GameObject banner = Object.Instantiate(Resources.Load("prefabs/util/event_base")) as GameObject;
			banner.transform.parent = EventList.canvas.transform;
			banner.transform.localScale = Vector3.one;
			banner.transform.localPosition = new Vector3(0f, rowY, -3f);
			shadowText nameText = banner.transform.Find("name").GetComponent<shadowText>();
			if (nameText != null)
			{
				nameText.SetText(string.Empty);
			}
			shadowText remainText = banner.transform.Find("remain").GetComponent<shadowText>();
			// Only areas with dayofweek 0 or 10 show a countdown. It is endstamp minus the seconds
			// since userData.time, so endstamp 3600 after 600 seconds leaves 3000.
			if (evareas[i].dayofweek == 0 || evareas[i].dayofweek == 10)
			{
				int secondsLeft = evareas[i].endstamp - (int)(Time.time - DataMaster.instance.userData.time);
				remainText.SetText(LocalStrings.getText("REAR") + xUtil.GetTimeRemainString(secondsLeft));
			}
			else
			{
				remainText.SetText(string.Empty);
			}
			remaintm.Add(remainText);
			// A per-iteration copy of i is captured because the lambda would otherwise read the
			// shared loop variable after the loop, when it equals evareas.Count.
			int evarea_index = i;
			xUIButton button = banner.GetComponent<xUIButton>();
			if (button != null)
			{
				button.doOnTap += delegate
				{
					main.battle = BATTLE_TYPE.EVENT;
					main.EventAreaIndex = evarea_index;
					main.LoadScreen("ScreenSelectEvent");
					Close(string.Empty);
				};
			}
			eventBanners.Add(banner);
			rowY -= 115f;
		}
		EventList.Calc();
	}

	public override void Proc()
	{
		base.Proc();
		if (tmdelay < 0f)
		{
			tmdelay = 1f;
			for (int i = 0; i < evareas.Count; i++)
			{
				// Refreshes cover dayofweek 0 only. remaintm lines up with evareas by index, since
				// Init adds one text per area.
				if (evareas[i].dayofweek == 0)
				{
					int secondsLeft = evareas[i].endstamp - (int)(Time.time - DataMaster.instance.userData.time);
					remaintm[i].SetText(LocalStrings.getText("REAR") + xUtil.GetTimeRemainString(secondsLeft));
				}
			}
		}
		tmdelay -= Time.deltaTime;
		if (!isDownloadingBanner && eventBanners != null && eventLoadId < eventBanners.Count)
		{
			loadTime -= Time.deltaTime;
			if (loadTime < 0f)
			{
				isDownloadingBanner = true;
				StartCoroutine(xUtil.LoadTexFromURL(DataControl.server_base + "assets/event/banner/b_" + evareas[eventLoadId].id + LocalStrings.LANG_EXT + ".png", eventBanners[eventLoadId], delegate
				{
					isDownloadingBanner = false;
					eventLoadId++;
					loadTime = 0.1f;
				}));
			}
		}
	}
}
