// Part of the game server stand-in: the characters (gacha draws, enhance, evolve, sale, stamina refill).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
	public partial class GameServer
	{
		// {"ids":[uid, ...]} as sellRequestParam and kyoukaRequestParam send them
		static List<uint> Ids(string json)
		{
			List<uint> ids = new List<uint>();
			try
			{
				Dictionary<string, object> d = Json.Obj(Json.Parse(json));
				foreach (object o in Json.List(d["ids"])) ids.Add((uint)Json.Int(o));
			}
			catch (Exception) { }
			return ids;
		}

		bool InUse(uint uid)
		{
			return State.parties.Any(p => p.Contains(uid)) || State.defenders.Any(d => d.member_char_id == uid);
		}

		void RemoveChar(OwnedChar c)
		{
			State.chars.Remove(c);
			foreach (List<uint> p in State.parties) p.Remove(c.uniqueID);
			State.defenders.RemoveAll(d => d.member_char_id == c.uniqueID);
		}

		int Stars(int cardID)
		{
			int rarity = CardInt(cardID, "rarity");
			foreach (object o in Json.List(Sys["rarityItems"]))
			{
				Dictionary<string, object> r = Json.Obj(o);
				if (Json.Int(r["rarity_id"]) == rarity) return Math.Max(1, Json.Int(r["rdesc"]));
			}
			return 1;
		}

		// One draw from a weighted table [[card, weight, level], ...].
		List<object> Draw(List<object> table)
		{
			int total = table.Sum(o => Json.Int(Json.List(o)[1]));
			int x = rnd.Next(total);
			foreach (object o in table)
			{
				x -= Json.Int(Json.List(o)[1]);
				if (x < 0) return Json.List(o);
			}
			return Json.List(table[0]);
		}

		// ty 1 is the crystal gacha, any other the normal one. A single ticket draw uses a 5-star ticket before a
		// 6-star one; a draw with a race uses a decide ticket besides its price and draws only that race. Draws past
		// the box go to the present box.
		Dictionary<string, object> Gacha(Req r)
		{
			Dictionary<string, object> tables = Json.Obj(M["gacha"]);
			int n = r.I("n") == 10 ? 10 : 1;
			string payment = r.S("payment");
			List<object> table = Json.List(tables[r.I("ty") == 1 ? "crystal" : "normal"]);
			Dictionary<string, object> fail = null;
			if (r.S("race").Length > 0)
			{
				if (State.ticketdecide < 1) fail = Error(Text("no_ticket"));
				else
				{
					int race = r.I("race");
					table = Json.List(tables["crystal"]).Where(o => CardInt(Json.Int(Json.List(o)[0]), "race") == race).ToList();
					if (table.Count == 0) fail = Error(Text("gacha_empty"));
				}
			}
			else if (payment == "ticket")
			{
				n = 1;
				if (State.ticket5star > 0) { State.ticket5star--; table = Json.List(tables["ticket5"]); }
				else if (State.ticket6star > 0) { State.ticket6star--; table = Json.List(tables["ticket6"]); }
				else fail = Error(Text("no_ticket"));
			}
			if (fail == null && payment == "guild_point")
			{
				int cost = Rule("gacha_point") * n;
				if (State.guild_point < cost) fail = Error(Text("no_points"));
				else State.guild_point -= cost;
			}
			else if (fail == null && payment != "ticket")
			{
				int cost = Rule("gacha_crystal") * n;
				if (State.crystals < cost) fail = Error(Text("no_crystals"));
				else State.crystals -= cost;
			}
			if (fail == null && r.S("race").Length > 0) State.ticketdecide--;
			if (fail != null)
			{
				fail["user"] = U();
				return fail;
			}
			List<object> got = new List<object>();
			bool toBox = false;
			for (int i = 0; i < n; i++)
			{
				List<object> d = Draw(table);
				int card = Json.Int(d[0]), level = d.Count > 2 ? Json.Int(d[2]) : 1;
				toBox |= GiveChar(card, level, Text("gacha_title"));
				got.Add(new Dictionary<string, object> { { "char_id", card }, { "level", level } });
			}
			return new Dictionary<string, object> { { "error", "" }, { "putPresentBox", toBox ? 1 : 0 }, { "get", got }, { "user", U() } };
		}

		// Enhance: the materials give their exp (more for the same element) and go; the cost is the client's.
		Dictionary<string, object> Kyouka(Req r)
		{
			OwnedChar target = FindChar((uint)r.I("target"));
			List<OwnedChar> mats = Ids(r.S("char_ids")).Select(u => FindChar(u)).ToList();
			if (target == null || mats.Count == 0 || mats.Any(m => m == null || m == target))
				return new Dictionary<string, object> { { "error", Text("char_unknown") }, { "user", U() } };
			if (mats.Any(m => InUse(m.uniqueID))) return new Dictionary<string, object> { { "error", Text("char_in_use") }, { "user", U() } };
			if (target.level >= CardInt(target.cardID, "maxlevel")) return new Dictionary<string, object> { { "error", Text("char_max") }, { "user", U() } };
			List<object> costs = Json.List(Sys["enhanceCostPerLevel"]);
			int cost = Json.Int(costs[Math.Min(target.level - 1, costs.Count - 1)]);
			int stars = Stars(target.cardID);
			if (stars > 1) cost = (int)(cost * (stars * 0.75f));
			if (mats.Count > 1) cost = (int)(cost + (mats.Count - 1) * (cost * 0.1f));
			if (State.coins < cost) return new Dictionary<string, object> { { "error", Text("no_gold") }, { "user", U() } };
			int add = 0;
			float pct = (float)Json.Num(Sys["PowerUpElementPct"]);
			foreach (OwnedChar m in mats)
			{
				int ce = CardAt(m.cardID, "exp", m.level - 1);
				if (CardInt(m.cardID, "element") == CardInt(target.cardID, "element")) ce += (int)(ce * pct);
				add += ce;
			}
			State.coins -= cost;
			int before = target.level;
			int maxExp = CardAt(target.cardID, "nextlevel", CardInt(target.cardID, "maxlevel") - 1);
			target.exp = Math.Min(target.exp + add, maxExp > 0 ? maxExp : int.MaxValue);
			target.level = LevelForExp(target.cardID, target.exp);
			foreach (OwnedChar m in mats) RemoveChar(m);
			return new Dictionary<string, object> {
				{ "user", U() }, { "lvup", target.level - before }, { "updexp", add }, { "use", mats.Select(m => (object)m.cardID).ToList() },
			};
		}

		// Evolve a character at its max level into evolve_id, using the materials of the card's evolve entry.
		Dictionary<string, object> Shinka(Req r)
		{
			OwnedChar target = FindChar((uint)r.I("target"));
			if (target == null) return new Dictionary<string, object> { { "error", Text("char_unknown") }, { "user", U() } };
			Dictionary<string, object> evo = null;
			foreach (object o in Json.List(Card(target.cardID).ContainsKey("evolve") ? Card(target.cardID)["evolve"] : null))
				if (Json.Int(Json.Obj(o)["evolve_targetid"]) == r.I("evolve_id")) evo = Json.Obj(o);
			string err = "";
			List<object> costs = Json.List(Sys["evolveCostPerRarity"]);
			int stars = Stars(target.cardID);
			int cost = stars - 1 < costs.Count ? Json.Int(costs[stars - 1]) : int.MaxValue;
			List<object> ids = evo != null ? Json.List(evo["evolve_ids"]) : new List<object>();
			List<object> nums = evo != null ? Json.List(evo["evolve_num"]) : new List<object>();
			if (evo == null) err = Text("evolve_none");
			else if (target.level < CardInt(target.cardID, "maxlevel")) err = Text("evolve_level");
			else if (State.coins < cost) err = Text("no_gold");
			else
			{
				for (int i = 0; i < ids.Count && i < nums.Count; i++)
				{
					int have;
					State.evosozai.TryGetValue(Json.Int(ids[i]), out have);
					if (Json.Int(ids[i]) > 0 && have < Json.Int(nums[i])) err = Text("evolve_materials");
				}
			}
			if (err.Length > 0) return new Dictionary<string, object> { { "error", err }, { "user", U() } };
			State.coins -= cost;
			for (int i = 0; i < ids.Count && i < nums.Count; i++)
				if (Json.Int(ids[i]) > 0) State.evosozai[Json.Int(ids[i])] -= Json.Int(nums[i]);
			int baseId = target.cardID, baseLevel = target.level;
			target.cardID = r.I("evolve_id");
			target.level = 1;
			target.exp = 0;
			if (!State.dicList.Contains(target.cardID)) State.dicList.Add(target.cardID);
			return new Dictionary<string, object> {
				{ "user", U() }, { "error", "" }, { "shinka_char_id", target.cardID }, { "shinka_char_level", 1 },
				{ "base_char_id", baseId }, { "base_char_level", baseLevel },
			};
		}

		// Sells characters for their sell price at their level (the table is indexed by the level, as the game reads it);
		// characters in a party or the defense stay.
		Dictionary<string, object> Sell(Req r)
		{
			List<OwnedChar> sold = Ids(r.S("char_ids")).Select(u => FindChar(u)).ToList();
			if (sold.Count == 0 || sold.Any(c => c == null)) return AE(Text("char_unknown"));
			if (sold.Any(c => InUse(c.uniqueID))) return AE(Text("char_in_use"));
			foreach (OwnedChar c in sold)
			{
				State.coins += CardAt(c.cardID, "sell", c.level);
				RemoveChar(c);
			}
			return AE();
		}

		int StaminaFor(Req r)
		{
			Dictionary<string, object> area;
			if (r.I("multiplayer") == 1) return Json.Int(Sys["areaStaminaCost"]);
			Dictionary<string, object> st = r.I("eventID") > 0 ? FindStage(r.I("eventID"), true, out area) : FindStage(r.I("stageID"), false, out area);
			// Else an attack on a war castle (the stage id is a war stage id) costs the area stamina, as a raid does.
			if (st == null && State.wars.Any(w => w.guild_war_id == r.I("stageID") / 1000)) return Json.Int(Sys["areaStaminaCost"]);
			return st != null ? Json.Int(st["usestamina"]) : 0;
		}

		// Refills the party (partyindex from 1): one crystal for each member short of the stage's stamina.
		Dictionary<string, object> PartyCharge(Req r)
		{
			int i = r.I("partyindex") - 1;
			if (i < 0 || i >= State.parties.Count) return AE(Text("party_unknown"));
			int need = StaminaFor(r);
			List<OwnedChar> members = State.parties[i].Select(u => FindChar(u)).Where(c => c != null).ToList();
			int cost = members.Count(c => CharStam(c) < need);
			if (State.crystals < cost) return AE(Text("no_crystals"));
			State.crystals -= cost;
			foreach (OwnedChar c in members) SetStam(c, MaxStam());
			return AE();
		}
	}
}
