using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// World map (tab 2): a point for each area the player has reached, placed by the system map
/// data. Tapping an area opens its stage popup (DLGStageSelect); the screen's buttons open the
/// event list, the raid list and the star rewards. When the menu starts with openStageSelect set
/// (after a stage battle), the stage popup of MenuMain.AreaId opens at once.
/// </summary>
public class UIScreenMap : UIScreen
{
	public UIMapScroll MapScroll;

	// A property, so that it is not taken for a serialized field and filled before a popup opens.
	public DLGStageSelect stagePopup { get; private set; }

	public Action OnSelectArea;
	public Action OnOpenEvents;
	public Action OnCloseEvents;
	public Action OnGoMulti;

	// The world map is four 256-pixel tiles wide; map_x and map_y are pixels on it.
	const float MAP_WIDTH = 1024f;

	public override string GetTitleName()
	{
		return LocalStrings.getText("BATTLE");
	}

	public override void Init()
	{
		base.Init();
		if (menuT == null) {
			return;
		}

		LoadAreas();

		if (main.openStageSelect) {
			main.openStageSelect = false;
			if (main.AreaId >= 0 && main.AreaId < DataMaster.instance.userData.stageData.areas.Count) {
				OpenStageSelect();
			}
		}
	}

	public override void Proc()
	{
		base.Proc();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	/// <summary>
	/// Areas without stages yet are not shown. The newest area shown carries the flag.
	/// </summary>
	void LoadAreas()
	{
		MapScroll.ClearCanvasData();

		List<userStageDataObjectArea> areas = DataMaster.instance.userData.stageData.areas;
		List<mapAreaDataObject> mapData = DataMaster.instance.systemData.mapAreaItems;

		GameObject newest = null;
		for (int i = 0; i < areas.Count; i++)
		{
			if (areas[i].stages.Count == 0) {
				continue;
			}

			mapAreaDataObject pos = null;
			if (mapData != null) {
				for (int j = 0; j < mapData.Count; j++) {
					if (mapData[j].area_id == areas[i].id) {
						pos = mapData[j];
						break;
					}
				}
			}

			GameObject point = Instantiate(Resources.Load("prefabs/util/areaPoint")) as GameObject;
			point.name = "area" + areas[i].id;
			point.transform.parent = MapScroll.canvas.transform;
			point.transform.localScale = Vector3.one;
			// Areas missing from the map data are stacked down the middle.
			if (pos != null) {
				point.transform.localPosition = new Vector3(pos.map_x - MAP_WIDTH / 2f, -pos.map_y, -3f);
			} else {
				point.transform.localPosition = new Vector3(0f, -100f * (i + 1), -3f);
			}

			Transform label = point.transform.Find("labelbg");
			if (label != null && label.childCount > 0) {
				shadowText st = label.GetChild(0).GetComponent<shadowText>();
				if (st != null) {
					st.SetText(areas[i].name);
				}
			}

			// Copy the index so each tap handler keeps its own area.
			int area_index = i;
			xUIButton btn = point.GetComponent<xUIButton>();
			if (btn != null) {
				btn.doOnTap += (int x) => {
					SelectArea(area_index);
				};
			}
			newest = point;
		}

		if (newest != null) {
			GameObject flag = Instantiate(Resources.Load("prefabs/util/areaflag")) as GameObject;
			flag.transform.parent = newest.transform;
			flag.transform.localScale = Vector3.one;
			flag.transform.localPosition = new Vector3(-1.2f, 36.5f, -10f);
		}

		MapScroll.Calc();
	}

	void SelectArea(int area_index)
	{
		main.AreaId = area_index;
		OpenStageSelect();
		if (OnSelectArea != null) {
			OnSelectArea();
		}
	}

	/// <summary>
	/// The popup lists the stages of MenuMain.AreaId; a stage tap goes on to the party select.
	/// </summary>
	void OpenStageSelect()
	{
		stagePopup = OpenDialog("DLGStageSelect", (int x) => { }) as DLGStageSelect;
	}

	public void OpenEvents(string v)
	{
		OpenDialog("DLGEventSelect", (int x) => {
			if (OnCloseEvents != null) {
				OnCloseEvents();
			}
		});
		if (OnOpenEvents != null) {
			OnOpenEvents();
		}
	}

	public void GoMulti(string v)
	{
		main.battle = BATTLE_TYPE.MULTIP;
		main.LoadScreen("ScreenSelectMultiPlayer");
		if (OnGoMulti != null) {
			OnGoMulti();
		}
	}

	public void OpenRewards(string v)
	{
		OpenDialog("DLGStageReward", (int x) => { });
	}
}
