/*
 * Raises the object by BaseMain.MarginAdd on local Y, once, in Awake, using whatever value was set
 * before it runs.
 */
using UnityEngine;

public class UITopMargin : MonoBehaviour
{
	void Awake ()
	{
		transform.localPosition += Vector3.up * BaseMain.MarginAdd;
	}
}
