/*
 * Gacha selection screen. Init lays out the scroll view, banners and ticket panels for the screen
 * margin, shows guild points and ticket counts, fetches both banners from the server, and marks
 * gacha notices as read. OpenGachaConfirm maps a button value to a pull type and count stored in
 * static fields, which the confirm and animation screens read. It then checks the cost and opens
 * either a confirm dialog or a not-enough dialog.
 */
using UnityEngine;
using System;

public class UIScreenGacha : UIScreen {
    /// <summary>
    /// Static so the other gacha screens can read them after this one is gone; they keep their last
    /// values between visits.
    /// </summary>
    public static int type = 0;
    public static int ntimes = 1;
    public Action<int> OnSelectGacha;
    
    public override string GetTitleName() {
		return LocalStrings.getText("uiscreengacha_summon1");
	}
    
    public xUIScroll scrollView;
    public shadowText guildPointNow;
    public DLGGachaConfirm confirm;
    
    public GameObject banner_big;
    public GameObject banner_small;
    
    public GameObject rareCrystalIcon;
    public shadowText rarePrice;
    
    public GameObject ticket5bg;
    public GameObject ticket6bg;
    public GameObject ticketdbg;
    
    public shadowText ticket5num;
    public shadowText ticket6num;
    public shadowText ticketdnum;
    
    //(非日本語版の場合)ガチャ回数表記
    public GameObject onetimetext;
    public GameObject tentimestimetext;
    
    public override void Init() {
        base.Init();
        // Widens the scroll view by twice MenuMain.MarginAdd, then shifts the big banner left and
        // the list and ticket panels right by a third of it.
        scrollView.AdjustSize(MenuMain.MarginAdd * 2.0f, 0);
        scrollView.Calc();
        
        guildPointNow.SetText(LocalStrings.uiscreengacha_point[LocalStrings.LANG]+DataManager.inst.guild_point);
        
        banner_big.transform.localPosition -= Vector3.right * (MenuMain.MarginAdd / 3f);
        scrollView.transform.localPosition += Vector3.right * (MenuMain.MarginAdd / 3f);
        
        ticket5bg.transform.localPosition += Vector3.right * (MenuMain.MarginAdd / 3f);
        ticket6bg.transform.localPosition += Vector3.right * (MenuMain.MarginAdd / 3f);
        ticketdbg.transform.localPosition += Vector3.right * (MenuMain.MarginAdd / 3f);
        
        ticket5num.SetText(DataManager.inst.ticket5star.ToString()+LocalStrings.uiscreengacha_mai[LocalStrings.LANG]);
        ticket6num.SetText(DataManager.inst.ticket6star.ToString()+LocalStrings.uiscreengacha_mai[LocalStrings.LANG]);
        ticketdnum.SetText(DataManager.inst.ticketdecide.ToString()+LocalStrings.uiscreengacha_mai[LocalStrings.LANG]);
        
        // With no tickets of any kind, the ticket panels are hidden and the list moves up 30 units
        // into their space.
        if (DataManager.inst.ticket5star == 0 && DataManager.inst.ticket6star == 0 && DataManager.inst.ticketdecide == 0)
        {
            ticket5bg.gameObject.SetActive(false);
            ticket6bg.gameObject.SetActive(false);
            ticketdbg.gameObject.SetActive(false);
            scrollView.transform.localPosition += Vector3.up*30;
        }else{
            ticket5bg.gameObject.SetActive(true);
            ticket6bg.gameObject.SetActive(true);
            ticketdbg.gameObject.SetActive(true);
        }
        
        //ガチャ見出ITでやりたい放題にならないよう日時を付加してキャッシュ生成を防御
        StartCoroutine(xUtil.LoadTexFromURL(DataControl.server_base+"assets/gacha/gachaadv_gui"+LocalStrings.LANG_EXT+".png?d="+System.DateTime.Now.Year+"y"+System.DateTime.Now.Month+"m"+System.DateTime.Now.Day+"h"+System.DateTime.Now.Hour, banner_big, () => {}));
        // The query value changes each hour, so a cached banner can be reused within the hour and
        // a new one is requested once the hour changes; the empty callbacks mean nothing waits on
        // either download.
        StartCoroutine(xUtil.LoadTexFromURL(DataControl.server_base+"assets/gacha/rarebanner_gui"+LocalStrings.LANG_EXT+".png?d="+System.DateTime.Now.Year+"y"+System.DateTime.Now.Month+"m"+System.DateTime.Now.Day+"h"+System.DateTime.Now.Hour, banner_small, () => {}));

        //(非日本語版の場合)ガチャ回数表記
        if(LocalStrings.LANG>0){
            //時刻が入るよう変更にともない、無効化
            onetimetext.SetActive(false);
            tentimestimetext.SetActive(false);
        }
        
        // When a ticket is held, the rare price label shows a ticket instead of crystals, 5-star
        // before 6-star; otherwise it keeps what the scene set.
        if(DataManager.inst.ticket5star>0){
            rareCrystalIcon.SetActive(false);
            rarePrice.SetText("5" + LocalStrings.getText("STAR_TICKETS") + LocalStrings.getText("SHEET"));
        }else if(DataManager.inst.ticket6star>0){
            rareCrystalIcon.SetActive(false);
            rarePrice.SetText("6" + LocalStrings.getText("STAR_TICKETS") + LocalStrings.getText("SHEET"));
        }
        
        // Stores the current gachaNotice stamp in PlayerPrefs and clears the unread badge, marking
        // gacha news as seen.
        PlayerPrefs.SetInt("GACHA_LAST_STAMP", DataMaster.instance.systemData.gachaNotice);
        // 未読件数
        main.bgacha.SetNewMessageCount(0);
    }
    
    public override void Proc() {
        base.Proc();
    }
    
    protected override void OnDestroy() {
        base.OnDestroy();
        
    }
    /// <summary>
    /// v comes from the buttons: 1 and 2 are a single and a ten normal pull, 3 and 4 a single and a
    /// ten crystal pull; any other value keeps the previous static type and count.
    /// </summary>
    public void OpenGachaConfirm(string v) {
        int ticketStar = 0;
        
        switch(v)
        {
            case "1" :
                ntimes = 1;
                type = (int)DataManager.GachaType.NORMAL;
                break;
            case "2" :
                ntimes = 10;
                type = (int)DataManager.GachaType.NORMAL;
                break;
            case "3" :
                ntimes = 1;
                type = (int)DataManager.GachaType.CRYSTAL;
                break;
            case "4" :
                ntimes = 10;
                type = (int)DataManager.GachaType.CRYSTAL;
                break;
        }
        
        var isEnoughXp = false;
        
        // Costs are 100 guild points or 25 crystals per pull, so a crystal ten-pull needs 250. A
        // single crystal pull needs no crystals while any 5- or 6-star ticket is held, and
        // ticketStar records which ticket, 5 first.
        if(type == (int)DataManager.GachaType.CRYSTAL)
        {
            if(ntimes == 1 && (DataManager.inst.ticket5star > 0 || DataManager.inst.ticket6star > 0))
            {
                isEnoughXp = true;
                ticketStar = DataManager.inst.ticket5star > 0 ? 5 : 6;
            }
            else
        		isEnoughXp = DataManager.inst.crystals >= ntimes * 25;
        }
        else
        	isEnoughXp = DataManager.inst.guild_point >= ntimes * 100;
        
        // A ten-pull while holding a decide ticket opens the typed variant of the dialog.
        var dlgStr = DataManager.inst.ticketdecide > 0 && ntimes == 10 ? "DLGGachaConfirmWithType" : "DLGGachaConfirm";
        
        if(isEnoughXp)
        {
            // OnSelectGacha gets the type before the dialog opens; the dialog clears confirm when
            // it closes.
            if(OnSelectGacha != null)
                OnSelectGacha((int)type);
            CommonPopup pops = OpenDialog(dlgStr, (x) => { confirm = null; });
            confirm = (DLGGachaConfirm)pops;
            confirm.ticketStar = ticketStar;
        }
        else if(type == (int)DataManager.GachaType.CRYSTAL)
        {
            // Choice 2 in the deny dialog goes to the crystal shop.
            var pop = OpenDialog("DLGConfirmDeny", (x) => {
                if(x == 2)
                {
                    //ショップ画面に移動
                    main.ShopTypeId = 0;
					main.LoadScreen ("ScreenShopCrystal");
                }
            });
            pop.SetMessage(xUtil.ResolveTextSize(LocalStrings.getText("NOT_ENOUGH_CRYSTAL_GO_SHOP"),18,10,true,true,false));
        }
        else
        {
            var pop = OpenDialog("DLGConfirm", (x) => {});
            pop.SetMessage(xUtil.ResolveTextSize(LocalStrings.getText("GUILD_POINT_MISS"),18,10,true,true,false));
        }
    }
}
