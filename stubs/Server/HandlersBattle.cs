// Part of the game server stand-in: stage and event battles, multiplayer raids with their replays, and the inbox.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
	public partial class GameServer
	{
		// Takes the stamina of every member of the party (PartyID counts from 1; -1 is no party).
		string TakeStamina(int partyID, int need)
		{
			if (partyID < 1) return "";
			if (partyID > State.parties.Count) return Text("party_unknown");
			List<OwnedChar> members = State.parties[partyID - 1].Select(u => FindChar(u)).Where(c => c != null).ToList();
			if (members.Count == 0) return Text("party_empty");
			if (members.Any(c => CharStam(c) < need)) return Text("no_stamina");
			foreach (OwnedChar c in members) SetStam(c, CharStam(c) - need);
			return "";
		}

		// STAGE_OPEN / EVENT_OPEN: an open stage costs its stamina and is remembered until its result comes.
		Dictionary<string, object> StageOpen(Req r, bool ev)
		{
			Dictionary<string, object> area;
			int id = ev ? r.I("EventID") : r.I("StageID");
			Dictionary<string, object> st = FindStage(id, ev, out area);
			if (st == null) return Error(Text("stage_unknown"));
			if (!ev && !StageData().Any(a => Json.List(Json.Obj(a)["stages"]).Any(s => Json.Int(Json.Obj(s)["id"]) == id)))
				return Error(Text("stage_locked"));
			string err = TakeStamina(r.I("PartyID"), Json.Int(st["usestamina"]));
			if (err.Length > 0) return new Dictionary<string, object> { { "error", err }, { "user", U() } };
			State.openStage = ev ? 0 : id;
			State.openEvent = ev ? id : 0;
			if (r.I("FriendID") > 0) State.sentChars.RemoveAll(c => c.member_id == State.member_id && c.sender_id == r.I("FriendID"));
			return new Dictionary<string, object> { { "error", "" }, { "user", U() } };
		}

		// The stage after this one in the master order (or this one when it is the last).
		Dictionary<string, object> NextOf(int stage_id, out Dictionary<string, object> nextArea)
		{
			bool found = false;
			foreach (Dictionary<string, object> a in Areas())
				foreach (object s in Json.List(a["stages"]))
				{
					if (found) { nextArea = a; return Json.Obj(s); }
					if (Json.Int(Json.Obj(s)["id"]) == stage_id) found = true;
				}
			return FindStage(stage_id, false, out nextArea);
		}

		// STAGE_RESULT / EVENT_RESULT: a win (stars > 0) pays the stage's rewards, as the result screen shows them.
		// Only the stage that was opened pays, so a result sent again at the next boot pays nothing.
		Dictionary<string, object> StageResult(Req r, bool ev)
		{
			int id = ev ? r.I("EventID") : r.I("StageID");
			Dictionary<string, object> ans = new Dictionary<string, object> { { "error", "" } };
			if (id == 0 || id != (ev ? State.openEvent : State.openStage))
			{
				ans["user"] = U();
				return ans;
			}
			State.openStage = 0;
			State.openEvent = 0;
			Dictionary<string, object> area;
			Dictionary<string, object> st = FindStage(id, ev, out area);
			int stars = r.I("stars");
			bool win = r.I("Result") == 1;
			if (win)
			{
				StageProgress p;
				if (!State.stages.TryGetValue(id, out p)) { p = new StageProgress(); State.stages[id] = p; }
				bool areaWasClear = !ev && Json.List(area["stages"]).All(s => State.stages.ContainsKey(Json.Int(Json.Obj(s)["id"])) && State.stages[Json.Int(Json.Obj(s)["id"])].clear && Json.Int(Json.Obj(s)["id"]) != id);
				bool first = !p.clear;
				p.clear = true;
				p.stars = Math.Max(p.stars, Math.Min(stars, 5));
				AddCoins(Json.Int(st["getcoin"]) + r.I("bonusGold"));
				AddLumber(Json.Int(st["getlumber"]) + r.I("bonusOre"));
				State.crystals += Json.Int(st["getcrystal"]);
				int rank = AddExp(Json.Int(st["getexp"]));
				if (rank > 0) ans["RankUp"] = rank;
				for (int k = 1; k <= 5; k++)
				{
					int c = Json.Int(st["getchar" + k]);
					if (c > 0) GiveChar(c, 1, Text("stage_title"));
					int z = Json.Int(st["getsozai" + k]);
					if (z > 0) { int have; State.evosozai.TryGetValue(z, out have); State.evosozai[z] = have + 1; }
				}
				if (!ev)
				{
					bool areaClear = Json.List(area["stages"]).All(s => State.stages.ContainsKey(Json.Int(Json.Obj(s)["id"])) && State.stages[Json.Int(Json.Obj(s)["id"])].clear);
					if (first && areaClear && !areaWasClear && area.ContainsKey("bonus_crystal"))
					{
						State.crystals += Json.Int(area["bonus_crystal"]);
						ans["AreaCleared"] = Json.Int(area["id"]);
						ans["BonusCrystal"] = Json.Int(area["bonus_crystal"]);
					}
					int paid = PayStageRewards();
					if (paid > 0) ans["getstagereward"] = paid;
					ans["nextstagereward"] = NextStageReward();
				}
			}
			if (ev)
			{
				ans["NextEvent"] = id;
				ans["NextEventAr"] = r.I("EventArID");
			}
			else
			{
				Dictionary<string, object> nextArea = area;
				Dictionary<string, object> next = win ? NextOf(id, out nextArea) : st;
				ans["NextArea"] = Json.Int(nextArea["id"]);
				ans["NextStage"] = Json.Int(next["id"]);
			}
			ans["user"] = U();
			return ans;
		}

		// Another go at a lost battle costs crystals.
		Dictionary<string, object> Continue(Req r)
		{
			int cost = Rule("continue_cost");
			if (State.crystals < cost) return AE(Text("no_crystals"));
			State.crystals -= cost;
			return AE();
		}

		// The stage editor's save: moves the stage's enemies and towers in the master data held for this run.
		Dictionary<string, object> StageEdit(Req r, bool ev)
		{
			Dictionary<string, object> area;
			Dictionary<string, object> st = FindStage(ev ? r.I("eventID") : r.I("stageID"), ev, out area);
			if (st == null) return Error(Text("stage_unknown"));
			List<object> enemies = Json.List(st["enemy"]);
			for (int i = 0; i < r.I("nUnits") && i < enemies.Count; i++)
			{
				Dictionary<string, object> e = Json.Obj(enemies[i]);
				e["start_x"] = (long)r.F("pos_x_" + i);
				e["start_y"] = (long)r.F("pos_z_" + i);
				e["rotation"] = (long)r.I("rot_" + i);
				e["mpath"] = r.S("path_" + i);
			}
			string key = ev ? "event_tower_id" : "stage_tower_id";
			for (int j = 0; j < r.I("nTowers"); j++)
			{
				foreach (object o in Json.List(st["tower"]))
				{
					Dictionary<string, object> t = Json.Obj(o);
					if (Json.Int(t[key]) != r.I("twr_uid_" + j)) continue;
					t["start_x"] = (long)r.F("twr_sx_" + j);
					t["start_y"] = (long)r.F("twr_sy_" + j);
				}
			}
			return new Dictionary<string, object> { { "error", "" } };
		}

		// Reinforcements arriving for the defender during a raid: the defender's reinforcement, on the first poll.
		Dictionary<string, object> GamePoll(Req r)
		{
			List<object> engun = new List<object>();
			MpGame g = State.mpGames.FirstOrDefault(x => x.game_id == r.I("game_id") && x.attack_member_id == State.member_id && !x.finished);
			if (g != null && r.I("pollcount") == 1 && r.I("game_type") == 2)
			{
				Dictionary<string, object> p = OtherPlayer(g.defend_member_id);
				List<object> e = Json.List(p != null && p.ContainsKey("engun") ? p["engun"] : null);
				if (e.Count >= 3)
				{
					engun.Add(new Dictionary<string, object> { { "from_member_id", e[0] }, { "nickname", NameOf(Json.Int(e[0])) }, { "char_id", e[1] }, { "level", e[2] } });
				}
			}
			return new Dictionary<string, object> { { "engun", engun } };
		}

		int LeagueOf(int member_id)
		{
			if (member_id == State.member_id) return State.mp_league;
			Dictionary<string, object> p = OtherPlayer(member_id);
			return p != null ? Json.Int(p["mp_league"]) : 1;
		}

		int RankOf(int member_id)
		{
			if (member_id == State.member_id) return State.userRank;
			Dictionary<string, object> p = OtherPlayer(member_id);
			return p != null ? Json.Int(p["userRank"]) : 1;
		}

		Guild GuildOf(int member_id)
		{
			return State.guilds.FirstOrDefault(g => g.members.Contains(member_id));
		}

		Dictionary<string, object> GetReplayData(Req r)
		{
			int a = r.I("attack_member_id"), d = r.I("defend_member_id");
			Dictionary<string, object> ans = new Dictionary<string, object> {
				{ "attackerNickname", NameOf(a) }, { "attackerLeague", LeagueOf(a) }, { "attackerRank", RankOf(a) },
				{ "defenderNickname", NameOf(d) }, { "defenderLeague", LeagueOf(d) }, { "defenderRank", RankOf(d) },
			};
			// A side without a guild has no guild key: the start popup then hides its guild name and symbol.
			Guild ag = FindGuild(r.I("attack_guild_id")), dg = FindGuild(r.I("defend_guild_id"));
			if (ag != null) ans["attackerGuild"] = G(ag);
			if (dg != null) ans["defenderGuild"] = G(dg);
			return ans;
		}

		// ---- multiplayer ----

		// What a raid on another player can win: a share of what they hold, and rings by the difference.
		Dictionary<string, object> Opponent(Dictionary<string, object> p)
		{
			int id = Json.Int(p["member_id"]);
			int diff = Json.Int(p["rings"]) - State.rings;
			int getrings = Math.Max(1, Rule("ring_base") + diff / 20);
			int loserings = Math.Max(1, Rule("ring_base") - diff / 20);
			return new Dictionary<string, object> {
				{ "defenderID", id }, { "defenderName", p["nickname"] }, { "defenderRank", p["userRank"] }, { "defenderRings", p["rings"] },
				{ "getcoin", Json.Int(p["coins"]) * Rule("raid_pct") / 100 }, { "getlumber", Json.Int(p["lumber"]) * Rule("raid_pct") / 100 },
				{ "getcrystal", 0 }, { "getexp", Rule("raid_exp") }, { "getrings", getrings }, { "loserings", loserings },
				{ "defenderGuild", G(GuildOf(id)) }, { "defense", OtherD(p) },
			};
		}

		Dictionary<string, object> GetMpStage(Req r)
		{
			List<object> list = new List<object>();
			foreach (object o in Json.List(M["players"]))
			{
				Dictionary<string, object> p = Json.Obj(o);
				Guild g = GuildOf(Json.Int(p["member_id"]));
				if (State.guild_id > 0 && g != null && g.guild_id == State.guild_id) continue;
				list.Add(Opponent(p));
			}
			return new Dictionary<string, object> { { "searchlist", list }, { "shieldtime", SecondsLeft(State.shieldUntil) } };
		}

		Dictionary<string, object> GetRevengeData(Req r)
		{
			Dictionary<string, object> p = OtherPlayer(r.I("revenge_member_id"));
			if (p == null) p = Json.Obj(Json.List(M["players"])[0]);
			// shieldtime is the target's shield (the popup says the fort is shielded): other players hold none here.
			return new Dictionary<string, object> { { "searchlist", new List<object> { Opponent(p) } }, { "shieldtime", 0 } };
		}

		// Opens a raid on MPMemberID: costs the area stamina, ends the player's shield, makes a game to record.
		Dictionary<string, object> MultipOpen(Req r)
		{
			Dictionary<string, object> p = OtherPlayer(r.I("MPMemberID"));
			if (p == null) return Error(Text("player_unknown"));
			string err = TakeStamina(r.I("PartyID"), Json.Int(Sys["areaStaminaCost"]));
			if (err.Length > 0) return Error(err);
			State.shieldUntil = DateTime.MinValue;
			// MPRevenge carries the id of the game being avenged (0 for a raid from the list).
			if (r.I("MPRevenge") > 0)
			{
				MpGame old = State.mpGames.FirstOrDefault(x => x.game_id == r.I("MPRevenge") && x.defend_member_id == State.member_id);
				if (old != null) old.revenge = true;
			}
			Dictionary<string, object> o = Opponent(p);
			MpGame g = new MpGame {
				game_id = State.nextGameId++, gametype = 2, attack_member_id = State.member_id, defend_member_id = Json.Int(p["member_id"]),
				gold = Json.Int(o["getcoin"]), lumber = Json.Int(o["getlumber"]), rings = Json.Int(o["getrings"]), exp = Json.Int(o["getexp"]),
				loserings = Json.Int(o["loserings"]), created = Now,
			};
			State.mpGames.Add(g);
			List<object> engun = Json.List(p.ContainsKey("engun") ? p["engun"] : null);
			o.Remove("defenderRings");
			o.Remove("getcrystal");
			o["error"] = "";
			o["defenderLeague"] = p["mp_league"];
			o["multip_game_id"] = g.game_id;
			o["engunCharId"] = engun.Count >= 3 ? engun[1] : 0;
			o["engunLevel"] = engun.Count >= 3 ? engun[2] : 0;
			o["kuni"] = KE(p);
			return o;
		}

		// The league the rings reach (master thresholds); returns it.
		int LeagueFor(int rings)
		{
			List<object> t = Json.List(Rules["league_rings"]);
			int league = 1;
			for (int i = 0; i < t.Count; i++) if (rings >= Json.Int(t[i])) league = i + 1;
			return league;
		}

		// A raid's result: a win pays its share by stars (of 5) plus the bonus collected, and the rings; a loss costs rings.
		Dictionary<string, object> MultipResult(Req r)
		{
			Dictionary<string, object> ans = new Dictionary<string, object> { { "error", "" }, { "NextArena", 1 } };
			MpGame g = State.mpGames.FirstOrDefault(x => x.game_id == r.I("multip_game_id") && x.attack_member_id == State.member_id);
			if (g == null || g.finished)
			{
				ans["user"] = U();
				return ans;
			}
			SaveReplay(r, 2, g.game_id);
			g.finished = true;
			g.stars = Math.Min(r.I("stars"), 5);
			bool win = r.I("Result") == 1;
			g.result = win ? 1 : 0;
			int league = State.mp_league;
			if (win)
			{
				g.gold = g.gold * g.stars / 5 + r.I("bonusGold");
				g.lumber = g.lumber * g.stars / 5 + r.I("bonusOre");
				AddCoins(g.gold);
				AddLumber(g.lumber);
				State.rings += g.rings;
				State.mp_win++;
				int rank = AddExp(g.exp);
				if (rank > 0) ans["RankUp"] = rank;
			}
			else
			{
				g.gold = 0;
				g.lumber = 0;
				g.exp = 0;
				g.rings = -Math.Min(g.loserings, State.rings);
				State.rings += g.rings;
				State.mp_loss++;
			}
			State.mp_league = LeagueFor(State.rings);
			if (State.mp_league != league)
			{
				ans["LeagueUp"] = State.mp_league;
				ans["LeagueBefore"] = league;
			}
			ans["user"] = U();
			return ans;
		}

		// The replay file the client attaches (rp_<type>_<id>), kept for GET /replay/.
		void SaveReplay(Req r, int type, int id)
		{
			string key = "rp_" + type + "_" + id;
			byte[] data;
			if (r.files.TryGetValue(key, out data) || r.files.TryGetValue("rp_" + r.I("gametype") + "_" + r.I("gameid"), out data))
				State.replays[key] = data;
		}

		Dictionary<string, object> GetMpHistory(Req r)
		{
			List<object> list = new List<object>();
			foreach (MpGame g in State.mpGames.Where(x => x.finished).OrderByDescending(x => x.game_id))
			{
				bool attack = g.attack_member_id == State.member_id;
				int other = attack ? g.defend_member_id : g.attack_member_id;
				Guild og = GuildOf(other);
				list.Add(new Dictionary<string, object> {
					{ "multip_game_id", g.game_id }, { "attack_member_id", g.attack_member_id }, { "defend_member_id", g.defend_member_id },
					{ "result", g.result }, { "stars", g.stars }, { "damage", g.stars * 20 }, { "lumber", g.lumber }, { "gold", g.gold },
					{ "ring_lose", g.rings < 0 ? -g.rings : 0 }, { "crystal", 0 }, { "exp", g.exp }, { "rings", g.rings },
					{ "revenge", attack || g.revenge ? 1 : 0 }, { "has_replay", State.replays.ContainsKey("rp_2_" + g.game_id) ? 1 : 0 },
					{ "member_name", NameOf(other) }, { "member_guild", og != null ? og.gname : "" }, { "member_rank", RankOf(other) },
					{ "member_guild_icon", og != null ? og.gsymbol : 0 }, { "member_league", LeagueOf(other) },
					{ "create_date", Date(g.created) }, { "gametype", attack ? "attack" : "defense" },
				});
			}
			return new Dictionary<string, object> { { "history", list } };
		}

		// ---- inbox ----

		Dictionary<string, object> Inbox()
		{
			List<object> list = new List<object>();
			foreach (InboxMessage m in State.inbox.OrderByDescending(x => x.inbox_id))
			{
				Guild g = FindGuild(m.guild_invite_id);
				list.Add(new Dictionary<string, object> {
					{ "inbox_id", m.inbox_id }, { "message", m.message }, { "sender_id", m.sender_id }, { "mtype", m.mtype },
					{ "guild_invite_id", m.guild_invite_id }, { "nickname", NameOf(m.sender_id) }, { "guild", G(g) },
					{ "mp_league", m.sender_id > 0 ? LeagueOf(m.sender_id) : 0 }, { "create_date", Date(m.sent) },
				});
			}
			return new Dictionary<string, object> { { "messages", list }, { "user", U() } };
		}

		// resp 1 on a guild invitation (mtype 1) joins that guild at the rank it offers; any answer removes the message.
		Dictionary<string, object> RespondInbox(Req r)
		{
			InboxMessage m = State.inbox.FirstOrDefault(x => x.inbox_id == r.I("inbox_id"));
			if (m != null)
			{
				if (r.I("resp") == 1 && m.mtype == 1 && State.guild_id == 0)
				{
					Guild g = FindGuild(m.guild_invite_id);
					if (g != null) JoinGuild(g, Math.Max(1, m.grank));
				}
				State.inbox.Remove(m);
			}
			return Inbox();
		}
	}
}
