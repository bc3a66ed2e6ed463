/*
 * Gacha confirmation that adds a grid for choosing a race before summoning. Init lays out a "do
 * not use" entry and one entry per race except ids 20, 18, 16 and 7. Each entry calls SetRace with
 * its id, or with an empty string for the first entry, and the chosen id reaches the request
 * through setrace.
 */
using System.Collections.Generic;
using UnityEngine;

public class DLGGachaConfirmWithType : DLGGachaConfirm
{
	public xUIScroll TypeList;

	private List<xUITouchable> items;

	public override void Init()
	{
		base.Init();
		items = new List<xUITouchable>();
		List<raceDataObject> raceItems = DataMaster.instance.systemData.raceItems;
		TypeList.ClearCanvasData();
		float y = -40f;
		float x = -325f;
		GameObject original = Resources.Load("prefabs/util/gacha_type_entry") as GameObject;
		GameObject entry = Object.Instantiate(original);
		entry.transform.parent = TypeList.canvas.transform;
		entry.transform.localPosition = new Vector3(x, y, -4f);
		Transform label = entry.transform.Find("gtype_T1");
		Transform noneButton = entry.transform.Find("gtype_entry");
		label.GetComponent<shadowText>().SetText(LocalStrings.getText("DO_NOT_USE"));
		xUITouchable noneTouchable = noneButton.GetComponent<xUITouchable>();
		noneTouchable.actionProperty = string.Empty;
		noneTouchable.actionMethod = "SetRace";
		noneTouchable.actionObject = base.gameObject;
		items.Add(noneTouchable);
		x += 250f;
		List<int> excluded = new List<int>();
		excluded.Add(20);
		excluded.Add(18);
		excluded.Add(16);
		excluded.Add(7);
		List<int> excludedRaceIds = excluded;
		for (int i = 0; i < raceItems.Count; i++)
		{
			if (!excludedRaceIds.Contains(raceItems[i].race_id))
			{
				entry = Object.Instantiate(original);
				entry.transform.parent = TypeList.canvas.transform;
				entry.transform.localPosition = new Vector3(x, y, -4f);
				label = entry.transform.Find("gtype_T1");
				Transform button = entry.transform.Find("gtype_entry");
				label.GetComponent<shadowText>().SetText(raceItems[i].name);
				xUITouchable touchable = button.GetComponent<xUITouchable>();
				touchable.actionProperty = raceItems[i].race_id.ToString();
				touchable.actionMethod = "SetRace";
				touchable.actionObject = base.gameObject;
				button.GetChild(0).gameObject.SetActive(false);
				items.Add(touchable);
				// Entries step 250 to the right from x = -325 and wrap when x passes 200. The
				// first row holds -325, -75 and 175, and the next row starts again at -325, 75
				// lower.
				x += 250f;
				if (x > 200f)
				{
					x = -325f;
					y -= 75f;
				}
			}
		}
		TypeList.Calc();
	}

	public void SetRace(string raceid)
	{
		// The first child of each entry is its selection marker, shown only on the entry whose id
		// matches. An id that matches no entry leaves setrace empty and all markers off.
		setrace = string.Empty;
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].actionProperty.Equals(raceid))
			{
				items[i].transform.GetChild(0).gameObject.SetActive(true);
				setrace = raceid;
			}
			else
			{
				items[i].transform.GetChild(0).gameObject.SetActive(false);
			}
		}
	}
}
