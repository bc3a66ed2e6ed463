using UnityEngine;
using System;

/// <summary>
/// A GUI object that takes touches. xUIBase hands it the touches that land on it; a tap calls
/// doOnTap and sends actionMethod(actionProperty) to actionObject, and a long hold calls doOnHeld.
/// </summary>
public class xUITouchable : MonoBehaviour
{
	public GameObject actionObject;
	public string actionMethod = "";
	public string actionProperty = "";

	public Action<int> doOnTap;
	public Action<ChargedInfo> doOnHeld;

	/// <summary>The object's own sprite, taken when first asked for (a card made under an inactive parent has had no Awake yet).</summary>
	[NonSerialized] exSprite ownSprite;

	public exSprite sprite
	{
		get {
			if (ownSprite == null) {
				ownSprite = GetComponent<exSprite>();
			}
			return ownSprite;
		}
		set { ownSprite = value; }
	}

	protected virtual void Awake()
	{
	}

	protected virtual void Update()
	{
	}

	public virtual void OnTouchDown(int index, Vector2 p)
	{
	}

	public virtual void OnTouchMove(int index, Vector2 p)
	{
	}

	public virtual void OnTouchUp(int index, Vector2 p, TapType ty)
	{
	}

	public void OnTap(int index)
	{
		OnTap(index, Vector2.zero);
	}

	public virtual void OnTap(int index, Vector2 p)
	{
		if (doOnTap != null) {
			doOnTap(index);
		}
		if (actionObject != null && !string.IsNullOrEmpty(actionMethod)) {
			actionObject.SendMessage(actionMethod, actionProperty, SendMessageOptions.DontRequireReceiver);
		}
	}

	public virtual void OnHeld(ChargedInfo cInfo)
	{
		if (doOnHeld != null) {
			doOnHeld(cInfo);
		}
	}
}
