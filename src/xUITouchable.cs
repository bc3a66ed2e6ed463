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

	/// <summary>The object's own sprite, taken in Awake.</summary>
	[NonSerialized] public exSprite sprite;

	protected virtual void Awake()
	{
		if (sprite == null) {
			sprite = GetComponent<exSprite>();
		}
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
