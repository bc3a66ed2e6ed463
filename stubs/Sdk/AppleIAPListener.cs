// Stand-in for the iOS in-app purchase listener: told whether the game's server took a receipt; nothing is left to finish on a device without a store.
using UnityEngine;

public class AppleIAPListener : MonoBehaviour
{
	public void OnReceiptPosted(string productId, string status)
	{
		Debug.Log("AppleIAPListener: receipt posted " + productId + " " + status);
	}

	public void OnReceiptFailedToPost(string productId, string status)
	{
		Debug.Log("AppleIAPListener: receipt failed to post " + productId + " " + status);
	}
}
