/*
 * Battle menu screen. Init fills two scroll lists: areas from the stage data, listed last to first
 * with at most one "soon" placeholder, and event rows from the event data. Tapping a row stores
 * the choice on MenuMain and loads the stage or event selection screen. Proc refreshes event
 * countdowns once a second and loads the event banner images one at a time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UIScreenBattle : UIScreen 
{
	public xUIScroll AreaList;
	public xUIScroll EventList;

	public Action OnSelectArea;
		
	int AreaId;
	
	List<userStageDataObjectArea> evareas;
	List<shadowText> remaintm;
	List<GameObject> eventBanners;
	bool isDownloadingBanner;
	int eventLoadId=0;
	float loadTime;
	float tmdelay;

	public override string GetTitleName() {
		return LocalStrings.getText("BATTLE");
	}

	public override void Init()
	{
		base.Init();
		name=LocalStrings.getText("BATTLE");
		LoadArea();		
		LoadEvent();
	}
	protected override void OnDestroy() 
	{
		base.OnDestroy ();
 	}	

	public void StartMP()
	{
		main.battle = BATTLE_TYPE.MULTIP;
		main.LoadScreen("ScreenSelectMultiPlayer");
	}
	
	void LoadEvent() {
		remaintm = new List<shadowText> ();
		eventBanners = new List<GameObject> ();
		// Event rows start at y = -50 and step down by 115.
		float ps = -50;
		evareas = DataMaster.instance.userData.eventData.evareas;
		for (int i=0; i<evareas.Count; i++) {
			GameObject o = (GameObject)Instantiate (Resources.Load ("prefabs/util/event_base"));
			o.transform.parent = EventList.canvas.transform;
			o.transform.localScale = Vector3.one;
			o.transform.localPosition = new Vector3 (0f, ps, -3);
			shadowText name = o.transform.Find ("name").GetComponent<shadowText> ();
			if (name != null) {
				name.SetText (evareas [i].name);
			}
			shadowText remain = o.transform.Find ("remain").GetComponent<shadowText> ();
			// The countdown is endstamp minus the whole seconds of (Time.time - userData.time);
			// endstamp 3600 with a difference of 600.7 gives 3000. Entries with a dayofweek other
			// than 0 get empty text.
			if (evareas [i].dayofweek == 0) {
				int tm=evareas[i].endstamp - (int)(Time.time - DataMaster.instance.userData.time);				
				remain.SetText(LocalStrings.getText("REAR") + xUtil.GetTimeRemainString( tm));
			} else {
				remain.SetText (string.Empty);		
			}
			// One remain text is added per area, so remaintm lines up with evareas by index.
			remaintm.Add (remain);
			// The loop variable is shared by every closure, so each row copies i to capture its
			// own index.
			int evarea_index = i;						
			xUIButton xuib=o.GetComponent<xUIButton>();
			if (xuib != null) {
				xuib.doOnTap+=(int x)=>{								
				main.battle=BATTLE_TYPE.EVENT;						
				main.EventAreaIndex=evarea_index;
				main.LoadScreen("ScreenSelectEvent");					
				};
			}
			eventBanners.Add(o);
			ps -= 115;
		}
		EventList.Calc ();
	}

	public override void Proc() {
		base.Proc ();
		// tmdelay starts at 0, so the first refresh runs on the second frame and then about once a
		// second.
		if (tmdelay < 0) {
			tmdelay=1f;
			for (int i = 0; i < evareas.Count; i++) {
				if (evareas [i].dayofweek == 0) {
					int tm=evareas[i].endstamp - (int)(Time.time - DataMaster.instance.userData.time);
					remaintm [i].SetText (LocalStrings.getText("REAR") + xUtil.GetTimeRemainString( tm));
				}
			}								
		}
		tmdelay -= Time.deltaTime;
		// Banners load one at a time in evareas order. Each finish advances eventLoadId and waits
		// 0.1 s before the next, and the first starts after one frame.
		if (!isDownloadingBanner && eventBanners != null && eventLoadId < eventBanners.Count) {
			loadTime -= Time.deltaTime;
			if (loadTime < 0) {
				isDownloadingBanner = true;				
				StartCoroutine (xUtil.LoadTexFromURL (DataControl.server_base + "assets/event/banner/b_" + evareas [eventLoadId].id + ".png", eventBanners [eventLoadId], () => {
					isDownloadingBanner = false;
					eventLoadId++;
					loadTime = 0.1f;
				}));
			}
		}
	}

	void LoadArea()
	{
		AreaList.ClearCanvasData ();
		float ps=-50f;
		bool soon = false;
		List<userStageDataObjectArea> ar = DataMaster.instance.userData.stageData.areas;
		// Areas are walked last to first, so later areas sit at the top. Only the first empty area
		// met in this order gets the "soon" row, and later empty areas add nothing.
		for(int i=ar.Count-1;i >= 0;i--)
		{
			if (ar [i].stages.Count == 0) {
				if (!soon) {
					GameObject o = (GameObject)Instantiate (Resources.Load ("prefabs/util/area_soon"));
					o.transform.parent = AreaList.canvas.transform;
					o.transform.localScale = Vector3.one;
					o.transform.localPosition = new Vector3 (0f, ps, -3);			
					ps -= 95f;
					soon = true;
				}					
			} else {
				GameObject o=(GameObject)Instantiate(Resources.Load ("prefabs/util/area_base"));
				o.transform.parent=AreaList.canvas.transform;
				o.transform.localScale=Vector3.one;
				o.transform.localPosition=new Vector3(0f,ps,-3);			
				shadowText name=o.transform.Find ("name").GetComponent<shadowText> ();
				if (name != null) {
					name.SetText (ar [i].name);
				}
				if (ar [i].isNew == 0 ) {
					Transform newt=o.transform.Find ("new");
					newt.gameObject.SetActive (false);			
				}
				// area_id is the list index of the area, not an id field, and ScreenSelectStage
				// receives it through main.AreaId.
				int area_id = i;
				xUIButton xuib=o.GetComponent<xUIButton>();
				if (xuib != null) {
					xuib.doOnTap+=(int x)=>{								
					main.AreaId=area_id;
					main.LoadScreen("ScreenSelectStage");									
					if (OnSelectArea!=null) { OnSelectArea(); }
					};
				}
				ps -= 95f;
			}
		}	
		AreaList.Calc ();	
	}
}
