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
	/// Every case is empty, so no option opens anything yet.
	/// </summary>
	public void OpenWin(string w)
	{
		switch (w)
		{
		case "license":
			break;
		case "terms":
			break;
		case "social":
			break;
		}
	}
}
