/*
 * Shows the daily login bonus calendar. Start gathers the day panels and requests the "daily"
 * outcome. The reply marks earlier days done, stamps today's panel and places each day's present
 * icon on its panel. Proc then runs a timed sequence held in work: the stamp animation, two short
 * pauses, then the touch prompt. Touching opens a present popup with today's icon and amount, and
 * closing that popup closes this one.
 */
using UnityEngine;
using System.Collections.Generic;

public class DLGLoginBonus : CommonPopup
{
	public GameObject bonusbg;
	List<GameObject> bpanels;
	public GameObject touch;
	public ParticleSystem sparks;
	outcomeDataObject outcomeDat;
	Vector3 origPos;
	public exSprite picon;
	public shadowText ptext;
	bool touchDone;
	/// <summary>
	/// Setting work resets elap, so each stage of Proc times itself from when that stage began.
	/// </summary>
	int _work;
	int work
	{
		set {
			_work = value;
			elap = 0;
		}
		get {
			return _work;
		}
	}
	int checkIndex;
	GameObject hitday;
	exSprite hitdaySpr;
	float dt, elap;
	int nowNum = 1;
	Texture nowTex;
	bool getseplayed;

	protected override void Start()
	{
		base.Start();
		
		bpanels = new List<GameObject>();
		// Panels are found by the names bonus0, bonus1 and onward, and the search stops at the
		// first missing index, so the names must run consecutively from 0.
		for(int i=0; i<999; i++) {
			Transform t = bonusbg.transform.Find("bonus"+i);
			if(t != null) {
				bpanels.Add(t.gameObject);
			} else {
				break;
			}
		}
		sparks.gameObject.SetActive(false);
		touch.SetActive(false);

		GetDailyData();
	}
	
	public override void FinishPopup ()
	{
		base.FinishPopup ();
	
	}
	
	void GetDailyData()
	{
		outcomeRequestParam p = new outcomeRequestParam();
		p.key1 = "daily";
		p.key2 = string.Empty;
		DataRequest dr = new DataRequest(DataRequest.REQUEST_NAME.MEMBER_OUTCOME);
		dr.SetParam(p);
		outcomeDat = new outcomeDataObject();
		dr.dataObject = outcomeDat;
		
		DataControl.inst.StartRequest(dr, gameObject, "cbGetOutcomeOK", null, null);
	}
	
	void cbGetOutcomeOK()
	{
		DataManager.inst.outcomeDic["daily"] = "1";
		
		// value is the one-based day from the server. Value 3 gives checkIndex 2: panels 0 and 1
		// get a done mark and panel 2 gets the stamp. A value of 0 or less leaves hitday null, so
		// no stamp is placed.
		checkIndex = outcomeDat.value-1;
		csound.SeReq(87);
		if(checkIndex >= 0) {
			GameObject donePrefab = (GameObject)Resources.Load("prefabs/util/getbonusdone");
			hitday = (GameObject)(GameObject.Instantiate(Resources.Load("prefabs/util/getbonus")));
			for(int i=0; i<checkIndex; i++) {
				GameObject go = GameObject.Instantiate(donePrefab) as GameObject;
				go.transform.parent = bpanels[i].transform;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = new Vector3(0,0,-50);
			}

			hitday.transform.parent = bpanels[checkIndex].transform;
			hitday.transform.localScale = Vector3.one*5;
			hitday.transform.localPosition = new Vector3(0,0,-80);
			hitdaySpr = hitday.GetComponent<exSprite>();
			hitday.SetActive(false);
			// The sparks sit one unit further along z than the stamp.
			sparks.transform.position = hitday.transform.position + Vector3.forward;
		}

		LoadPresentIcons();
	}

	/// <summary>
	/// Puts one stamp_image per present on the panel with the same index, so there must be at least
	/// as many panels as presents. A bundled pr_ texture named by present_id is used when it loads.
	/// Otherwise an icon is downloaded according to ptype, and an unlisted ptype keeps the prefab's
	/// material.
	/// </summary>
	void LoadPresentIcons()
	{
		for(int i=0; i<outcomeDat.presents.Count; i++) {
			GameObject go = GameObject.Instantiate(Resources.Load("prefabs/util/stamp_image")) as GameObject;
			Texture t = Resources.Load("images/present/pr_"+outcomeDat.presents[i].present_id) as Texture;
			if(t == null) {
				if(outcomeDat.presents[i].ptype == (int)DataManager.DmPresent.MONSTER) {
					Material matm = new Material(go.GetComponent<Renderer>().sharedMaterial);
					matm.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_"+outcomeDat.presents[i].pkey.ToString("D7"), 1, false);
					go.GetComponent<Renderer>().material = matm;
				} else if(outcomeDat.presents[i].ptype == (int)DataManager.DmPresent.COIN) {
					Material matm = new Material(go.GetComponent<Renderer>().sharedMaterial);
					matm.mainTexture = DownloadManager.LoadTexture("images/present/pr_"+30, 1, false);
					go.GetComponent<Renderer>().material = matm;
				}
				else if(outcomeDat.presents[i].ptype == (int)DataManager.DmPresent.POINT) {
					Material matm = new Material(go.GetComponent<Renderer>().sharedMaterial);
					matm.mainTexture = DownloadManager.LoadTexture("images/present/pr_"+246, 1, false);
					go.GetComponent<Renderer>().material = matm;
				}
				else if(outcomeDat.presents[i].ptype == (int)DataManager.DmPresent.RING) {
					Material matm = new Material(go.GetComponent<Renderer>().sharedMaterial);
					matm.mainTexture = DownloadManager.LoadTexture("images/present/pr_"+247, 1, false);
					go.GetComponent<Renderer>().material = matm;
				}
			} else {
				Material matm = new Material(go.GetComponent<Renderer>().sharedMaterial);
				matm.mainTexture = t as Texture;
				go.GetComponent<Renderer>().material = matm;
			}
			// Today's icon and amount are kept for the present popup opened on touch.
			if(i == checkIndex) {
				nowTex = go.GetComponent<Renderer>().material.mainTexture;
				nowNum = outcomeDat.presents[i].pamount;
			}
			shadowText stxt = go.transform.Find("text").GetComponent<shadowText>();
			// Amounts above 1 show as "+N"; an amount of 1 or less shows no text.
			if(outcomeDat.presents[i].pamount > 1) {
				stxt.SetText("+"+outcomeDat.presents[i].pamount.ToString());
			}else{
				stxt.SetText(string.Empty);
			}
			go.transform.parent = bpanels[i].transform;
			go.transform.localPosition = Vector3.forward * -5;
			go.transform.localScale = Vector3.one;
		}

		// With a stamp the sequence starts at the animation stage; without one it goes straight to
		// the pauses.
		if(hitday != null) {
			work = 1;
			hitday.SetActive(true);
		} else {
			work = 2;
		}
	}

	/// <summary>
	/// Stage 1 animates the stamp until AnimateCheck advances it. Stage 2 waits 0.1 s. Stage 3
	/// waits another 0.1 s, then shows the touch prompt and refreshes the header's user data. At
	/// stage 4 nothing more happens.
	/// </summary>
	public override void Proc()
	{
		base.Proc();

		dt = Time.deltaTime;
		switch(work) {
		case 1:
			AnimateCheck();
			break;
		case 2:
			if(elap > 0.1f) {
				work++;
			}
			break;
		case 3:
			if(elap > 0.1f) {
				touch.SetActive(true);
				work++;
				MenuMain.inst.Header.UpdateUser ();
			}
			break;
		}
		elap += dt;
	}
	
	void OpenGetPresent()
	{
		// touchDone makes sure repeated touches open only one present popup.
		if(touchDone) return;

		csound.SeReq(88);

		touchDone = true;
		
		GameObject confirmPopup = (GameObject) GameObject.Instantiate(Resources.Load("gui/popup/DLGGetPresent"));
		
		if(null != confirmPopup) {
			DLGGetPresent script = confirmPopup.GetComponent<DLGGetPresent>();
			
			if(null != script) {
				script.SetPresent(nowTex, nowNum);
				script.zPosition = -1850;
				script.OnClose = delegate(int x) {
					Close();
				};
			}
		}
	}

	/// <summary>
	/// rate runs from 0 to 1 over one second of elap. Until rate passes 0.3 the stamp tilts by (0.5
	/// - rate) * 80 degrees: 40 at the start, 20 at rate 0.25. After that it snaps upright and the
	/// sparks turn on once. Scale comes from TweenFunc.easeOutBounce with 5, 1 and rate, matching
	/// the scale of 5 the stamp was placed at.
	/// </summary>
	void AnimateCheck()
	{
		float rate = Mathf.Clamp01(elap/1);
		if(rate >= 1) {
			work++;
			rate = 1;
		}
		if(rate > 0.3f) {
			if(!getseplayed) {
				sparks.gameObject.SetActive(true);
				hitday.transform.localEulerAngles = new Vector3(0,0,0);
				getseplayed = true;
			}
		} else {
			hitday.transform.localEulerAngles = new Vector3(0,0,(0.5f-rate)*80);
		}
		hitday.transform.localScale = Vector3.one*TweenFunc.easeOutBounce(5,1,rate);
	}
}
