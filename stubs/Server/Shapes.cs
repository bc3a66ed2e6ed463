// Part of the game server stand-in: master-data lookups, the player's seed, and the answer shapes shared by many requests (user, guild, defense ...).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
	public partial class GameServer
	{
		// ---- time ----

		// The server's clock: the wall clock, unless the player hands over the game's own clock for the run.
		public static Func<DateTime> Clock = () => DateTime.UtcNow;

		public static DateTime Now { get { return Clock(); } }

		static int Stamp(DateTime t)
		{
			return (int)new DateTimeOffset(t, TimeSpan.Zero).ToUnixTimeSeconds();
		}

		static string Date(DateTime t)
		{
			return t.ToString("yyyy-MM-dd HH:mm:ss");
		}

		static int SecondsLeft(DateTime t)
		{
			double s = (t - Now).TotalSeconds;
			return s > 0 ? (int)Math.Ceiling(s) : 0;
		}

		// ---- master data ----

		Dictionary<string, object> Rules { get { return Json.Obj(M["rules"]); } }

		int Rule(string key)
		{
			return Json.Int(Rules[key]);
		}

		string Text(string key)
		{
			Dictionary<string, object> s = Json.Obj(M["strings"]);
			return s.ContainsKey(key) ? Json.Str(s[key]) : key;
		}

		Dictionary<string, object> Sys { get { return Json.Obj(M["system"]); } }

		public Dictionary<string, object> Card(int id)
		{
			foreach (object o in Json.List(Json.Obj(M["char"])["cardData"]))
			{
				Dictionary<string, object> c = Json.Obj(o);
				if (Json.Int(c["id"]) == id) return c;
			}
			return null;
		}

		// A per-level value of a card (hp, sell, exp, nextlevel ...), the last one past the end.
		int CardAt(int id, string key, int index)
		{
			Dictionary<string, object> c = Card(id);
			if (c == null || !c.ContainsKey(key)) return 0;
			List<object> l = Json.List(c[key]);
			if (l.Count == 0) return 0;
			if (index < 0) index = 0;
			if (index >= l.Count) index = l.Count - 1;
			return Json.Int(l[index]);
		}

		int CardInt(int id, string key)
		{
			Dictionary<string, object> c = Card(id);
			return c != null && c.ContainsKey(key) ? Json.Int(c[key]) : 0;
		}

		public Dictionary<string, object> Build(int build_id)
		{
			foreach (object o in Json.List(Json.Obj(M["kuni"])["buildlist"]))
			{
				Dictionary<string, object> b = Json.Obj(o);
				if (Json.Int(b["build_id"]) == build_id) return b;
			}
			return null;
		}

		// payment, buildtime or att_valN of a building master at an index (0 when past the end)
		static double BuildAt(Dictionary<string, object> b, string key, int index)
		{
			List<object> l = Json.List(Json.Obj(b["attrib"]).ContainsKey(key) ? Json.Obj(b["attrib"])[key] : null);
			if (index < 0 || index >= l.Count) return 0;
			return Json.Num(l[index]);
		}

		IEnumerable<Dictionary<string, object>> Areas()
		{
			return Json.List(M["areas"]).Select(o => Json.Obj(o));
		}

		// The stage of an area or of an event area, with the area it is in.
		Dictionary<string, object> FindStage(int stage_id, bool inEvents, out Dictionary<string, object> area)
		{
			foreach (object a in Json.List(M[inEvents ? "events" : "areas"]))
			{
				foreach (object s in Json.List(Json.Obj(a)["stages"]))
				{
					if (Json.Int(Json.Obj(s)["id"]) == stage_id) { area = Json.Obj(a); return Json.Obj(s); }
				}
			}
			area = null;
			return null;
		}

		Dictionary<string, object> OtherPlayer(int member_id)
		{
			foreach (object o in Json.List(M["players"]))
			{
				if (Json.Int(Json.Obj(o)["member_id"]) == member_id) return Json.Obj(o);
			}
			return null;
		}

		Guild FindGuild(int guild_id)
		{
			return State.guilds.FirstOrDefault(g => g.guild_id == guild_id);
		}

		// ---- seed ----

		void Seed(bool newPlayer)
		{
			PlayerState s = new PlayerState();
			State = s;
			Dictionary<string, object> st = Json.Obj(M["start"]);
			if (!newPlayer)
			{
				st = (Dictionary<string, object>)Json.Copy(st);
				foreach (KeyValuePair<string, object> kv in Json.Obj(M["veteran"])) st[kv.Key] = kv.Value;
			}
			s.member_id = Json.Int(st["member_id"]);
			s.access_token = Json.Str(st["access_token"]);
			s.nickname = Json.Str(st["nickname"]);
			s.invitecode = Json.Str(st["invitecode"]);
			s.tutorial_step = Json.Int(st["tutorial_step"]);
			s.coins = Json.Int(st["coins"]);
			s.lumber = Json.Int(st["lumber"]);
			s.crystals = Json.Int(st["crystals"]);
			s.guild_point = Json.Int(st["guild_point"]);
			s.rings = Json.Int(st["rings"]);
			s.mp_league = LeagueFor(s.rings);
			s.exp = Json.Int(st["exp"]);
			s.userRank = Json.Int(st["userRank"]);
			s.ticket5star = Json.Int(st["ticket5star"]);
			s.ticket6star = Json.Int(st["ticket6star"]);
			s.ticketdecide = Json.Int(st["ticketdecide"]);
			foreach (KeyValuePair<string, object> kv in Json.Obj(st["outcome"])) s.outcome[kv.Key] = Json.Str(kv.Value);
			s.weekRings = Json.List(st["week_rings"]).Select(Json.Int).ToList();
			s.firstWeek = s.rankingWeek = Monday(Now);

			foreach (object o in Json.List(st["chars"]))
			{
				List<object> c = Json.List(o);
				AddChar(Json.Int(c[0]), Json.Int(c[1]));
			}
			s.worker = new OwnedChar { uniqueID = s.nextUid++, cardID = Json.Int(st["worker"]), level = 1 };
			foreach (object o in Json.List(st["parties"]))
			{
				s.parties.Add(Json.List(o).Select(i => s.chars[Json.Int(i)].uniqueID).ToList());
			}
			while (s.parties.Count < 5) s.parties.Add(new List<uint>());
			foreach (object o in Json.List(st["buildings"]))
			{
				Dictionary<string, object> b = Json.Obj(o);
				s.buildings.Add(new OwnedBuilding { member_build_id = s.nextBuildId++, build_id = Json.Int(b["build_id"]), kuni_slot = Json.Int(b["slot"]), level = Json.Int(b["level"]), collectedAt = Now.AddHours(-(b.ContainsKey("stock_hours") ? Json.Int(b["stock_hours"]) : 0)) });
			}
			foreach (KeyValuePair<string, object> kv in Json.Obj(st["evosozai"])) s.evosozai[int.Parse(kv.Key)] = Json.Int(kv.Value);
			foreach (object o in Json.List(st["cleared"]))
			{
				s.stages[Json.Int(o)] = new StageProgress { clear = true, stars = 3 };
			}
			foreach (object o in Json.List(st["presents"])) GivePresent(Json.Obj(o));
			foreach (object o in Json.List(st["defenders"]))
			{
				List<object> d = Json.List(o);
				s.defenders.Add(new Defender { member_char_id = s.chars[Json.Int(d[0])].uniqueID, slot = s.defenders.Count + 1, start_x = Json.Int(d[1]), start_y = Json.Int(d[2]), speed = 10 });
			}
			foreach (object o in Json.List(M["guilds"]))
			{
				Dictionary<string, object> g = Json.Obj(o);
				Guild guild = new Guild { guild_id = Json.Int(g["guild_id"]), gname = Json.Str(g["gname"]), gtag = Json.Str(g["gtag"]), gsymbol = Json.Int(g["gsymbol"]), ginvtype = Json.Int(g["ginvtype"]), ginvmin = Json.Int(g["ginvmin"]), created = Now.AddDays(-30) };
				foreach (object m in Json.List(g["members"]))
				{
					List<object> mr = Json.List(m);
					guild.members.Add(Json.Int(mr[0]));
					guild.ranks[Json.Int(mr[0])] = Json.Int(mr[1]);
				}
				s.guilds.Add(guild);
				s.nextGuildId = Math.Max(s.nextGuildId, guild.guild_id + 1);
			}
			// A unit a member holds from another ("engun": sender, char, level) was sent to them.
			foreach (object o in Json.List(M["players"]))
			{
				Dictionary<string, object> pl = Json.Obj(o);
				List<object> e = Json.List(pl.ContainsKey("engun") ? pl["engun"] : null);
				if (e.Count >= 3) s.sentChars.Add(new SentChar { member_id = Json.Int(pl["member_id"]), sender_id = Json.Int(e[0]), char_id = Json.Int(e[1]), level = Json.Int(e[2]) });
			}
			// Past wars: over since days_ago, with the castles they started with and their castle battles ([attacker,
			// defender, stars, result]); a side's stars are the best of each castle it attacked, and the side with more wins.
			foreach (object o in Json.List(M["wars"]))
			{
				Dictionary<string, object> w = Json.Obj(o);
				DateTime end = Now.AddDays(-Json.Int(w["days_ago"]));
				War war = new War { guild_war_id = s.nextWarId++, guild_id_a = Json.Int(w["guild_id_a"]), guild_id_b = Json.Int(w["guild_id_b"]), status = 1, start = end.AddHours(-Rule("war_hours")), end = end,
					castles_a = Json.List(w["castles_a"]).Select(Json.Int).ToList(), castles_b = Json.List(w["castles_b"]).Select(Json.Int).ToList() };
				foreach (object g in Json.List(w["games"]))
				{
					List<object> x = Json.List(g);
					int defender = Json.Int(x[1]), side = war.castles_a.Contains(defender) ? 1 : 2;
					war.games.Add(new WarGame { warstage_game_id = s.nextGameId++, warstage_id = WarStageId(war, side, WarSide(war, side).IndexOf(defender) + 1), attack_member_id = Json.Int(x[0]),
						defend_member_id = defender, stars = Json.Int(x[2]), result = Json.Int(x[3]), finished = true, at = war.start.AddHours(war.games.Count + 1) });
				}
				Func<int, int> stars = side => war.games.Where(g => g.warstage_id / 100 % 10 == side).GroupBy(g => g.warstage_id).Sum(c => c.Max(g => g.stars));
				war.stars_a = stars(2);
				war.stars_b = stars(1);
				s.wars.Add(war);
			}
			UpdateWars();
			foreach (object o in Json.List(M["board"]))
			{
				Dictionary<string, object> b = Json.Obj(o);
				s.board.Add(new BoardMessage { sentstamp = s.nextStamp++, guild_id = Json.Int(b["guild_id"]), member_id = Json.Int(b["member_id"]), mtype = Json.Int(b["mtype"]), msg = Json.Str(b["msg"]), engunMaxCost = b.ContainsKey("engunMaxCost") ? Json.Int(b["engunMaxCost"]) : 0, sent = Now.AddMinutes(-Json.Int(b["minutes_ago"])) });
				// A war challenge on the board ("guild_id:symbol:name") is a war waiting for the board's guild to answer.
				if (Json.Int(b["mtype"]) == MsgWarDeclaration) s.wars.Add(new War { guild_war_id = s.nextWarId++, guild_id_a = Json.Int(Json.Str(b["msg"]).Split(':')[0]), guild_id_b = Json.Int(b["guild_id"]) });
			}
			foreach (object o in Json.List(M["inbox"]))
			{
				Dictionary<string, object> m = Json.Obj(o);
				s.inbox.Add(new InboxMessage { inbox_id = s.nextInboxId++, message = Json.Str(m["message"]), sender_id = Json.Int(m["sender_id"]), mtype = Json.Int(m["mtype"]), guild_invite_id = Json.Int(m["guild_invite_id"]), grank = m.ContainsKey("grank") ? Json.Int(m["grank"]) : 0, sent = Now.AddHours(-1) });
			}
			foreach (object o in Json.List(M["mp_history"]))
			{
				Dictionary<string, object> g = Json.Obj(o);
				s.mpGames.Add(new MpGame { game_id = s.nextGameId++, gametype = 2, attack_member_id = Json.Int(g["attack_member_id"]), defend_member_id = s.member_id, result = Json.Int(g["result"]), stars = Json.Int(g["stars"]), gold = Json.Int(g["gold"]), lumber = Json.Int(g["lumber"]), rings = Json.Int(g["rings"]), finished = true, created = Now.AddHours(-3) });
			}
		}

		// ---- player helpers ----

		OwnedChar AddChar(int cardID, int level)
		{
			OwnedChar c = new OwnedChar { uniqueID = State.nextUid++, cardID = cardID, level = level, exp = CardAt(cardID, "nextlevel", level - 1), stamina = MaxStam(), stamAt = Now };
			State.chars.Add(c);
			if (!State.dicList.Contains(cardID)) State.dicList.Add(cardID);
			return c;
		}

		// A character goes into the box, or into the present box when the box is full.
		bool GiveChar(int cardID, int level, string title)
		{
			if (State.chars.Count < BoxSize())
			{
				AddChar(cardID, level);
				return false;
			}
			GivePresent(new Dictionary<string, object> { { "ptype", PresentMonster }, { "pkey", cardID }, { "pamount", level }, { "title", title } });
			return true;
		}

		const int PresentMonster = 0, PresentCoin = 1, PresentPoint = 2, PresentRing = 3;

		void GivePresent(Dictionary<string, object> p)
		{
			State.presents.Insert(0, new Present {
				member_present_id = State.nextPresentId++,
				present_id = p.ContainsKey("present_id") ? Json.Int(p["present_id"]) : 0,
				ptype = Json.Int(p["ptype"]),
				pkey = p.ContainsKey("pkey") ? Json.Int(p["pkey"]) : 0,
				pamount = Json.Int(p["pamount"]),
				title = p.ContainsKey("title") ? Json.Str(p["title"]) : "",
				desc = p.ContainsKey("desc") ? Json.Str(p["desc"]) : "",
				sent = Now,
			});
		}

		int CharStam(OwnedChar c)
		{
			int v = c.stamina + (int)(Now - c.stamAt).TotalSeconds;
			int max = MaxStam();
			return v > max ? max : v;
		}

		void SetStam(OwnedChar c, int v)
		{
			c.stamina = v;
			c.stamAt = Now;
		}

		OwnedChar FindChar(uint uid)
		{
			return State.chars.FirstOrDefault(c => c.uniqueID == uid);
		}

		// The level that a character with this much experience has reached.
		int LevelForExp(int cardID, int exp)
		{
			List<object> next = Json.List(Card(cardID) != null ? Card(cardID)["nextlevel"] : null);
			int max = CardInt(cardID, "maxlevel");
			int level = 1;
			for (int i = 0; i < next.Count; i++)
			{
				if (exp >= Json.Int(next[i])) level = i + 1;
				else break;
			}
			return max > 0 && level > max ? max : level;
		}

		// A building attribute summed (storage, builders, box) or, for the setting kinds, the highest.
		int BuildAtt(int att)
		{
			int sum = 0, best = 0;
			bool setting = att >= 77;
			foreach (OwnedBuilding ob in State.buildings)
			{
				if (ob.level < 1) continue;
				Dictionary<string, object> b = Build(ob.build_id);
				if (b == null) continue;
				for (int k = 1; k <= 5; k++)
				{
					if (Json.Int(b["att_type" + k]) != att) continue;
					int v = (int)BuildAt(b, "att_val" + k, ob.level - 1);
					sum += v;
					if (v > best) best = v;
				}
			}
			return setting ? best : sum;
		}

		int CastleLevel() { int c = BuildAtt(81); return c > 0 ? c : 1; }
		int MaxStam() { return Json.Int(Sys["MAX_STAMINA"]) + BuildAtt(83); }
		int MaxCoins() { return Rule("gold_storage") + BuildAtt(71); }
		int MaxLumber() { return Rule("lumber_storage") + BuildAtt(72); }
		int BoxSize() { return Rule("box_size") + BuildAtt(49); }
		int Builders() { return BuildAtt(73); }
		int BuildersBusy() { return State.buildings.Count(b => b.state == 1 && b.finishAt > Now); }

		void AddCoins(int n)
		{
			long v = (long)State.coins + n;
			if (n > 0 && v > MaxCoins()) v = Math.Max(State.coins, MaxCoins());
			State.coins = (int)Math.Max(0, v);
		}

		void AddLumber(int n)
		{
			long v = (long)State.lumber + n;
			if (n > 0 && v > MaxLumber()) v = Math.Max(State.lumber, MaxLumber());
			State.lumber = (int)Math.Max(0, v);
		}

		// Experience raises the rank at the thresholds of the master data; returns the new rank when it rose.
		int AddExp(int n)
		{
			State.exp += n;
			List<object> ranks = Json.List(Rules["rank_exp"]);
			int rank = 1;
			for (int i = 0; i < ranks.Count; i++) if (State.exp >= Json.Int(ranks[i])) rank = i + 1;
			if (rank > State.userRank) { State.userRank = rank; return rank; }
			return 0;
		}

		// ---- shapes ----

		// U: the user object that userDataObject reads (every required key, and every section).
		Dictionary<string, object> U()
		{
			PlayerState s = State;
			return new Dictionary<string, object> {
				{ "coins", s.coins }, { "lumber", s.lumber }, { "stam", MaxStam() }, { "maxStam", MaxStam() },
				{ "crystals", s.crystals }, { "crystal_purchased", s.crystal_purchased }, { "stage_reward_clear", s.stage_reward_clear },
				{ "nickname", s.nickname }, { "invitecode", s.invitecode }, { "guild_point", s.guild_point },
				{ "transfer_code", s.transfer_code }, { "transfer_until", s.transfer_until }, { "rings", s.rings },
				{ "mp_win", s.mp_win }, { "mp_loss", s.mp_loss }, { "mp_league", s.mp_league },
				{ "mp_defend_win", s.mp_defend_win }, { "mp_defend_loss", s.mp_defend_loss },
				{ "max_coin_storage", MaxCoins() }, { "max_lumber_storage", MaxLumber() }, { "tutorial_step", s.tutorial_step },
				{ "starterPurchased", s.starterPurchased }, { "exp", s.exp }, { "userRank", s.userRank },
				{ "outcome", Outcome() },
				{ "inboxlast", s.inbox.Count > 0 ? s.inbox.Max(m => m.inbox_id) : 0 }, { "shield", SecondsLeft(s.shieldUntil) },
				{ "ticket5star", s.ticket5star }, { "ticket6star", s.ticket6star }, { "ticketdecide", s.ticketdecide },
				{ "charData", UC() }, { "stageData", StageData() }, { "eventData", EventData() }, { "kuniData", UK() },
				{ "guildData", UG() }, { "presents", Presents() }, { "evosozai", Evosozai() },
			};
		}

		// The popups the menu opens ("0" opens one): the daily bonus until today's is taken, and the others as set.
		Dictionary<string, object> Outcome()
		{
			// A new week on the server's clock opens the weekly ranking popup again, once.
			if (Monday(Now) > State.rankingWeek)
			{
				State.rankingWeek = Monday(Now);
				State.outcome["ranking"] = "0";
			}
			Dictionary<string, object> o = State.outcome.ToDictionary(kv => kv.Key, kv => (object)kv.Value);
			o["daily"] = State.dailyTaken.Contains(Stamp(Now.Date) / 86400) ? "1" : "0";
			return o;
		}

		static Dictionary<string, object> CharObj(OwnedChar c, int stamina)
		{
			return new Dictionary<string, object> { { "cardID", c.cardID }, { "uniqueID", c.uniqueID }, { "level", c.level }, { "exp", c.exp }, { "stamina", stamina } };
		}

		Dictionary<string, object> UC()
		{
			return new Dictionary<string, object> {
				{ "partyData", State.parties.Select(p => (object)p.Select(u => (object)u).ToList()).ToList() },
				{ "defaultParty", State.defaultParty },
				{ "charList", State.chars.Select(c => (object)CharObj(c, CharStam(c))).ToList() },
				{ "worker", CharObj(State.worker, 0) },
				{ "dicList", State.dicList.Select(i => (object)i).ToList() },
			};
		}

		// A stage as userStageDataObject reads it: the master entry plus the player's progress.
		Dictionary<string, object> StageObj(Dictionary<string, object> master, bool unlocked)
		{
			Dictionary<string, object> s = (Dictionary<string, object>)Json.Copy(master);
			StageProgress p;
			State.stages.TryGetValue(Json.Int(master["id"]), out p);
			s["isNew"] = p == null ? 1 : 0;
			s["isClear"] = p != null && p.clear ? 1 : 0;
			s["isLocked"] = unlocked ? 0 : 1;
			s["isVisible"] = 1;
			s["stars"] = p != null ? p.stars : 0;
			return s;
		}

		// The areas in order, each with the stages that are open: a stage opens when the one before it is cleared.
		List<object> StageData()
		{
			List<object> areas = new List<object>();
			bool open = true;
			foreach (Dictionary<string, object> a in Areas())
			{
				if (!open) break;
				List<object> stages = new List<object>();
				bool allClear = true;
				foreach (object so in Json.List(a["stages"]))
				{
					if (!open) { allClear = false; break; }
					Dictionary<string, object> st = Json.Obj(so);
					stages.Add(StageObj(st, true));
					StageProgress p;
					if (!State.stages.TryGetValue(Json.Int(st["id"]), out p) || !p.clear) { open = false; allClear = false; }
				}
				Dictionary<string, object> area = new Dictionary<string, object>();
				foreach (KeyValuePair<string, object> kv in a) if (kv.Key != "stages") area[kv.Key] = Json.Copy(kv.Value);
				area["isNew"] = stages.Count == 1 && Json.Int(Json.Obj(stages[0])["isClear"]) == 0 ? 1 : 0;
				area["isClear"] = allClear ? 1 : 0;
				area["isLocked"] = 0;
				area["isVisible"] = 1;
				area["stages"] = stages;
				areas.Add(area);
			}
			return areas;
		}

		// The event areas running now (by date or day of the week).
		List<object> EventData()
		{
			List<object> list = new List<object>();
			foreach (object o in Json.List(M["events"]))
			{
				Dictionary<string, object> e = (Dictionary<string, object>)Json.Copy(o);
				e["startstamp"] = Stamp(Now.Date.AddDays(-1));
				e["endstamp"] = Stamp(Now.Date.AddDays(7));
				List<object> stages = new List<object>();
				foreach (object so in Json.List(e["stages"])) stages.Add(StageObj(Json.Obj(so), true));
				e["stages"] = stages;
				list.Add(e);
			}
			return list;
		}

		Dictionary<string, object> BuildObj(OwnedBuilding b)
		{
			int left = b.state == 1 ? SecondsLeft(b.finishAt) : 0;
			return new Dictionary<string, object> {
				{ "member_build_id", b.member_build_id }, { "build_id", b.build_id }, { "kuni_slot", b.kuni_slot }, { "level", b.level },
				{ "state", b.state }, { "secondsToFinish", left }, { "resourceElapsed", (int)(Now - b.collectedAt).TotalSeconds }, { "buildtime", b.buildtime },
			};
		}

		// How many of a building the castle level allows (master "blimit" per castle level).
		int BuildLimit(Dictionary<string, object> b)
		{
			List<object> l = Json.List(b.ContainsKey("blimit") ? b["blimit"] : null);
			if (l.Count == 0) return 0;
			int i = CastleLevel() - 1;
			return Json.Int(l[i < l.Count ? i : l.Count - 1]);
		}

		// UK: the kingdom, as userKuniData reads it.
		Dictionary<string, object> UK()
		{
			List<object> limits = new List<object>();
			foreach (object o in Json.List(Json.Obj(M["kuni"])["buildlist"]))
			{
				Dictionary<string, object> b = Json.Obj(o);
				int lim = BuildLimit(b);
				if (lim > 0) limits.Add(new Dictionary<string, object> { { "build_id", b["build_id"] }, { "blimit", lim } });
			}
			return new Dictionary<string, object> {
				{ "buildList", State.buildings.Select(b => (object)BuildObj(b)).ToList() },
				{ "buildLimit", limits },
				{ "builderbusy", BuildersBusy() },
			};
		}

		// KE: another player's kingdom.
		Dictionary<string, object> KE(Dictionary<string, object> other)
		{
			List<object> list = new List<object>();
			int id = 1;
			foreach (object o in Json.List(other["buildings"]))
			{
				Dictionary<string, object> b = Json.Obj(o);
				list.Add(new Dictionary<string, object> {
					{ "member_build_id", id++ }, { "build_id", b["build_id"] }, { "kuni_slot", b["slot"] }, { "level", b["level"] },
					{ "state", 0 }, { "secondsToFinish", 0 }, { "resourceElapsed", 0 }, { "buildtime", 0 },
				});
			}
			return new Dictionary<string, object> { { "buildList", list }, { "buildLimit", new List<object>() }, { "builderbusy", 0 } };
		}

		// G: a guild as guildDataObject reads it.
		Dictionary<string, object> G(Guild g)
		{
			if (g == null) return new Dictionary<string, object> { { "guild_id", 0 }, { "gname", "" }, { "gtag", "" }, { "gsymbol", 0 }, { "ringtotal", 0 }, { "membercount", 0 } };
			return new Dictionary<string, object> {
				{ "guild_id", g.guild_id }, { "gname", g.gname }, { "gtag", g.gtag }, { "gsymbol", g.gsymbol },
				{ "ringtotal", g.members.Sum(m => MemberRings(m)) }, { "gstatus", 1 }, { "ginvtype", g.ginvtype }, { "ginvmin", g.ginvmin },
				{ "created", Date(g.created) }, { "membercount", g.members.Count },
			};
		}

		int MemberRings(int member_id)
		{
			if (member_id == State.member_id) return State.rings;
			Dictionary<string, object> p = OtherPlayer(member_id);
			return p != null ? Json.Int(p["rings"]) : 0;
		}

		// A guild member as userGuildDataObject reads it (GUILD_MEMBER and the player's own guildData).
		Dictionary<string, object> Member(int member_id, int guild_id)
		{
			Guild g = FindGuild(guild_id);
			int rank = g != null && g.ranks.ContainsKey(member_id) ? g.ranks[member_id] : 0;
			// troops sent and got: the units sent to troop requests, the seed's included
			Dictionary<string, object> m = new Dictionary<string, object> { { "guild_id", guild_id }, { "member_id", member_id }, { "grank", rank },
				{ "engun_sent", State.sentChars.Count(c => c.sender_id == member_id) }, { "engun_get", State.sentChars.Count(c => c.member_id == member_id) } };
			if (member_id == State.member_id)
			{
				OwnedChar leader = Leader();
				m["nickname"] = State.nickname;
				m["userRank"] = State.userRank;
				m["ring_has"] = State.rings;
				m["mp_league"] = State.mp_league;
				m["leader"] = leader != null ? leader.cardID : 0;
				m["leaderlvl"] = leader != null ? leader.level : 0;
				m["login"] = Date(Now);
			}
			else
			{
				Dictionary<string, object> p = OtherPlayer(member_id);
				List<object> leader = Json.List(p["chars"])[0] as List<object>;
				m["nickname"] = p["nickname"];
				m["userRank"] = p["userRank"];
				m["ring_has"] = p["rings"];
				m["mp_league"] = p["mp_league"];
				m["leader"] = leader[0];
				m["leaderlvl"] = leader[1];
				m["login"] = Date(Now.AddHours(-2));
			}
			return m;
		}

		OwnedChar Leader()
		{
			List<uint> p = State.parties[State.defaultParty];
			return p.Count > 0 ? FindChar(p[0]) : State.chars.FirstOrDefault();
		}

		// UG: the player's guild membership, requests and wars.
		Dictionary<string, object> UG()
		{
			Dictionary<string, object> ug = State.guild_id > 0 ? Member(State.member_id, State.guild_id) : new Dictionary<string, object> { { "guild_id", 0 }, { "grank", 0 } };
			ug["enterdate"] = State.guild_id > 0 ? Date(State.guildEnter) : "";
			ug["gmstatus"] = 1;
			// seconds since the last troop request
			ug["lastrequestval"] = (int)Math.Min(999999, (Now - State.lastEngunRequest).TotalSeconds);
			if (State.guild_id > 0) ug["guildObject"] = G(FindGuild(State.guild_id));
			ug["sendChars"] = State.sentChars.Where(c => c.member_id == State.member_id).Select(c => (object)new Dictionary<string, object> {
				{ "member_id", c.member_id }, { "nickname", NameOf(c.sender_id) }, { "sender_id", c.sender_id }, { "char_id", c.char_id }, { "level", c.level } }).ToList();
			ug["shinsei"] = State.joinRequests.Select(id => FindGuild(id)).Where(g => g != null).Select(g => (object)new Dictionary<string, object> {
				{ "guild_id", g.guild_id }, { "gsymbol", g.gsymbol }, { "gname", g.gname } }).ToList();
			// a challenge not yet answered (status 0) is not a war yet
			ug["wars"] = State.wars.Where(w => w.status > 0 && (w.guild_id_a == State.guild_id || w.guild_id_b == State.guild_id)).Select(w => (object)WarObj(w)).ToList();
			return ug;
		}

		Dictionary<string, object> WarObj(War w)
		{
			return new Dictionary<string, object> {
				{ "guild_war_id", w.guild_war_id }, { "guild_id_a", w.guild_id_a }, { "guild_id_b", w.guild_id_b }, { "status", w.status },
				{ "result", w.result }, { "stars_a", w.stars_a }, { "stars_b", w.stars_b }, { "startstamp", Stamp(w.start) }, { "endstamp", Stamp(w.end) },
				{ "start_date", Date(w.start) }, { "end_date", Date(w.end) },
			};
		}

		string NameOf(int member_id)
		{
			if (member_id == State.member_id) return State.nickname;
			Dictionary<string, object> p = OtherPlayer(member_id);
			return p != null ? Json.Str(p["nickname"]) : "";
		}

		Dictionary<string, object> PresentObj(Present p)
		{
			return new Dictionary<string, object> {
				{ "status", p.status }, { "member_present_id", p.member_present_id }, { "ptype", p.ptype }, { "pkey", p.pkey }, { "pkey2", p.pkey2 },
				{ "pamount", p.pamount }, { "icon", "" }, { "create_date", Date(p.sent) }, { "present_id", p.present_id },
				{ "title", p.title }, { "desc", p.desc }, { "sentstamp", Stamp(p.sent) },
			};
		}

		// The presents still waiting in the box, newest first.
		List<object> Presents()
		{
			return State.presents.Where(p => p.status == 0).OrderByDescending(p => p.member_present_id).Select(p => (object)PresentObj(p)).ToList();
		}

		List<object> Evosozai()
		{
			return State.evosozai.Where(kv => kv.Value > 0).Select(kv => (object)new Dictionary<string, object> {
				{ "member_evosozai_id", kv.Key }, { "evosozai_id", kv.Key }, { "count", kv.Value } }).ToList();
		}

		// D: the player's defense as defenseDataObject reads it.
		Dictionary<string, object> D()
		{
			List<object> defenders = new List<object>();
			foreach (Defender d in State.defenders)
			{
				OwnedChar c = FindChar(d.member_char_id);
				if (c == null) continue;
				defenders.Add(new Dictionary<string, object> {
					{ "member_char_id", d.member_char_id }, { "char_id", c.cardID }, { "level", c.level }, { "slot", d.slot },
					{ "start_x", d.start_x }, { "start_y", d.start_y }, { "mpath", d.mpath }, { "delay", d.delay }, { "speed", d.speed }, { "rotation", d.rotation },
				});
			}
			List<object> towers = new List<object>();
			foreach (OwnedBuilding ob in State.buildings)
			{
				Dictionary<string, object> b = Build(ob.build_id);
				if (ob.level < 1 || b == null || !b.ContainsKey("tower_id")) continue;
				TowerPlace tp = State.towerPlaces.FirstOrDefault(t => t.member_build_id == ob.member_build_id);
				towers.Add(TowerObj(ob.member_build_id, b, ob.level, tp != null ? tp.x : -9999, tp != null ? tp.z : -9999));
			}
			return new Dictionary<string, object> { { "defenders", defenders }, { "towers", towers } };
		}

		static Dictionary<string, object> TowerObj(int id, Dictionary<string, object> b, int level, double x, double z)
		{
			Dictionary<string, object> t = new Dictionary<string, object> {
				{ "member_tower_id", id }, { "tower_id", b["tower_id"] }, { "build_id", b["build_id"] }, { "level", level }, { "start_x", (int)x }, { "start_y", (int)z },
			};
			for (int k = 1; k <= 5; k++) t["att_val" + k] = BuildAt(b, "att_val" + k, level - 1);
			return t;
		}

		// D of another player, from the master data.
		Dictionary<string, object> OtherD(Dictionary<string, object> p)
		{
			List<object> defenders = new List<object>();
			int slot = 1;
			foreach (object o in Json.List(p["defenders"]))
			{
				List<object> d = Json.List(o);
				defenders.Add(new Dictionary<string, object> {
					{ "member_char_id", slot }, { "char_id", d[0] }, { "level", d[1] }, { "slot", slot }, { "start_x", d[2] }, { "start_y", d[3] },
					{ "mpath", "" }, { "delay", 0 }, { "speed", 10 }, { "rotation", 0 },
				});
				slot++;
			}
			List<object> towers = new List<object>();
			int id = 1;
			foreach (object o in Json.List(p["buildings"]))
			{
				Dictionary<string, object> ob = Json.Obj(o);
				Dictionary<string, object> b = Build(Json.Int(ob["build_id"]));
				if (b == null || !b.ContainsKey("tower_id")) continue;
				towers.Add(TowerObj(id++, b, Json.Int(ob["level"]), Json.Int(ob["x"]), Json.Int(ob["z"])));
			}
			return new Dictionary<string, object> { { "defenders", defenders }, { "towers", towers } };
		}

		// The whole answer most requests give: the error (empty when none) and the user.
		Dictionary<string, object> AE(string error = "")
		{
			return new Dictionary<string, object> { { "error", error }, { "user", U() } };
		}

		static Dictionary<string, object> Error(string error)
		{
			return new Dictionary<string, object> { { "error", error } };
		}
	}
}
