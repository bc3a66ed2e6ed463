/*
 * Adds one tile per owned evolution material. Each tile shows the count as x plus the number, the
 * name when the system data knows the id, and a texture named from the id padded to four digits,
 * applied to a per-tile material copy.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIEvoSozaiListScroll : xUIScroll{

	// Use this for initialization
	protected override void InsertCanvasData(){
		List<userEvoData> tmpDat = DataMaster.instance.userData.evosozai;
		GameObject pref = Resources.Load("prefabs/util/evosozai_list_base") as GameObject;

		float x = -225;
		float y = -50;
		for(int i = 0; i < tmpDat.Count; i++){ 
			GameObject newSozai = (GameObject)GameObject.Instantiate (pref);
            newSozai.transform.parent = canvas.transform;
			newSozai.transform.localPosition = new Vector3(x, y, -5);

			newSozai.transform.Find("snum").GetComponent<shadowText>().SetText("x"+tmpDat[i].count);
			evosozaiDataObject tmpff = DataMaster.instance.systemData.GetSozaiDataById(tmpDat[i].evosozai_id);
			if(tmpff != null){
				newSozai.transform.Find("sname").GetComponent<shadowText>().SetText(tmpff.name);
			}

			Material newMat = new Material(newSozai.GetComponent<Renderer>().sharedMaterial);
			Texture tex = DownloadManager.LoadTexture("images/monster/evosozai/evo_" + tmpDat[i].evosozai_id.ToString("D4"), 1, false);
			newMat.mainTexture = tex;
			newSozai.GetComponent<Renderer>().material = newMat;
			
			// Tiles step 112.5 right from -225. After 225 the next x is 337.5, which passes 240,
			// so each row holds five tiles and rows are 132.5 apart.
			x += 112.5f;
			if(x > 240){
				x = -225;
				y -= 132.5f;
			}
		}
	}
}
