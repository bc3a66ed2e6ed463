/*
 * Holds the player's account, resource and progress values in a DataManager singleton, together
 * with the stat bonuses kept in KuniPowerUp. Locked unit ids are saved in PlayerPrefs as a
 * comma-separated string, and Add and Remove write that string back each time the list changes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Six bonus values, each starting at zero.
/// </summary>
public class KuniPlus
{
	public float hp = 0;
	public float attack = 0;
	public float defend = 0;
	public float speed = 0;
	public float range = 0;
	public float rate = 0;
}

/// <summary>
/// Until Reset runs, every KuniPlus field is null. Reset sets only the bonus sets, maxStam,
/// kuni_box_size, kuni_cost and kuni_builder, so the other fields keep the initial values set here.
/// </summary>
public class KuniPowerUp
{
	public KuniPlus KuniAll;
	public KuniPlus KuniFire;
	public KuniPlus KuniWater;
	public KuniPlus KuniEarth;
	public KuniPlus KuniLight;
	public KuniPlus KuniDark;
	public KuniPlus KuniMale;
	public KuniPlus KuniFemale;
	public KuniPlus[] KuniRace;

	public int kuni_box_size = 0;

    public int kuni_castle = 1;
	public int kuni_builder = 0;
	public int kuni_slots = 4;


	public int kuni_builder_busy = 0;

	public int kuni_cost = 60;
	public int kuni_gold_storage = 5000;
	public int kuni_lumber_storage = 5000;

	public int maxStam = 0;
	public int kuni_power_regen = 100;
    
	public int kuni_reinforce_cost = 8;

    public int kuni_catapult_lv = 1;

    /// <summary>
    /// Requires DataMaster.instance and its systemData to exist, because maxStam is read from it.
    /// </summary>
    public void Reset()
    {
        maxStam = DataMaster.instance.systemData.MAX_STAMINA;
        kuni_box_size = 20;
        kuni_cost = 60;
        kuni_builder = 0;
        KuniAll = new KuniPlus();
        KuniFire = new KuniPlus();
        KuniWater = new KuniPlus();
        KuniEarth = new KuniPlus();
        KuniLight = new KuniPlus();
        KuniDark = new KuniPlus();
        KuniMale = new KuniPlus();
        KuniFemale = new KuniPlus();
        // Fixed at 50 entries, so valid indices run from 0 to 49.
        KuniRace = new KuniPlus[50];

        for (int i = 0; i < 50; ++i)
        {
            KuniRace[i] = new KuniPlus();
        }
    }
};




public class DataManager
{
    public static DataManager inst;
    public static int PARTY_MAX = 5;
    public static int PARTY_UNIT_MAX = 8;
    public enum GachaType { NORMAL, CRYSTAL }
    public enum DmPresent { MONSTER, COIN, POINT, RING }

	
	public string myUUID;
	public string myUUIDStr;
	public string myIdentifier;

    public bool inReview = false;

    public string deviceToken;
    public Dictionary<string, string> outcomeDic;
    public Dictionary<string, string> launchOptions;

    public static string setDeviceToken = string.Empty;

    public string tokenStr;
	public string memberId;
    public static string deepLinkString;

	public bool retryGetTokenFlg;
	
	public List<object> dataArray;
	
	
	public int t_promo;
    public string push_enable = "0";
	
	public uint coins;
	public uint lumber;
	public uint stam = 0;
	public uint crystals = 0;
	public uint crystal_purchased = 0;
    public int stage_reward_clear;


	public int max_coin_storage = 1000000;
	public int max_lumber_storage = 1000000;
	
	public uint rings = 0;
	public uint guild_point = 0;

    public int starterPurchased = 0;

	// conquest
	public int mp_win = 0;
	public int mp_loss = 0;
    public int tutorial_step = 0;
    public int inboxlast = 0;

	public int mp_defend_win = 0;
	public int mp_defend_loss = 0;
    public int mp_league = 0;
	
	public int ticket5star = 0;
	public int ticket6star = 0;
    public int ticketdecide = 0;

    public int shield = 0;

    public uint exp = 0;

    public string nickname = "";
    public string invitecode = "code";
    public string transfer_code = "";
    public string transfer_until = "";

    public uint userRank = 0;

    public KuniPowerUp KuniPower;



    public List<int> char_locked = new List<int>();
    /// <summary>
    /// Only the first call sets inst, the identity fields and the locked units. Every call replaces
    /// KuniPower with a fresh object whose bonus sets stay null until ResetKuni.
    /// </summary>
    public void Init()
    {
        if (inst == null)
        {
            inst = this;
		
            memberId = string.Empty;
            tokenStr = string.Empty;
            retryGetTokenFlg = false;
            outcomeDic = new Dictionary<string, string>();
            myUUIDStr = NativeAPI.GetUUID();
            myIdentifier = NativeAPI.GetAnyMacAddress();

            LoadLockedUnits();
        }
        KuniPower = new KuniPowerUp();
    }

    public void ResetKuni() {
        KuniPower.Reset();
    }

    /// <summary>
    /// Empty entries are skipped, so "3,,7" loads 3 and 7; int.Parse throws on any piece that is
    /// not a number.
    /// </summary>
    public void LoadLockedUnits() {
        char_locked.Clear();
        string s = PlayerPrefs.GetString("UNIT_LOCKED",string.Empty);
        if (s.Length > 0) {
            string[] ss = s.Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < ss.Length; i++) {
                int v = int.Parse(ss[i]);
                char_locked.Add(v);
            }
        }
    }

    /// <summary>
    /// Writes [3, 7] as "3,7" and an empty list as an empty string.
    /// </summary>
    public void SaveLockedUnits() {
        string s = "";
        for (int i = 0; i < char_locked.Count; i++) {
            if (i > 0) {
                s += ",";
            }
            s += char_locked[i];
        }
        PlayerPrefs.SetString("UNIT_LOCKED", s);
    }

    /// <summary>
    /// Duplicates are ignored, and the list is saved only when it changes.
    /// </summary>
    public void AddLockedUnit(int uid) {
        if (!char_locked.Contains(uid)) {
            char_locked.Add(uid);
            SaveLockedUnits();
        }
    }

    /// <summary>
    /// Removes the first match only and saves even when nothing was removed.
    /// </summary>
    public void RemLockedUnit(int uid) {
        for (int i = 0; i < char_locked.Count; i++) {
            if (char_locked[i] == uid) {
                char_locked.RemoveAt(i);
                break;
            }
        }
        SaveLockedUnits();
    }

    public bool IsLockedUnit(int uid) {
        return char_locked.Contains(uid);
    }

}
