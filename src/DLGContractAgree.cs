/*
 * Terms popup that requests the terms text once opening finishes and wraps it into a scroll view.
 * Agree closes the popup only after the checkbox has been toggled on; otherwise it points at the
 * checkbox with showArrow.
 */
using UnityEngine;

public class DLGContractAgree : CommonPopup
{
	public string type = "1";

	private termsDataObject termData;

	public shadowText termstr;

	public xUIScroll msgScroll;

	public GameObject agreeSelect;

	private bool agree_checked;

	public GameObject showArrow;

	public override void Init()
	{
		base.Init();
		agree_checked = false;
		showArrow.SetActive(false);
	}

	public override void FinishPopup()
	{
		base.FinishPopup();
		GetTerms();
	}

	public void GetTerms()
	{
		termData = new termsDataObject();
		termsRequestParam termsRequestParam = new termsRequestParam();
		termsRequestParam.type = "3";
		DataRequest dataRequest = new DataRequest(DataRequest.REQUEST_NAME.GET_TERMS);
		dataRequest.dataObject = termData;
		dataRequest.SetParam(termsRequestParam);
		// GetTermsOK is invoked by name when the response arrives, so renaming it breaks the
		// callback.
		DataControl.inst.StartRequest(dataRequest, base.gameObject, "GetTermsOK", null, null, true);
	}

	private void GetTermsOK()
	{
		string text = xUtil.ResolveTextSize(termData.text, 37, 999999, false, true, false);
		int num = xUtil.CountLines(text);
		termstr.SetText(text);
		// Two blank_fill markers bracket the text, one at the top and one at line count * 29
		// below, so Calc can measure the full height. For example, 40 lines put the lower marker
		// at -1160.
		GameObject gameObject = Object.Instantiate(Resources.Load("prefabs/util/blank_fill")) as GameObject;
		gameObject.transform.parent = msgScroll.canvas.transform;
		gameObject.transform.localPosition = new Vector3(0f, -10f, -5f);
		gameObject.transform.localScale = Vector3.one;
		GameObject gameObject2 = Object.Instantiate(Resources.Load("prefabs/util/blank_fill")) as GameObject;
		gameObject2.transform.parent = msgScroll.canvas.transform;
		gameObject2.transform.localPosition = new Vector3(0f, -((float)num * 29f), -5f);
		gameObject2.transform.localScale = Vector3.one;
		msgScroll.Calc();
	}

	private void Agree()
	{
		if (agree_checked)
		{
			Close(string.Empty);
		}
		else
		{
			showArrow.SetActive(true);
		}
	}

	private void AgreeSelect()
	{
		agree_checked = !agree_checked;
		agreeSelect.SetActive(agree_checked);
	}
}
