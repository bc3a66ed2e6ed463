/*
 * Weekly reward list popup. Opening it requests rewards for the selected week and type (100 shows
 * PERSON, 200 shows GUILD). RewardDataOK builds one scroll row per item and keeps each row's icon
 * transform. Proc then loads the icons one at a time through LoadTexFromURL. Toggling type or date
 * sends a new request and raises abortDownload so that an icon load still in flight stops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DLGWeeklyReward : CommonPopup 
{
	public xUIScroll rewScroll;
	public int type=100;
	public shadowText weekRange;

	public weeklyRewardData weeklyData;
	float oldScrollPos;
	bool isRequesting;
	public shadowText type_button_text;
	public shadowText date_button_text;
	public int date;
	bool abortDownload;
	bool isShown;
	List<Transform> icontfs;
	float dldelay;
	List<Texture> picons;
	int icnidx;
	bool isDownloading;
	int doRecalcScroll;

	public override void Init() 
	{
		base.Init ();
		
		weekRange.SetText(string.Empty);

		OnOpen+=()=>{
			GetRewards();
		};
		if (type == 100) {
			type_button_text.SetText (LocalStrings.getText ("PERSON"));
		} else {
			type_button_text.SetText (LocalStrings.getText ("GUILD"));
		}
	}

	void GetRewards() {
		// Only RewardDataOK clears isRequesting, so toggles pressed during a pending request do
		// not send another.
		if (isRequesting) return;
		isShown=false;
		isRequesting = true;
		// The running coroutine checks this flag before and after its download and quits without
		// calling onFinish.
		if (isDownloading) {
			abortDownload=true;
		}
		weeklyRewardRequest wrParam = new weeklyRewardRequest();
		DataRequest request=new DataRequest (DataRequest.REQUEST_NAME.WEEKLY_REWARD);
		wrParam.week = date;
		wrParam.lbtype = type;
		request.SetParam (wrParam);
		// isShown stays false until the new rows exist, so Proc does not read this list early.
		weeklyData = new weeklyRewardData();
		request.dataObject = weeklyData;
		DataControl.inst.StartRequest (request, gameObject, "RewardDataOK", null, null, true);
	}
	void RewardDataOK() {
		List<weeklyRewardDataItem> wrItems = this.weeklyData.weeklyRewardList;
		rewScroll.ClearCanvasData ();
		GameObject bse = Resources.Load ("prefabs/util/weekly_list_base") as GameObject;
		// Rows start at y = -85 and step down by 145: -85, -230, -375 for three items.
		float ps = -85;
		bool grayout = false;
		int i = 0;
		// The icon index restarts at 0, so Proc loads icons for the new rows from the first one.
		icnidx = 0;
		icontfs = new List<Transform> ();
		for (int ix=0; ix< wrItems.Count; ix++) {
			GameObject o = (GameObject)Instantiate (bse);
			Transform titl = o.transform.Find ("getbg/desc");
			Transform tdesc = o.transform.Find ("getbg/getdesc");
			Transform icont = o.transform.Find ("iconbg/icon");
			icontfs.Add(icont);
			titl.GetComponent<shadowText> ().SetText (wrItems [ix].title);
			tdesc.GetComponent<shadowText> ().SetText (wrItems [ix].desc);
			o.transform.parent = rewScroll.canvas.transform;
			o.transform.localPosition = new Vector3(0,ps,-5);
			o.transform.localScale = Vector3.one;
			ps -= 145;
		}
		rewScroll.Calc ();
		weekRange.SetText (weeklyData.weekfrom + "~" + weeklyData.weekto);
		isRequesting = false;
		isShown = true;
	}
	public void ToggleType(string v) {
		if (type == 100) {
			type = 200;
			type_button_text.SetText (LocalStrings.getText ("GUILD"));
		} else {
			type = 100;
			type_button_text.SetText (LocalStrings.getText ("PERSON"));
		}
		GetRewards ();
	}
	public void ToggleDate(string v) {
		if (date == 0) {
			date=1;
			date_button_text.SetText (LocalStrings.getText ("THIS_WEEK"));
		} else {
			date=0;
			date_button_text.SetText (LocalStrings.getText ("LAST_WEEK"));
		}
		GetRewards ();
	}

	public override void Proc() {
		// dldelay only counts down while no download runs, so the next icon starts about 0.1 s
		// after the previous one ends.
		if (!isDownloading) {
			dldelay -= Time.deltaTime;
		}
		if (isShown && (dldelay <= 0)) {
			dldelay = 0.1f;
			List<weeklyRewardDataItem> wrItems = this.weeklyData.weeklyRewardList;
			if (wrItems != null && wrItems.Count > icnidx && !isDownloading) {
				isDownloading=true;
				// icnidx only advances in this callback, so an aborted load does not move it.
				StartCoroutine(LoadTexFromURL(wrItems [icnidx],icontfs[icnidx].gameObject,()=>{
					icnidx++;
					isDownloading=false;
				}));
			}
		}
	}
	
	public IEnumerator LoadTexFromURL(weeklyRewardDataItem pdat,GameObject go,System.Action onFinish) {
		if (abortDownload) {
			abortDownload=false;
			isDownloading=false;
			yield break;
		}				
		WWW www=new WWW(DataControl.server_base + pdat.image);
		yield return www;
		if (abortDownload) {
			abortDownload=false;
			isDownloading=false;
			yield break;
		}
		// On an error or a missing texture the icon is left unchanged, but onFinish still runs, so
		// loading moves on to the next item.
		if (www.error == null && www.texture != null) { 
			Material m=new Material(go.GetComponent<Renderer>().sharedMaterial);
			m.mainTexture=www.texture;			
			go.GetComponent<Renderer>().material=m;	
		}
		if (onFinish!=null) {
			onFinish();
		}
	}

}
