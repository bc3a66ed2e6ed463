public class UIScreenContract : UIScreen
{
	public xUIScroll scrollView;

	public override void Init()
	{
		base.Init();
		name = LocalStrings.getText("ETC");
		scrollView.AdjustSize(MenuMain.MarginAdd * 2f, 0f);
		scrollView.Calc();
	}

	public override void Proc()
	{
		base.Proc();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	/// <summary>
	/// Opens the licence text or the terms of use (notices 4 and 3 of GET_TERMS), or the community page.
	/// </summary>
	public void OpenWin(string w)
	{
		switch (w)
		{
		case "license":
			((DLGTerms)OpenDialog("DlgTerms", null)).type = "4";
			break;
		case "terms":
			((DLGTerms)OpenDialog("DlgTerms", null)).type = "3";
			break;
		case "social":
			main.GUIAction("t8");
			break;
		}
	}
}
