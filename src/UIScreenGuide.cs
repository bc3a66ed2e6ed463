/*
 * Builds a two-column grid of guide category buttons. Init sends a GUIDE request whose result
 * fills guideData. getGuideOK then adds one prefab per category item and makes each button open
 * that item's link.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class UIScreenGuide : UIScreen {
	
	public xUIScroll			CategoryList;
	
	private bool isDialog;

	public override string GetTitleName(){return LocalStrings.getText("CAPTURE_INFORMATION");}
	public override void Init(){
		base.Init();
		GetGuideData();
	}
	
	public override void Proc(){
		base.Proc();
	}
	
	protected override void OnDestroy(){
		base.OnDestroy();
	}
	
	private void GetGuideData()
	{
		DataRequest request = new DataRequest(DataRequest.REQUEST_NAME.GUIDE);
		memberRequestParam param = new memberRequestParam();
		request.SetParam(param);
		request.dataObject = DataMaster.instance.guideData;
		// The response handler is passed only as the string getGuideOK, so that method must keep
		// this exact name.
		DataControl.inst.StartRequest(request, this.gameObject, "getGuideOK");
	}
	
	void getGuideOK() {
		float pary = LIST_ITEM_START;
		List<guideCategoryDataObject> items = DataMaster.instance.guideData.guideItems;
		CategoryList.AdjustSize(MenuMain.MarginAdd * 2f, 0);
		int maxItem = 2;
		int cnt = 0;
		for (int i = 0; i < items.Count; i++) {
			GameObject go = Instantiate(Resources.Load("prefabs/util/help_cat_base")) as GameObject;
			go.transform.parent = CategoryList.canvas.transform;
			go.transform.localScale = Vector3.one;
			// cnt picks the column: 0 gives x -230 and 1 gives x 230. After two items the row
			// drops by LIST_ITEM_HT, so item 3 starts the second row at the left.
			go.transform.localPosition = new Vector3(-230 + cnt *460, pary, -3);
			
			shadowText t1 = go.transform.Find("name").GetComponent<shadowText>() ;
			if( t1 != null){
				t1.SetText(items[i].title);
			}
			
			// ボタンアクションの設定
			xUIButton bt = go.GetComponent<xUIButton>();
			// These values are copied per pass because the loop variable i is shared by every
			// lambda, so capturing items[i] would read the index after the loop ends.
			string _link = items[i].link;
			string _code = items[i].code;
			if (bt != null) {
				bt.doOnTap += (int x) => OpenGuideInfo(_link,_code);
			}
			cnt ++;
			if(cnt >= maxItem){
				cnt = 0;
				pary -= LIST_ITEM_HT;
			}
		}
		CategoryList.Calc();
	}

	private void OpenGuideInfo(string link,string code)
	{
		// A link equal to a fixed keyword, ignoring case, hands code to a native call; any other
		// link is opened as a URL.
		if( link.ToLower().Equals("lobi") ){
			NativeAPI.OpenLobiCommunity(code);
		}else{
			Application.OpenURL(link);
		}
	}

}
