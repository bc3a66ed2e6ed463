// Stand-in for the Android in-app billing listener: this device's store lists no items, and the receipt answers are logged.
using UnityEngine;

public class AndroidAPListen : MonoBehaviour
{
	static AndroidAPListen instance;

	// The listener lives on the object the game finds as "/AndroidApListener" (a root of the Boot scene), or one made when first asked for.
	public static AndroidAPListen inst
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("AndroidApListener");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<AndroidAPListen>();
			}
			return instance;
		}
	}

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
	}

	// No store is reachable, so no item has store details (the shop shows its own price).
	public AndroidIABItem GetIabItem(string sku)
	{
		return null;
	}

	public void OnReceiptPosted(string productId, string status)
	{
		Debug.Log("AndroidAPListen: receipt posted " + productId + " " + status);
	}

	public void OnReceiptFailedToPost(string productId, string status)
	{
		Debug.Log("AndroidAPListen: receipt failed to post " + productId + " " + status);
	}
}
