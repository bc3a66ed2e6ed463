/*
 * Lets the player pick an icon from a symbol scroll. The chosen index, or -1 on Cancel, goes to
 * OnClose when the popup finishes closing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DLGSymbolList : CommonPopup
{
	public List<uint> sel;

	public int selectedChar;

	public UISymbolListScroll symScroll;

	public DLGSymbolList()
	{
	}

	public override void FinishClose()
	{
		if (this.OnClose != null)
		{
			this.OnClose(this.selectedChar);
		}
		UnityEngine.Object.Destroy(this.gameObject);
	}

	public void Cancel()
	{
		this.selectedChar = -1;
		this.Close(string.Empty);
	}

	public override void Init()
	{
		this.sel = new List<uint>();
		base.Init();
		if (this.symScroll != null)
		{
			// A tap records the icon index and closes at once.
			this.symScroll.OnTapIcon = delegate(int s)
			{
				this.selectedChar = s;
				this.Close(string.Empty);
			};
		}
		this.localizing();
	}
}
