/*
 * Two shop screens. UIScreenShopCrystal shows the store items of type main.ShopTypeId in a
 * three-column grid and, until the starter pack is bought, puts type-3 packs first. Taps go to
 * PurchaseItem. On a device with a product id, PurchaseItem calls NativeAPI; in the editor, or
 * when there is no id, it sends a USER request that adds the crystals directly, and OnSaveUserOK
 * then reloads the screen. UIScreenShopMenu lists the store menu entries; tapping one stores its
 * type and loads ScreenShopCrystal.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIScreenShopCrystal : UIScreen {

	public override string GetTitleName() {
		return LocalStrings.getText("SHOP");
	}

	public xUIScroll CrystalMenuList;

	bool loading;
	public override void Init() {
		base.Init();

		float posY = -100;

		List<storeDataObject> store = DataMaster.instance.systemData.storeItems;

        // The comparator uses the sign of the order difference, giving ascending order. The shared
        // storeItems list is sorted in place.
        store.Sort((x, y) => { return (int)Mathf.Sign(x.order - y.order); });

		List<storeDataObject> stores = store.FindAll(dob => dob.type == main.ShopTypeId);
		if (DataManager.inst.starterPurchased==0){
			List<storeDataObject> pck = store.FindAll(dob => dob.type == 3);

			for (int i = 0; i < pck.Count; i++) {
				// Inserting each pack at index 0 reverses their order: packs A, B end up at the
				// top as B, A.
				stores.Insert(0,pck [i]);
			}
		}

		CrystalMenuList.AdjustSize(MenuMain.MarginAdd * 2, 0);

		int colMax = 3;
		int col = 0;

		// Three extra slots are kept for btn1 to btn3, which are added after the items.
		FadeParts = new GameObject[stores.Count + 3];
		int c = 0;

		for (int i = 0; i < stores.Count; i++) {
			GameObject obj1 = Instantiate(Resources.Load("prefabs/util/store_item_base_" +stores[i].type)) as GameObject;
			obj1.transform.parent = CrystalMenuList.canvas.transform;
			obj1.transform.localScale = Vector3.one;
			// Columns sit at x = -310, 0 and 310; after every third item the next row moves down
			// 200.
			obj1.transform.localPosition = new Vector3((-310+col*310), posY, -3);

			shadowText stext = obj1.transform.Find("name").GetComponent<shadowText>();
			shadowText stext2 = obj1.transform.Find("amount").GetComponent<shadowText>();
			shadowText stext3 = obj1.transform.Find("pricebg/price").GetComponent<shadowText>();

			storeDataObject storeObj =stores[i];

			string id = stores[i].sid;
			int typ = storeObj.type;
			int cost = storeObj.cost;
			int units = storeObj.units;

			stext2.SetText(units+LocalStrings.getText("INDIVIDUAL"));

			// The price reported by the store item is shown if there is one; otherwise the cost is
			// shown followed by the YEN string.
			AndroidIABItem item = AndroidAPListen.inst.GetIabItem(storeObj.sid);
			if (item != null) {
				stext3.SetText(item.price);

			} else {
				stext3.SetText(storeObj.cost+LocalStrings.getText("YEN"));
			}

			xUIButton buyButT = obj1.transform.Find("button_buy").GetComponent<xUIButton>();
			float butHeight=(buyButT.getSprHeight());
			if (butHeight<50){
				butHeight=50;
			} else {
				butHeight+=20;
			}


			if (buyButT != null) {
                buyButT.doOnTap += (x) => {
					// While loading is true, taps are ignored so no second USER request starts
					// before the first one returns.
					if (!loading)
						PurchaseItem(storeObj);
				};
			}
			FadeParts[c] = obj1;
			col++;
			c++;
			if (col >= colMax) {
				col = 0;
				posY -= 200;

			}

		}
		FadeParts[c++] = btn1.gameObject;
		FadeParts[c++] = btn2.gameObject;
		FadeParts[c++] = btn3.gameObject;

		CrystalMenuList.Calc();

	}

	void OnPurchaseResult(Dictionary<string, string> res) {
		Debug.Log("OnPurchaseResult ");
	}

	void PurchaseItem(storeDataObject storeObj) {
		string itemid = string.Empty;
		if (storeObj.sid != null) {
			itemid = storeObj.sid.Trim();
		}

		// Editor platforms, and items with an empty id, take the local path below instead of
		// NativeAPI.
		if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor && itemid.Length > 0) {
			NativeAPI.RequestPurchase(itemid, 1, DataManager.inst.tokenStr, gameObject, "OnPurchaseResult", DataManager.inst.memberId);
		} else {
			setMemberRequestParam param = new setMemberRequestParam();
			// The new total is the current crystals plus the item's units. A type-3 purchase also
			// sets starterPurchased, which hides the packs after the reload.
			param.crystal_has = (int)DataManager.inst.crystals + storeObj.units;
			if (storeObj.type == 3) {
				param.starterPurchased = 1;
			}

			DataRequest r = new DataRequest(DataRequest.REQUEST_NAME.USER);
			r.dataObject = DataMaster.instance.userData;
			r.SetParam(param);

			DataControl.inst.StartRequest(r, gameObject, "OnSaveUserOK", null, null);
			loading = true;

		}
	}

	public void OnSaveUserOK() {
		loading = false;
		Debug.Log("OnSaveUserOK");
		main.Header.UpdateUser();
		// Reloading the screen runs Init again, so the item list reflects the new starter state.
		MenuMain.inst.ReloadScreen(true);
	}

	public override void Proc() {
		base.Proc();
	}

	protected override void OnDestroy() {
		base.OnDestroy();
	}

	public xUIButton btn1;
	public xUIButton btn2;
	public xUIButton btn3;


	public void ShowTerms(string typ) {
		var obj = OpenDialog("DlgTerms", null);

		DLGTerms dlgTerm = (DLGTerms)obj;
		dlgTerm.type = typ;
		// Only "1" and "2" set a title; any other value leaves title_string unchanged.
		switch (typ) {
		case "1":
			dlgTerm.title_string = LocalStrings.getText("TRADE_LAW_DESCRIBED");
			break;
		case "2":
			dlgTerm.title_string = LocalStrings.getText("DISPLAY_FUND_SETTLEMENT_METHOD");
			break;
		}
	}

	public void ShowCrystalPaid() {
		var obj = OpenDialog("DLGPaidCrystal", null);
	}

}

public class UIScreenShopMenu : UIScreen {

	public xUIScroll ShopMenuList;

	public override void Init() {
		base.Init();

		float posY = -90;

		List<storeMenuObject> shopMenu = DataMaster.instance.systemData.storeMenu;

        // Sorts the shared menu list in place, by ascending order.
        shopMenu.Sort((x, y) => { return (int)Mathf.Sign(x.order-y.order); });

		ShopMenuList.ClearCanvasData();


		for (int i = 0; i < shopMenu.Count; i++) {
			GameObject obj1 = Instantiate(Resources.Load("prefabs/util/shop_menu_base")) as GameObject;
			obj1.transform.parent = ShopMenuList.canvas.transform;
			obj1.transform.localScale = Vector3.one;
			obj1.transform.localPosition = new Vector3(0, posY, -3);

			GameStringsFont stext = obj1.transform.GetChild(0).GetComponent<GameStringsFont>();
			if (stext != null) {
				stext.text = shopMenu [i].name;
			}
			// The type is copied into a local on each pass so that every tap handler keeps its own
			// value.
			int shop_type_id = shopMenu [i].type;
			xUIButton buyBut = obj1.GetComponent<xUIButton>();
			if (buyBut != null) {
                buyBut.doOnTap += (x) => {
					OpenShop(shop_type_id);
				};
			}
			// Rows are 130 units apart, starting at y = -90.
			posY -= 130;
		}
		ShopMenuList.Calc();
	}

	void OpenShop(int typ) {
		// The stored type is the filter UIScreenShopCrystal reads in its Init.
		main.ShopTypeId = typ;
		switch (typ) {
		case 0:
			break;
		case 1:
			break;
		case 2:
			break;
		}
		main.LoadScreen("ScreenShopCrystal");
	}

	public override void Proc() {
		base.Proc();
	}

	protected override void OnDestroy() {
		base.OnDestroy();
	}

}
