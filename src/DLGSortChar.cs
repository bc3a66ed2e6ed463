/*
 * Turns a tapped sort-key string into a numeric code in ret and closes the popup. FinishClose then
 * passes that code to OnClose, if one is set, and destroys the dialog's object.
 */
using System;
using UnityEngine;

public class DLGSortChar : CommonPopup
{
	private static System.Collections.Generic.Dictionary<string,int> od;

	public SORT_TYPE sort = SORT_TYPE.ATTACK;

	public DLGSortChar()
	{
	}

	protected override void StartChild(Transform child)
	{
		base.StartChild(child);
	}

	public override void FinishClose()
	{
		Debug.Log("FinishClose " + this.ret);
		if (this.OnClose != null)
		{
			this.OnClose(this.ret);
		}
		UnityEngine.Object.Destroy(this.gameObject);
	}

	public void DoSort(string item)
	{
		string text = item;
		switch (text)
		{
		case "attack":
			this.ret = 2;
			break;
		case "hp":
			this.ret = 1;
			break;
		case "speed":
			this.ret = 3;
			break;
		case "level":
			this.ret = 4;
			break;
		case "enter":
			this.ret = 5;
			break;
		case "cost":
			this.ret = 6;
			break;
		case "def":
			this.ret = 7;
			break;
		case "rarity":
			this.ret = 8;
			break;
		// Unknown keys fall back to -1, the same code Cancel sets, so a caller cannot tell them
		// apart; for example "speed" gives 3 and "name" gives -1.
		default:
			this.ret = -1;
			break;
		}
		this.Close(string.Empty);
	}

	public void Cancel()
	{
		this.ret = -1;
		this.Close(string.Empty);
	}
}
