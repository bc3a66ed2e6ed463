/*
 * Shows another player's kingdom in visit mode, using profile data from VisitMain.inst. Init picks
 * one of three scene and block-layout prefabs from the level of building 30 and collects the
 * KuniGridBlock slots. It then hides the menu below the screen and calls LoadUserBuildings and
 * LoadVillagers. Buildings go into blocks by matching kuni_slot, and the pathfinding graph is
 * refreshed over a fixed area. Villagers spawn at random points outside buildings and are baked
 * into shared meshes, and selecting a built block offers only an info menu.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIScreenVisitHome : UIScreenHomeCommon
{
	public override void Init()
	{
		base.Init();
		// Takes the visit header and turns on the baked villager and shadow holders before
		// anything is baked into them.
		Header = VisitMain.inst.Header;
		VisitMain.inst.vbaked.SetActive (true);
		VisitMain.inst.shbaked.SetActive (true);

		blockGO = new List<KuniGridBlock> ();
		kuniGO = GameObject.Find ("/kuni");
		// Stays 1 when there is no building 30; if several exist, the last one in the list wins.
		int tallLevel = 1;
		List<userBuildData> lst = VisitMain.inst.profileData.kuniData.buildList;
		for (int i=0; i<lst.Count; i++) {
			if(lst[i].build_id==30){
				tallLevel = lst[i].level;
			}
		}
		
		SceneNum = 1;
		// Level 9 and up picks set 3, levels 5 to 8 pick set 2, and anything else picks set 1; for
		// example, level 6 loads scene2 and blocks2.
		if (tallLevel > 8) {
			SceneNum = 3;
		} else if (tallLevel > 4) {
			SceneNum = 2;
		} else {
			SceneNum = 1;
		}
		
		scene = (GameObject)Instantiate (Resources.Load ("prefabs/buildings/kuni/scene"+SceneNum)) as GameObject;
		blocks = (GameObject)Instantiate (Resources.Load ("prefabs/buildings/kuni/blocks"+SceneNum)) as GameObject;
		// Both prefabs hang under the /kuni object found above, so that object must exist in the
		// loaded scene.
		scene.transform.parent = kuniGO.transform;
		blocks.transform.parent = kuniGO.transform;
		scene.transform.localPosition = new Vector3 (0, -20, 0);
		scene.transform.localEulerAngles = new Vector3 (0, 180, 0);
		scene.transform.localScale = new Vector3 (10, 10, 10);
		blocks.transform.localPosition = new Vector3 (0, 0, 0);
		blocks.transform.localScale = new Vector3 (1, 1, 1);
		blocks.transform.localEulerAngles = new Vector3 (0, 0, 0);
		// Blocks are looked up by the names block0 to block199; missing names and children without
		// KuniGridBlock are skipped, and the rest are kept in name order.
		for (int i=0; i<200; i++) {
			Transform t = blocks.transform.Find("block"+i);
			
			if(t!=null){
				KuniGridBlock kb = t.GetComponent<KuniGridBlock>();
				if(kb!=null){
					blockGO.Add (kb);
				}
			}
		}

		// The menu's placed position is stored as its shown spot, and it starts 300 units lower in
		// its hidden spot.
		kuniMshowV = kuniM.transform.localPosition;
		kuniMhideV = kuniMshowV;
		kuniMhideV.y = kuniMshowV.y-300;
		kuniM.transform.localPosition = kuniMhideV;

		// The barrier starts fully transparent dark grey and inactive.
		bcolor = new Color(0.2f, 0.2f, 0.2f, 0.0f);
		barrier.color = bcolor;
		barrier.gameObject.SetActive (false);

		// Buildings load first, so homeBuilds is filled before LoadVillagers calls
		// CheckPointInsideBuilding.
		LoadUserBuildings ();
		LoadVillagers ();
	}

	protected override void LoadVillagers ()
	{
		villagers = new List<VillagerController> ();
		// Both bakers are cleared first, so a repeated load does not keep meshes from earlier
		// villagers.
		VisitMain.inst.VBaker.ClearMesh ();
		VisitMain.inst.ShBaker.ClearMesh ();
		int villagercount = 15;
		GameObject[] vr = new GameObject[2];
		Transform vtran = VisitMain.inst.vbaked.transform.Find ("models");
		vr [0] = vtran.Find ("villager_m").gameObject;
		vr [1] = vtran.Find ("villager_f").gameObject;
		List<GameObject> meshList = new List<GameObject> ();
		List<GameObject> shadowList = new List<GameObject> ();
		for (int i=0; i<villagercount; i++) {
			Vector3 pos = Vector3.zero;
			bool checkBuild = false;
			// Keeps drawing random positions until CheckPointInsideBuilding reports false for one.
			do{
				pos = GetRandomVillagePosition();
				checkBuild = !CheckPointInsideBuilding(pos);
			}while(!checkBuild);
			// Random.Range with int arguments excludes the upper bound, so the index is 0 (male)
			// or 1 (female).
			GameObject go = (GameObject)Instantiate(vr[UnityEngine.Random.Range(0,vr.Length)]);
			go.transform.position = pos;
			go.transform.parent = scene.transform;
			VillagerController vc = go.AddComponent<VillagerController>();
			Renderer[] rr = go.GetComponentsInChildren<Renderer>();
			// Every skinned or plain mesh renderer of the villager goes to the villager baker, and
			// its shadow goes to the shadow baker.
			for(int j=0; j<rr.Length; j++){
				SkinnedMeshRenderer smr = rr[j]as SkinnedMeshRenderer;
				if(smr!=null){
					meshList.Add (smr.gameObject);
				}
				MeshRenderer mr = rr[j] as MeshRenderer;
				if(mr!=null){
					meshList.Add (mr.gameObject);
				}
			}
			shadowList.Add (vc.AddShadow (VisitMain.inst.shadow_inst));
			
			villagers.Add(vc);
		}
		VisitMain.inst.VBaker.AddDeleteGameObjects(meshList.ToArray(), null, true);
		VisitMain.inst.VBaker.Apply();
		VisitMain.inst.ShBaker.AddDeleteGameObjects(shadowList.ToArray(), null, true);
		VisitMain.inst.ShBaker.Apply();

		// Bounds of 10000 units per side keep the baked skinned meshes from being culled while
		// villagers roam anywhere in the scene.
		VisitMain.inst.vSkinnedMesh.localBounds = new Bounds(Vector3.zero, Vector3.one*10000);
		VisitMain.inst.shSkinnedMesh.localBounds = new Bounds(Vector3.zero, Vector3.one*10000);

		// The source models are hidden once copies have been made and baked.
		vtran.gameObject.SetActive (false);
	}

	public override void LoadUserBuildings()
	{
		homeBuilds = new List<KuniHomeBuild> ();
		
		List<userBuildData> lst = VisitMain.inst.profileData.kuniData.buildList;
		foreach (userBuildData ubd in lst) {
			// Each building goes into the block with the same slot; a building whose slot matches
			// no block is skipped.
			int slot = (int)ubd.kuni_slot;
			
			KuniGridBlock kgb = null;
			for(int t=0; t<blockGO.Count; t++){
				if(blockGO[t].slot==slot){
					kgb = blockGO[t];
					break;
				}
			}
			if(kgb!=null){
				KuniHomeBuild host = null;
				// IsNewBuild decides between creating a new building object and refreshing the one
				// the block already holds.
				if(kgb.IsNewBuild(ubd)){
					host = new KuniHomeBuild();
					host.userDat = ubd;
					host.data = DataMaster.instance.kuniData.GetBuildById(ubd.build_id);
					// The prefab path combines the build id and showLevel; for example, build 12
					// at showLevel 3 loads prefabs/buildings/kuni/bld12/bld_12_3.
					host.go = (GameObject)Instantiate (Resources.Load ("prefabs/buildings/kuni/bld"+ubd.build_id+"/bld_"+ubd.build_id + "_" + ubd.showLevel)) as GameObject;
					BoxCollider bc = host.go.AddComponent<BoxCollider>();
					bc.size = new Vector3(80, 80, 80);
					bc.center = new Vector3(0, 0, 0);
					kgb.isShowOnly = true;
					kgb.SetBuilding(host);
					kgb.build = host;
				}else{
					host = kgb.build;
					kgb.Refresh();
				}
				homeBuilds.Add(host);
			}
		}
		
		Bounds bound = new Bounds(new Vector3(-8115.171f, 0, -10552.82f),
			new Vector3(4100,50,4200));
		// The A* graph is recalculated over a fixed box after placement, so paths reflect the
		// buildings just added.
		AstarPath.active.UpdateGraphs (bound);
		
		// Each block with a placed building and sendBuilder set gets the next builderIndex, so
		// builders are numbered in block order.
		for(int i=0; i<blockGO.Count; i++){
			if(blockGO[i].build!=null&&blockGO[i].build.userDat!=null){
				if(blockGO[i].sendBuilder){
					blockGO[i].AddBuilder(builderIndex);
					builderIndex++;
				}
			}
		}
	}
	

	public void SelectBlockForInfo(GameObject block)
	{
		// Objects without a KuniGridBlock are ignored.
		KuniGridBlock kgb = block.GetComponent<KuniGridBlock> ();

		if (kgb != null) {
			HighlightOff();
			selBlock = kgb;
			if(selBlock.build!=null){
				ShowMenu(true);
			}else{
				// Tapping an empty block clears the selection instead of opening a menu.
				ClearSelect();
			}
		}
	}
	
	public override void ShowMenu(bool show)
	{
		// Acts only when no show or hide movement is under way (showDir 0), and only when the
		// visibility or the selected slot changes.
		if (showDir == 0) {
			if(menuIsUp!=show||selBlock==null||menuSlot!=selBlock.slot){
				if(show){
					if(selBlock.build!=null){
						csound.SeReq(45);
						menuSlot = selBlock.slot;
						List<string> kind = new List<string>();
						// Visit mode offers only the info button.
						kind.Add ("info");
						
						float padding = 50;
						float iconMesh = 100;
						
						// Icons are centred: with one icon, ofs is -75 and dist is 75, so it sits
						// at x = 0, and each extra icon adds 150.
						float ofs = -(kind.Count * (iconMesh + padding)) / 2;
						float dist = (iconMesh + padding) / 2;
						
						// Removes earlier menu icons but keeps the title child.
						foreach (Transform ch in kuniM.transform) {
							if (ch.gameObject.name != "title") {
								Destroy (ch.gameObject);
							}
						}

						for (int i = 0; i < kind.Count; i++) {
							GameObject res = (GameObject)Instantiate (Resources.Load ("prefabs/menup/kuni_" + kind [i])) as GameObject;
							res.transform.parent = kuniM.transform;
							res.transform.localPosition = new Vector3 (ofs + dist, -120, -20);
							xUIButton xbtn = res.GetComponent<xUIButton>();
							// Icon buttons send their actions to this screen object.
							xbtn.actionObject = gameObject;
							ofs += iconMesh + padding;
						}
					}

					showDir = 1;
					menuShowT = MENU_SHOW_TIME;
					if(selBlock!=null){
						shadowText st = kuniM.transform.Find("title").GetComponent<shadowText>();
						// The title shows the building's name followed by "Lv." and its displayed
						// level.
						st.SetText(selBlock.build.data.name+" Lv."+selBlock.build.userDat.showLevel);
					}
				}else {
					// Hiding plays sound 44 and starts the hide movement only when the menu is up,
					// but menuIsUp is updated either way.
					if(menuIsUp){
						csound.SeReq(44);
						showDir = -1;
						menuShowT = MENU_SHOW_TIME;
					}
				}
				menuIsUp = show;
			}
		}
	}
	
	public void ReturnToHome()
	{
	}
}
