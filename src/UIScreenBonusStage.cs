/*
 * Event bonus stage screen. Init clears the party and looks up the event stage. It shows building
 * 44's level, attack value and 3D model, and fills a per-level gold and HP table from building 47.
 * StartBattle fires OnStartBattle and sends an EVENT_OPEN request, and OnStageOpenOK copies
 * MenuMain's selections into GameCurrentData and loads the Game level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIScreenBonusStage : UIScreen
{	
	private float stamTake = 360f;
	
	/* UI pointers */

	public shadowText att_lv;
	public shadowText att_power;

	public Action OnStartBattle;

	userStageDataObjectStage stageDat;
	
	GameObject model_3d;

	public shadowText[] hutHP;
	public shadowText[] hutGold;

	gameDataObject gameData;

	public override string GetTitleName() {
		return LocalStrings.getText("ARMORY");
	}
	
	/* -----
	 * 
	 * Initial Values
	 * 
	 * ---*/

	public override void Init()
	{
		base.Init();		
		name=LocalStrings.getText("ARMORY");

		GameCurrentData.partyID = -1;	
		
		stageDat = DataMaster.instance.userData.eventData.GetEventByID (main.EventId);

		List<userBuildData> blds = DataMaster.instance.userData.kuniData.buildList;
		userBuildData to = null;
		// The first building with build_id 44 is used. Without one, the model and attack texts are
		// skipped.
		foreach (userBuildData buildDat in blds) {
			if( buildDat.build_id == 44 ){
				to = buildDat;
				break;
			}
		}
		if (to != null) {
			buildDataObject buildMaster = DataMaster.instance.kuniData.GetBuildById(to.build_id);
			
			Transform workspace3d = transform.Find ("cbg/mod3d/model");
			// Level 3 loads prefabs/buildings/kuni/bld44/bld_44_3. The model is put on layer 12
			// and starts inactive until OnFadeInComplete.
			model_3d = (GameObject)Instantiate(Resources.Load("prefabs/buildings/kuni/bld" + to.build_id + "/bld_"+to.build_id+"_" + to.level ));		
			model_3d.transform.parent=workspace3d;	
			xUtil.SetLayerDeep(model_3d.transform,12);
			model_3d.transform.localPosition=new Vector3(0f,-65f,0f);
			model_3d.transform.localScale=Vector3.one*1f;
			model_3d.transform.localEulerAngles=new Vector3(0,270,0);
			
			model_3d.SetActive(false);	
			
			att_lv.SetText (to.level.ToString ());
			// att_val1 is indexed by level minus one.
			att_power.SetText (buildMaster.att_val1 [to.level - 1].ToString ());
		}
		
		buildDataObject buildMaster2 = DataMaster.instance.kuniData.GetBuildById (47);
		// The loop runs over att_val1's length, so hutGold and hutHP need at least that many
		// entries. att_val1 feeds gold and att_val2 feeds HP.
		for (int i=0; i<buildMaster2.att_val1.Length; i++) {
			int lvl=i+1;
			hutGold[i].SetText (buildMaster2.att_val1 [i].ToString ());
			hutHP[i].SetText (buildMaster2.att_val2 [i].ToString ());
		}
	}

	
	/* -----
	 * 
	 * Update State
	 * 
	 * ---*/
	
	public override void OnFadeInComplete() 
	{
		base.OnFadeInComplete();
		
		// model_3d is null when building 44 is missing, so it is only shown when it exists.
		if (model_3d != null) {
			model_3d.SetActive(true);
		}
	}

	public override void InitFadeOut()
	{
		base.InitFadeOut ();		
		
		// The model is hidden as soon as the fade-out begins.
		if (model_3d != null) {
			model_3d.SetActive(false);
		}
	}
	
	protected override void OnDestroy() 
	{
		base.OnDestroy ();
	}
	
	public void StartBattle()
	{
		if (OnStartBattle != null) {
			OnStartBattle();
		}
		StageStart (string.Empty);		
	}
	
	public void StageStart(string v) 
	{
		stageOpenParam so=new stageOpenParam ();			
		
		// No friend and party -1. The event area id comes from the evareas entry at
		// main.EventAreaIndex.
		so.FriendID = 0;
		so.FriendMonsterID = 0;
		so.PartyID = -1;
		so.EventID = main.EventId;
		so.EventArID = DataMaster.instance.userData.eventData.evareas [main.EventAreaIndex].id;
		
		DataRequest request = null;
		request = new DataRequest (DataRequest.REQUEST_NAME.EVENT_OPEN);
		gameData=new gameDataObject ();
		request.dataObject = gameData;
		request.SetParam (so);
		// The response fills gameData, and OnStageOpenOK is called by name when it is done.
		DataControl.inst.StartRequest (request, gameObject, "OnStageOpenOK", null, null, true);			
	}
	
	public void OnStageOpenOK() 
	{ 	       
		// The game reads these static values after the Game level loads, so they must be set
		// before LoadLevel.
		GameCurrentData.EventID = main.EventId;
		GameCurrentData.EventArIndex = main.EventAreaIndex;
		GameCurrentData.StageIndex = main.StageId;
		GameCurrentData.AreaIndex = main.AreaId;		
		GameCurrentData.battle= main.battle;
		GameCurrentData.friendID = 0;
		GameCurrentData.friendCharID = 0;
		GameCurrentData.friendCharLvl = 0;
		
		main.LoadLevel("Game");
	}			
}
