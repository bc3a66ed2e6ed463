/*
 * Shows the user's presents from DataMaster in pages of 50, building one row per present under the
 * scroll canvas, each with a get button that asks the server for that present; GetAll sends id 0
 * to claim everything. GetPresentOK handles each reply by rebuilding the page, so the list comes
 * from the refreshed DataMaster data. Proc then loads one row icon every 0.3 s. It walks icnidx,
 * an absolute list index, against icontfs, which holds only the current page's rows and is indexed
 * by icnidx minus offset. isDownloading pauses paging while an icon loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DLGPresents : CommonPopup {
	public xUIScroll msgScroll;
	float showDelay;
	bool isRequesting = false;
	public shadowText no_presents;

	float oldScrollPos = 0;
	bool isShown = false;
	public GameObject NextButton;
	public GameObject PrevButton;
	public shadowText ShowRange;
	int offset = 0;

	/// <summary>
	/// Set by GetPresent and read by GetPresentOK to decide whether to show the "received"
	/// confirmation.
	/// </summary>
	bool isGetAll = false;

	/// <summary>
	/// Countdown in Proc calls; when it reaches zero the scroll extent is recalculated and the old
	/// scroll position restored.
	/// </summary>
	int doRecalcScroll = 0;

	public override void Init() {
		base.Init();

		OnOpen = delegate() {
			ShowPresents();
		};

		picons = new List<Texture>();
		isShown = false;
		no_presents.gameObject.SetActive(false);
	}

	public void ShowPresents() {
		// Icon loading restarts at the first present of the page, since icontfs is rebuilt below.
		icnidx = offset;
		isDownloading = false;
		List<userPresentData> plist = DataMaster.instance.userData.presents;
		icontfs = new List<Transform>();

		MenuMain.inst.presents.SetNewMessageCount( 0 );

		Object resource = Resources.Load("prefabs/util/present_list_base");
		GameObject basemsg = resource as GameObject;
		// Saved before clearing so Proc can scroll back to the same place once the rows are
		// rebuilt.
		oldScrollPos = msgScroll.scrollMoved;
		msgScroll.ClearCanvasData();
		if(plist!=null && plist.Count>0) {
			no_presents.gameObject.SetActive(false);

			float pY = -95;
			int awa = 0;
			// Page bounds, e.g. 120 presents at offset 50: maxawa = 100, rg2 = 119/50+1 = 3 pages,
			// nw = 2, and both Next (100 < 120) and Prev (offset > 0) are shown.
			int maxawa = (offset+50 > plist.Count)?plist.Count:(offset + 50);
			int rg2 = (plist.Count-1) / 50+1;
			int nw=1+offset/50;
			NextButton.SetActive((maxawa<plist.Count));
			PrevButton.SetActive((offset>0));
			ShowRange.SetText( nw+" / "+rg2 );
			for(awa=offset, awa=offset;awa<maxawa;awa++) {
				userPresentData pdat = plist[awa];
				// Only reached on the first page, storing the sent stamp of the list's first
				// present.
				if(awa==0) {
					PlayerPrefs.SetInt("PRESENT_LAST_STAMP",pdat.sentstamp);
				}

				GameObject tp_ = Object.Instantiate(basemsg) as GameObject;

				Transform T_title = tp_.transform.Find("name");
				Transform G_icon = tp_.transform.Find("icon");
				Transform T_date = tp_.transform.Find("date");
				Transform T_desc = tp_.transform.Find("desc");
				Transform B_get = tp_.transform.Find("get_button");
				xUIButton bt = tp_.GetComponent<xUIButton>();
				icontfs.Add(G_icon);

				exSpriteBorder bgsprite = tp_.GetComponent<exSpriteBorder>();

				T_title.GetComponent<shadowText>().SetText(pdat.title);
				T_desc.GetComponent<shadowText>().SetText(pdat.desc);
				T_date.GetComponent<shadowText>().SetText(pdat.create_date);

				tp_.transform.parent = msgScroll.canvas.transform;
				// Rows stack downward from y = -95, each one lower by its background height plus
				// 25.
				tp_.transform.localPosition = new Vector3(0, pY, -5);
				tp_.transform.localScale = Vector3.one;

				int iheight = (int)bgsprite.height;
				int h__ = iheight;

				xUIButton sgbt = bt;
				// The row's own button is disabled; claiming goes through the get_button child
				// below.
				sgbt.enabled = false;

			
				sgbt.doOnTap += delegate(int arg0) {
					
				};

				xUIButton ev_ = B_get.GetComponent<xUIButton>();
				if(ev_!=null) {
					ev_.enabled = true;
					ev_.doOnTap += delegate(int arg0) {
						// pdat is declared inside the loop, so each closure claims its own row's
						// present.
						GetPresent(pdat);
					};
				}

				pY -= (h__+25);
			}
   			
		} else {
			no_presents.gameObject.SetActive(true);
			ShowRange.SetText(string.Empty);
		}
		doRecalcScroll = 3;
		isShown = true;
	}

	/// <summary>
	/// Advances only when another page exists; otherwise the same page is rebuilt.
	/// </summary>
	public void NextOffset() {
		if(isDownloading) {
			return;
		}
		List<userPresentData> plist = DataMaster.instance.userData.presents;
		if(offset + 50 < plist.Count) {
			offset += 50;
		}
		isShown = false;
		ShowPresents();
	}

	public void PrevOffset() {
		if(isDownloading) {
			return;
		}
		// Stepping back from the first page clamps to 0.
		offset-=50;
		if(offset < 0) {
			offset = 0;
		}
		isShown = false;
		ShowPresents();
	}

	public void GetAll(string v) {
		GetPresent(null);
	}

	/// <summary>
	/// A null pdat means claim all, sent as member_present_id 0. With an empty list no request is
	/// sent. isRequesting blocks overlapping requests until GetPresentOK clears it.
	/// </summary>
	void GetPresent(userPresentData pdat) {
		List<userPresentData> plist = DataMaster.instance.userData.presents;
		if(plist==null || plist.Count==0) {
			return;
		}
		if(isRequesting) { return; }
		isRequesting = true;
		presentRequestParam param = new presentRequestParam();
		if(pdat!=null) {
			param.member_present_id = pdat.member_present_id;
			isGetAll = false;
		} else {
			param.member_present_id = 0;
			isGetAll = true;
		}

		DataRequest req = new DataRequest( DataRequest.REQUEST_NAME.GET_PRESENT );
		req.SetParam(param);
		req.dataObject = DataMaster.instance.allDataReciever;
		DataControl.inst.StartRequest(req,this.gameObject,"GetPresentOK");	
		// Stops Proc from loading icons until the list is rebuilt.
		isShown = false;
	}

	void GetPresentOK() {
		isRequesting = false;
		// The list is redrawn before any error is shown, so it reflects the data after the request
		// either way.
		ShowPresents();

		string err_ = DataMaster.instance.allDataReciever.GetError();
		if(err_.Length>0) {
			ShowErrorMsg(err_);
		}
		MenuMain.inst.Header.UpdateUser();
		if(isGetAll) {
			GameObject msgObj = (GameObject)GameObject.Instantiate(Resources.Load("gui/popup/DLGConfirm"));
			if(msgObj!=null) {
				CommonPopup dt = msgObj.GetComponent<CommonPopup>();
				if(dt!=null) {
					dt.SetMessage(LocalStrings.getText("RECEIVE_GIFT"));
					dt.OnClose += delegate(int ret2) {
					
					};
					dt.zPosition = -1500;
					dt.yPosition = 0;
				}
			}
		}
	}

	public override void Proc() {
		if(!isDownloading ) {
			// The delay only runs down between downloads, so the next icon starts 0.3 s after the
			// previous one finished.
			dldelay -= Time.deltaTime;
		}
		if( isShown && dldelay <= 0 ) {
			dldelay = 0.3f;
			List<userPresentData> plist = DataMaster.instance.userData.presents;
			// Stops at the end of the list or the page, e.g. offset 50 with 30 rows loads icnidx
			// 50 to 79.
			if(plist!=null && plist.Count>icnidx && icnidx-offset < icontfs.Count && !isDownloading ) {
				isDownloading = true;
				int sendd = icnidx;
				StartCoroutine(LoadTexFromURL(plist[icnidx],icontfs[icnidx-offset].gameObject,delegate() {
					icnidx++;
					isDownloading = false;
				},sendd));
			}
		}
		if(doRecalcScroll>0) {
			doRecalcScroll--;
			if(doRecalcScroll <= 0) {
				msgScroll.Calc();
				msgScroll.ScrollTo(oldScrollPos);
			}
		}
	}

	float dldelay = 0;
	List<Texture> picons;


	int icnidx = 0;


	bool isDownloading = false;
	/// <summary>
	/// The icon material is a copy of the shared one, so only this row gets the texture. onFinish
	/// runs even when the download fails, so a failed icon is skipped, not retried. If sendidx no
	/// longer matches icnidx, only isDownloading is cleared.
	/// </summary>
	public IEnumerator LoadTexFromURL(userPresentData pdat,GameObject go,System.Action onFinish, int sendidx) {
		if(sendidx == icnidx ) {
			WWW www = new WWW(DataControl.server_base+pdat.icon);
			yield return www;
			if(www.error == null && www.texture != null) {
				Material cmart = new Material(go.GetComponent<Renderer>().sharedMaterial);
				cmart.mainTexture = www.texture;
				go.GetComponent<Renderer>().material = cmart;
			}
			if(onFinish!=null) {
				onFinish();
			}
		} else {
			isDownloading = false;
		}
	}

	List<Transform> icontfs;
}
