/*
 * Confirmation popup for constructing a building at a given level. Init checks payment, castle
 * level and builder availability, shows the matching message and disables OK when blocked. The
 * buttons close with ret 1 to build or 2 to cancel.
 */
using UnityEngine;


public class DLGConfirmBuildPurchase : CommonPopup {
	public int build_id;
	public int level;
	bool canBuy = false;

	public xUIButton okButton;
	public xUIButton cancelButton;

    bool goldLumberInsuff = false;
    bool castleLevelTooLow = false;
    bool builderBusy = false;
    bool crystalNotEnough = false;

    // ポップアップで 建築 ボタン用
    public override void Init()
	{
		UIScreenHome apData = (UIScreenHome)MenuMain.inst.curScreen;
		
		buildDataObject bdata = DataMaster.instance.kuniData.GetBuildById(build_id);

        canBuy = false;
        goldLumberInsuff = false;
        crystalNotEnough = false;

        // payment is indexed by level. pay_type 0 checks coins, 1 lumber and 2 crystals; any other
        // pay_type leaves canBuy false.
        if (bdata.pay_type == 0) {
			// coin (金貨で支払い)
			if (DataManager.inst.coins >= bdata.payment[level]) {
				canBuy = true;
			} else {
                goldLumberInsuff = true;
            }
		} else if (bdata.pay_type == 1) {
			// lumber (木材で支払い)
			if (DataManager.inst.lumber >= bdata.payment[level]) {
				canBuy = true;
			} else {
                goldLumberInsuff = true;
            }
		} else if (bdata.pay_type == 2) {
			// crystal (水晶で支払い)
			if (DataManager.inst.crystals >= bdata.payment[level]) {
				canBuy = true;
			} else {
                crystalNotEnough = true;
            }
		}

        castleLevelTooLow = false;
        // Buildings whose att_type4 is 81 skip the castle level check. For all others, a level at
        // or above kuni_castle blocks the build.
        if (bdata.att_type4 != 81)
        {
            if (level >= DataManager.inst.KuniPower.kuni_castle)
            {
                // 拠点レベルオーバー
                castleLevelTooLow = true;
                canBuy = false;
            }
        }

        builderBusy = false;
        // 作業中の建築士(ビルダー)
        if (bdata.build_id != 40)
        {
            // Builders are busy when the busy count has reached the builder count. Build id 40
            // skips this check.
            builderBusy = DataManager.inst.KuniPower.kuni_builder_busy >= DataManager.inst.KuniPower.kuni_builder;
            if (builderBusy)
            {
                canBuy = false;
            }
        }

        if (canBuy)
        {
            this.msg_text.text = string.Format(LocalStrings.getText("ASK_FOR_BUILD_SOMETHING"), bdata.name);
        }
        else
        {
            // When several checks fail, castle level wins over builder, then crystal. Shortage of
            // gold or lumber alone sets no text here.
            if (castleLevelTooLow)
            {
                this.msg_text.text = LocalStrings.getText("LEVEL_MEETINGHOUSE_NOT_ENOUGH");
            }
            else if (builderBusy)
            {
                this.msg_text.text = LocalStrings.getText("NOT_ENOUGH_CRAFTMAN");
            }
            else if (crystalNotEnough){

                this.msg_text.text = LocalStrings.getText("NOT_ENOUGH_CRYSTAL");
            }
            okButton.DimDisable();
        }
        localizing();
		return;
	}

	public void DoPurchase(string s)
	{
        // A gold or lumber shortage with no other blocker makes the tap do nothing. Otherwise only
        // canBuy closes with ret 1.
        if (goldLumberInsuff && !castleLevelTooLow && !builderBusy)
        {
            // 相手にする必要ない
        }
        else if (canBuy == true)
        {
            ret = 1;
            Close(string.Empty);
        }
	}

	public void CancelPurchase(string s)
	{
		ret = 2;
		Close(string.Empty);
	}
}
