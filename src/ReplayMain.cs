/*
 * Plays back a recorded battle. A BattleRecorder opens the recording named by GameType and GameID,
 * and the stage, trees, towers and siege weapons are rebuilt from it. Each frame, the recorded
 * per-slice positions, rotations, hit points, deaths and timed events are applied to units,
 * characters and buildings. Update runs a state machine through LOAD, INIT, SET, PLAY, END and
 * RESULT, and the game_state setter resets the shared step counter work and the clock elap, so
 * each state starts its own step sequence from 0. Loading is split between the LoadGame coroutine,
 * the GetPlayerData request and its GetReplayDataOK callback, each advancing work, and RESULT
 * closes the shutters and loads the Menu scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DigitalOpus.MB.Core;

public class ReplayMain : BaseMain {

	public GAME_RESULT result;
	
	public GAME_STATE gm_state;
	
	public float GameTimeRemain;
	private float timeDelayStart = 0;
	
	/// <summary>
	/// Every state change resets work, elap and load_level_t to 0, which restarts each state's step
	/// sequence and timers; code that sets the state and then expects the old work or elap value
	/// would misbehave.
	/// </summary>
	public GAME_STATE game_state {
		get { return gm_state; }
		set {
			GAME_STATE oldstate = gm_state;
			gm_state = value;
			work = 0;
			elap = 0;
			load_level_t = 0;
		}
	}
	
	public MB3_MultiMeshBaker ABaker;
	/// <summary>
	/// One baker per stage area, indexed by area minus one, matching tsbaked, which holds that
	/// area's prebaked tree models.
	/// </summary>
	public MB3_MultiMeshBaker[] TSBaker;
	public MB3_MeshBaker SHDBaker;
	public GameObject abaked;
	public GameObject[] tsbaked;
	public GameObject shadowbaked;
	/// <summary>
	/// Template copied under each tree's shadow child; the copies are baked by SHDBaker and the
	/// template is then deactivated.
	/// </summary>
	public GameObject shadow_inst;

	public GameObject bones_inst ;
	
	public OverviewMap Omap ;
	public CardHolder cardHolder;
	public BattleRecorder replayer ;
	
	public GameObject TimeLimit;
	public TextMesh TimeLimitText;
	public TextMesh TimeLimitTextShadow;
	
	/// <summary>
	/// Refers to the live instance from the end of Start until OnDestroy clears it.
	/// </summary>
	public static ReplayMain replay = null ;
	
	void Start () {
		GameCurrentData.SceneID = 4 ;
		DataMaster.Init();
		
		GamePreloaded gpre = GetComponent<GamePreloaded>() ;
		gpre.Init();
		
		Omap.gameObject.SetActive(false);
		soundbank.Create(109, "game");
		Init();
		game_state = GAME_STATE.LOAD;
		result = GAME_RESULT.LOSE;
		
		// Paths under gui to shift right or left by BaseMain.MarginAdd; the right list is empty,
		// and paths that Find does not locate are skipped.
		string[] srv_right = new string[]{
		}; 
		string[] srv_left = new string[]{ 
			"TimeLimit",
			"GameMenu/tab2"
		};
		
		for (int i = 0; i < srv_right.Length; i++) {
			if(gui.transform.Find(srv_right[i]))
				gui.transform.Find(srv_right[i]).localPosition += Vector3.right * BaseMain.MarginAdd ;
			
		}
		
		for (int i = 0; i < srv_left.Length; i++) {
			if(gui.transform.Find(srv_left[i]))
				gui.transform.Find(srv_left[i]).localPosition -= Vector3.right * BaseMain.MarginAdd ;
			
		}
			
		replay = this ;
		EnableDrag();
	}
	
	/// <summary>
	/// Started once from LOAD step 0. It waits until the recording opens: GameType 2 and GameID
	/// 31520 open "rp_2_31520". Everything after the yield reads from replayer, and the final
	/// work++ moves LOAD from step 0 to step 1.
	/// </summary>
	IEnumerator LoadGame() {
		GameObject rplayer = new GameObject("rplayer");
		replayer = rplayer.AddComponent<BattleRecorder>() ;
		yield return StartCoroutine( replayer.Open("rp_" + GameType + "_" + GameID) );
		
		GameObject test_stage = null;
		stage_root = new GameObject();
		stage_root.name = "stage_root";
		stage_root.transform.localPosition = Vector3.zero;
		stage_bg_index = replayer.Pbgprefab ;
		// Area is the hundreds part of the background index, so 305 gives area 3, which LoadStage
		// uses to choose tree models and bakers.
		stage_bg_area = stage_bg_index / 100 ;
			
		Debug.Log("stage/stages/stagebg_" + stage_bg_index);
		test_stage = (GameObject)Instantiate(Resources.Load("stage/stages/stagebg_" + stage_bg_index));
		game_mode = replayer.Pgmode;
		GameCurrentData.stage_bg_index = stage_bg_index;
		GameCurrentData.stage_bg_area = GameCurrentData.stage_bg_index / 100 ;	
		
		// The grid and buildMan are initialised from the stage's Terrain before LoadStage places
		// buildings.
		InitStageObjects(test_stage);
		LoadStage(test_stage);
		soundbgm.inst.StartBGM("battle");
		
		charMan.Init();
		skillMan.Init();
		GameTimeRemain = replayer.TotalTime;
		timeDelayStart = 0;
		// A recorded total time of zero or less leaves hasTimeLimit false, so the clock is neither
		// counted down nor drawn.
		if(GameTimeRemain > 0){
			hasTimeLimit = true;
			timeRed = false;
		}
		RTSCam3.instance.InitPosition();
		
		RTSCam3.instance.SetCameraMode(1);
		
		
		// Each unit starts at slice 0 of its recorded position, rotation and HP; PLAY then tweens
		// toward later slices.
		for(int i=0; i<replayer.PAnunits; ++i){
			replayer.PAunits[i].Init(new Vector3(replayer.AunitP[i][0][0], replayer.AunitP[i][0][1], replayer.AunitP[i][0][2]), replayer.AunitRot[i][0], replayer.AunitHP[i][0]);
		}
		
		for(int i=0; i<replayer.PEnunits; ++i){
			replayer.PEunits[i].Init(new Vector3(replayer.EunitP[i][0][0], replayer.EunitP[i][0][1], replayer.EunitP[i][0][2]), replayer.EunitRot[i][0], replayer.EunitHP[i][0]);
		}
		work ++;
	}
	
	/// <summary>
	/// Rescaling is ignored outside PLAY; during PLAY every attacker and enemy unit receives the
	/// new camera height.
	/// </summary>
	public override void OnScaleChanged(float camht)
	{
		if (game_state != GAME_STATE.PLAY) return;
		
		for(int i=0; i<replayer.PAnunits; ++i){
			replayer.PAunits[i].UpdateScale(camht);
		}
		
		for(int i=0; i<replayer.PEnunits; ++i){
			replayer.PEunits[i].UpdateScale(camht);
		}
	}
	
	/// <summary>
	/// Parents the stage under a new stage_root, scatters random trees over TreeGroups and builds
	/// every recorded tower. It then bakes the collected tree meshes and shadows into combined
	/// meshes. Renderers are gathered into objs and shds as objects are created, so the bake calls
	/// must stay after all instantiation.
	/// </summary>
	void LoadStage(GameObject waveGO) {
		stage_object = waveGO.GetComponent<StageObject>();
		stage_root = new GameObject();
		stage_root.name = "stage_root";

		stage_root.transform.localPosition = Vector3.zero;
		waveGO.transform.parent = stage_root.transform;
		
		List<GameObject> objs = new List<GameObject>();
		List<GameObject> shds = new List<GameObject>();
		
		// Area 3 gives index 2. Without a prebaked set for the area, tscount stays 2 and two tree
		// prefabs are loaded from Resources instead.
		int arindex = GameCurrentData.stage_bg_area - 1;
		int tscount = 2;
		if(tsbaked != null && tsbaked.Length > 0 && tsbaked[arindex] != null){
			tsbaked[arindex].gameObject.SetActive(true);
			TSBaker[arindex].gameObject.SetActive(true);
			tscount = tsbaked[arindex].transform.Find("models").childCount;
		}
		GameObject[] trees = new GameObject[tscount];
		
		
		if(tsbaked != null && tsbaked.Length > 0 && tsbaked[arindex] != null){
			for(int k=0;k<tscount;++k){
				// Prebaked templates are named tr_<area>_<n>, with n running from 1 to the number
				// of children under models.
				trees[k] = tsbaked[arindex].transform.Find("models/tr_" + GameCurrentData.stage_bg_area + "_" + (k + 1)).gameObject;
			}
		}else{
			trees[0] = (GameObject)Resources.Load("stage/trees/tr_" + GameCurrentData.stage_bg_area + "_1");
			trees[1] = (GameObject)Resources.Load("stage/trees/tr_" + GameCurrentData.stage_bg_area + "_2");
		}
		
		Transform tr = waveGO.transform.Find("TreeGroups") ;
		foreach(Transform Tr in tr)
		{
			// The integer Random.Range excludes its upper bound, so a template index from 0 to
			// tscount-1 is picked.
			GameObject ptr = (GameObject)Instantiate(trees[Random.Range(0, tscount)]);
			ptr.transform.parent = Tr ;
			float scl = Random.Range(1.4f, 2.0f);
			ptr.transform.localScale = new Vector3(scl, scl, scl);
			ptr.transform.localPosition = Vector3.zero ;
			ptr.transform.localEulerAngles = new Vector3(270, Random.Range(0, 360), 0);
			
			Renderer[] rends = ptr.gameObject.GetComponentsInChildren <Renderer>(true);
			for(int i=0; i<rends.Length; ++i){				
				// Only MeshRenderers are collected for baking; other renderer types are skipped.
				MeshRenderer render = rends[i] as MeshRenderer;
				if (render != null)
					objs.Add(render.gameObject);
			}
			
			Transform shgrp = ptr.transform.Find("shadow");
			if(shgrp != null){
				GameObject shdgrp = null;
				shdgrp = (GameObject)Instantiate(shadow_inst);
				shdgrp.transform.parent = shgrp.transform;
				shdgrp.transform.localPosition = new Vector3(0.0f, 0, 0);
				shdgrp.transform.localScale = Vector3.one;
		
				shds.Add(shdgrp);
			}
		}
		
		// Tower data is built one-to-one from the recording, so index i in tws matches Ptowers[i]
		// and MapObjHP[i]; the building loop below relies on this.
		List<defenseTowerDataObject> tws = new List<defenseTowerDataObject>();
		
		for(int i=0; i<replayer.Pntower; ++i){
			defenseTowerDataObject pp = new defenseTowerDataObject();

			pp.tower_id = replayer.Ptowers[i].tower_id ;
			pp.level = replayer.Ptowers[i].level ;
			
			// Recorded x and z are truncated to whole coordinates, so 123.8 becomes 123.
			pp.start_x = (int)(replayer.Ptowers[i].pos.x) ;
			pp.start_y = (int)(replayer.Ptowers[i].pos.z) ;
			
			pp.att_val1 = 100.0f ;
			
			// att_val2 becomes the turret's attack rate: 2 for tower 7, 3/9 (about 0.333) for
			// tower 14 and 1 otherwise. The other values are fixed at 100.
			if(pp.tower_id == 7)
				pp.att_val2 = 2.0f ;
			else if(pp.tower_id == 14)
				pp.att_val2 = 3f / 9.0f ;
			else
				pp.att_val2 = 1.0f ;
			
			
			pp.att_val3 = 100.0f ;
			pp.att_val4 = 100.0f ;
			pp.att_val5 = 100.0f ;
		
			tws.Add(pp);
		}
		for(int i=0; i<tws.Count; ++i){
			// Towers 9 and 13 are built by the siege loaders and skip the generic building setup.
			if(tws[i].tower_id == 9){
				LoadAttackCatapult(i, tws[i].level);
				continue;
			}
			
			if(tws[i].tower_id == 13){
				LoadAttackSlinger(i, tws[i].level);
				continue;
			}
			
			GameObject obj = null;
			obj = new GameObject("tower_" + i);
			obj.transform.parent = stage_root.transform;
			obj.transform.position = new Vector3(tws[i].start_x, 0, tws[i].start_y);
			
			// Every other tower goes on the enemy side at (start_x, 0, start_y).
			MapObject ctrl = BuildingManager.instance.AddBuilding(CHAR_SIDE.ENEMY, obj, "tower_" + tws[i].tower_id, tws[i].tower_id, tws[i].level);
			ctrl.uniqueID = tws[i].member_tower_id ;
			
			
			MapBuilding mb = ctrl as MapBuilding;
			if(mb != null){
				// A homebase takes its starting HP from slice 0.
				if(mb.type == BUILDING_TYPE.HOMEBASE){
					mb.SetAttrib(replayer.MapObjHP[i][0]);
				}
				// Linking mapBuild lets PLAY push each slice's HP through UpdateDamage and call
				// Proc on the building.
				replayer.Ptowers[i].mapBuild = mb ;
				
				Transform scalePart = ctrl.transform.Find("model/levelmod");
				if(scalePart != null){
					// Loads the level model, for example prefabs/buildings/defense/def_7/def_7_2
					// for tower 7 at level 2.
					GameObject bg = Instantiate(Resources.Load("prefabs/buildings/defense/def_" + tws[i].tower_id + "/def_" + (tws[i].tower_id) + "_" + tws[i].level)) as GameObject;
					bg.transform.parent = scalePart;
					bg.transform.localPosition = Vector3.zero;
					bg.transform.localScale = Vector3.one;
					
					Transform rot = bg.transform.Find("rotate");
					if(rot != null){
						mb.rotatePart = rot;
						mb.rot = rot.localEulerAngles;
						Transform joint = rot.GetChild(0);
						// Fire point height becomes the joint's local y divided by its y scale,
						// plus 7. A y of 14 with scale 2 gives 14; x and z are kept.
						mb.firePoint.transform.localPosition = new Vector3(mb.firePoint.transform.localPosition.x, joint.localPosition.y / joint.localScale.y + 7, mb.firePoint.transform.localPosition.z) ;
					}
				}
			}
			
			TurretBuilding turret = ctrl as TurretBuilding;
			if(turret != null){
				// A homebase turret uses att_val5 (100) as damage with rate 1. Other turrets use
				// att_val1 to att_val3 with atk_inc = 1/rate, so tower 14 gets atk_inc 3 and tower
				// 7 gets 0.5.
				if(mb.type == BUILDING_TYPE.HOMEBASE){
					turret.atk_dmg = tws[i].att_val5;
					turret.atk_rate = 1.0f;
					turret.atk_accuracy = 100;
					turret.atk_inc = 1.0f / turret.atk_rate;
				}else{
					turret.atk_dmg = tws[i].att_val1;
					turret.atk_rate = tws[i].att_val2;
					turret.atk_accuracy = tws[i].att_val3;
					turret.atk_inc = 1.0f / turret.atk_rate;
					turret.SetAttrib(replayer.MapObjHP[i][0]);
				}
			}
			
			TreeBuilding trr = ctrl as TreeBuilding;
			if(trr != null){
				// Tree buildings add their own trees, whose meshes and shadows join the same bake
				// lists.
				trr.AddTrees(GameCurrentData.stage_bg_area, 10);
				foreach(GameObject trs in trr.treeGO){
					Renderer[] rends = trs.gameObject.GetComponentsInChildren <Renderer>(true);
					for(int j=0; j<rends.Length; ++j){					
						MeshRenderer render = rends[j] as MeshRenderer;
						if (render != null)
							objs.Add(render.gameObject);
					}
				}
				foreach(GameObject shs in trr.shadows){
					shds.Add(shs);
				}
			}
		
			OutpostBuilding obb = ctrl as OutpostBuilding ;
			if(obb != null){
				obb.SetAttrib(replayer.MapObjHP[i][0]);
			}
		}
		
		
		// After baking, the combined mesh stands in for the separate trees, so the source models
		// container is hidden.
		if(tsbaked != null && tsbaked.Length > 0 && tsbaked[arindex] != null){
			TSBaker[arindex].AddDeleteGameObjects(objs.ToArray(), null, true);
			TSBaker[arindex].Apply();
			tsbaked[arindex].transform.Find("models").gameObject.SetActive(false);
		}
		if(SHDBaker != null){
			SHDBaker.AddDeleteGameObjects(shds.ToArray(), null, true);
			SHDBaker.Apply();
			// The template is deactivated only after all copies exist, because an inactive
			// template would produce inactive copies.
			shadow_inst.SetActive(false);
		}
	
		Transform setTr = waveGO.transform.Find("Terrain/setbox") ;
		if(setTr != null)
		{
			stage_object.setbox = setTr.gameObject;
			stage_object.setbox.SetActive(false);
		}
	}
	
	/// <summary>
	/// Requires a child named Terrain, from which the grid is initialised.
	/// </summary>
	private void InitStageObjects(GameObject stageGO) {
		stage_object = stageGO.GetComponent<StageObject>();
		grid.Init(stageGO.transform.Find("Terrain").gameObject);
		
		buildMan.Init(this);
	}
	
	void Update () {
		// A pause also stops elap, so the replay clock halts while paused.
		if (isGamePaused)
			return;
		
		base.Update();
		
		csound.Prepare();
		dt = Time.deltaTime;
		switch (game_state) {
		case GAME_STATE.LOAD:
			// LOAD steps: step 0 starts LoadGame once, with stageStartLoad preventing repeats
			// while it runs. Step 1 sends the player-data request, step 2 waits for
			// GetReplayDataOK, and step 3 moves to INIT.
			if (work == 0) {
				if (!stageStartLoad) {
					stageStartLoad = true;
					StartCoroutine(LoadGame());
				}
			} else if (work == 1) {
				GetPlayerData() ;
				work ++;
			} else if (work == 3) {
				game_state = GAME_STATE.INIT;
				elap = 0;
			}
			break;
		case GAME_STATE.INIT:
		{
			// Opens the shutters over SHUTTER_T seconds, timed by load_level_t, which the state
			// setter reset to 0.
			TweenShutters(load_level_t , true, BaseMain.MarginAdd, SHUTTER_T) ;
			load_level_t += dt;
			if (load_level_t > SHUTTER_T) {
				shutters[0].SetActive(false);
				
				InitGamePlay();
				
				game_state = GAME_STATE.SET ;
				isZoomOn = true ;
				
				RTSCam3.instance.enabled = true ;

			}
			break;	
		}
		case GAME_STATE.SET:
			
			// SET spans at least two frames. The first adds the baked characters; a later one
			// opens the start dialog, whose callback starts PLAY, and work++ stops it from opening
			// again.
			if(!BakedAdded){
				BakedAdded = true;
				charMan.AddBakedCharachters();
				csound.SeReq(SE_ID.TROOP_SQUARE);
			}
			else if(work ==0){
				DLGStartReplay dlg = (DLGStartReplay)OpenDialog("DLGStartReplay", (int e)=>{
					game_state = GAME_STATE.PLAY;	
				});
				dlg.SetPlayerData(rDataObject);
				
				
				work++;
			}
			break;
			
		case GAME_STATE.PLAY:
		{
			// The slice for the current elap selects the recorded sample each object tweens
			// toward; once it reaches nSlices, the recording is over.
			int currSlice = replayer.getSlice(elap);
			
			if(currSlice < replayer.nSlices)
			{
				for(int i=0; i<replayer.PAnunits; ++i){
					replayer.PAunits[i].TweenToPos(replayer.AunitP[i][currSlice], replayer.AunitRot[i][currSlice], replayer.AunitHP[i][currSlice]);
				}
				for(int i=0; i<replayer.PEnunits; ++i){
					replayer.PEunits[i].TweenToPos(replayer.EunitP[i][currSlice], replayer.EunitRot[i][currSlice], replayer.EunitHP[i][currSlice]);
				}
				for(int i=0; i<replayer.Pattackers.Length; ++i){
					if(replayer.Pattackers[i] != null){
						replayer.Pattackers[i].TweenToPos(replayer.AcharP[i][currSlice], replayer.AcharLook[i][currSlice], replayer.AcharAnim[i][currSlice]);
					}
				}
				for(int i=0; i<replayer.Penemies.Length; ++i){
					if(replayer.Penemies[i] != null){
						replayer.Penemies[i].TweenToPos(replayer.EcharP[i][currSlice], replayer.EcharLook[i][currSlice], replayer.EcharAnim[i][currSlice]);
					}
				}
				for(int i=0; i<replayer.Pntower; ++i){
					if(replayer.Ptowers[i].mapBuild != null){
						replayer.Ptowers[i].mapBuild.UpdateDamage(replayer.MapObjHP[i][currSlice]);
					}
				}
				
				// A nonzero die time is a pending death. It is zeroed when elap passes it, so the
				// destroy or the lethal 100000000 damage happens only once, and characters go
				// through their own dying path.
				for(int i=0; i<replayer.PAnunits; ++i){
					if(replayer.AunitDie[i] != 0){
						if(elap > replayer.AunitDie[i]){
							replayer.AunitDie[i] = 0;
							replayer.PAunits[i].DoDestroy();
						}
					}
				}
				for(int i=0; i<replayer.Pattackers.Length; ++i){
					if(replayer.Pattackers[i] != null && replayer.AcharDie[i] != 0){
						if(elap > replayer.AcharDie[i]){
							replayer.AcharDie[i] = 0;
							replayer.Pattackers[i].gchar.TakeDamage(100000000,null, null, 0, 50);
						}
					}
				}
				for(int i=0; i<replayer.PEnunits; ++i){
					if(replayer.EunitDie[i] != 0){
						if(elap > replayer.EunitDie[i]){
							replayer.EunitDie[i] = 0;
							replayer.PEunits[i].DoDestroy();
						}
					}
				}
				for(int i=0; i<replayer.Penemies.Length; ++i){
					if(replayer.Penemies[i] != null && replayer.EcharDie[i] != 0){
						if(elap > replayer.EcharDie[i]){
							replayer.EcharDie[i] = 0;
							replayer.Penemies[i].gchar.TakeDamage(100000000,null, null, 0, 50);
						}
					}
				}
				
				// A startTime of 0 marks an event as played; each event fires on the first frame
				// elap reaches it. The portrait path pads char_id to seven digits, so 1234 gives
				// pic_0001234.
				for(int i=0; i<replayer.AskillEvents.Count; ++i){
					RecoderEventSkill skillEvent = replayer.AskillEvents[i];
					if(elap >= skillEvent.startTime && skillEvent.startTime != 0){
						Texture rewardImage = DownloadManager.LoadTexture("images/monster/detail/pic_" + skillEvent.char_id.ToString("D7"), 1);
						skillMan.Activate(skillEvent.char_id, skillEvent.skillID, skillEvent.grade, skillEvent.level, skillEvent.elem, skillEvent.side, skillEvent.dropp, rewardImage, skillEvent.mtarg);
						
						replayer.AskillEvents[i].startTime = 0;
					}
				}
				
				for(int i=0; i<replayer.AcatapultEvents.Count; ++i){
					RecoderEventCatapult catapultEvent = replayer.AcatapultEvents[i];
					if(elap >= catapultEvent.startTime && catapultEvent.startTime != 0){
						catapult.ReplayFireShot(catapultEvent.t, catapultEvent.s);
						
						replayer.AcatapultEvents[i].startTime = 0;
					}
				}
				for(int i=0; i<replayer.AtechEvents.Count; ++i){
					RecoderEventTech techEvent = replayer.AtechEvents[i];
					if(elap >= techEvent.startTime && techEvent.startTime != 0){
						MakeTechEffect(techEvent);
						
						replayer.AtechEvents[i].startTime = 0;
					}
				}
				if(replayer.AslingerEvents != null){
					for(int i=0; i<replayer.AslingerEvents.Count; ++i){
						RecoderEventCatapult slingerEvent = replayer.AslingerEvents[i];
						if(elap >= slingerEvent.startTime && slingerEvent.startTime != 0){
							slinger.ReplayFireShot(slingerEvent.t, slingerEvent.s);
							
							replayer.AslingerEvents[i].startTime = 0;
						}
					}
				}
				
				// Extra characters spawn when currSlice reaches start_slice, and their arrays are
				// indexed from that slice: start_slice 40 at slice 55 reads index 15. This frame's
				// new spawns are added in one batch.
				if(replayer.XtraCharacters != null){
					addXtraChars.Clear();
					for(int i=0; i<replayer.XtraCharacters.Count; ++i){
						RecoderXtraChar xchar = replayer.XtraCharacters[i];
						
						if(xchar.start_slice <= currSlice){
							if(xchar.replayChar == null){
							
								xchar.replayChar = new ReplayChar();
								GameCharacter gchar = xchar.replayChar.SpawnXtraChar(xchar.char_id, xchar.level, xchar.side);
								replayer.XtraCharacters[i] = xchar;
								
								if(gchar != null)
									addXtraChars.Add(gchar);
							}else{
								if(xchar.replayChar.gchar.state != CHAR_STATE.DEAD){
									xchar.replayChar.TweenToPos(xchar.charP[currSlice - xchar.start_slice], xchar.charLook[currSlice - xchar.start_slice], xchar.charAnim[currSlice - xchar.start_slice]);
		
									if(xchar.charDie != 0){
										if(elap > xchar.charDie){
											xchar.charDie = 0;
											xchar.replayChar.gchar.TakeDamage(100000000,null, null, 0, 50);
										}
									}
								}
								
								if(xchar.replayChar.gchar.curAction == CHAR_MODE.DYING){
									xchar.replayChar.gchar.Proc();
								}
								else{
									xchar.replayChar.gchar.ProcEndGame();
									xchar.replayChar.gchar.ProcStun();
								}
							}
						}
					}
					if(addXtraChars.Count > 0){
						CharManager.instance.AddExtraBakedCharachters(addXtraChars);
					}
				}
				
				// timeDelayStart holds the clock before counting starts; LoadGame sets it to 0, so
				// counting begins at once. The remaining time is clamped at 0.
				if(hasTimeLimit) {
					if(timeDelayStart > 0) {
						timeDelayStart -= dt;
					}
					else {
						GameTimeRemain -= dt;
						UpdateTimeText();
					}
					if(GameTimeRemain < 0) GameTimeRemain = 0;
				}
			}
			else if(notFinished){
				notFinished = false;
				toFinish = 1.0f;
			}
			
			// Towers and characters are processed every PLAY frame, during and after the
			// recording. Characters that are not dying get only end-game, stun and auto-skill
			// processing, since their movement comes from the recording.
			for(int i=0; i<replayer.Pntower; ++i){
				if(replayer.Ptowers[i].mapBuild != null){
					replayer.Ptowers[i].mapBuild.Proc();
				}
			}
			for(int i=0; i<replayer.Pattackers.Length; ++i){
				if(replayer.Pattackers[i] == null) continue;
				if(replayer.Pattackers[i].gchar.curAction == CHAR_MODE.DYING){
					replayer.Pattackers[i].gchar.Proc();
				}
				else{
					replayer.Pattackers[i].gchar.ProcEndGame();
					replayer.Pattackers[i].gchar.ProcStun();
					replayer.Pattackers[i].gchar.ProcAutoSkill();
				}
			}
			
			for(int i=0; i<replayer.Penemies.Length; ++i){
				if(replayer.Penemies[i] == null) continue;
				if(replayer.Penemies[i].gchar.curAction == CHAR_MODE.DYING){
					replayer.Penemies[i].gchar.Proc();
				}
				else{
					replayer.Penemies[i].gchar.ProcEndGame();
					replayer.Penemies[i].gchar.ProcStun();
					replayer.Penemies[i].gchar.ProcAutoSkill();
				}
			}
			
			skillMan.Proc();
			
			if(toFinish > 0){
				toFinish -= dt;
				if(toFinish <= 0){
					game_state = GAME_STATE.END;
				}
			}
			}
			break;
		case GAME_STATE.END:
			// The finished dialog opens once, and its callback switches to RESULT.
			if(!endShown){
				endShown = true;
				OpenDialog("DLGReplayFinished", (int e) => {
					game_state = GAME_STATE.RESULT;
				});
			}
			break;
		case GAME_STATE.RESULT:
			ProcEnd();
			break;
		}
		// elap advances after the switch, so a state entered this frame reads dt rather than 0 on
		// the next frame.
		elap += dt;
		
	}
	
	/// <summary>
	/// Requests data for the attacker and defender named in the recording. DataControl is given
	/// this object and "GetReplayDataOK" as the callback, and rDataObject is later passed to the
	/// start dialog.
	/// </summary>
	void GetPlayerData(){
		replayDataRequestParam param = new replayDataRequestParam();
		param.attack_guild_id = replayer.Pattacker_guild_id;
		param.attack_member_id = replayer.Pattacker_member_id;
		param.defend_guild_id = replayer.Penemy_guild_id;
		param.defend_member_id = replayer.Penemy_member_id;
		
		DataRequest request = new DataRequest(DataRequest.REQUEST_NAME.GET_REPLAY_DATA);
		rDataObject = new replayDataObject();
		request.SetParam(param);
		request.dataObject = rDataObject;
        DataControl.inst.StartRequest(request, gameObject, "GetReplayDataOK");		
	}
	
	/// <summary>
	/// Moves LOAD from step 2 to step 3.
	/// </summary>
	public void GetReplayDataOK() {
		work ++;
	}
	
	/// <summary>
	/// tech_type 0, 1 and 2 spawn the flank, ambush or discover effect at midpoint, turned 180
	/// degrees in yaw, and any other type spawns nothing. The prefab arrays are indexed by side
	/// minus 1.
	/// </summary>
	void MakeTechEffect(RecoderEventTech tev) {
		if (tev.tech_type == 0) {
			GameObject go = (GameObject)Instantiate(GamePreloaded.instance.flankEffect[(int)tev.side - 1], tev.midpoint, Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f)));
			FlankEffect go2 = go.GetComponent<FlankEffect>();
			csound.SeReq(SE_ID.EF_FORMATION);
			go2.effect_rot = tev.effect_rot ;
			go2.moveStrikeDist = tev.moveStrikeDist ;
			go2.GoToPosition = tev.GoToPosition ;
		}
		else if (tev.tech_type == 1) {
			GameObject go = (GameObject)Instantiate(GamePreloaded.instance.ambushEffect[(int)tev.side - 1], tev.midpoint, Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f)));
			AmbushEffect go2 = go.GetComponent<AmbushEffect>();
			csound.SeReq(SE_ID.EF_FORMATION_AMBUSH);
			go2.effect_rot = tev.effect_rot ;
			go2.moveStrikeDist = tev.moveStrikeDist ;
			go2.GoToPosition = tev.GoToPosition ;
		}
		else if (tev.tech_type == 2) {
			GameObject go = (GameObject)Instantiate(GamePreloaded.instance.discoverEffect[(int)tev.side - 1], tev.midpoint, Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f)));
			DiscoverEffect go2 = go.GetComponent<DiscoverEffect>();
			csound.SeReq(SE_ID.EF_FORMATION_AMBUSH);
			go2.effect_rot = tev.effect_rot ;
			go2.moveStrikeDist = tev.moveStrikeDist ;
			go2.GoToPosition = tev.GoToPosition ;
		}
	}
	
	
	public GAME_MODE game_mode = GAME_MODE.ANNIHILATE;
	/// <summary>
	/// Static, so their values persist across scene loads; together they name the recording opened
	/// in LoadGame.
	/// </summary>
	public static int GameType;
	public static int GameID;
	
	/// <summary>
	/// Set on the first SET frame so baked characters are added only once.
	/// </summary>
	bool BakedAdded ;
	int stage_bg_index;
	int stage_bg_area;
	public SiegeCatapult catapult;
	public SiegeSlinger slinger;
	
	bool hasTimeLimit = false;
	private bool timeRed = false;
	
	public int TestGameType = 2; // 돌파:0, 인명구조:1, 공성전:2
	public int TestGameID = 31520;
	
	/// <summary>
	/// Outside DEFEND mode, the catapult goes on the attacker side at (200, 0, 550); in DEFEND it
	/// goes on the enemy side at x = gridW - 200, z 450. Either way it is linked to Ptowers[ix] so
	/// PLAY processes it, and catapult events fire through it.
	/// </summary>
	private void LoadAttackCatapult(int ix, int lvl)
	{
		if(game_mode != GAME_MODE.DEFEND)
		{
			GameObject obj = null;
			obj = new GameObject("tower_"+9);
			obj.transform.parent = stage_root.transform;
			obj.transform.position = new Vector3(200, 0, 550);
			catapult = (SiegeCatapult)BuildingManager.instance.AddBuilding(CHAR_SIDE.ATTACKER, obj, "tower_9", 9, lvl);
			GameObject art = (GameObject)Instantiate(Resources.Load("prefabs/buildings/catapult/catapult_"+lvl));
			catapult.SetArm(art);
			catapult.SetEnemyParam(lvl);
			
			replayer.Ptowers[ix].mapBuild = catapult ;
		} else {
			GameObject obj = null;
			obj = new GameObject("tower_"+9);
			obj.transform.parent = stage_root.transform;
			obj.transform.position = new Vector3(GridManager.instance.gridW - 200, 0, 450);
			catapult = (SiegeCatapult)BuildingManager.instance.AddBuilding(CHAR_SIDE.ENEMY, obj, "tower_9", 9, lvl);
			GameObject art = (GameObject)Instantiate(Resources.Load("prefabs/buildings/catapult/catapult_" + lvl));
			catapult.SetArm(art);
			catapult.SetEnemyParam(lvl);
			
			replayer.Ptowers[ix].mapBuild = catapult ;
		}
	}
	
	/// <summary>
	/// Level 0 builds no slinger. Otherwise it is placed like the catapult, at z 400 on the
	/// attacker side or at gridW - 200, z 650 on the enemy side, and only the attacker's slinger
	/// receives SetEnabled(false).
	/// </summary>
	private void LoadAttackSlinger(int ix, int lvl)
	{
		if(lvl == 0)
			return;
		
		if(game_mode != GAME_MODE.DEFEND)
		{
			GameObject obj = null;
			 obj = new GameObject("tower_"+13);
			obj.transform.parent = stage_root.transform;
			obj.transform.position = new Vector3(200, 0, 400);
			slinger = (SiegeSlinger)BuildingManager.instance.AddBuilding(CHAR_SIDE.ATTACKER, obj, "tower_13", 13, lvl);
			GameObject art = (GameObject)Instantiate(Resources.Load("prefabs/buildings/slinger/slinger_"+lvl));
			slinger.SetArm(art);
			slinger.SetEnabled(false);
			slinger.SetEnemyParam(lvl);
			
			replayer.Ptowers[ix].mapBuild = slinger ;
		} else {
			GameObject obj = null;
			obj = new GameObject("tower_"+13);
			obj.transform.parent = stage_root.transform;
			obj.transform.position = new Vector3(GridManager.instance.gridW - 200, 0, 650);
			slinger = (SiegeSlinger)BuildingManager.instance.AddBuilding(CHAR_SIDE.ENEMY, obj, "tower_13", 13, lvl);
			GameObject art = (GameObject)Instantiate(Resources.Load("prefabs/buildings/slinger/slinger_" + lvl));
			slinger.SetArm(art);
			slinger.SetEnemyParam(lvl);
			
			replayer.Ptowers[ix].mapBuild = slinger ;
		}
	}
	
	#region FORM
	public void ReturnToHome() {
		GameCurrentData.ReloadUserData = true;
		LoadLevel("Menu");
	}
	
	/// <summary>
	/// Switching to RESULT hands control to ProcEnd, which closes the shutters and then loads the
	/// Menu scene.
	/// </summary>
	public void LoadLevel(string lvlname) {
		load_level_t = 0;
		game_state = GAME_STATE.RESULT;
		felap = 0;
		
		shutters[0].gameObject.SetActive(true) ;
	}
	
	private void ProcEnd() {
		// Step 0 shows the shutters and hint on its first frame and closes the shutters over
		// SHUTTER_T. Step 1 loads Menu. Step 2 idles, so the load is requested only once.
		switch (work) {
		case 0:
			if (load_level_t == 0) {
				shutters[0].gameObject.SetActive(true) ;
				UIHints.ShowHint(true, -2000) ;
			}
			TweenShutters(load_level_t, false, BaseMain.MarginAdd, SHUTTER_T) ;
			load_level_t += dt;
			if (load_level_t > SHUTTER_T) {
				TweenShutters(1,false, BaseMain.MarginAdd, SHUTTER_T) ;
				work ++;
			}
			break;
		case 1:
			GameCurrentData.ReloadUserData = true;
			Application.LoadLevel("Menu");
			work ++;
			break;
		case 2:
			break;
		}
	}
	
	/// <summary>
	/// Formats minutes, seconds and hundredths, so 75.37 shows "01:15:37". The text turns red the
	/// first time the value drops below 30 and stays red.
	/// </summary>
	void UpdateTimeText()
	{
		if(!hasTimeLimit) return;
		
		float time = GameTimeRemain;
		if(time < 0) time = 0;
		
		int mn = (int)(time/60);
		int ss = (int)(time - mn*60);
		
		int dec = (int)((time-(int)time)*100);
		if(!timeRed && time < 30) {
			timeRed = true;
			TimeLimitText.color = Color.red;
		}
		TimeLimitText.text = mn.ToString("D2") + ":" + ss.ToString("D2") + ":" + dec.ToString("D2");
		TimeLimitTextShadow.text = TimeLimitText.text;
		
	}
	
	public void InitGamePlay() {
		RTSCam3.instance.SetCameraMode(1);
		RTSCam3.instance._camera.enabled = true;
	}
	#endregion
		
	// 기타 필요한 부분 : 대화상자나 실행시간 등
	int work;								// 호과에서 사용하는 레벨진행 단계값
	/// <summary>
	/// In PLAY this is also the replay clock passed to getSlice and compared with die times and
	/// event start times.
	/// </summary>
	float elap;								// 호과에서 사용하는 실행시간 체크용
	float wave_elap;						// 웨이브에 대한 실행시간 체크용
	bool stageStartLoad;					// 씬이 로드됐는지 확인용

	private replayDataObject rDataObject;

	bool endShown;
	
	private List<GameCharacter> addXtraChars = new List<GameCharacter>();
	
	/// <summary>
	/// Clears the static replay reference and frees the baked meshes when ABaker is set. After
	/// unloading unused assets and forcing a garbage collection, it destroys every Texture2D,
	/// GameObject and Material that FindObjectsOfType returns.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy() ;
		if(isDraggable)
			DisableDrag() ;

		replay = null ;
			
		if(ABaker != null){
			ABaker.DestroyMesh();
			for(int i=0; i<TSBaker.Length; ++i){
				TSBaker[i].DestroyMesh();
			}
			
			SHDBaker.DestroyMesh();
		}
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect(); 			
		
		Texture2D[] texs = FindObjectsOfType(typeof(Texture2D)) as Texture2D[];
		
		foreach(Texture2D go in texs)
		    Destroy(go);

		GameObject[] objs = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		
		foreach(GameObject go in objs)
		    Destroy(go);
		
		Material[] mats = FindObjectsOfType(typeof(Material)) as Material[];
		foreach(Material go in mats)
		    Destroy(go);
	}
	
#region EVENT_HANDLER
	public override void EnableDrag()
	{
		base.EnableDrag() ;
		// Setting isDraggable lets OnDestroy undo the drag registration.
		isDraggable = true ;
	}
	
	protected override void OnPinch(PinchInfo PI)
	{
		// Pinch zoom is ignored while the state is at or before INIT in GAME_STATE order.
		if (gm_state <= GAME_STATE.INIT)
		{
			return ;
		}
		
		base.OnPinch(PI) ;
		
		if(RTSCam3.instance != null)
			RTSCam3.instance.OnPinching(PI) ;
	}
	
	/// <summary>
	/// notFinished makes the end grace period start only once; toFinish counts its seconds down to
	/// END.
	/// </summary>
	bool notFinished = true;
	float toFinish;
	
#endregion
}
