/*
 * Confirms a crystal pull. Init shows the crystals held and a cost of 25 per pull for the count
 * chosen on the gacha screen, adding 個 to both when the language is Japanese. StartGacha checks
 * crystals and barracks room and offers the crystal shop when crystals are short. RequestGacha
 * fires OnStartGacha and sends the crystal request, and gachaGetOK opens the matching animation.
 */
using UnityEngine;
using System;

public class UIScreenGachaPremConfirm : UIScreen {
    public Action OnStartGacha;
    public TextMesh[] Local_tm;
    public TextMesh times_T;
    public TextMesh cost_T;
    public TextMesh have_T;

    public override string GetTitleName() {
        return LocalStrings.getText("uiscreengacha_summon1");
    }

    int ntimes = 1;
    public override void Init() {
        base.Init();
        
        name = LocalStrings.getText("uiscreengacha_summon1");
        Local_tm[0].text = LocalStrings.getText("RARE_GACHA_MSG");
        Local_tm[1].text = LocalStrings.getText("YOUR_CRYSTAL_C");
        have_T.text = DataManager.inst.crystals.ToString();
        if(LocalStrings.LANG == (int)Global.LANGUAGES.JAPANESE)
        {
            have_T.text += "個";
        }

        ntimes = UIScreenGacha.ntimes;
        times_T.text = ntimes + LocalStrings.getText("TIMES") + LocalStrings.getText("CRYSTAL") +"：";
        cost_T.text = (ntimes * 25).ToString();

        if(LocalStrings.LANG == (int)Global.LANGUAGES.JAPANESE)
        {
            cost_T.text += "個";
        }
    }
    
    public override void Proc() {
        base.Proc();
    }
    
    protected override void OnDestroy() {
        base.OnDestroy();
    }

    public void StartGacha() {
        bool enoughXP = DataManager.inst.crystals >= ntimes * 25;
        // Choice 2 pulls anyway when the barracks would overflow, e.g. 95 held plus 10 against a
        // size of 100.
        if (enoughXP&&DataMaster.instance.userData.charData.charList.Count + ntimes > DataManager.inst.KuniPower.kuni_box_size)
        {
            var pops = OpenDialog ("DLGConfirmDeny", (x) => {
                if(x == 2)
                {
                    RequestGacha ();
                }
            });
            pops.SetMessage(LocalStrings.getText("BARRACK_SPACE_FULL"));
        }
        else if (enoughXP)
            RequestGacha ();
        else {
            var pop = OpenDialog("DLGConfirmDeny", (x) => {
                if(x == 2)
                {
                    //ショップ画面に移動
                    main.ShopTypeId = 0;
					main.LoadScreen ("ScreenShopCrystal");
                }
            });
            pop.SetMessage(LocalStrings.getText("NOT_ENOUGH_CRYSTAL_ASK_TO_SHOP2"));
        }
    }
    
    void RequestGacha () {
        if(OnStartGacha != null)
            OnStartGacha();
        DataRequest request = new DataRequest(DataRequest.REQUEST_NAME.GACHA);
        
        var param = new gachaRequestParam();
        param.ty = (int)DataManager.GachaType.CRYSTAL;
        param.n = ntimes;
        param.payment = "crystal";
        // 25 per pull, matching the check in StartGacha; a ten-pull sends 250.
        param.amount = 25 * ntimes;
        
        request.SetParam(param);
        // The reply goes into a new gachaDataObject held by DataMaster for the next screens.
        DataMaster.instance.gachaData = new gachaDataObject ();
        request.dataObject = DataMaster.instance.gachaData;
        DataControl.inst.StartRequest(request, this.gameObject, "gachaGetOK");
    }
    
    public void gachaGetOK() {
        main.Header.UpdateUser();
        
        // Reads the count from UIScreenGacha rather than the local copy; 1 picks the single-pull
        // animation.
        if(UIScreenGacha.ntimes == 1)
            main.LoadScreen("ScreenGachaAnimate");
        else
            main.LoadScreen("ScreenGachaAnimate10");
    }
}
