/*
 * Shows a server-supplied text of the kind named by type in a scrolling area under title_string.
 * Init sets the title. FinishPopup then calls GetTerms, which sends a GET_TERMS request into a
 * fresh termsDataObject with "GetTermsOK" as its named handler. GetTermsOK wraps and shows the
 * text, then places blank_fill markers above and below it so the scroll range follows the line
 * count.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DLGTerms : CommonPopup
{
	private termsDataObject termData;

	public shadowText termstr;

	public shadowText title;

	public xUIScroll msgScroll;

	public string type = "1";

	public string title_string = string.Empty;

	public DLGTerms()
	{
	}

	public override void Init()
	{
		base.Init();
		this.title.SetText(this.title_string);
	}

	public override void FinishPopup()
	{
		base.FinishPopup();
		this.GetTerms(this.type);
	}

	public void GetTerms(string v)
	{
		this.termData = new termsDataObject();
		termsRequestParam termsRequestParam = new termsRequestParam();
		termsRequestParam.type = v;
		DataRequest dataRequest = new DataRequest(DataRequest.REQUEST_NAME.GET_TERMS);
		dataRequest.dataObject = this.termData;
		dataRequest.SetParam(termsRequestParam);
		DataControl.inst.StartRequest(dataRequest, base.gameObject, "GetTermsOK", null, null, true);
	}

	private void GetTermsOK()
	{
		string str = xUtil.ResolveTextSize(this.termData.text, 38, 999999, false, true, false);
		int num = xUtil.CountLines(str);
		this.termstr.SetText(str);
		GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("prefabs/util/blank_fill"));
		gameObject.transform.parent = this.msgScroll.canvas.transform;
		gameObject.transform.localPosition = new Vector3(0f, -10f, -5f);
		gameObject.transform.localScale = Vector3.one;
		GameObject gameObject2 = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("prefabs/util/blank_fill"));
		gameObject2.transform.parent = this.msgScroll.canvas.transform;
		// The lower marker sits 30 units down per line, so 20 lines place it at -600 and the
		// scroll covers the whole text.
		gameObject2.transform.localPosition = new Vector3(0f, (float)(-(float)num) * 30f, -5f);
		gameObject2.transform.localScale = Vector3.one;
		this.msgScroll.Calc();
	}
}
