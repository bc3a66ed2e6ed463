/*
 * Shows a scrollable list of buildable structures, one row for each build entry whose type passes
 * the showFilter bitmask, and runs the purchase flow when a row is tapped. Init takes the build
 * table and calls ReloadBuildList, and each row's tap handler chooses ConfirmPurchase or CantBuy
 * from the user's per-building limit. ConfirmPurchase opens either a confirmation dialog or, when
 * gold or lumber is short, a crystal top-up dialog, and both lead to StartPurchaseRequest. The
 * server reply arrives in onBuildPurchaseOK, which refreshes the home screen, closes this popup
 * and fires doOnPurchase.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class DLGBuildList : CommonPopup
{
	public UIBuildListScroll buildScroll;
	/// <summary>
	/// Each filter bit stands for one build_type value: a row is shown when bit number build_type
	/// of showFilter is set, so FILTER_STANDARD (bit 0) admits type 0 and FILTER_CATAPULT (bit 4)
	/// admits type 4.
	/// </summary>
	public const int FILTER_STANDARD = 1;
	public const int FILTER_RESOURCE = 2;
	public const int FILTER_DEFENSE = 4;
	public const int FILTER_SPECIAL = 8;
	public const int FILTER_CATAPULT = 16;

	private List<buildDataObject> bdat;
	/// <summary>
	/// The default of 3 shows build types 0 and 1; the filter is read only by ReloadBuildList, so
	/// changing it takes effect on the next reload.
	/// </summary>
	public int showFilter = FILTER_STANDARD | FILTER_RESOURCE;

	/// <summary>
	/// Set while a purchase request is in flight so that further taps cannot send another; cleared
	/// in onBuildPurchaseOK.
	/// </summary>
	private bool isRequesting;
	public Action doOnConfirm;
	public Action doOnPurchase;
	/// <summary>
	/// Copied into the request as its crystal flag; it is 1 only during the StartPurchaseRequest
	/// call made from the crystal dialog.
	/// </summary>
	private int crystalUse;

	public override void Init()
	{
		base.Init();

		bdat = DataMaster.instance.kuniData.buildData;

		ReloadBuildList();
	}

	void ReloadBuildList()
	{
		buildScroll.ClearCanvasData();

		GameObject bgobj = (GameObject)Resources.Load ("prefabs/util/build_list_base");
		 
		// Rows start at y = -75 and step down by 130, so the third row sits at -335.
		float ypos = -75f;
		for (int i = 0; i < bdat.Count; i++) {
			// Shift binds tighter than &, so this tests (1 << build_type) & showFilter; for
			// example build_type 1 gives 2, which passes the default filter of 3.
			if ((1<<bdat[i].build_type & showFilter) == 0) continue;
			
			GameObject bob = GameObject.Instantiate(bgobj) as GameObject;

			Transform onam = bob.transform.Find("name");
			Transform limt = bob.transform.Find("limit");
			Transform desc = bob.transform.Find("desc");
			Transform caps = bob.transform.Find("paybg/coinV");
			Transform tou3 = bob.transform.Find("icon");
			Transform type = bob.transform.Find("typebg/type");
			xUIButton xb = bob.GetComponent<xUIButton>();

			int build_id = bdat[i].build_id;
			int blimit = 1;
			int current = 0;
			// With no limit entry both values stay 0, so the row turns red and a tap calls
			// CantBuy(2); with an entry, current >= max also turns it red and a tap calls
			// CantBuy(1).
			if (DataMaster.instance.userData.kuniData.buildLimit.ContainsKey(build_id.ToString()))
			{
				blimit = DataMaster.instance.userData.kuniData.buildLimit[build_id.ToString()].max;
				current = DataMaster.instance.userData.kuniData.buildLimit[build_id.ToString()].current;
				limt.GetComponent<shadowText>().text = LocalStrings.getText("MAX_ARCHITECTURE") + ":" + current + "/" + blimit;
			}
			else
			{
				blimit = 0;
				current = 0;
				limt.GetComponent<shadowText>().text = LocalStrings.getText("REQUIRES_MORE_LEVEL_MEETING_PLACE");
			}

			if (current >= blimit)
				limt.GetComponent<shadowText>().fColor = new Color(1f,0f,0f);

			onam.GetComponent<shadowText>().SetText(bdat[i].name);
			desc.GetComponent<shadowText>().SetText(xUtil.ResolveTextSize(bdat[i].desc, 22, 2));
			string ptyp = string.Empty;
			switch (bdat[i].pay_type)
			{
			case 0:
				ptyp = "gold";
				// One of the three payment icons is left visible, matching pay_type 0, 1 or 2; any
				// other pay type leaves the prefab's icon states as they are.
				bob.transform.Find("paybg/picon0").gameObject.SetActive(true);
				bob.transform.Find("paybg/picon1").gameObject.SetActive(false);
				bob.transform.Find("paybg/picon2").gameObject.SetActive(false);
				break;
			case 1:
				ptyp = "lumber";
				bob.transform.Find("paybg/picon0").gameObject.SetActive(false);
				bob.transform.Find("paybg/picon1").gameObject.SetActive(true);
				bob.transform.Find("paybg/picon2").gameObject.SetActive(false);
				break;
			case 2:
				bob.transform.Find("paybg/picon0").gameObject.SetActive(false);
				bob.transform.Find("paybg/picon1").gameObject.SetActive(false);
				bob.transform.Find("paybg/picon2").gameObject.SetActive(true);
				ptyp = "crystal";
				break;
			}
			caps.GetComponent<shadowText>().text = bdat[i].payment[0].ToString();

			switch ((SERVER_BUILD_TYPE)bdat[i].build_type)
			{
				case SERVER_BUILD_TYPE.STANDARD:
					type.GetComponent<shadowText>().SetText(LocalStrings.getText("STORAGE"));
					break;
				case SERVER_BUILD_TYPE.DEFENSE:
					type.GetComponent<shadowText>().SetText(LocalStrings.getText("DEFENSE_FACILITY"));
					break;
				case SERVER_BUILD_TYPE.RESOURCE:
					type.GetComponent<shadowText>().SetText(LocalStrings.getText("PRODUCTION"));
					break;
				case SERVER_BUILD_TYPE.SPECIAL:
					type.GetComponent<shadowText>().SetText(LocalStrings.getText("SPECIAL"));
					break;
				case SERVER_BUILD_TYPE.CATAPULT:
					type.GetComponent<shadowText>().SetText(LocalStrings.getText("CATAPULT"));
					break;
			}
			
			exSprite t3sp = tou3.GetComponent<exSprite>();
			// The shared material is copied so that each row gets its own texture without changing
			// the material other sprites use; the id is zero-padded to eight digits, so 42 loads
			// b_00000042.
			Material tou3mat = new Material(t3sp.gameObject.GetComponent<Renderer>().sharedMaterial);
			tou3mat.mainTexture = DownloadManager.LoadTexture("images/build/icon/b_"+(bdat[i].build_id.ToString("D8")),1);
			tou3.GetComponent<Renderer>().material = tou3mat;

			bob.transform.parent = buildScroll.canvas.transform;
			bob.transform.localPosition = new Vector3(0,ypos,-5);
			
			// build_id, current and blimit are declared inside the loop, so each row's handler
			// captures its own values as they were at reload time.
			xb.doOnTap += delegate(int input) {
				if (current < blimit)
                    ConfirmPurchase(build_id);
				else
                    CantBuy(blimit > 0 ? 1 : 2);
			};
			
			ypos -= 130f;
		}
		
		buildScroll.Calc();
	} 

	public void Cancel()
	{
		Close(string.Empty);
	}

	void CantBuy(int typ) //1:cannotbuy-already build max  2:cannotbuy-meetinghouse inferior
	{
		GameObject bob = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirm"));
		if (bob != null)
		{
			bob.transform.parent = this.transform;
			CommonPopup c = bob.GetComponent<CommonPopup>();
			if (c != null)
			{
				if(typ == 1)
					c.SetMessage(LocalStrings.getText("BUILD_MORE_LEVEL_UP_CIT"));
				else
					c.SetMessage(LocalStrings.getText("BUILD_FACILITY_NOT_YET"));
				c.zPosition = -1900f;
			}
		}
	}

	void ConfirmPurchase(int build_id)
	{
		// Purchase needs a selected grid block on the home screen because its slot is sent with
		// the request; without one the list just closes.
		var screenHome = (UIScreenHome)MenuMain.inst.curScreen;
		if (screenHome == null || screenHome.selBlock == null)
		{
			Close(string.Empty);
			return;
		}
		
		bool builderBusy;
		buildDataObject dat = DataMaster.instance.kuniData.GetBuildById(build_id);

		// When busy builders reach the total, the funds check is skipped and the plain
		// confirmation dialog is shown.
		builderBusy = DataManager.inst.KuniPower.kuni_builder_busy >= DataManager.inst.KuniPower.kuni_builder;
		
		bool goldLumberInsuff = false;
		if (!builderBusy)
		{
			// Only gold (pay_type 0) and lumber (1) are checked, so crystal-priced entries always
			// go to the confirmation dialog.
			if (dat.pay_type == 0) {
				if (DataManager.inst.coins < (UInt64)dat.payment[0])
					goldLumberInsuff = true;
			} else if (dat.pay_type == 1){
				if (DataManager.inst.lumber < (UInt64)dat.payment[0])
					goldLumberInsuff = true;
			}
		}
		
		if (goldLumberInsuff)
		{
			int ret = 0;
			int shortval = 0;
			int cryuse = 0;
			int oreshortval = 0;
			GameObject bob = (GameObject)Instantiate(Resources.Load("gui/popup/DLGBuyWithCrystal"));
			if (bob != null)
			{
				DLGBuyWithCrystal dlg = bob.GetComponent<DLGBuyWithCrystal>();
				if (dlg != null)
				{
					dlg.zPosition = -1500f;
					if (dat.pay_type == 0){
						shortval = dat.payment[ret] - (int)DataManager.inst.coins;
						// The charge is one crystal per whole 1000 of shortfall plus one: a cost
						// of 5000 with 3200 coins is 1800 short, and 1800/1000 + 1 = 2 crystals.
						cryuse = (shortval / 1000) + 1;
						dlg.SetGoldAmount(shortval,cryuse);
					} else {
						oreshortval = dat.payment[ret] - (int)DataManager.inst.lumber;
						cryuse = (oreshortval / 1000) + 1;
						dlg.SetOreAmount(oreshortval,cryuse);
					}
					dlg.OnClose += delegate(int ret2) {
						if (ret2 == 2)
						{
							if ((long)DataManager.inst.crystals >= cryuse)
							{
								// StartPurchaseRequest copies crystalUse into the request before
								// returning, so resetting it here keeps later plain purchases
								// unflagged.
								crystalUse = 1;
								StartPurchaseRequest(build_id, screenHome.selBlock);
								crystalUse = 0;
							}
							else
							{
								GameObject botxt = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirmDeny"));
								if (botxt != null)
								{
									CommonPopup cm = botxt.GetComponent<CommonPopup>();
									if (cm != null)
									{
                                        cm.SetMessage(LocalStrings.getText("ASK_FOR_BUY_CRYSTAL"));
										cm. OnClose += delegate(int ret3) {
											if (ret3 == 2) {
												MenuMain.inst.ShopTypeId = 0;
												MenuMain.inst.LoadScreen("ScreenShopCrystal");
											}
										};
										cm.zPosition = -1500f;
									}
								}
							}
						}
					};
				}
			}
		}
		else
		{
			GameObject bob = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirmBuildPurchase"));
			if (bob != null)
			{
				bob.transform.parent = this.transform;
				DLGConfirmBuildPurchase dlg = bob.GetComponent<DLGConfirmBuildPurchase>();
				if (dlg != null)
				{
					dlg.OnClose = delegate(int ret2) {
						if (ret2 == 1)
							StartPurchaseRequest(build_id, screenHome.selBlock);
					};
					dlg.build_id = build_id;
				}
			}
		}

		// Fires as soon as a dialog has opened, before the player answers it or the server
		// replies.
		if (doOnConfirm != null)
			doOnConfirm();
	}

	void StartPurchaseRequest(int build_id, KuniGridBlock block)
	{
		if (isRequesting)
			return;

		isRequesting = true;

		buildAddRequestParam d = new buildAddRequestParam();
		d.build_id = build_id;
		d.slot = block.slot;
		d.crystalUse = crystalUse;
		DataRequest r = new DataRequest(DataRequest.REQUEST_NAME.BUILD_ADD);
		r.SetParam(d as DataRequestParam);
		r.dataObject = DataMaster.instance.allDataReciever;
		// The success callback is passed as a string, so renaming onBuildPurchaseOK requires this
		// string to change too.
		DataControl.inst.StartRequest(r, this.gameObject, "onBuildPurchaseOK", null, null, true);
	}

	void onBuildPurchaseOK()
	{
		isRequesting = false;

		var home = (UIScreenHome)MenuMain.inst.curScreen;
		if (home != null)
			home.LoadUserBuildings();

		Close(string.Empty);
		
		csound.SeReq(71);
		
		if (doOnPurchase != null)
			doOnPurchase();
	}
}
