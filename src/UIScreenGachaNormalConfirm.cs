/*
 * Confirms a normal pull paid with guild points. Init shows current points and a cost of 100 per
 * pull for the count chosen on the gacha screen. StartGacha checks funds and barracks room,
 * RequestGacha sends the gacha request, and gachaGetOK refreshes the header and opens the single
 * or ten-pull animation.
 */
using UnityEngine;

public class UIScreenGachaNormalConfirm : UIScreen {
    public TextMesh[] Local_tm;
    public TextMesh times_T;
    public TextMesh cost_T;
    public TextMesh nowPoint;

    public override string GetTitleName()
    {
        return LocalStrings.getText("uiscreengacha_summon1");
    }

    int ntimes = 1;

    public override void Init() {
        base.Init();
        
        name = LocalStrings.getText("uiscreengacha_summon1");
        Local_tm[0].text = LocalStrings.getText("FREE_GACHA");
        Local_tm[1].text = LocalStrings.getText("CURRENT_POINTS_C");
        nowPoint.text = DataManager.inst.guild_point.ToString();
        
        ntimes = UIScreenGacha.ntimes;
        times_T.text = ntimes + LocalStrings.getText("TIMES")+"：";
        cost_T.text = (ntimes*100) + LocalStrings.getText("POINT");
    }
    
    public override void Proc() {
        base.Proc();
        
    }
    
    protected override void OnDestroy() {
        base.OnDestroy();
        
    }
    
    
    public void StartGacha() {
        bool enoughXP = DataManager.inst.guild_point >= ntimes*100;
        // If the pull would push the character count past kuni_box_size, the player is asked
        // first, and choice 2 pulls anyway; e.g. 98 held plus 10 against a size of 100 asks.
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
        {
            RequestGacha ();

        }
        else
        {
            var pop = OpenDialog("DLGConfirm", (x) => {});
            pop.SetMessage(LocalStrings.getText("NOT_ENOUGH_GUILD_POINT"));
        }
    }
    
    void RequestGacha (){

        DataRequest request = new DataRequest(DataRequest.REQUEST_NAME.GACHA);
        
        gachaRequestParam param = new gachaRequestParam();
        param.ty = (int)DataManager.GachaType.NORMAL;
        param.n = ntimes;
        param.payment = "guild_point";
        param.amount = ntimes * 100;
        
        request.SetParam(param);
        // The reply goes into a new gachaDataObject held by DataMaster, where the animation
        // screens read it.
        DataMaster.instance.gachaData = new gachaDataObject ();
        request.dataObject = DataMaster.instance.gachaData;
        // The string names the gachaGetOK handler below on this object.
        DataControl.inst.StartRequest(request, this.gameObject, "gachaGetOK");
        
    }
    
    public void gachaGetOK()
    {
        main.Header.UpdateUser();
        
        if(UIScreenGacha.ntimes == 1)
            main.LoadScreen("ScreenGachaAnimate");
        else
            main.LoadScreen("ScreenGachaAnimate10");
    }
}
