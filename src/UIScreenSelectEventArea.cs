/*
 * Lists every event area as a tappable row. A tap stores the row's index in main.EventAreaIndex
 * and opens ScreenSelectEvent, which reads that index. Rows whose dayofweek is 0 show a
 * remaining-time label that Proc refreshes about once a second.
 */
using UnityEngine;
using System.Collections.Generic;
public class UIScreenSelectEventArea : UIScreen {

    public xUIScroll	EventList;
    
    private List<TextMesh> remaintm;
	private List<userStageDataObjectArea> evareas;
	private float tmdelay = 0.0f;

    public override string GetTitleName()
    {
        return LocalStrings.getText("EVENT");
    }

    public override void Init () {
		base.Init();
        name = LocalStrings.getText("EVENT");

		remaintm = new List<TextMesh>();
        float t = LIST_ITEM_START;
		evareas = DataMaster.instance.userData.eventData.evareas;
		for (var i = 0; i < evareas.Count; i++) {
			GameObject prefab = Instantiate(Resources.Load("prefabs/util/event_base")) as GameObject;
			prefab.transform.parent = EventList.canvas.transform;
			prefab.transform.localScale = Vector3.one;
			prefab.transform.localPosition = new Vector3 (0, t, -3.0f);
			
			TextMesh tmname = prefab.transform.Find("name").GetComponent<TextMesh>();
			if (tmname != null) {
				tmname.text = evareas[i].name;
			}
			TextMesh tmhours = prefab.transform.Find("remain").GetComponent<TextMesh>();

            if (evareas[i].dayofweek == 0)
            {
                // Remaining seconds are endstamp minus the time elapsed since userData.time was
                // recorded against Time.time. For example, endstamp 3600 with 600 seconds elapsed
                // gives 3000.
                int r = evareas[i].endstamp - (int)(Time.time - DataMaster.instance.userData.time);
                tmhours.text = LocalStrings.getText("REAR") + xUtil.GetTimeRemainString(r);
            }
            else
            {
                tmhours.text = string.Empty;
            }
            // A label is added for every area, including blank ones, so remaintm[i] always matches
            // evareas[i] in Proc.
            remaintm.Add(tmhours);

			int evarea_index = i;
			xUIButton ui = prefab.GetComponent<xUIButton>();
			if (ui != null) {
				ui.doOnTap += delegate {
						main.battle = BATTLE_TYPE.EVENT;
						main.EventAreaIndex = evarea_index;
						main.LoadScreen("ScreenSelectEvent");
				};
			}
			t -= LIST_ITEM_HT;
		}
	}
	
	public override void Proc () {
		base.Proc();
		// tmdelay starts at 0 and is not yet negative, so the first refresh happens on the second
		// Proc call and then roughly every second after that.
		if(tmdelay < 0.0f) {
			tmdelay = 1.0f;
			for(var i = 0; i < evareas.Count; i++) {
				if(evareas[i].dayofweek == 0) {
					int r = evareas[i].endstamp - (int)(Time.time - DataMaster.instance.userData.time);
					remaintm[i].text = LocalStrings.getText("REAR") + xUtil.GetTimeRemainString(r);
				}
			}
		}
		tmdelay -= Time.deltaTime;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
	}
}
