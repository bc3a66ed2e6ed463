/*
 * Scatters one tree in each quarter of a 100-by-100 local area, choosing from a template set
 * picked by bgn. AddTrees runs once per Init. Templates come from baked models in scenes 1 and 4,
 * or from Resources otherwise. GenInQuad instantiates a tree, scales and turns it, and attaches a
 * shadow.
 */
using UnityEngine;
using System.Collections.Generic;

public class TreeBuilding : MapBuilding {
public List<GameObject> treeGO;
public List<GameObject> shadows;
private GameObject[] tobjs;
private bool treesAdded = false;

public override void Init()
{
	base.Init();
	treeGO = new List<GameObject>();
	shadows = new List<GameObject>();
	treesAdded = false;
}

public void AddTrees(int bgn, int treeN) {
	if (treesAdded) return;
	treesAdded = true;

	// Any bgn outside 1–4 becomes 1, except 6. For example, 5 becomes 1.
	if (bgn <= 0 || bgn > 4) {
		if (bgn != 6) bgn = 1;
	}

	int nobj = 2; 
	// In a baked scene, the template count is the child count of "models" at index bgn-1, so bgn 6
	// needs at least six baked sets.
	if (GameCurrentData.SceneID == 1 && HomeMain.home.tsbaked.Length > 0) nobj = HomeMain.home.tsbaked[bgn-1].transform.Find("models").childCount;
	if (GameCurrentData.SceneID == 4 && ReplayMain.replay.tsbaked.Length > 0) nobj = ReplayMain.replay.tsbaked[bgn-1].transform.Find("models").childCount;
	tobjs = new GameObject[nobj];

	if (GameCurrentData.SceneID == 1 && HomeMain.home.tsbaked != null && HomeMain.home.tsbaked.Length > 0) {
		for (int j=0; j<nobj; j++) {
			tobjs[j] = HomeMain.home.tsbaked[bgn-1].transform.Find("models/tr_"+bgn+"_"+(j+1)).gameObject;
		}
	}
	else if (GameCurrentData.SceneID == 4 && ReplayMain.replay.tsbaked != null && ReplayMain.replay.tsbaked.Length > 0) {
		for (int j=0; j<nobj; j++) {
			tobjs[j] = ReplayMain.replay.tsbaked[bgn-1].transform.Find("models/tr_"+bgn+"_"+(j+1)).gameObject;
		}
		
	}
	else {
		// The fallback loads exactly two prefabs, matching the default nobj of 2.
		tobjs[0] = (GameObject) Resources.Load("stage/trees/tr_"+bgn+"_1");
		tobjs[1] = (GameObject) Resources.Load("stage/trees/tr_"+bgn+"_2");
	}


	GenInQuad(5, 5, 45, 45, nobj);
	GenInQuad(45, 5, 95, 45, nobj);
	GenInQuad(5, 45, 45, 95, nobj);
	GenInQuad(45, 45, 95,  95, nobj);
}

void GenInQuad(float minx, float miny, float maxx, float maxy, int treect) {
	int smin = 1;
	// smin is 1, so each quad gets one tree scaled 1.1–1.5.
	for (int i=0; i<smin; i++) {
			// Keeps trees 10 units inside the quad. For example, a 5–45 quad places them in 15–35.
			Vector3 rndp = new Vector3(UnityEngine.Random.Range(minx+10, maxx-10), 0, UnityEngine.Random.Range(miny+10, maxy-10));
			GameObject treego = Instantiate(tobjs[UnityEngine.Random.Range(0,treect)]);
			float scl = 1f;
			if (smin==1) {
				scl = UnityEngine.Random.Range(1.1f, 1.5f);
			}
			else scl = UnityEngine.Random.Range(0.7f, 0.9f);
			treego.transform.parent = this.transform;
			treego.transform.localScale = new Vector3(scl, scl, scl);
			treego.transform.localPosition = rndp;
			treego.transform.localEulerAngles = new Vector3(270, UnityEngine.Random.Range(0, 360), 0);
			
			treeGO.Add(treego);

			Transform shadow = treego.transform.Find("shadow");
			if (shadow != null) {
				GameObject gobj=null;
				if (GameCurrentData.SceneID == 1) {
					gobj = Instantiate(HomeMain.home.shadow_inst);
				}
				else if (GameCurrentData.SceneID == 4) {
					gobj = Instantiate(ReplayMain.replay.shadow_inst);
				}
				else {
					gobj = Instantiate(GamePreloaded.instance.shadows[0]);
				}
				gobj.transform.parent = shadow;
				gobj.transform.localPosition = new Vector3(0, 0, 0);
				gobj.transform.localScale = Vector3.one;
				shadows.Add(gobj);
				if (GameCurrentData.SceneID == 1 || GameCurrentData.SceneID == 4) {
					// In scenes 1 and 4 the shadow node is moved under the building itself.
					shadow.parent = this.transform;
				}
			}
	}

}

}
