/*
 * Waits for the pull animation, then routes to the result. Init hides the GUI camera and starts
 * the controller. Once ctrler reports finished, Proc shows any error from the gacha reply,
 * restores the camera, and acts only once because of didTransition. A single pull builds the card
 * from the first item of the reply and shows it in a detail dialog, whose close returns to the
 * gacha screen and fires OnFinishGacha; a multi pull goes straight to the result screen.
 */
using UnityEngine;

public class UIScreenGachaAnimate : UIScreen {
    float elap;
    bool didTransition = false;
    
    public System.Action OnFinishGacha;
	
    public GachaCtrl2 ctrler;
    
    public override void Init() {
        base.Init();
        
        elap = 0;
        didTransition = false;
        
        main.guicamera.enabled = false;
        ctrler.init();
    }
    
    public override void Proc() {
        base.Proc();
        
        if(ctrler.isFinished && !didTransition) {
            if(DataMaster.instance.gachaData.error.Length > 0) {
                CommonPopup.ShowErrorMsg(DataMaster.instance.gachaData.error, null);
            }
            
            main.guicamera.enabled = true;
            didTransition = true;

            if(UIScreenGacha.ntimes == 1) {
                var entitygacha = DataMaster.instance.gachaData;
                if(entitygacha != null) {
                    
                    // 変なことする系
                    GameObject baseUI = new GameObject("hideme");
                    baseUI.transform.parent = transform;
                    
                    CardManager tmpCard = new CardManager();
                
                    tmpCard.Init(
                        entitygacha.get_items[0].char_id,
                        0,
                        entitygacha.get_items[0].level
                    );
                    tmpCard.uniqueID = 0;
                
                    // No visuals are built when the id is -1.
                    if (tmpCard.id != -1){
                        tmpCard.MakeAndShowCard(baseUI, 1f, "card_base");
                    }
                    
                    baseUI.SetActive(false);
                
                    GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("gui/popup/DLGCharDetail"));
                    if(go != null){
                        go.transform.parent = transform;
                        
                        DLGCharDetail dlg = go.GetComponent<DLGCharDetail>();
                        if(dlg != null) {
                            dlg.OnClose = (x) => {
                                // When the reply's putPresentBox is 1, a notice is shown first,
                                // and the return to the gacha screen waits for it to close.
                                if(DataMaster.instance.gachaData.putPresentBox == 1){
                                    ShowErrorMsg(LocalStrings.getText("EXCEEDED_TROOPS_EXPLAIN"),(x2) => {
                                        main.LoadScreen("ScreenGacha");
                                    if(OnFinishGacha != null) OnFinishGacha();
                                    });
                                }else{
                                    main.LoadScreen("ScreenGacha");
                                    if(OnFinishGacha != null) OnFinishGacha();
                                }
                            };
                        }
                        
                        dlg.card = tmpCard;
                    }
                }
            }
            else {
                main.LoadScreen("ScreenGachaResult");
            }
        }
    }
}
