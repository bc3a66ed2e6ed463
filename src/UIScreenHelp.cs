/*
 * Requests the help categories from the server on Init. When getHelpOK is called back, it lays
 * them out as a two-column grid of buttons in the scroll list. Tapping one opens DLGHelpInfo for
 * that category index, and isDialog blocks a second dialog until the first closes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Timers;
public class UIScreenHelp : UIScreen {
	
	public xUIScroll CategoryList;

	bool isDialog = false;
	
    public override string GetTitleName()
    {
        return LocalStrings.getText("HELP");
    }

	public override void Init() {

        base.Init();

		GetHelpData();

	}
	
	public override void Proc() {

        base.Proc();
	}

    protected override void OnDestroy()
    {
        base.OnDestroy();
		
    }


	void GetHelpData() {
		
		DataRequest request = new DataRequest(DataRequest.REQUEST_NAME.HELP);
		memberRequestParam param = new memberRequestParam();
		request.SetParam(param);
		request.dataObject = DataMaster.instance.helpData;
		DataControl.inst.StartRequest(request, this.gameObject, "getHelpOK");
	}
	
	void getHelpOK() {
		
		
		// Columns sit at x -230 and 230, and after every second item the row moves down by
		// LIST_ITEM_HT. For example, the third item lands at -230, one row lower.
		float ny = LIST_ITEM_START;
		
		List<helpCategoryDataObject> helpList = DataMaster.instance.helpData.helpItems;
		
		CategoryList.AdjustSize (MenuMain.MarginAdd *2, 0);
		
		int perLine = 2;
		int lineindex = 0;
		for (int i=0;i<helpList.Count;i++) {
			GameObject itemControl = (GameObject)Instantiate(Resources.Load("prefabs/util/help_cat_base"));
			itemControl.transform.parent = CategoryList.canvas.transform;
			
			itemControl.transform.localScale = Vector3.one;
			itemControl.transform.localPosition = new Vector3((-230+lineindex*460), ny, -3);
			
			
			shadowText name = itemControl.transform.Find("name").GetComponent<shadowText>();
			if (name!=null) {
				name.SetText(helpList[i].title);
			}
			
			// A per-iteration copy, so each button opens its own category rather than the last
			// index.
			int catIndex = i;
			xUIButton btn_a = itemControl.GetComponent<xUIButton>();
			if (btn_a!=null) {
				btn_a.doOnTap += (x) => {
					OpenHelpInfo(catIndex);
				};
			}
			
			lineindex++;
			if (lineindex >= perLine) {
				lineindex = 0;
				ny -= LIST_ITEM_HT;
			}
			
		}
		
		CategoryList.Calc();
	}
	
	void OpenHelpInfo(int cindex) {

		if (isDialog) return;

		isDialog = true;

		CommonPopup popup = OpenDialog("DLGHelpInfo", (x) => {
			isDialog = false;
		});

		// The cast assumes OpenDialog returned a DLGHelpInfo for this dialog name.
		DLGHelpInfo dlg = (DLGHelpInfo)popup;
		dlg.helpCategoryIndex = cindex;

	}
}
