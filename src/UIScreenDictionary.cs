/*
 * Shows the troop dictionary. Init records the current character selection mode and runs the
 * scroll list's filter; StartChild must already have bound that list from the child named
 * ScrollCharSelect.
 */
using UnityEngine;

public class UIScreenDictionary : UIScreen
{
	private UIDictionaryScroll ScrollCharSelect;

	private SELECT_CHAR_MODE mode;

	public shadowText numCharText;

	public override string GetTitleName()
	{
		return LocalStrings.getText("TROOPS_DICTIONARY");
	}

	public override void Init()
	{
		base.Init();
		if (menuT != null)
		{
			mode = main.selCharMode;
			name = "Dictionary";
			ScrollCharSelect.RunFilter();
		}
	}

	protected override void StartChild(Transform child)
	{
		base.StartChild(child);
		if (child.name == "ScrollCharSelect")
		{
			ScrollCharSelect = child.GetComponent<UIDictionaryScroll>();
			// Taps on icons are ignored on this screen.
			ScrollCharSelect.OnTapIcon = delegate
			{
			};
		}
	}

	public override void Proc()
	{
		base.Proc();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
}
