// Stand-in for the native device bridge: answers as a device without the feature would, logs what would open or notify, and lets a test set the store's answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using UnityEngine;

public static class NativeAPI
{
	// Test hook: the store's answer to the next RequestPurchase, used once. Left null, the store answers cancelled.
	// An answer holding "receipt" (with "checksum") or "purchaseToken" (with "orderId" and "purchaseTime") is a paid
	// purchase, and goes on to DataControl's VerifyPurchase or VerifyPurchaseAndroid, as the store listener hands it.
	public static Dictionary<string, string> nextPurchaseAnswer;

	static HttpClient http = new HttpClient();

	public static void Init(string package)
	{
	}

	// A stable id for this install, kept in PlayerPrefs.
	public static string GetUUID()
	{
		string id = PlayerPrefs.GetString("NativeAPI.UUID", "");
		if (id.Length == 0)
		{
			id = Guid.NewGuid().ToString().ToUpperInvariant();
			PlayerPrefs.SetString("NativeAPI.UUID", id);
		}
		return id;
	}

	// What a device that does not give out its MAC address answers.
	public static string GetAnyMacAddress()
	{
		return "02:00:00:00:00:00";
	}

	public static string GetBundleVersionName()
	{
		return "1.0.0";
	}

	// A blocking form POST; an unreachable server or an error status gives "".
	public static string GetAsyncData(string url, string param)
	{
		try
		{
			using (StringContent body = new StringContent(param ?? "", Encoding.UTF8, "application/x-www-form-urlencoded"))
			using (HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, url))
			{
				req.Content = body;
				using (HttpResponseMessage res = http.Send(req))
				{
					if (!res.IsSuccessStatusCode)
					{
						Debug.Log("NativeAPI.GetAsyncData " + url + ": " + (int)res.StatusCode);
						return "";
					}
					using (StreamReader reader = new StreamReader(res.Content.ReadAsStream(), Encoding.UTF8))
					{
						return reader.ReadToEnd();
					}
				}
			}
		}
		catch (Exception e)
		{
			Debug.Log("NativeAPI.GetAsyncData " + url + ": " + e.Message);
			return "";
		}
	}

	public static void RemoveBadge()
	{
	}

	public static void MadInstall(string conversionId, string deviceId)
	{
		Debug.Log("NativeAPI.MadInstall " + conversionId + " " + deviceId);
	}

	public static void OpenLobiCommunity(string code)
	{
		Debug.Log("NativeAPI.OpenLobiCommunity " + code);
	}

	public static void SetNotify(DateTime fireDate, CalendarUnit_X unit, string message, string action, int badge, string sound, bool repeat, int id)
	{
		Debug.Log("NativeAPI.SetNotify " + id + " at " + fireDate.ToString("yyyy-MM-dd HH:mm:ss") + ": " + message);
	}

	public static void ClearNotify(int id)
	{
		Debug.Log("NativeAPI.ClearNotify " + id);
	}

	// The store's answer goes to callbackMethod on callbackObject as a Dictionary<string,string>: "result", "productId", "quantity".
	public static void RequestPurchase(string productId, int quantity, string token, GameObject callbackObject, string callbackMethod, string memberId)
	{
		Dictionary<string, string> res = nextPurchaseAnswer != null ? new Dictionary<string, string>(nextPurchaseAnswer) : new Dictionary<string, string>();
		nextPurchaseAnswer = null;
		if (!res.ContainsKey("result"))
		{
			res["result"] = "CANCELLED";
		}
		if (!res.ContainsKey("productId"))
		{
			res["productId"] = productId;
		}
		if (!res.ContainsKey("quantity"))
		{
			res["quantity"] = quantity.ToString();
		}
		Debug.Log("NativeAPI.RequestPurchase " + productId + ": " + res["result"]);
		if (callbackObject != null)
		{
			callbackObject.SendMessage(callbackMethod, res, SendMessageOptions.DontRequireReceiver);
		}

		string verify = res.ContainsKey("purchaseToken") ? "VerifyPurchaseAndroid" : res.ContainsKey("receipt") ? "VerifyPurchase" : null;
		if (verify == null)
		{
			return;
		}
		Type dataControl = typeof(NativeAPI).Assembly.GetType("DataControl");
		UnityEngine.Object[] found = dataControl == null ? new UnityEngine.Object[0] : UnityEngine.Object.FindObjectsOfType(dataControl);
		if (found.Length > 0)
		{
			((Component)found[0]).gameObject.SendMessage(verify, res);
		}
	}
}
