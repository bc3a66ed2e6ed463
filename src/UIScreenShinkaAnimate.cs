/*
 * Plays the evolution animation for the character in DataMaster.instance.shinkaData, then loads
 * ScreenShinkaResult. Init builds the base card, a rotating circle material tinted by element, and
 * one "Sac" object for each non-zero material id in evolve entry selEvolve, spaced evenly on a
 * ring of radius dis. Proc runs a step machine timed by elap: it waits 0.5 s, then fades in the
 * card and circle over 0.5 s and activates the ring objects. After that it calls Animate each
 * frame until Animate returns true. Animate pulls the ring inward, absorbs each object in turn,
 * and then flashes and swaps in the evolved character's texture. Every phase resets elap to zero
 * when it ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIScreenShinkaAnimate : UIScreenCard {

	float elap;
	bool didTransition;
	int selEvolve;

	public Material[] elemMats;


	float dis = 2000;

	public override void Init() {
		base.Init();

		elap = 0;
		didTransition = false;

		card = new CardManager();
		card.Init(DataMaster.instance.shinkaData.base_char_id, 0, DataMaster.instance.shinkaData.base_char_level);

		int elemid = card.data.element;
		elementDataObject eleObj = DataMaster.instance.systemData.GetElementDataByID(elemid);

		// The evolution target and the material ids both come from the same evolve entry,
		// selEvolve.
		int end_char = card.data.evolve[selEvolve].evolve_targetid;
		int[] matA = card.data.evolve[selEvolve].evolve_ids;


		base_pic = transform.FindChild("base_pic").gameObject;
		based = transform.FindChild("base_pic/charBigImage").gameObject;
		BGC = transform.FindChild("darkhold/Dark").gameObject;

		MakBigCard(base_pic.transform);

		// elemMats is indexed by element_id, so it needs one entry for each element id in use. The
		// switch only sets circle textures for ids 0 to 4; any other id keeps the texture of the
		// copied material.
		darkSpr = new Material(elemMats[eleObj.element_id]);

		switch (eleObj.element_id) {
		case 0:
			darkSpr.mainTexture = DownloadManager.LoadTexture("images/mcircle/mcirc_fire");
			break;
		case 1:
			darkSpr.mainTexture = DownloadManager.LoadTexture("images/mcircle/mcirc_water");
			break;
		case 2:
			darkSpr.mainTexture = DownloadManager.LoadTexture("images/mcircle/mcirc_earth");
			break;
		case 3:
			darkSpr.mainTexture = DownloadManager.LoadTexture("images/mcircle/mcirc_light");
			break;
		case 4:
			darkSpr.mainTexture = DownloadManager.LoadTexture("images/mcircle/mcirc_dark");
			break;
		}


		// Copies of shared materials are used so that later texture and alpha changes affect only
		// these renderers.
		baseSpr = new Material(based.GetComponent<Renderer>().sharedMaterial);
		darkCol = darkSpr.color;

		based.GetComponent<Renderer>().material = baseSpr;
		BGC.GetComponent<Renderer>().material = darkSpr;

		befMat = new Material(based.GetComponent<Renderer>().sharedMaterial);

		// D7 pads the id to seven digits, for example 123 becomes "0000123".
		before = DownloadManager.LoadTexture("images/monster/detail/pic_" + DataMaster.instance.shinkaData.base_char_id.ToString("D7"));
		befMat.mainTexture = before;
		based.GetComponent<Renderer>().material = befMat;


		List<int> tmpad = new List<int>();



		// Zero ids are skipped, so the ring holds one object for each non-zero material id.
		for (int i = 0; i < matA.Length; i++) {
			if (matA [i] != 0) {
				tmpad.Add(matA [i]);
			}
		}

		sac = new GameObject[tmpad.Count];

		for (int i = 0; i < sac.Length; i++) {
			// The angle is i*(360/n)+Rot. With 4 objects the angles are 0, 90, 180 and 270
			// degrees. Each object is placed at radius dis (2000 at this point), at z -10.
			Vector3 goalPos = Quaternion.Euler(0, 0, i * (360f / sac.Length) + Rot) * Vector3.up * dis + new Vector3(0, 0, -10);
			sac [i] = Instantiate(Resources.Load("FXs/Sac"), goalPos, Quaternion.identity) as GameObject;
			Material newMat = (sac [i].GetComponent<Renderer>()).material as Material;
			// D4 pads the material id to four digits, for example 45 becomes "0045".
			newMat.mainTexture = DownloadManager.LoadTexture("images/monster/evosozai/evo_" + tmpad[i].ToString("D4"));
		}




		after = DownloadManager.LoadTexture("images/monster/detail/pic_" + end_char.ToString("D7"));

		charCardDataObject charObj = DataMaster.instance.charData.GetCardDataByID(end_char);

		rarityDataObject rateObj = DataMaster.instance.systemData.GetRarityObjectByID(charObj.rarity);

		// If rdesc does not parse, TryParse sets afterStars to 0.
		int.TryParse(rateObj.rdesc, out afterStars);
		Debug.Log("afterStars " + afterStars + " " + rateObj.rdesc);
		// The circle and card start fully transparent; step 1 of Proc fades them in.
		darkCol.a = 0;
		darkSpr.color = darkCol;
		base_pic.SetExAlpha(0);

	}

	bool Animate() {
		// With no material objects, Animate jumps straight to the final flash phase.
		if (sac.Length < 1) {
			currentCard = sac.Length;
		}
		// In the final phase, the card fades out during elap 0–1 s and fades back in with the
		// evolved texture, reaching full opacity at 2 s. The phase ends at 4 s. The XLFlash null
		// check means the flash and sound are spawned only once.
		if (currentCard == sac.Length) {

			if (elap < 4.0f) {
				if (!XLFlash) {
					XLFlash = Instantiate(Resources.Load("FXs/evolPuf"), new Vector3(0, 0, -12), Quaternion.identity) as GameObject;
					csound.SeReq(79);
					base_pic.transform.localScale = new Vector3(0.46875f, 0.46875f, 1);
				}
				if (elap < 1.0f) {
					base_pic.SetExAlpha(Mathf.Clamp01(1 - elap));
				} else {
					if (!afterDone) {
						befMat.mainTexture = after;
						based.GetComponent<Renderer>().material = befMat;
						SetRarityStars(afterStars);
					}
					base_pic.SetExAlpha(Mathf.Clamp01(elap - 1));
				}
				return false;

			} else {
				Debug.LogWarning("powerup finished");
				return true;
			}
		}

		// In the gather phase, the radius eases from 1000 to 200 over 2 s. The ring is then
		// snapped to radius 200 and currentCard moves from -1 to 0.
		if (currentCard < 0) {
			if (elap < 2) {
				float rng = TweenFunc.easeOutCirc(0, 1, elap / 2);
				dis = Mathf.SmoothStep(1000, 200, rng);
				for (int i = 0; i < sac.Length; i++) {
					Vector3 goalPos = Quaternion.Euler(0, 0, i * (360f / sac.Length) + Rot) * Vector3.up * dis + new Vector3(0, 0, -10);
					sac [i].transform.position = goalPos;
				}
			} else {
				for (int i = 0; i < sac.Length; i++) {
					Vector3 goalPos = Quaternion.Euler(0, 0, i * (360f / sac.Length) + Rot) * Vector3.up * 200 + new Vector3(0, 0, -10);
					sac [i].transform.position = goalPos;
				}
				currentCard++;
				elap = 0;
			}
			return false;
		}

		// Each object falls from radius 200 to the centre over 0.2 s. It is then hidden, gets a
		// hit effect parented to it, and the next object begins.
		if (elap < 0.2f) {


			dis = TweenFunc.easeInCirc(200, 0, Mathf.Clamp01(elap / 0.2f));
			Vector3 goalPos = Quaternion.Euler(0, 0, currentCard * (360f / sac.Length) + Rot) * Vector3.up * dis + new Vector3(0, 0, -10);
			sac [currentCard].transform.position = goalPos;
			if (currentCard > 0) {

				// From the second object on, the card shrinks from scale 0.46875 to 0.42 over the
				// same 0.2 s.
				base_pic.transform.localScale = Vector3.Lerp(new Vector3(0.46875f, 0.46875f, 1), new Vector3(0.42f, 0.42f, 1), Mathf.Clamp01(elap / 0.2f));
			}
		} else {
			sac [currentCard].GetComponent<Renderer>().enabled = false;

			GameObject par = Instantiate(Resources.Load("FXs/sporeHit"), new Vector3(0, 0, -10), Quaternion.identity) as GameObject;
			csound.SeReq(24);
			par.transform.parent = sac [currentCard].transform;

			currentCard++;
			elap = 0;
		}
		return false;
	}


	/// <summary>
	/// Destroys the spawned objects and the card before the screen changes.
	/// </summary>
	void clearAll() {
		for (int i = 0; i < sac.Length; i++) {
			UnityEngine.Object.Destroy(sac [i]);
		}
		UnityEngine.Object.Destroy(base_pic);
	}

	float bgrot;

	public override void Proc() {
		base.Proc();
		elap += Time.deltaTime;
		// The background circle turns at 30 degrees per second; the angle is kept within 0–360.
		bgrot += 30 * Time.deltaTime;
		while (bgrot > 360)
			bgrot -= 360;

		BGC.transform.localEulerAngles = new Vector3(0, 0, bgrot);

		switch (step) {
		case 0:
			if (elap>0.5f) {
				++step;
				elap = 0;
				csound.SeReq(23);
			}
				break;
		case 1:
			float m = Mathf.Clamp01(elap / 0.5f);
			darkCol.a = m * 0.3f;
			base_pic.SetExAlpha(m);
			darkSpr.color = darkCol;
			if (elap > 0.5f) {
				base_pic.SetExAlpha(1);
				++step;
				elap = 0;
				for (int i = 0; i < sac.Length; i++) {
					sac [i].SetActive(true);
				}
			}
				break;
		case 2:

			if (Animate()) {
				// Animate keeps returning true after it finishes, so didTransition makes sure the
				// cleanup and screen load happen only once.
				if (!didTransition) {
					didTransition = true;

					clearAll();
					main.LoadScreen("ScreenShinkaResult");
				}
			}
				break;
		}
	}


	/// <summary>
	/// A value of -1 means the gather phase; values 0 to n-1 index the object being absorbed, and n
	/// means the final phase.
	/// </summary>
	int currentCard = -1;

	int afterStars = 1;
    int step;
    GameObject based;
	GameObject BGC;
	Material darkSpr;
	Material baseSpr;
	Material befMat;
	GameObject XLFlash;

    GameObject base_pic;
	Texture before;
	Texture after;
	float Rot;
	Color darkCol = new Color(1, 1, 1, 1);
    GameObject[] sac;
	bool afterDone;
}
