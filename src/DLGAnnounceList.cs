/*
 * Lists announcement summaries 50 at a time, with Next and Previous buttons. Tapping a row opens
 * DLGAnnounce, filtered to that row's announce_id. The page is built in OnOpen and rebuilt
 * whenever the offset changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DLGAnnounceList : CommonPopup
{
	public xUIScroll msgScroll;

	private float showDelay;
	private bool isRequesting;
	public shadowText no_presents;
	private float oldScrollPos;
	private bool isShown = false;

	public GameObject NextButton;
	public GameObject PrevButton;
	public shadowText ShowRange;
	/// <summary>
	/// Index of the first announcement on the current page. It is always a multiple of 50 and never
	/// negative.
	/// </summary>
	private int offset;	


	public override void Init()
	{
		base.Init();

		OnOpen = delegate() {
			ShowPresents();
		};

		isShown = false;
		no_presents.gameObject.SetActive(false);
	}

	public void ShowPresents()
	{
		List<announceDataObject> msgs = DataMaster.instance.systemData.announceItems;

		GameObject pf = Resources.Load( "prefabs/util/shirase_list_base") as GameObject;
	
		msgScroll.ClearCanvasData();
		int last = PlayerPrefs.GetInt("ANNOUNCE_LAST_STAMP",0);
		if(msgs != null && msgs.Count > 0){
			no_presents.gameObject.SetActive(false);
			float baseY = -95;

				int real_start = 0;
				int real_end = 0;


				// For example, with 120 announcements and offset 50, amount is 100, total_range is
				// 119 / 50 + 1 = 3 and current_range is 2. Both buttons are shown. At offset 100,
				// amount is clamped to 120 and Next is hidden.
				int amount = offset+50;
				if(amount > msgs.Count){
					amount = msgs.Count;
				}
				int total_range = (msgs.Count-1)/50 + 1;
				int current_range = 1+offset/50;

				NextButton.SetActive(amount < msgs.Count);
				PrevButton.SetActive(offset >0);
				ShowRange.SetText(current_range+" / "+total_range);


				real_start = offset;
				real_end = amount;




			for(int i = real_start; i < real_end; ++i){
				announceDataObject msg = msgs[i];

				// Only announcements on the current page move the stored last-seen stamp.
				if(msg.sentstamp >= last){
					PlayerPrefs.SetInt("ANNOUNCE_LAST_STAMP", msg.sentstamp);
					last = msg.sentstamp;
				}
				GameObject go = (GameObject)Instantiate(pf);
				Transform  title = go.transform.Find("title");
				Transform  type = go.transform.Find("type");
				Transform  date = go.transform.Find("date");
				Transform  desc = go.transform.Find("desc");
				exSpriteBorder border = go.GetComponent<exSpriteBorder>();

				title.GetComponent<shadowText>().SetText(msg.title);
				// The body is cut to one line and followed by an ellipsis.
				desc.GetComponent<shadowText>().SetText(xUtil.ResolveTextSize(msg.body, 32,1, true, true, true)+"...");
				date.GetComponent<shadowText>().SetText(msg.start_date);
				type.GetComponent<shadowText>().SetText(msg.atype);

				go.transform.parent = msgScroll.canvas.transform;
				go.transform.localPosition = new Vector3(0,baseY,-5);
				go.transform.localScale = Vector3.one;

				int height = (int)border.height;
				int delta = height;
				// This is a new local in each loop pass, so each tap handler captures its own
				// row's id rather than the last one.
				int announce_id=msg.announce_id;

				xUIButton btn = go.GetComponent<xUIButton>();
				btn.doOnTap += delegate(int x) {
					OpenAnnounceDetail(announce_id);
				};

				baseY += - delta - 25;
			}


		} else {
			no_presents.gameObject.SetActive(true);
			ShowRange.SetText(string.Empty);
		}
		msgScroll.Calc();
		isShown = true;
	}

	private void OpenAnnounceDetail(int aid)
	{
		GameObject prefab = (GameObject)Instantiate(Resources.Load("gui/popup/DLGAnnounce"));
		if (prefab != null) {
			DLGAnnounce popup = prefab.GetComponent<DLGAnnounce>();
			if (popup != null) {
				popup.SetMessage(LocalStrings.getText("GUILD_CAPACITY_OVER"));
				popup.zPosition = -1700;
				// This is set before the new popup's Start and OnOpen run, so ShowAnnounce filters
				// to this id.
				popup.announce_id=aid;
			}
		}

	}

	public void NextOffset()
	{
		List<announceDataObject> msgs = DataMaster.instance.systemData.announceItems;
		// The offset only moves forward when another page exists. The page is rebuilt either way.
		if(offset+50 < msgs.Count){
			offset += 50;
		}

		isShown = false;
		ShowPresents();
	}

	public void PrevOffset()
	{
		offset -= 50;
		if(offset < 0) offset = 0;
		isShown = false;
		ShowPresents();
	}
}
