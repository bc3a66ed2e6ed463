/*
 * Lets the player sell characters and shows the coin total for the current selection. A UISellPick
 * child holds the chosen cards, and every change to it recomputes the coin total shown in V_Sell.
 * MutliPick opens a character list dialog that allows up to 10 picks and copies its selection back
 * into the picker. Sell blocks repeat submissions with isConnecting and asks for confirmation if
 * any chosen card has a rarity of 82 or more. It then sends a SELL request whose success callback,
 * SellCharOK, clears the picker, releases the flag and refreshes the totals and header.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIScreenSellChar :UIScreen {

	GameStringsFont V_Sell;
	public override string GetTitleName() {
		return LocalStrings.getText("SELL");
	}

	UISellPick SellChoose;
	public override void Init() {
		// Init relies on StartChild having already found V_Sell and SellChoose, since both are
		// used here without null checks.
		base.Init();
		name = LocalStrings.getText("SELL");
		V_Sell.text = "0";

		// The changed card passed to the handler is ignored, because the total is always
		// recomputed from the whole selection.
		SellChoose.onCardChanged += a => {
			CalcTotalCoins();
		};
	}

	protected override void StartChild(Transform child) {
		base.StartChild(child);
		if (child.name == "V_Sell") {
			V_Sell = child.GetComponent<GameStringsFont>();

		} else if (child.name == "SellChoose") {
			SellChoose = child.GetComponent<UISellPick>();
		}
	}


	public TextMesh T_Sell_tm;

	CommonPopup popup;

	public void MutliPick() {

		// The first callback copies dlg.sel into the picker only when the returned id is positive.
		// The second callback passes the picker's current ids, plus a fresh empty list, to
		// FilterOutAllParty.
		popup = MenuMain.inst.curScreen.OpenDialog("CharListDialog", (uniqueId => {
			DLGCharList dlg = popup as DLGCharList;
			if (uniqueId > 0) {
				SellChoose.SetMultiIcons(dlg.sel, 1f);


			}
		}), () => {
			DLGCharList dlg = popup as DLGCharList;

			List<uint> a = SellChoose.GetCurrentSet();
			List<uint> b = new List<uint>();
			dlg.FilterOutAllParty(b, a);
		});

		// The cap of 10 is set on the dialog after OpenDialog has returned it.
		DLGCharList dlgchar = popup as DLGCharList;
		dlgchar.selectMax = 10;

	}

	public void CalcTotalCoins() {
		V_Sell.text = SellChoose.GetCurrentCoin().ToString();
	}


	public void Sell() {
		// isConnecting stays true until the confirmation after a sale closes, or until the rarity
		// prompt is denied.
		if (isConnecting)
			return;

		isConnecting = true;

		bool ss = false;
		// Empty slots are skipped, and the scan stops at the first card with rarity 82 or more.
		foreach (var a in SellChoose.cards) {
			if (a == null)
				continue;
			Debug.Log("rarity :  " + a.data.rarity);
			if (a.data.rarity >= 82) {
				ss = true;
				break;
			}
		}

		if (ss) {
			var obj = OpenDialog("DLGConfirmDeny", x => {
				// Only result 2 sends the request. Any other answer releases the flag so Sell can
				// be tried again.
				if (x == 2) {
					RequestSell();
				} else {
					isConnecting = false;
				}

			});
			obj.SetMessage(LocalStrings.getText("ASK_FOR_SELL_TROOPS"));
		} else {
			RequestSell();
		}
	}

	void RequestSell() {

		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("ids", SellChoose.GetCurrentSet());

		sellRequestParam param = new sellRequestParam();
		param.json_char_ids = DataRequestParam.GetJSONString(dic);

		DataRequest req = new DataRequest(DataRequest.REQUEST_NAME.SELL);
		req.SetParam(param);
		req.dataObject = DataMaster.instance.allDataReciever;

		// "SellCharOK" is the name of the method on this gameObject that is called when the
		// request succeeds.
		DataControl.inst.StartRequest(req, gameObject, "SellCharOK", null, null);
	}

	public void SellCharOK() {
		// The picker is reset, and isConnecting is released, only when the player closes the
		// "sold" dialog.
		var obj = OpenDialog("DLGConfirm", x => {
			SellChoose.Clear();
			isConnecting = false;
			CalcTotalCoins();

			main.Header.UpdateUser();
		});
		obj.SetMessage(LocalStrings.getText("SOLD"));
	}


}
