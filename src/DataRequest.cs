using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public enum REQUEST_MODE
{
	NORMAL,
	FORM,
}

/// <summary>
/// DataControl's request cycle: WAIT → PREPARE → START → SENDING → RECIEVED → CLOSE → CLEAN → WAIT.
/// </summary>
public enum REQUEST_STATE
{
	CLEAN,
	CLOSE,
	PREPARE,
	RECIEVED,
	SENDING,
	START,
	WAIT,
}

/// <summary>
/// One call to the game server: the name picks the path, the parameters and binary fields go out as
/// a form POST, and the answer is handed to dataObject.
/// </summary>
public class DataRequest
{
	// The numbers are saved in PlayerPrefs (DataRequestParam.SaveParams): keep them fixed.
	public enum REQUEST_NAME
	{
		ACCEPT_WAR_CHALLENGE = 0,
		ALL_DATA = 1,
		BUILD_ADD = 2,
		BUILD_CANCEL = 3,
		BUILD_COLLECT = 4,
		BUILD_COLLECT_ALL = 5,
		BUILD_KANSEI = 6,
		BUILD_LV = 7,
		BUILD_MOVE = 8,
		BUILD_NOW = 9,
		BUILD_SALVAGE = 10,
		BUY_SHIELD = 11,
		CREATE_TRANSFER = 12,
		DENY_WAR_CHALLENGE = 13,
		DOWNLOAD_LIST = 14,
		EVENT_CONTINUE = 15,
		EVENT_EDIT = 16,
		EVENT_OPEN = 17,
		EVENT_RESULT = 18,
		GACHA = 19,
		GAME_POLL = 20,
		GET_DEFENSE = 21,
		GET_GWAR_EVENTS = 22,
		GET_GWAR_HISTORY = 23,
		GET_INBOX = 24,
		GET_LEADERBOARD = 25,
		GET_MP_HISTORY = 26,
		GET_MP_STAGE = 27,
		GET_PRESENT = 28,
		GET_PUSHID_SEND = 29,
		GET_REPLAY_DATA = 30,
		GET_REVENGE_DATA = 31,
		GET_TERMS = 32,
		GET_TOKEN = 33,
		GET_WAR_GUILDS = 34,
		GET_WAR_INFO = 35,
		GUIDE = 36,
		GUILD_KEIJIBAN = 37,
		GUILD_MEMBER = 38,
		GUILD_SEARCH = 39,
		GUILD_UPDATE = 40,
		HELP = 41,
		KYOUKA = 42,
		MEMBER_OUTCOME = 43,
		MEMBER_PROFILE = 44,
		MULTIP_OPEN = 45,
		MULTIP_RESULT = 46,
		PARTY_CHARGE = 47,
		REQUEST_TRANSFER = 48,
		RESPOND_INBOX = 49,
		SAVE_DEFENSE = 50,
		SELL = 51,
		SEND_ENGUN = 52,
		SEND_NICKNAME = 53,
		SEND_RATING = 54,
		SEND_REPLAY = 55,
		SEND_WAR_CHALLENGE = 56,
		SHINKA = 57,
		STAGE_CONTINUE = 58,
		STAGE_EDIT = 59,
		STAGE_OPEN = 60,
		STAGE_RESULT = 61,
		STAGE_REWARD = 62,
		USER = 63,
		VERIFY_ANDROID_PURCHASE = 64,
		VERIFY_PURCHASE = 65,
		WARATTACK_OPEN = 66,
		WAR_RESULT = 67,
		WEEKLY_DETAIL = 68,
		WEEKLY_REWARD = 69,
	}

	public REQUEST_NAME name;
	// Both modes post the same form; FORM marks the calls that the boot and purchase code sends.
	public REQUEST_MODE reqMode = REQUEST_MODE.NORMAL;
	// No loading dialog while it runs.
	public bool isQuiet = false;
	// On a transport error the request is dropped instead of offered again.
	public bool canDrop = false;
	public DataObject dataObject;

	Dictionary<string, object> param = new Dictionary<string, object>();
	Dictionary<string, byte[]> binary = new Dictionary<string, byte[]>();

	public DataRequest(REQUEST_NAME _name)
	{
		name = _name;
	}

	/// <summary>
	/// Fills the param object once and takes its values, so the caller may save them afterwards.
	/// </summary>
	public void SetParam(DataRequestParam p)
	{
		p.SetParams();
		param = p.param;
	}

	public void SetBinary(string field, byte[] bytes)
	{
		binary[field] = bytes;
	}

	public WWW GetWWW()
	{
		WWWForm form = new WWWForm();
		foreach (KeyValuePair<string, object> kv in param)
		{
			form.AddField(kv.Key, kv.Value == null ? string.Empty : System.Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
		}
		// Platform and app version, as KeijibanJob sends them to the board.
		form.AddField("_pf", Application.platform == RuntimePlatform.IPhonePlayer ? "2" : "1");
		form.AddField("_ver", NativeAPI.GetBundleVersionName());
		foreach (KeyValuePair<string, byte[]> kv in binary)
		{
			form.AddBinaryData(kv.Key, kv.Value, kv.Key);
		}
		string path = "api/" + name.ToString().ToLower();
		if (name == REQUEST_NAME.GUILD_KEIJIBAN)
			path = "api/guild/board";
		return new WWW(DataControl.api_base + path, form);
	}
}
