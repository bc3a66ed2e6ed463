/*
 * Awake does nothing, so this component leaves the position unchanged.
 */
using UnityEngine;

public class UIRightMargin : MonoBehaviour
{
	void Awake ()
	{
	}
}
