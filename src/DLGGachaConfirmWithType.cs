using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Summon confirmation that also lets the player pick a race, or none.
/// </summary>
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
		float num = -40f;
		float num2 = -325f;
		GameObject original = Resources.Load("prefabs/util/gacha_type_entry") as GameObject;
		GameObject gameObject = Object.Instantiate(original);
		gameObject.transform.parent = TypeList.canvas.transform;
		gameObject.transform.localPosition = new Vector3(num2, num, -4f);
		// The first entry is "do not use", with an empty actionProperty. Selecting it leaves
		// setrace empty.
		Transform transform = gameObject.transform.Find("gtype_T1");
		Transform transform2 = gameObject.transform.Find("gtype_entry");
		transform.GetComponent<shadowText>().SetText(LocalStrings.getText("DO_NOT_USE"));
		xUITouchable component = transform2.GetComponent<xUITouchable>();
		component.actionProperty = string.Empty;
		component.actionMethod = "SetRace";
		component.actionObject = base.gameObject;
		items.Add(component);
		num2 += 250f;
		// Race ids in this list get no entry.
		List<int> list = new List<int>();
		list.Add(20);
		list.Add(18);
		list.Add(16);
		list.Add(7);
		List<int> list2 = list;
		for (int i = 0; i < raceItems.Count; i++)
		{
			if (!list2.Contains(raceItems[i].race_id))
			{
				gameObject = Object.Instantiate(original);
				gameObject.transform.parent = TypeList.canvas.transform;
				gameObject.transform.localPosition = new Vector3(num2, num, -4f);
				transform = gameObject.transform.Find("gtype_T1");
				Transform transform3 = gameObject.transform.Find("gtype_entry");
				transform.GetComponent<shadowText>().SetText(raceItems[i].name);
				xUITouchable component2 = transform3.GetComponent<xUITouchable>();
				component2.actionProperty = raceItems[i].race_id.ToString();
				component2.actionMethod = "SetRace";
				component2.actionObject = base.gameObject;
				transform3.GetChild(0).gameObject.SetActive(false);
				items.Add(component2);
				// Three columns at x -325, -75, 175. The next step, 425, exceeds 200, so it wraps
				// to a new row 75 lower.
				num2 += 250f;
				if (num2 > 200f)
				{
					num2 = -325f;
					num -= 75f;
				}
			}
		}
		TypeList.Calc();
	}

	/// <summary>
	/// Marks the matching entry through its first child and clears the rest. An id with no match
	/// leaves setrace empty.
	/// </summary>
	public void SetRace(string raceid)
	{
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
