/*
 * Moves the object down by BaseMain.MarginAdd on local Y, once, in Awake.
 */
using UnityEngine;

public class UILeftMargin : MonoBehaviour
{
	void Awake ()
	{
		transform.localPosition -= Vector3.up * BaseMain.MarginAdd;
	}
}
