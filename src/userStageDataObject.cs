/*
 * Turns a decoded JSON list of areas into userStageDataObjectArea objects, each holding its
 * stages, and each stage its enemies and towers. ProcessObject rebuilds the areas list on every
 * call and reads most keys unconditionally, so a missing required key throws KeyNotFoundException;
 * a few keys are optional and get defaults. Process does nothing with the response, so parsing
 * happens only through ProcessObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class userStageDataObject : DataObject {

	public List<userStageDataObjectArea> areas = new List<userStageDataObjectArea>();

	public override void Init(){
	}

	public override void DebugData(){
	}

	public override void Process (DataResponse response)
	{
	}

	public override void ProcessObject (object obj){
		
		List<object> arr = obj as List<object>;

		// A non-list input, null included, returns before Clear runs, so the previous areas stay
		// intact.
		if (arr == null) {
			return;
		}

		areas.Clear ();
		for (int j = 0; j < arr.Count; ++j) {
			// An element that is not a dictionary becomes null here and the first index below
			// throws NullReferenceException.
			Dictionary<string, object> area = arr[j] as Dictionary<string, object>;
			
			userStageDataObjectArea aobj = new userStageDataObjectArea();
			
			// These keys are required; a missing one throws midway, leaving areas holding only the
			// areas already added before the failing one.
			aobj.id = DataObject.ToInt(area["id"]);
			aobj.name = DataObject.ToString(area["name"]);
			aobj.label = DataObject.ToString(area["label"]);
			aobj.isNew = DataObject.ToInt(area["isNew"]);
			aobj.isClear = DataObject.ToInt(area["isClear"]);
			aobj.isLocked = DataObject.ToInt(area["isLocked"]);
			aobj.isVisible = DataObject.ToInt(area["isVisible"]);

			// event_text and event_result keep their string.Empty default when the key is absent.
			if( area.ContainsKey("event_text") ){
				aobj.event_text = DataObject.ToString(area["event_text"]);
			}
			if( area.ContainsKey("event_result") ){
				aobj.event_result = DataObject.ToString(area["event_result"]);
			}

			// stages, enemy and tower are required lists here; a missing key throws, and a
			// non-list value becomes null so Count throws.
			List<object> stages = area["stages"] as List<object>;
			for(int i=0;i<stages.Count;++i){
				Dictionary<string, object> stage = stages[i] as Dictionary<string, object>;
				
				userStageDataObjectStage sobj = new userStageDataObjectStage();
				
				sobj.id = DataObject.ToInt(stage["id"]);
				sobj.name = DataObject.ToString(stage["name"]);
				sobj.label = DataObject.ToString(stage["label"]);
				sobj.bgm = DataObject.ToString(stage["bgm"]);
				sobj.timelimit = DataObject.ToInt(stage["timelimit"]);
				sobj.isNew = DataObject.ToInt(stage["isNew"]);
				sobj.isClear = DataObject.ToInt(stage["isClear"]);
				sobj.isLocked = DataObject.ToInt(stage["isLocked"]);
				sobj.isVisible = DataObject.ToInt(stage["isVisible"]);
				sobj.general = DataObject.ToInt(stage["general"]);
				sobj.prefabid = DataObject.ToInt(stage["prefabid"]);
				sobj.gamemode = DataObject.ToInt(stage["gamemode"]);
				sobj.usestamina = DataObject.ToInt (stage["usestamina"]);
				sobj.getexp = DataObject.ToInt(stage["getexp"]);
				sobj.getcoin = DataObject.ToInt(stage["getcoin"]);
				sobj.getlumber = DataObject.ToInt(stage["getlumber"]);
				sobj.getcrystal = DataObject.ToInt(stage["getcrystal"]);
				sobj.getchar1 = DataObject.ToInt(stage["getchar1"]);
				sobj.getchar2 = DataObject.ToInt(stage["getchar2"]);
				sobj.getchar3 = DataObject.ToInt(stage["getchar3"]);
				sobj.getchar4 = DataObject.ToInt(stage["getchar4"]);
				sobj.getchar5 = DataObject.ToInt(stage["getchar5"]);
				sobj.getsozai1 = DataObject.ToInt(stage["getsozai1"]);
				sobj.getsozai2 = DataObject.ToInt(stage["getsozai2"]);
				sobj.getsozai3 = DataObject.ToInt(stage["getsozai3"]);
				sobj.getsozai4 = DataObject.ToInt(stage["getsozai4"]);
				sobj.getsozai5 = DataObject.ToInt(stage["getsozai5"]);
				sobj.stars = DataObject.ToInt(stage["stars"]);
				sobj.enemycplvl = DataObject.ToInt(stage["enemycplvl"]);
				// enemyslinglvl keeps its prior value, 0 on a fresh object, when absent.
				if( stage.ContainsKey("enemyslinglvl") ) sobj.enemyslinglvl = DataObject.ToInt(stage["enemyslinglvl"]);


				// Ring counts fall back to 0 when the key is absent, so a stage without them gives
				// and takes no rings.
				if(stage.ContainsKey("getrings")){
					sobj.getrings = DataObject.ToInt(stage["getrings"]);
				}else{
					sobj.getrings = 0;
				}
				if(stage.ContainsKey("loserings")){
					sobj.loserings = DataObject.ToInt(stage["loserings"]);
				}else{
					sobj.loserings = 0;
				}
				// engunCharId and engunLevel are not read from the data; every stage starts with 0
				// and 1.
				sobj.engunCharId = 0;
				sobj.engunLevel = 1;

				List<object> enemy = stage["enemy"] as List<object>;
				for(int n=0;n<enemy.Count;++n){
					Dictionary<string, object> monst = enemy[n] as Dictionary<string, object>;
					
					userStageDataObjectEnemy ment = new userStageDataObjectEnemy();
					
					ment.id = DataObject.ToInt(monst["id"]);
					ment.level = DataObject.ToInt(monst["level"]);
					ment.start_x = DataObject.ToInt(monst["start_x"]);
					ment.start_y = DataObject.ToInt(monst["start_y"]);
					ment.grid_x = DataObject.ToInt(monst["grid_x"]);
					ment.grid_y = DataObject.ToInt(monst["grid_y"]);
					ment.aiStrategy = DataObject.ToInt(monst["aiStrategy"]);
					// aiDelay is the only enemy value read as a float; the rest are converted to
					// int.
					ment.aiDelay = DataObject.ToFloat(monst["aiDelay"]);
					ment.appear_time = DataObject.ToInt(monst["appear_time"]);
					ment.rotation = DataObject.ToInt(monst["rotation"]);
					// The path is kept as the raw mpath text;
					// userStageDataObjectStage.ParsePathData turns it into Vector3 points.
					ment.pathstr = DataObject.ToString (monst["mpath"]);
					// wave defaults to 1 and is overwritten only when the key exists.
					ment.wave = 1;
					if( monst.ContainsKey("wave") ){
						ment.wave = DataObject.ToInt (monst["wave"]);
					}
					
					sobj.enemy.Add(ment);
				}
				
				List<object> tower = stage["tower"] as List<object>;
				for(int n=0;n<tower.Count;++n){
					Dictionary<string, object> tows = tower[n] as Dictionary<string, object>;
					userStageDataObjectTower town = new userStageDataObjectTower();
					
					town.stage_tower_id = DataObject.ToInt(tows["stage_tower_id"]);
					town.tower_id = DataObject.ToInt(tows["tower_id"]);
					town.build_id = DataObject.ToInt(tows["build_id"]);
					town.level = DataObject.ToInt(tows["level"]);
					town.start_x = DataObject.ToInt(tows["start_x"]);
					town.start_y = DataObject.ToInt(tows["start_y"]);
					
					sobj.tower.Add(town);
				}
				
				aobj.stages.Add(sobj);
			}
			
			areas.Add(aobj);
		}
	}
}
