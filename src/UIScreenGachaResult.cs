/// <summary>
/// Shows the summon result screen: Init sets the title, locks the result list's scrolling when it
/// fits, and shows an error message when the gacha data's putPresentBox flag is 1.
/// </summary>
public class UIScreenGachaResult : UIScreen {

	public UIGachaListScroll		gachaList;

	public override string GetTitleName(){return LocalStrings.getText("uiscreengacha_summon1");}
	
	public override void Init(){
		
		base.Init();
		name = LocalStrings.getText("uiscreengacha_summon1");
		gachaList.LockScrollIfFit = true;
		
		//キャパシティオーバーであることを告げる
		if ( DataMaster.instance.gachaData.putPresentBox == 1)
		{
			UIScreen.ShowErrorMsg(LocalStrings.getText("EXCEEDED_TROOPS_EXPLAIN"), delegate(int d) {  });			
		}
		
	}
	
	public override void Proc(){
		
		base.Proc();
	}
	
	
	protected override void OnDestroy(){
		base.OnDestroy();
	}


}
