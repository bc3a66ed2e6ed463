/*
 * Shows the full text of announcements in a scrolling list. It can show all of them or only the
 * one whose announce_id matches, and it builds the list only after the open animation has
 * finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class DLGAnnounce : CommonPopup
{
	public xUIScroll msgScroll;
	/// <summary>
	/// -1 means no filter. Any other value shows only the announcement with that id.
	/// </summary>
	public int announce_id=-1;

	private float showDelay;
	private bool isRequesting;
	public shadowText no_announce;
	private bool isShown = false;

	public override void Init()
	{
		base.Init();

		// Building the list in OnOpen delays it until FinishPopup runs.
		OnOpen = delegate() {
			ShowAnnounce();
		};


		no_announce.gameObject.SetActive(false);
	}

	public void ShowAnnounce()
	{
		List<announceDataObject> msgs = DataMaster.instance.systemData.announceItems;

		MenuMain.inst.announce.SetNewMessageCount(0);

		GameObject pf = Resources.Load( "prefabs/util/announce_list_base") as GameObject;

		int idx = 1;

		msgScroll.ClearCanvasData();
		// Stores the highest sentstamp among the announcements shown, and keeps it across sessions
		// in PlayerPrefs.
		int last = PlayerPrefs.GetInt("ANNOUNCE_LAST_STAMP",0);
		if(msgs != null && msgs.Count > 0){
			no_announce.gameObject.SetActive(false);
			float baseY = -15;
			for(int i = 0; i < msgs.Count; ++i){
				announceDataObject msg = msgs[i];

				if(announce_id!=-1 && announce_id != msg.announce_id) {
					continue;
				}

				if(msg.sentstamp >= last){
					PlayerPrefs.SetInt("ANNOUNCE_LAST_STAMP", msg.sentstamp);
					last = msg.sentstamp;
				}

				GameObject go = (GameObject)Instantiate(pf);
				Transform  title = go.transform.Find("title");
				Transform  body = go.transform.Find("body");
				Transform  date = go.transform.Find("date");
				exSpriteBorder border = go.GetComponent<exSpriteBorder>();

				// Each row's height is the prefab border height, truncated to an integer, plus 32
				// for each body line after the first, plus 50. For example, a height of 100 with a
				// 3-line body gives 100 + 64 + 50 = 214, and the next row then starts at -15 - 214
				// - 15 = -244.
				float height = (int)border.height;
				title.GetComponent<shadowText>().SetText((idx)+ ". "+ msg.title);
				string txt = xUtil.ResolveTextSize(msg.body, 34,100, false, true, false);
				height += 32 * (xUtil.CountLines(txt)-1) + 50;
				body.GetComponent<shadowText>().SetText(txt);
				date.GetComponent<TextMesh>().text = msg.start_date;

				go.transform.parent = msgScroll.canvas.transform;
				go.transform.localPosition = new Vector3(0,baseY,-5);
				go.transform.localScale = Vector3.one;

				exSpriteBorder gb = go.GetComponent<exSpriteBorder>();
				gb.height = height;
				gb.Commit();

				float delta = height;

				baseY += - delta - 15;

				++ idx;
			}

			// A filler object is placed 5 units below the last row.
			GameObject blank = 	(GameObject)Instantiate(Resources.Load("prefabs/util/blank_fill"));
			blank.transform.parent = msgScroll.canvas.transform;
			blank.transform.localPosition = new Vector3(0,baseY-5,-5);
			blank.transform.localScale = Vector3.one;

		} else {
			no_announce.gameObject.SetActive(true);
		}
		// Runs in both branches, so the scroll range is recalculated even when the list is empty.
		msgScroll.Calc();
		isShown = true;
	}



}
