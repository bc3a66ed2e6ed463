/*
 * Builds the stage list for the event area chosen by main.EventAreaIndex, with one stage_base row
 * per stage. Each row is tinted and badged from its new, lock and clear flags, and a tap records
 * the event id and opens a screen picked by game mode. While the rows are built, the distinct
 * nonzero reward material ids of all stages are collected; icons are shown for up to six of them
 * and the unused reward slots are hidden. The info panel is only revealed inside the poster
 * download callback, and only if Init has set hasGetSozai or hasEventInfo by the time that
 * callback runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class UIScreenSelectEvent : UIScreen {

    public xUIScroll	EventList;
    int AreaId;
    List<userStageDataObjectStage> events;
    public GameObject EventPanel;
    public GameObject infoPanel;
    public GameObject areaTitle;
    private List<int> getSozaiList;
    private bool hasGetSozai = false;
    private bool hasEventInfo = false;

    public shadowText event_text;
    public shadowText event_result;
    public GameObject[] eventrewards;
    public override string GetTitleName()
    {
        return LocalStrings.getText("EVENT");
    }

    public override void Init () {
		base.Init();
        name = LocalStrings.getText("EVENT");

        hasGetSozai = false;
        infoPanel.SetActive(false);
        // The poster URL is built from the area's id plus the language suffix, so each area and
        // language needs its own image on the server.
        StartCoroutine(xUtil.LoadTexFromURL(DataControl.server_base + "assets/event/poster/p_" + DataMaster.instance.userData.eventData.evareas[main.EventAreaIndex].id + LocalStrings.LANG_EXT + ".png", EventPanel, () => {
            if (hasGetSozai) infoPanel.SetActive(true);
            else if (hasEventInfo) infoPanel.SetActive(true);
        }));
		// These shift by a quarter of MenuMain.MarginAdd: the poster moves left while the title
		// and list move right.
		EventPanel.transform.localPosition -= Vector3.right * (MenuMain.MarginAdd / 4);
		areaTitle.transform.localPosition += Vector3.right * (MenuMain.MarginAdd / 4);
		EventList.transform.localPosition += Vector3.right * (MenuMain.MarginAdd / 4);

        // 0x29 / 255 is about 0.161, so red is (1, 0.161, 0.161) and blue is about (0.035, 1, 1);
        // they are used as border tints for old and new stages.
        Color red = new Color(1, 0x29 / 255.0f, 0x29 / 255.0f, 1);
        Color blue = new Color(0x9 / 255.0f, 1, 1, 1);
        
        getSozaiList = new List<int>();

        userStageDataObjectArea _area = DataMaster.instance.userData.eventData.evareas[main.EventAreaIndex];
        events = _area.stages;
        
		// Rows start at y = -50 and step down by 100, so the third row sits at -250.
		float t = -50.0f;
		for (var i = 0; i < events.Count; i++) {
			GameObject prefab = Instantiate(Resources.Load("prefabs/util/stage_base")) as GameObject;
			prefab.transform.parent = EventList.canvas.transform;
			prefab.transform.localScale = Vector3.one;
			prefab.transform.localPosition = new Vector3 (0, t, -3.0f);
			
			shadowText tmname = prefab.transform.Find("name").GetComponent<shadowText>();
			if (tmname != null) {
				tmname.SetText(events[i].name);
			}

            // Zero means no reward, and Contains keeps ids unique in first-seen order: stages with
            // materials (3, 0, ...) and (5, 3, ...) give [3, 5].
            if (events[i].getsozai1 != 0 && !getSozaiList.Contains(events[i].getsozai1))
                getSozaiList.Add(events[i].getsozai1);
            if (events[i].getsozai2 != 0 && !getSozaiList.Contains(events[i].getsozai2))
                getSozaiList.Add(events[i].getsozai2);
            if (events[i].getsozai3 != 0 && !getSozaiList.Contains(events[i].getsozai3))
                getSozaiList.Add(events[i].getsozai3);
            if (events[i].getsozai4 != 0 && !getSozaiList.Contains(events[i].getsozai4))
                getSozaiList.Add(events[i].getsozai4);
            if (events[i].getsozai5 != 0 && !getSozaiList.Contains(events[i].getsozai5))
                getSozaiList.Add(events[i].getsozai5);

            shadowText label = prefab.transform.Find("label").GetComponent<shadowText>();
			if (label != null) {
				label.SetText(events[i].label);
			}

            Transform stars = prefab.transform.Find("stars");
            // A stage with isNew 0 gets a red border and no "new" badge; otherwise the border is
            // blue. The stars are hidden in both cases.
            if (events[i].isNew == 0)
            {
                prefab.transform.Find("new").gameObject.SetActive(false);
                stars.gameObject.SetActive(false);
                prefab.GetComponent<exSpriteBorder>().color = red;
            }
            else
            {
                stars.gameObject.SetActive(false);
                prefab.GetComponent<exSpriteBorder>().color = blue;
            }

            int event_id = events[i].id;
			int isClear = events[i].isClear;
            int gmode = events[i].gamemode;

			int locked = events[i].isLocked;
            // Only values above 1 count as locked, so isLocked 1 behaves like unlocked. The lock
            // branch comes before the clear check, so a locked stage never shows the clear mark.
            prefab.transform.Find("lock").gameObject.SetActive(locked > 1);
            if (locked > 1)
            {
                prefab.transform.Find("cover").gameObject.SetActive(true);
                prefab.transform.Find("clear").gameObject.SetActive(false);
                prefab.transform.Find("new").gameObject.SetActive(false);
            }
            else if (isClear > 0)
            {
                prefab.transform.Find("clear").gameObject.SetActive(true);
                prefab.transform.Find("cover").gameObject.SetActive(true);
            }
            else
            {
                prefab.transform.Find("clear").gameObject.SetActive(false);
                prefab.transform.Find("cover").gameObject.SetActive(false);
            }
			
			xUIButton ui = prefab.GetComponent<xUIButton>();
			if (ui != null) {
				// isClear, event_id and gmode are locals copied for this row, so each delegate
				// keeps its own stage. Taps on cleared stages do nothing.
				ui.doOnTap += delegate(int x) {
					if(isClear == 0) {
						main.battle = BATTLE_TYPE.EVENT;
						main.EventId = event_id;

                        // Game mode 9 opens ScreenBonusStage, 10 opens ScreenBonusStage2, and
                        // every other mode goes to party selection.
                        if (gmode == 9) main.LoadScreen("ScreenBonusStage");
                        else if (gmode == 10) main.LoadScreen("ScreenBonusStage2");
                        else main.LoadScreen("ScreenSelectParty");
                    }
				};
			}
			t -= 100.0f;
		}

        // At most six reward slots are filled from eventrewards indexes 0 to 5. With two
        // materials, slots 2 to 5 are hidden by the loop below.
        int sozaiSize = getSozaiList.Count;
        if (sozaiSize > 6) sozaiSize = 6;
        hasGetSozai = sozaiSize > 0;

        for (int i = 0; i < sozaiSize; i++)
        {
            if (getSozaiList[i] > 0)
            {
                Renderer render = eventrewards[i].GetComponent<Renderer>();
                // Each slot gets its own copy of the shared material, so changing its texture does
                // not change other renderers that use the same material.
                Material dynamicMtrl = new Material(render.sharedMaterial);
                // The id is padded to four digits, so material 12 loads evo_0012.
                dynamicMtrl.mainTexture = DownloadManager.LoadTexture("images/monster/evosozai/evo_"+getSozaiList[i].ToString("D4"), 1);
                render.material = dynamicMtrl;
            }
        }
        for (int i = sozaiSize; i < 6; i++)
        {
            eventrewards[i].SetActive(false);
        }
        // The reward list takes priority over the area's text. The area text is only used when
        // both its strings are non-empty; if it is not used, hasEventInfo stays false and the info
        // panel stays hidden.
        if (hasGetSozai)
        {
            event_text.SetText(LocalStrings.getText("ATTAINABLE_CLEAR_REWARD_LIST"));
            event_result.SetText(string.Empty);
            event_result.gameObject.SetActive(false);
        }
        else if (_area.event_text.Length > 0 && _area.event_result.Length > 0)
        {
            event_text.SetText(_area.event_text);
            event_result.SetText(xUtil.ResolveTextSize(_area.event_result, 18, 2, true, true, false));
            hasEventInfo = true;
        }
	}
	
	public override void Proc () {
		base.Proc();
	}

	protected override void OnDestroy() {
		base.OnDestroy();
	}
}
