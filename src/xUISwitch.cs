using UnityEngine;
using System;

/// <summary>
/// A button that stays on or off: a tap flips it and reports its group and actionProperty to
/// OnSwitch, so the owner can turn the others of the group off.
/// </summary>
public class xUISwitch : xUIButton
{
	public bool SwitchOn;
	public int groupID;
	/// <summary>Shown while the switch is on.</summary>
	public GameObject onEffect;

	public Action<int, string> OnSwitch;

	public override void OnTap(int index, Vector2 p)
	{
		Switch();
		base.OnTap(index, p);
		if (OnSwitch != null) {
			OnSwitch(groupID, actionProperty);
		}
	}

	public void Switch()
	{
		SwitchOn = !SwitchOn;
		SetSwitchEffect();
	}

	public void SetSwitchEffect()
	{
		if (onEffect != null) {
			onEffect.SetActive(SwitchOn);
		}
	}
}
