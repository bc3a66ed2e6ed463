/*
 * Builds and runs the village home screen. Init loads one of three scene and block prefabs by
 * castle level and parents them under the "/kuni" object. It then collects the grid blocks, places
 * the user's buildings in them and spawns villagers, whose meshes are merged into shared vertex
 * and shadow bakers. Update refreshes the shield countdown about once a second. OnDestroy hides
 * the baked meshes and the kuni root and destroys both loaded prefabs, while SetDefense requests
 * defense data before switching level.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;
using System;

public class UIScreenHome : UIScreenHomeCommon
{
	public shadowText shield_text;
	public GameObject shield_go;

	public UIScreenHome() { }

	/// <summary>
	/// Set while the shield purchase dialog is open so AddShield cannot open a second one; only the
	/// dialog callback clears it.
	/// </summary>
	bool isDialogOpen = false;
	/// <summary>
	/// Seconds left until the next shield text refresh.
	/// </summary>
	float inc_timer = 1f;

	public override void Init(){
		base.Init();

		Header = main.Header;

		MenuMain.inst.vbaked.SetActive(true);
		MenuMain.inst.shbaked.SetActive(true);

		blockGO = new List<KuniGridBlock>();
		kuniGO = GameObject.Find("/kuni");

		SceneNum = 1;

		// Castle level 9 and up uses scene 3, 5 to 8 uses scene 2, and anything lower uses scene
		// 1; castle 6, for example, loads scene2 and blocks2.
		if(DataManager.inst.KuniPower.kuni_castle > 8) SceneNum = 3;
		else if(DataManager.inst.KuniPower.kuni_castle > 4) SceneNum = 2;
		else SceneNum = 1;

		//Загружаем сцену
		scene = Instantiate(Resources.Load("prefabs/buildings/kuni/scene" + SceneNum)) as GameObject;
		blocks = Instantiate(Resources.Load("prefabs/buildings/kuni/blocks" + SceneNum)) as GameObject;

		scene.transform.parent = kuniGO.transform;
		blocks.transform.parent = kuniGO.transform;

		//конвертируем дефолтную позицию и поворот
		scene.transform.localPosition = new Vector3(0, -20, 0);
		scene.transform.localEulerAngles = new Vector3(0, 180, 0);
		scene.transform.localScale = new Vector3(10, 10, 10);

		blocks.transform.localPosition = new Vector3(0, 0, 0);
		blocks.transform.localScale = new Vector3(1, 1, 1);
		blocks.transform.localEulerAngles = new Vector3(0, 0, 0);

		// Only children named block0 to block199 that carry a KuniGridBlock are kept, so blockGO
		// is ordered by that number.
		for(int i = 0; i < 200; i++){
			Transform t = blocks.transform.Find("block" + i);
			if(t != null){
				KuniGridBlock kgb = t.GetComponent<KuniGridBlock>();
				if(kgb != null){
					blockGO.Add(kgb);
				}
			}
		}

		// The hidden position is 300 units below the prefab position, and the menu starts hidden.
		kuniMshowV = kuniM.transform.localPosition;
		kuniMhideV = kuniMshowV;
		kuniMhideV.y = kuniMshowV.y - 300;

		kuniM.transform.localPosition = kuniMhideV;

		// The builder panel moves right and the defense button moves left by the same screen
		// margin.
		builderbg.transform.position += Vector3.right * MenuMain.MarginAdd;
		SetDefenseButton.transform.position -= Vector3.right * MenuMain.MarginAdd;

		//покрывашка
		bcolor = new Color(0.2f,0.2f,0.2f,0);
		barrier.color = bcolor;
		barrier.gameObject.SetActive(false);

		//Загружаем и отображаем здешние постройки
		LoadUserBuildings();

		// The bakers are cleared first so that LoadVillagers merges only the new villager meshes.
		main.VBaker.ClearMesh();
		main.ShBaker.ClearMesh();
		LoadVillagers();

		// The source templates are hidden once copied, leaving only the baked copies visible.
		Transform modelsV = main.vbaked.transform.Find("models");
		modelsV.gameObject.SetActive(false);

		main.shadow_inst.SetActive(false);

		//Shield part
		shield_go.transform.position += MenuMain.MarginAdd * Vector3.right;
		SetShieldText();
	}

	void Update(){
		inc_timer -= Time.deltaTime;
		if(inc_timer < 0){
			SetShieldText();
			inc_timer = 1f;
		}
	}

	void SetShieldText(){
		// Remaining shield seconds equal the stored shield minus the seconds since userData.time.
		// For example, shield 3600, stored time 100 and Time.time 160 give 3540. Zero or less
		// shows the NONE2 text.
		int shield = DataManager.inst.shield - (int)(Time.time - DataMaster.instance.userData.time);
		if(shield <= 0){
			shield_text.SetText(LocalStrings.getText ("NONE2"));
		}else{
			shield_text.SetText(xUtil.GetTimeRemainString2((float)shield, false));
		}
	}

	protected override void OnDestroy(){
		base.OnDestroy();

		if(MenuMain.inst != null){
			MenuMain.inst.vbaked.SetActive(false);
			MenuMain.inst.shbaked.SetActive(false);
		}

		if(kuniGO != null) kuniGO.SetActive(false);

		if(blocks != null){
			Destroy(blocks);
			blocks = null;
		}

		if(scene != null){
			Destroy(scene);
			scene = null;
		}
	}

	protected override void LoadAnimals()
	{
		animals = new List<AnimalController>();

		int n;
		n = 3;

		GameObject[] ants = new GameObject[4];
		
		Transform modelsV = main.vbaked.transform.Find("models");	
		ants[0] = modelsV.Find("fox").gameObject;
		ants[1] = modelsV.Find("deer").gameObject;
		ants[2] = modelsV.Find("rabbit").gameObject;
		ants[3] = modelsV.Find("wolf").gameObject;
		
		List<GameObject> goV = new List<GameObject>();
		List<GameObject> goS = new List<GameObject>();

		// Three animals, each drawn from four templates. Each type gets its own RUN_MAX, and every
		// type has a WALK_MAX of 50.
		for (int i=0;i<n;i++)
		{
			int rnd_animal = UnityEngine.Random.Range(0, ants.Length);
			GameObject go1 = (GameObject)GameObject.Instantiate(ants[rnd_animal]);
			go1.transform.parent = scene.transform;

			AnimalController animalController = go1.AddComponent<AnimalController>();
			switch(rnd_animal){
			case 0:
				animalController.RUN_MAX = 310;
				animalController.WALK_MAX = 50;

				break;
			case 1:
				animalController.RUN_MAX = 290;
				animalController.WALK_MAX = 50;

				break;
			case 2:
				animalController.RUN_MAX = 270;
				animalController.WALK_MAX = 50;

				break;
			case 3:
				animalController.RUN_MAX = 270;
				animalController.WALK_MAX = 50;

				break;
			}

			// Objects with skinned and plain mesh renderers go to the vertex baker, and shadows go
			// to the shadow baker; Apply runs once after everything is added.
			Renderer[] gg = go1.GetComponentsInChildren<Renderer>();
			for(int j=0;j<gg.Length;j++)
			{
				SkinnedMeshRenderer rr = gg[j] as SkinnedMeshRenderer;
				if (rr != null){
					goV.Add(rr.gameObject);
				}
				MeshRenderer rr2 = gg[j] as MeshRenderer;
				if (rr2 != null){
					goV.Add(rr2.gameObject);
				}
			}

			goS.Add(animalController.AddShadow(main.shadow_inst));

			animals.Add(animalController);
		}

		main.VBaker.AddDeleteGameObjects(goV.ToArray(),null, true);
		main.VBaker.Apply();

		main.ShBaker.AddDeleteGameObjects(goS.ToArray(),null, true);
		main.ShBaker.Apply();
	}

	protected override void LoadVillagers(){
		villagers = new List<VillagerController>();
		int n = 15;
		GameObject[] ants = new GameObject[2];
		
		Transform modelsV = main.vbaked.transform.Find("models");	
		ants[0] = modelsV.Find("villager_m").gameObject;
		ants[1] = modelsV.Find("villager_f").gameObject;
		
		List<GameObject> goV = new List<GameObject>();
		List<GameObject> goS = new List<GameObject>();

		for (int i=0;i<n;i++)
		{
			Vector3 v = new Vector3(0, 0f, 0);

			bool okPos = false;
			// Positions are redrawn until one lies outside every building, so buildings must
			// already be loaded.
			do{
				v = GetRandomVillagePosition();
				okPos = !CheckPointInsideBuilding(v);
			}while(!okPos);

			GameObject go1 = (GameObject)GameObject.Instantiate(ants[UnityEngine.Random.Range(0, ants.Length)]);
			go1.transform.position = v;
			go1.transform.parent = scene.transform;

			VillagerController vc = go1.AddComponent<VillagerController>();
			Renderer[] gg = go1.GetComponentsInChildren<Renderer>();
			for(int j=0;j<gg.Length;j++)
			{
				SkinnedMeshRenderer rr = gg[j] as SkinnedMeshRenderer;
				if (rr != null){
					goV.Add(rr.gameObject);
				}
				MeshRenderer rr2 = gg[j] as MeshRenderer;
				if (rr2 != null){
					goV.Add(rr2.gameObject);
				}
			}		

			goS.Add(vc.AddShadow(main.shadow_inst));

			villagers.Add(vc);
		}

		main.VBaker.AddDeleteGameObjects(goV.ToArray(),null, true);
		main.VBaker.Apply();

		main.ShBaker.AddDeleteGameObjects(goS.ToArray(),null, true);
		main.ShBaker.Apply();

		Bounds oldBounds;
		// A very large local bounds box keeps the merged skinned meshes from being culled as
		// characters move.
		oldBounds = new Bounds(Vector3.zero, Vector3.one * 500000f);

		main.vSkinnedMesh.localBounds = oldBounds;
		main.shSkinnedMesh.localBounds = oldBounds;

		main.vSkinnedMesh.gameObject.layer = 9;
		main.shSkinnedMesh.gameObject.layer = 9;
	}

	public override void InitFadeOut(){
		base.InitFadeOut();

		buildListShowing = true;

		// On fade-out, each block hides its buttons.
		if(blockGO != null){
			for(int i = 0; i < blockGO.Count; i++){
				if(blockGO[i] != null){
					blockGO[i].HideButtons();
				}
			}
		}
	}

	public override void LoadUserBuildings()
	{
		homeBuilds = new List<KuniHomeBuild>();

		List<userBuildData> temp = DataMaster.instance.userData.kuniData.buildList;

		foreach(userBuildData item in temp){
			int ind = (int)item.kuni_slot;
			KuniGridBlock kgb = null;
			// Linear search for the block whose slot matches kuni_slot. A build with no matching
			// block is skipped and does not enter homeBuilds.
			for(int i = 0; i < blockGO.Count; i++){
				if(blockGO[i].slot == ind){
					kgb = blockGO[i];
					break;
				}
			}
			if(kgb != null){
				KuniHomeBuild khb = null;
				// A new build loads its prefab by id and shown level; id 3 at level 2 loads
				// "prefabs/buildings/kuni/bld3/bld_3_2". It also gets an 80-unit box collider. An
				// existing build keeps its object and only gets new data and a refresh.
				if(kgb.IsNewBuild(item)){
					khb = new KuniHomeBuild();

					khb.userDat = item;
					khb.data = DataMaster.instance.kuniData.GetBuildById(item.build_id);

					khb.go = Instantiate(Resources.Load("prefabs/buildings/kuni/bld" + item.build_id + "/bld_" + item.build_id + "_" + item.showLevel)) as GameObject;

					BoxCollider bc = khb.go.AddComponent<BoxCollider>();
					bc.size = new Vector3(80, 80, 80);
					bc.center = new Vector3(0, 0, 0);

					kgb.SetBuilding(khb);
					kgb.build = khb;
				}else{
					khb = kgb.build;

					khb.userDat = item;
					kgb.Refresh();
				}

				homeBuilds.Add(khb);
			}
		}

		// Rebuilds the pathfinding graphs over this fixed area after building changes.
		Bounds guo = new Bounds(new Vector3(-8245, 0, -10514), new Vector3(8000, 50, 8000));
		AstarPath.active.UpdateGraphs(guo);

		// Shown as busy builders over total builders.
		builderText.SetText(DataManager.inst.KuniPower.kuni_builder_busy + "/" + DataManager.inst.KuniPower.kuni_builder);

		// Blocks flagged sendBuilder get a builder. builderIndex is not reset here, so it keeps
		// counting across calls.
		for(int i = 0; i < blockGO.Count; i++){
			if(blockGO[i].build != null && blockGO[i].build.userDat != null && blockGO[i].sendBuilder){
				blockGO[i].AddBuilder(builderIndex);
				builderIndex++;
			}
		}
	}

	public void AddShield(){
		if(isDialogOpen){
			return;
		}

		isDialogOpen = true;

		// The callback clears the flag whatever result the dialog returns.
		OpenDialog("DLGPurchaseShield", delegate(int r) {
			isDialogOpen = false;
		}, null);
	}

	public void SetDefense(){
		// Notifies the tab-change listener only if one is subscribed.
		if(MenuMain.inst.OnChageTab != null) MenuMain.inst.OnChageTab("setdefense");
		DataRequest request = new DataRequest (DataRequest.REQUEST_NAME.GET_DEFENSE);
		memberRequestParam param = new memberRequestParam ();
		request.SetParam (param);
		request.dataObject = DataMaster.instance.defenseData;
		// The response handler is passed by its string name, so renaming onGetDefenseData needs
		// the same change here.
		DataControl.inst.StartRequest (request, gameObject, "onGetDefenseData", null, null, true);
	}

	/// <summary>
	/// Called through the request started in SetDefense once the defense data has arrived.
	/// </summary>
	protected void onGetDefenseData(){
		main.LoadLevel ("SetDefense");
	}
}
