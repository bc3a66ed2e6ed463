/*
 * Holds game settings and small master tables read from a parsed JSON dictionary. Init first gives
 * every list and array an empty value. ProcessObject then overwrites only the keys it finds, so a
 * partial update keeps everything it leaves out. Object tables are built through ReadList, and the
 * Get lookups scan the private tables for the first entry whose id matches. Init must have run, or
 * a table was sent, before a lookup; otherwise foreach meets a null list and throws.
 */
using System.Collections.Generic;

/// <summary>
/// The game settings and small master tables that ALL_DATA carries under "system".
/// </summary>
public class systemDataObject : DataObject
{
	public int resourceDataVer;
	public List<string> resourceServer;
	public int resourcePort;

	public int MAX_STAMINA;
	public int GUILD_MEMBER_MAX;
	public float PowerUpElementPct;
	public int areaStaminaCost;
	public float engunStaminaTake;
	public int[] enhanceCostPerLevel;
	public int[] evolveCostPerRarity;
	public int gachaNotice;
	public int hasFriendCodeEntry;
	public string rateUsMessage;
	public int shieldCrystalCost1;

	public List<announceDataObject> announceItems;
	public List<mapAreaDataObject> mapAreaItems;
	public List<raceDataObject> raceItems;
	public List<storeDataObject> storeItems;
	public List<storeMenuObject> storeMenu;

	/// <summary>
	/// These five tables are private and are read only by the id lookups at the end of the class.
	/// </summary>
	List<rarityDataObject> rarityItems;
	List<elementDataObject> elementItems;
	List<leagueDataObject> leagueItems;
	List<leaderSkillObject> leaderSkillItems;
	List<evosozaiDataObject> sozaiItems;

	public systemDataObject()
	{
	}

	public override void Init()
	{
		resourceServer = new List<string>();
		// The cost tables start as empty arrays, not null, so reading Length is safe before the
		// server sends them.
		enhanceCostPerLevel = new int[0];
		evolveCostPerRarity = new int[0];
		rateUsMessage = string.Empty;
		announceItems = new List<announceDataObject>();
		mapAreaItems = new List<mapAreaDataObject>();
		raceItems = new List<raceDataObject>();
		storeItems = new List<storeDataObject>();
		storeMenu = new List<storeMenuObject>();
		rarityItems = new List<rarityDataObject>();
		elementItems = new List<elementDataObject>();
		leagueItems = new List<leagueDataObject>();
		leaderSkillItems = new List<leaderSkillObject>();
		sozaiItems = new List<evosozaiDataObject>();
	}

	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}

	/// <summary>
	/// {resourceDataVer, resourceServer:[str], resourcePort, MAX_STAMINA, GUILD_MEMBER_MAX,
	/// PowerUpElementPct, areaStaminaCost, engunStaminaTake, enhanceCostPerLevel:[int],
	/// evolveCostPerRarity:[int], gachaNotice, hasFriendCodeEntry, rateUsMessage, shieldCrystalCost1,
	/// announceItems, mapAreaItems, raceItems, storeItems, storeMenu, rarityItems, elementItems,
	/// leagueItems, leaderSkillItems, sozaiItems: [item]}, every key optional; a list that is sent
	/// replaces the old one.
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("resourceDataVer"))
			resourceDataVer = ToInt(d["resourceDataVer"]);

		if (d.ContainsKey("resourceServer"))
		{
			// A new list is made whenever the key is present. A value that is not a list therefore
			// leaves no servers rather than the old ones.
			resourceServer = new List<string>();
			List<object> l = d["resourceServer"] as List<object>;
			if (l != null)
			{
				for (int i = 0; i < l.Count; i++)
					resourceServer.Add(ToString(l[i]));
			}
		}

		if (d.ContainsKey("resourcePort"))
			resourcePort = ToInt(d["resourcePort"]);

		if (d.ContainsKey("MAX_STAMINA"))
			MAX_STAMINA = ToInt(d["MAX_STAMINA"]);

		if (d.ContainsKey("GUILD_MEMBER_MAX"))
			GUILD_MEMBER_MAX = ToInt(d["GUILD_MEMBER_MAX"]);

		if (d.ContainsKey("PowerUpElementPct"))
			PowerUpElementPct = ToFloat(d["PowerUpElementPct"]);

		if (d.ContainsKey("areaStaminaCost"))
			areaStaminaCost = ToInt(d["areaStaminaCost"]);

		if (d.ContainsKey("engunStaminaTake"))
			engunStaminaTake = ToFloat(d["engunStaminaTake"]);

		if (d.ContainsKey("enhanceCostPerLevel"))
			enhanceCostPerLevel = ToIntArray(d["enhanceCostPerLevel"]);

		if (d.ContainsKey("evolveCostPerRarity"))
			evolveCostPerRarity = ToIntArray(d["evolveCostPerRarity"]);

		if (d.ContainsKey("gachaNotice"))
			gachaNotice = ToInt(d["gachaNotice"]);

		if (d.ContainsKey("hasFriendCodeEntry"))
			hasFriendCodeEntry = ToInt(d["hasFriendCodeEntry"]);

		if (d.ContainsKey("rateUsMessage"))
			rateUsMessage = ToString(d["rateUsMessage"]);

		if (d.ContainsKey("shieldCrystalCost1"))
			shieldCrystalCost1 = ToInt(d["shieldCrystalCost1"]);

		// Each table key replaces its whole list rather than merging. Entries with equal ids are
		// all kept, and the lookups then find the first.
		if (d.ContainsKey("announceItems"))
			announceItems = ReadList<announceDataObject>(d["announceItems"]);

		if (d.ContainsKey("mapAreaItems"))
			mapAreaItems = ReadList<mapAreaDataObject>(d["mapAreaItems"]);

		if (d.ContainsKey("raceItems"))
			raceItems = ReadList<raceDataObject>(d["raceItems"]);

		if (d.ContainsKey("storeItems"))
			storeItems = ReadList<storeDataObject>(d["storeItems"]);

		if (d.ContainsKey("storeMenu"))
			storeMenu = ReadList<storeMenuObject>(d["storeMenu"]);

		if (d.ContainsKey("rarityItems"))
			rarityItems = ReadList<rarityDataObject>(d["rarityItems"]);

		if (d.ContainsKey("elementItems"))
			elementItems = ReadList<elementDataObject>(d["elementItems"]);

		if (d.ContainsKey("leagueItems"))
			leagueItems = ReadList<leagueDataObject>(d["leagueItems"]);

		if (d.ContainsKey("leaderSkillItems"))
			leaderSkillItems = ReadList<leaderSkillObject>(d["leaderSkillItems"]);

		if (d.ContainsKey("sozaiItems"))
			sozaiItems = ReadList<evosozaiDataObject>(d["sozaiItems"]);
	}

	// Entries that are not objects are skipped.
	static List<T> ReadList<T>(object obj) where T : DataObject, new()
	{
		// Always returns a list, empty when obj is not a list, so a sent key never leaves a table
		// null.
		List<T> r = new List<T>();
		List<object> l = obj as List<object>;
		if (l != null)
		{
			for (int i = 0; i < l.Count; i++)
			{
				// An entry that is a number, a string or null adds nothing. For example, [{...},
				// 5, {...}] yields two items, so the list can be shorter than the array sent.
				if (l[i] is Dictionary<string, object>)
				{
					// The new() constraint allows an item to be made here. Each item then reads
					// its own fields from the entry.
					T t = new T();
					t.ProcessObject(l[i]);
					r.Add(t);
				}
			}
		}
		return r;
	}

	// The lookups below return null when no entry has the id.

	public rarityDataObject GetRarityObjectByID(int id)
	{
		// This is a linear scan in server order, so with n entries a miss costs n comparisons
		// before null is returned.
		foreach (rarityDataObject o in rarityItems)
		{
			if (o.rarity_id == id)
				return o;
		}
		return null;
	}

	public raceDataObject GetRaceObjectByID(int id)
	{
		foreach (raceDataObject o in raceItems)
		{
			if (o.race_id == id)
				return o;
		}
		return null;
	}

	public elementDataObject GetElementDataByID(int id)
	{
		foreach (elementDataObject o in elementItems)
		{
			if (o.element_id == id)
				return o;
		}
		return null;
	}

	public leagueDataObject GetLeagueByID(int id)
	{
		foreach (leagueDataObject o in leagueItems)
		{
			if (o.league_id == id)
				return o;
		}
		return null;
	}

	/// <summary>
	/// Leader skills are found the same way. The element and race of the skill that is returned
	/// decide which units it applies to.
	/// </summary>
	public leaderSkillObject GetLeaderSkillById(int id)
	{
		foreach (leaderSkillObject o in leaderSkillItems)
		{
			if (o.leader_skill_id == id)
				return o;
		}
		return null;
	}

	public evosozaiDataObject GetSozaiDataById(int id)
	{
		foreach (evosozaiDataObject o in sozaiItems)
		{
			if (o.evosozai_id == id)
				return o;
		}
		return null;
	}
}
