/*
 * Awake is empty, so adding this component changes nothing.
 */
using UnityEngine;

public class UIBottomMargin : MonoBehaviour
{
	void Awake ()
	{
	}
}
