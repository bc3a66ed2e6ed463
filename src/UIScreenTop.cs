/*
 * Title screen; TopStart ignores its string argument, logs a message and switches to ScreenHome.
 */
using UnityEngine;

public class UIScreenTop : UIScreen
{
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

	public void TopStart(string v)
	{
		Debug.Log ("Top Start!");
		main.LoadScreen("ScreenHome");
	}
}
