/*
 * Shows the level and attack value of one of the player's buildings and a per-level table of gold
 * and HP values for another, then opens an event stage through a server request. Init finds the
 * building with id 55 in the user's building list and instantiates its 3D model, which stays
 * hidden until the screen's fade-in completes and is hidden again when fade-out starts.
 * StartBattle fires the optional OnStartBattle callback and sends the EVENT_OPEN request. When the
 * server answers, OnStageOpenOK copies the current selection from main into GameCurrentData and
 * loads the "Game" scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIScreenBonusStage2 : UIScreen
{
	public shadowText att_lv;
	public shadowText att_power;
	userStageDataObjectStage stageDat;

	public System.Action OnStartBattle;
	public override string GetTitleName ()
	{
		return LocalStrings.getText ("ARMORY");
	}

	GameObject model_3d;
	public shadowText[] hutHP;
	public shadowText[] hutGold;

	public override void Init ()
	{
		base.Init ();
		name = LocalStrings.getText ("ARMORY");
		GameCurrentData.partyID = -1;
		
		stageDat = DataMaster.instance.userData.eventData.GetEventByID (main.EventId);

		List<userBuildData> bld = DataMaster.instance.userData.kuniData.buildList;
		userBuildData b_dat = null;
		// The search stops at the first matching entry. If the user has no such building, no model
		// is created and the level and attack texts are left as they are.
		foreach (userBuildData b in bld) {
			if (b.build_id == 55) {
				b_dat = b;
				break;
			}
		}
		if (b_dat != null) {
			buildDataObject obj1 = DataMaster.instance.kuniData.GetBuildById (b_dat.build_id);
			Transform p3d = transform.Find ("cbg/mod3d/model");
			// The prefab path is built from the building id and level. For example, level 3 loads
			// "prefabs/buildings/kuni/bld55/bld_55_3".
			model_3d = Instantiate (Resources.Load ("prefabs/buildings/kuni/bld" + b_dat.build_id + "/bld_" + b_dat.build_id + "_" + b_dat.level)) as GameObject;
			model_3d.transform.parent = p3d;
			model_3d.transform.SetLayerDeep (12);
			model_3d.transform.localPosition = new Vector3 (0, -70, 0);
			model_3d.transform.localScale = Vector3.one * 0.85f;
			model_3d.transform.localEulerAngles = new Vector3 (0, 270, 0);
			// The model starts hidden; OnFadeInComplete shows it and InitFadeOut hides it, so it
			// never appears during a transition.
			model_3d.SetActive (false);

			att_lv.SetText (b_dat.level.ToString ());
			// att_val1 holds one value per level and is indexed by level minus one, so level 1
			// reads entry 0.
			att_power.SetText (obj1.att_val1 [b_dat.level - 1].ToString ());

		}

		buildDataObject obj = DataMaster.instance.kuniData.GetBuildById (56);
		// The loop runs over the length of att_val1, so hutGold and hutHP need at least that many
		// entries and att_val2 must be at least as long as att_val1.
		for (int i = 0; i < obj.att_val1.Length; i++) {
			hutGold [i].SetText (obj.att_val1 [i].ToString ());
			hutHP [i].SetText (obj.att_val2 [i].ToString ());
		}
	}

	public override void OnFadeInComplete ()
	{
		base.OnFadeInComplete ();
		if (model_3d != null) {
			model_3d.SetActive (true);
		}
	}
	
	public override void InitFadeOut ()
	{
		base.InitFadeOut ();
		if (model_3d != null) {
			model_3d.SetActive (false);
		}
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();
	}
	
	float stamTake = 360;
	public void StartBattle ()
	{
		if (OnStartBattle != null) {
			OnStartBattle.Invoke ();
		}
		StageStart (string.Empty);
	}

	public void StageStart (string	v)
	{
		stageOpenParam param = new stageOpenParam ();
		param.FriendID = 0;
		param.FriendMonsterID = 0;
		param.PartyID = -1;
		param.EventID = main.EventId; 
		// The area id comes from the event area at main.EventAreaIndex, the same index that
		// OnStageOpenOK later stores.
		param.EventArID = DataMaster.instance.userData.eventData.evareas [main.EventAreaIndex].id;
		DataRequest req = null;
		req = new DataRequest (DataRequest.REQUEST_NAME.EVENT_OPEN);
		gameData = new gameDataObject ();
		req.dataObject = gameData;
		req.SetParam (param);
		// The reply handler is passed by name, so renaming OnStageOpenOK would break the callback.
		DataControl.inst.StartRequest (req, this.gameObject, "OnStageOpenOK");
	}
	gameDataObject gameData;
	public void OnStageOpenOK ()
	{
		// The request sent no friend, so the friend fields are zeroed to match before the scene
		// loads.
		GameCurrentData.EventID = main.EventId;
		GameCurrentData.EventArIndex = main.EventAreaIndex;
		GameCurrentData.StageIndex = main.StageId;
		GameCurrentData.AreaIndex = main.AreaId;
		GameCurrentData.battle = main.battle; 
		
		GameCurrentData.friendID = 0;
		GameCurrentData.friendCharID = 0;
		GameCurrentData.friendCharLvl = 0;
		
		main.LoadLevel ("Game");
	}
}
