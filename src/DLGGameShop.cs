/*
 * Builds the crystal shop popup from the store items in system data, shows only items of type 0 in
 * a three-column grid, and wires each buy button to PurchaseItem. On a device with a non-empty
 * store id, the purchase goes to NativeAPI with OnPurchaseResult named as the callback, and that
 * method only logs. In the editor, or when the id is empty, the crystals are added straight to the
 * user record through a USER request, and OnSaveUserOK then closes the popup with ret 2. Cancel
 * closes it with ret 1.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DLGGameShop : CommonPopup
{
    public xUIScroll CrystalMenuList;
    bool isRequesting;
	/// <summary>
	/// Set true once the direct USER save starts and cleared in OnSaveUserOK; while it is true, buy
	/// taps are ignored.
	/// </summary>
	bool loading=false;
    public override void Init()
    {
        base.Init();
        LoadCrystalShop();
    }
    void LoadCrystalShop()
    {
        int ShopTypeId = 0;
        float offsetY = -100f;

        List<storeDataObject> item_list = DataMaster.instance.systemData.storeItems;
        // Sorts the shared system list itself, in place, by ascending order; FindAll then copies
        // the matching items out in that order.
        item_list.Sort(delegate (storeDataObject x, storeDataObject y) { return (int)Mathf.Sign(x.order - y.order); });
        List<storeDataObject> result = item_list.FindAll(delegate(storeDataObject dob) { return dob.type == ShopTypeId; });
        CrystalMenuList.ClearCanvasData();

        int rows = 3;
        int col = 0;
        for (int i = 0; i < result.Count; i++)
        {
            GameObject g = Instantiate(Resources.Load("prefabs/util/store_item_base_" + result[i].type)) as GameObject;
            g.transform.parent = CrystalMenuList.canvas.transform;
            g.transform.localScale = Vector3.one;
            // Columns sit at x -310, 0 and 310; col resets after three items and offsetY drops
            // 200, so the fifth item (i = 4) lands at (0, -300).
            g.transform.localPosition = new Vector3(-310 + col * 310, offsetY, -3f);

            shadowText itemName = g.transform.Find("name").GetComponent<shadowText>();
            shadowText itemUnits = g.transform.Find("amount").GetComponent<shadowText>();
            shadowText itemPrice = g.transform.Find("pricebg/price").GetComponent<shadowText>();
			
            storeDataObject storeObj = result[i];
			string sid = storeObj.sid;
            int storeType = storeObj.type;
            int price = storeObj.cost;
            int amount = storeObj.units;
            itemUnits.SetText(amount + LocalStrings.getText("INDIVIDUAL"));
            itemPrice.SetText(price + LocalStrings.getText("YEN"));

            xUIButton buyBtn = g.transform.Find("button_buy").GetComponent<xUIButton>();
            float btnHeight = buyBtn.getSprHeight();
            if (btnHeight < 50f) btnHeight = 50f;
            else btnHeight += 20f;

            if (buyBtn != null)
            {
                // storeObj is declared inside the loop, so each button's lambda keeps its own item
                // rather than the last one.
                buyBtn.doOnTap += (x) =>
                {
					if (!loading)
                    	PurchaseItem(storeObj);
                };
            }
            col++;
            if (col >= rows)
            {
                col = 0;
                offsetY -= 200f;
            }
        }
        CrystalMenuList.Calc();
    }
	void OnPurchaseResult(Dictionary<string,string> res)
	{
		Debug.Log("OnPurchaseResult ");
	}
    void PurchaseItem(storeDataObject storeObj)
    {
		string sid = string.Empty;
		if (storeObj.sid != null) sid = storeObj.sid.Trim();
        if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor
		    && sid.Length > 0)
        {
            NativeAPI.RequestPurchase(sid, 1,DataManager.inst.tokenStr, this.gameObject,"OnPurchaseResult",DataManager.inst.memberId);
        }
        else
        {
            setMemberRequestParam userParam = new setMemberRequestParam();
            // The new total is the current crystal count plus the item's units, e.g. 120 held and
            // a 50-unit item sends 170.
            userParam.crystal_has = (int)DataManager.inst.crystals + storeObj.units;
            if (storeObj.type == 3) // starter pack
            {
                userParam.starterPurchased = 1;
            }

            DataRequest userRequest = new DataRequest(DataRequest.REQUEST_NAME.USER);
            userRequest.dataObject = DataMaster.instance.userData;
            userRequest.SetParam(userParam);
            DataControl.inst.StartRequest(userRequest, this.gameObject, "OnSaveUserOK", null, null, true);
			loading = true;
        }
    }
    public void OnSaveUserOK()
    {
        isRequesting = false;
		loading=false;
        ret = 2;
        Close();
    }
    public void Cancel()
    {
		ret=1;
        Close();
	}
}
