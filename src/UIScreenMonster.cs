using UnityEngine;

/// <summary>
/// Character hub (tab 3). Its buttons lead to the party editor, the character select for enhance,
/// evolve and lock, selling and the dictionary (SetPage with the screen name); enhance and evolve
/// return here when they finish.
/// </summary>
public class UIScreenMonster : UIScreen
{
	public System.Action OnStartFuse;

	public override string GetTitleName()
	{
		return LocalStrings.getText("TROOPS");
	}

	public override void Init()
	{
		base.Init();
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
	/// The fuse button: picks the character to enhance.
	/// </summary>
	public void StartFuse(string v)
	{
		main.selCharMode = SELECT_CHAR_MODE.ENHANCE;
		main.LoadScreen("ScreenSelectChar");
		if (OnStartFuse != null) {
			OnStartFuse();
		}
	}
}
