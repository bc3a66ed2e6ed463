// Part of the game server stand-in: guilds (membership, board, reinforcements), profiles, and guild wars.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
	public partial class GameServer
	{
		// Board message types as guildBoardMessage.msgtype numbers them (the _SENT ones tell the own guild how it answered a challenge).
		const int MsgChat = 0, MsgTroops = 1, MsgJoinRequest = 2, MsgReplay = 4, MsgWarDeclaration = 5, MsgWarReject = 6, MsgWarConfirm = 7, MsgRejectedSent = 8, MsgAcceptedSent = 9;

		void JoinGuild(Guild g, int rank)
		{
			g.members.Add(State.member_id);
			g.ranks[State.member_id] = rank;
			State.guild_id = g.guild_id;
			State.grank = rank;
			State.guildEnter = Now;
			State.joinRequests.Clear();
		}

		void Post(int guild_id, int member_id, int mtype, string msg, int engunMaxCost = 0, int game_id = 0)
		{
			State.board.Add(new BoardMessage { sentstamp = State.nextStamp++, guild_id = guild_id, member_id = member_id, mtype = mtype, msg = msg, engunMaxCost = engunMaxCost, game_id = game_id, sent = Now });
		}

		int RankIn(Guild g, int member_id)
		{
			return g != null && g.ranks.ContainsKey(member_id) ? g.ranks[member_id] : 0;
		}

		// All the guild changes, by action (guildRequestParam, guildMakeParam).
		Dictionary<string, object> GuildUpdate(Req r)
		{
			string action = r.S("action");
			Guild g = FindGuild(r.I("guild_id"));
			Guild own = FindGuild(State.guild_id);
			int target = r.I("action_member_id");
			int max = Json.Int(Sys["GUILD_MEMBER_MAX"]);
			switch (action)
			{
			case "join":
				if (own != null) return AE(Text("guild_already"));
				if (g == null) return AE(Text("guild_unknown"));
				if (g.ginvtype != 2) return AE(Text("guild_approval"));
				if (State.rings < g.ginvmin) return AE(Text("guild_rings"));
				if (g.members.Count >= max) return AE(Text("guild_full"));
				JoinGuild(g, 1);
				break;
			case "make":
			case "edit":
				string name = r.S("gname").Trim();
				if (name.Length == 0 || name.Length > Rule("guild_name_max")) return AE(Text("guild_name"));
				if (action == "make")
				{
					if (own != null) return AE(Text("guild_already"));
					if (State.coins < Rule("guild_make_cost")) return AE(Text("no_gold"));
					State.coins -= Rule("guild_make_cost");
					own = new Guild { guild_id = State.nextGuildId++, created = Now };
					State.guilds.Add(own);
					JoinGuild(own, 4);
				}
				else if (own == null || RankIn(own, State.member_id) < 3) return AE(Text("guild_rank"));
				own.gname = name;
				own.gsymbol = r.I("gsymbol");
				own.ginvtype = r.I("gtype") == 1 ? 1 : 2;
				own.ginvmin = Math.Max(0, Math.Min(5000, r.I("gmincup")));
				break;
			case "joinrequest":
				if (own != null) return AE(Text("guild_already"));
				if (g == null) return AE(Text("guild_unknown"));
				if (!State.joinRequests.Contains(g.guild_id)) State.joinRequests.Add(g.guild_id);
				Post(g.guild_id, State.member_id, MsgJoinRequest, r.S("msg"));
				break;
			case "joincancel":
				State.joinRequests.Remove(r.I("guild_id"));
				State.board.RemoveAll(m => m.guild_id == r.I("guild_id") && m.member_id == State.member_id && m.mtype == MsgJoinRequest);
				break;
			case "invite":
				if (own == null || RankIn(own, State.member_id) < 2) return AE(Text("guild_rank"));
				if (OtherPlayer(target) == null) return AE(Text("player_unknown"));
				if (GuildOf(target) != null) return AE(Text("player_in_guild"));
				break;
			case "kick":
				if (own == null || !own.members.Contains(target) || target == State.member_id) return AE(Text("player_unknown"));
				if (RankIn(own, State.member_id) <= RankIn(own, target)) return AE(Text("guild_rank"));
				own.members.Remove(target);
				own.ranks.Remove(target);
				break;
			case "rank":
				if (own == null || !own.members.Contains(target) || target == State.member_id) return AE(Text("player_unknown"));
				if (RankIn(own, State.member_id) <= RankIn(own, target) + (r.I("reply") == 1 ? 1 : 0)) return AE(Text("guild_rank"));
				own.ranks[target] = Math.Max(1, Math.Min(3, RankIn(own, target) + (r.I("reply") == 1 ? 1 : -1)));
				break;
			case "joinreply":
				BoardMessage req = State.board.FirstOrDefault(m => m.sentstamp == r.I("stamp") && m.mtype == MsgJoinRequest);
				if (own == null || req == null || req.guild_id != own.guild_id) return AE(Text("guild_request_gone"));
				if (RankIn(own, State.member_id) < 2) return AE(Text("guild_rank"));
				State.board.Remove(req);
				if (r.I("reply") == 1 && GuildOf(req.member_id) == null && own.members.Count < max)
				{
					own.members.Add(req.member_id);
					own.ranks[req.member_id] = 1;
				}
				break;
			case "leave":
				if (own == null) return AE(Text("guild_unknown"));
				own.members.Remove(State.member_id);
				own.ranks.Remove(State.member_id);
				if (own.members.Count == 0) State.guilds.Remove(own);
				else if (!own.ranks.Values.Any(v => v == 4))
				{
					int next = own.members.OrderByDescending(m => RankIn(own, m)).First();
					own.ranks[next] = 4;
				}
				State.guild_id = 0;
				State.grank = 0;
				break;
			default:
				return AE(Text("guild_action"));
			}
			if (own != null && own.ranks.ContainsKey(State.member_id)) State.grank = own.ranks[State.member_id];
			return AE();
		}

		Dictionary<string, object> GuildMember(Req r)
		{
			Guild g = FindGuild(r.I("guild_id"));
			List<object> list = g == null ? new List<object>() : g.members.OrderByDescending(m => RankIn(g, m)).Select(m => (object)Member(m, g.guild_id)).ToList();
			return new Dictionary<string, object> { { "members", list } };
		}

		Dictionary<string, object> GuildList(IEnumerable<Guild> guilds)
		{
			List<object> list = guilds.Select(g => (object)G(g)).ToList();
			return new Dictionary<string, object> { { "gcount", list.Count }, { "glist", list }, { "membermax", Json.Int(Sys["GUILD_MEMBER_MAX"]) } };
		}

		// sword "none" asks for one guild (guild_id), suggest YES for guilds with room, else a name search.
		Dictionary<string, object> GuildSearch(Req r)
		{
			string word = r.S("sword");
			int max = Json.Int(Sys["GUILD_MEMBER_MAX"]);
			if (word == "none") return GuildList(State.guilds.Where(g => g.guild_id == r.I("guild_id")));
			if (r.S("suggest") == "YES") return GuildList(State.guilds.Where(g => g.guild_id != State.guild_id && g.members.Count < max && g.ginvmin <= State.rings));
			return GuildList(State.guilds.Where(g => g.gname.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0 || g.gtag.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0));
		}

		// The board of a guild, newest first. A troop request (mtype 1) is answered at once by the first member
		// who has a unit to send.
		Dictionary<string, object> GuildBoard(Req r)
		{
			int gid = r.I("guild_id") > 0 ? r.I("guild_id") : State.guild_id;
			Guild g = FindGuild(gid);
			if (r.S("action") == "send" && g != null && g.members.Contains(State.member_id))
			{
				int mtype = r.I("mtype");
				if (mtype == MsgTroops)
				{
					if ((Now - State.lastEngunRequest).TotalSeconds < Rule("engun_interval")) return BoardAnswer(g);
					State.lastEngunRequest = Now;
					Post(g.guild_id, State.member_id, MsgTroops, r.S("msg"), r.I("engunMaxCost"));
					int helper = g.members.FirstOrDefault(m => m != State.member_id && OtherPlayer(m) != null);
					if (helper != 0)
					{
						List<object> c = Json.List(Json.List(OtherPlayer(helper)["chars"])[0]);
						State.sentChars.Add(new SentChar { member_id = State.member_id, sender_id = helper, char_id = Json.Int(c[0]), level = Json.Int(c[1]) });
					}
				}
				else Post(g.guild_id, State.member_id, MsgChat, r.S("msg"));
			}
			return BoardAnswer(g);
		}

		Dictionary<string, object> BoardAnswer(Guild g)
		{
			List<object> list = new List<object>();
			if (g != null)
			{
				foreach (BoardMessage m in State.board.Where(x => x.guild_id == g.guild_id).OrderByDescending(x => x.sentstamp))
				{
					list.Add(new Dictionary<string, object> {
						{ "msg", m.msg }, { "nickname", NameOf(m.member_id) }, { "member_id", m.member_id }, { "userRank", RankOf(m.member_id) },
						{ "sentval", (int)(Now - m.sent).TotalSeconds }, { "sentstamp", m.sentstamp }, { "mtype", m.mtype },
						{ "engunMaxCost", m.engunMaxCost }, { "mp_league", LeagueOf(m.member_id) }, { "game_id", m.game_id },
					});
				}
			}
			return new Dictionary<string, object> { { "messages", list }, { "sendChars", UG()["sendChars"] }, { "guild_id", State.guild_id }, { "grank", State.grank } };
		}

		// Sends one of the player's units to a member's troop request; it costs the unit stamina and pays guild points.
		Dictionary<string, object> SendEngun(Req r)
		{
			OwnedChar c = FindChar((uint)r.I("send_member_char_id"));
			Guild own = FindGuild(State.guild_id);
			if (c == null) return AE(Text("char_unknown"));
			if (own == null || !own.members.Contains(r.I("to_member_id"))) return AE(Text("player_unknown"));
			if (!State.board.Any(m => m.sentstamp == r.I("stamp") && m.mtype == MsgTroops && m.member_id == r.I("to_member_id"))) return AE(Text("request_gone"));
			if (State.sentChars.Any(x => x.sender_id == State.member_id && x.stamp == r.I("stamp"))) return AE(Text("engun_sent"));
			int take = (int)Json.Num(Sys["engunStaminaTake"]);
			if (CharStam(c) < take) return AE(Text("no_stamina"));
			SetStam(c, CharStam(c) - take);
			State.sentChars.Add(new SentChar { member_id = r.I("to_member_id"), sender_id = State.member_id, char_id = c.cardID, level = c.level, stamp = r.I("stamp") });
			State.guild_point += Rule("engun_point");
			return AE();
		}

		// Shares a replay on the guild board as "comment:gametype:gameid".
		Dictionary<string, object> SendReplay(Req r)
		{
			Guild own = FindGuild(State.guild_id);
			if (own == null) return AE(Text("guild_unknown"));
			if (!State.replays.ContainsKey("rp_" + r.I("gametype") + "_" + r.I("gameid"))) return AE(Text("replay_unknown"));
			Post(own.guild_id, State.member_id, MsgReplay, r.S("comment").Replace(":", " ") + ":" + r.I("gametype") + ":" + r.I("gameid"), 0, r.I("gameid"));
			return AE();
		}

		// A profile: the player's or another player's. A visit (visit 1) also gets the kingdom.
		Dictionary<string, object> MemberProfile(Req r)
		{
			int id = r.I("id");
			Dictionary<string, object> ans;
			Guild g = GuildOf(id);
			if (id == State.member_id)
			{
				List<OwnedChar> top = State.parties[State.defaultParty].Select(u => FindChar(u)).Where(c => c != null).ToList();
				if (top.Count == 0) top = State.chars.Take(1).ToList();
				ans = new Dictionary<string, object> {
					{ "member_id", id }, { "nickname", State.nickname }, { "rank", State.userRank }, { "league", State.mp_league }, { "rings", State.rings },
					{ "lastlogin", 0 }, { "char_ids", top.Select(c => (object)c.cardID).ToList() }, { "char_lvl", top.Select(c => (object)c.level).ToList() },
					{ "progress_stage_num", State.stages.Count(s => s.Value.clear) }, { "progress_mp_attackwin", State.mp_win }, { "progress_mp_defend", State.mp_defend_win },
					{ "kuniData", UK() },
				};
			}
			else
			{
				Dictionary<string, object> p = OtherPlayer(id);
				if (p == null) return new Dictionary<string, object> { { "member_id", 0 } };
				List<object> chars = Json.List(p["chars"]);
				ans = new Dictionary<string, object> {
					{ "member_id", id }, { "nickname", p["nickname"] }, { "rank", p["userRank"] }, { "league", p["mp_league"] }, { "rings", p["rings"] },
					{ "lastlogin", 2 }, { "char_ids", chars.Select(c => Json.List(c)[0]).ToList() }, { "char_lvl", chars.Select(c => Json.List(c)[1]).ToList() },
					{ "progress_stage_num", p["stages"] }, { "progress_mp_attackwin", p["mp_win"] }, { "progress_mp_defend", 0 },
				};
				// A visit needs the kingdom; profileDataObject reads it into the player's own kingdom state, so only then.
				if (r.I("visit") == 1) ans["kuniData"] = KE(p);
			}
			ans["guild_id"] = g != null ? g.guild_id : 0;
			ans["guild_name"] = g != null ? g.gname : "";
			ans["guild_role"] = RankIn(g, id);
			ans["guild_symbol"] = g != null ? g.gsymbol : 0;
			return ans;
		}

		// ---- guild war ----

		// Ends wars whose time is over: the side with more stars wins (1 a, 2 b, 0 a draw).
		void UpdateWars()
		{
			foreach (War w in State.wars)
			{
				if (w.status == 1 && w.end <= Now)
				{
					w.status = 2;
					w.result = w.stars_a > w.stars_b ? 1 : w.stars_b > w.stars_a ? 2 : 0;
				}
			}
		}

		Dictionary<string, object> GetWarGuilds(Req r)
		{
			return GuildList(State.guilds.Where(g => g.guild_id != State.guild_id && g.members.Count > 0));
		}

		// The other guilds have no one to decide, so a challenge is taken at once and the war starts.
		Dictionary<string, object> SendWarChallenge(Req r)
		{
			Guild own = FindGuild(State.guild_id), other = FindGuild(r.I("challenge_guild_id"));
			UpdateWars();
			if (own == null || other == null || own == other || RankIn(own, State.member_id) < 2 || State.wars.Any(w => w.status == 1 && (w.guild_id_a == own.guild_id || w.guild_id_b == own.guild_id)))
				return new Dictionary<string, object> { { "error", Text("war_cannot") } };
			War war = new War { guild_war_id = State.nextWarId++, guild_id_a = own.guild_id, guild_id_b = other.guild_id };
			StartWar(war);
			State.wars.Add(war);
			Post(own.guild_id, other.members.First(), MsgWarConfirm, other.guild_id + ":" + other.gsymbol + ":" + other.gname);
			return new Dictionary<string, object> { { "error", "" } };
		}

		// Answers a challenge (a war with status 0) that challenge_guild_id sent to the player's guild.
		Dictionary<string, object> AnswerWarChallenge(Req r, bool accept)
		{
			Guild own = FindGuild(State.guild_id), other = FindGuild(r.I("challenge_guild_id"));
			War war = State.wars.FirstOrDefault(w => w.status == 0 && own != null && w.guild_id_b == own.guild_id && w.guild_id_a == r.I("challenge_guild_id"));
			if (war == null || other == null) return AE(Text("war_cannot"));
			if (RankIn(own, State.member_id) < 3) return AE(Text("guild_rank"));
			if (accept && State.wars.Any(w => w.status == 1 && (w.guild_id_a == own.guild_id || w.guild_id_b == own.guild_id))) return AE(Text("war_cannot"));
			State.board.RemoveAll(m => m.guild_id == own.guild_id && m.mtype == MsgWarDeclaration && m.msg.StartsWith(other.guild_id + ":"));
			if (accept)
			{
				StartWar(war);
				Post(own.guild_id, State.member_id, MsgAcceptedSent, other.guild_id + ":" + other.gsymbol + ":" + other.gname);
			}
			else
			{
				State.wars.Remove(war);
				Post(own.guild_id, State.member_id, MsgRejectedSent, other.guild_id + ":" + other.gsymbol + ":" + other.gname);
			}
			return AE();
		}

		// A war starts with one castle a member, as many on each side as the smaller guild has (the player always takes
		// part), and keeps them; ids are war*1000 + side*100 + place.
		void StartWar(War w)
		{
			Guild a = FindGuild(w.guild_id_a), b = FindGuild(w.guild_id_b);
			int n = Math.Min(a.members.Count, b.members.Count);
			w.castles_a = a.members.OrderBy(m => m == State.member_id ? 0 : 1).Take(n).ToList();
			w.castles_b = b.members.OrderBy(m => m == State.member_id ? 0 : 1).Take(n).ToList();
			w.status = 1;
			w.start = Now;
			w.end = Now.AddHours(Rule("war_hours"));
		}

		List<int> WarSide(War w, int side) { return side == 1 ? w.castles_a : w.castles_b; }

		int WarStageId(War w, int side, int place) { return w.guild_war_id * 1000 + side * 100 + place; }

		// A member's castle in a war, as warDetailDataObject reads it.
		Dictionary<string, object> WarStage(War w, int side, int place, int member_id)
		{
			int id = WarStageId(w, side, place);
			Dictionary<string, object> ws = (Dictionary<string, object>)Json.Copy(M["war_stage"]);
			Dictionary<string, object> defense = member_id == State.member_id ? D() : OtherD(OtherPlayer(member_id));
			List<WarGame> games = w.games.Where(x => x.warstage_id == id && x.finished).OrderByDescending(x => x.stars).ToList();
			ws["warstage_id"] = id;
			ws["name"] = NameOf(member_id);
			ws["member_id"] = member_id;
			ws["prating"] = (double)RankOf(member_id);
			ws["stars"] = games.Count > 0 ? games[0].stars : 0;
			ws["warstatus"] = w.games.Any(x => x.warstage_id == id && !x.finished) ? 1 : 0;
			ws["enemy"] = Json.List(defense["defenders"]).Select(o => {
				Dictionary<string, object> d = Json.Obj(o);
				return (object)new Dictionary<string, object> {
					{ "id", d["char_id"] }, { "level", d["level"] }, { "start_x", d["start_x"] }, { "start_y", d["start_y"] }, { "grid_x", 0 }, { "grid_y", 0 },
					{ "aiStrategy", 0 }, { "aiDelay", 0.0 }, { "appear_time", d["delay"] }, { "rotation", d["rotation"] }, { "mpath", d["mpath"] },
				};
			}).ToList();
			ws["tower"] = Json.List(defense["towers"]).Select(o => {
				Dictionary<string, object> t = Json.Obj(o);
				return (object)new Dictionary<string, object> {
					{ "warstage_tower_id", t["member_tower_id"] }, { "tower_id", t["tower_id"] }, { "build_id", t["build_id"] }, { "level", t["level"] },
					{ "start_x", t["start_x"] }, { "start_y", t["start_y"] },
				};
			}).ToList();
			ws["history"] = games.Select(x => (object)new Dictionary<string, object> {
				{ "warstage_game_id", x.warstage_game_id }, { "warstage_id", id }, { "guild_war_id", w.guild_war_id }, { "attack_member_id", x.attack_member_id },
				{ "defend_member_id", x.defend_member_id }, { "status", 1 }, { "result", x.result }, { "stars", x.stars }, { "lumber", 0 }, { "gold", 0 },
				{ "crystal", 0 }, { "exp", 0 }, { "has_replay", State.replays.ContainsKey("rp_3_" + x.warstage_game_id) ? 1 : 0 }, { "nickname", NameOf(x.attack_member_id) },
			}).ToList();
			return ws;
		}

		Dictionary<string, object> GetWarInfo(Req r)
		{
			UpdateWars();
			War w = State.wars.FirstOrDefault(x => x.guild_war_id == r.I("guild_war_id"));
			if (w == null) return new Dictionary<string, object> { { "error", Text("war_unknown") }, { "guild_a", G(null) }, { "guild_b", G(null) }, { "timeremain", 0 }, { "warstages_a", new List<object>() }, { "warstages_b", new List<object>() } };
			List<int> a = WarSide(w, 1), b = WarSide(w, 2);
			return new Dictionary<string, object> {
				{ "guild_a", G(FindGuild(w.guild_id_a)) }, { "guild_b", G(FindGuild(w.guild_id_b)) },
				{ "timeremain", w.status == 1 ? (w.end - Now).TotalSeconds : 0.0 },
				{ "warstages_a", a.Select((m, i) => (object)WarStage(w, 1, i + 1, m)).ToList() },
				{ "warstages_b", b.Select((m, i) => (object)WarStage(w, 2, i + 1, m)).ToList() },
			};
		}

		// The attacks of a war, each with the seconds since it was made (the log shows them as time ago).
		Dictionary<string, object> GetWarEvents(Req r)
		{
			War w = State.wars.FirstOrDefault(x => x.guild_war_id == r.I("guild_war_id"));
			List<object> list = new List<object>();
			if (w != null)
			{
				int n = 0;
				foreach (WarGame g in w.games.Where(x => x.finished).OrderByDescending(x => x.at))
				{
					list.Add(new Dictionary<string, object> {
						{ "warstage_game_id", g.warstage_game_id }, { "warstage_id", g.warstage_id }, { "result", g.result }, { "stars", g.stars },
						{ "fromendseconds", (int)Math.Max(0, (Now - g.at).TotalSeconds) }, { "junban", ++n },
						{ "attacker", NameOf(g.attack_member_id) }, { "defender", NameOf(g.defend_member_id) },
					});
				}
			}
			return new Dictionary<string, object> { { "events", list } };
		}

		// The guild's ended wars, each with the seconds since it ended.
		Dictionary<string, object> GetWarHistory(Req r)
		{
			UpdateWars();
			int gid = r.I("guild_id");
			List<object> list = State.wars.Where(w => w.status == 2 && (w.guild_id_a == gid || w.guild_id_b == gid)).OrderByDescending(w => w.guild_war_id).Select(w => (object)new Dictionary<string, object> {
				{ "guild_war_id", w.guild_war_id }, { "guild_a_obj", G(FindGuild(w.guild_id_a)) }, { "guild_b_obj", G(FindGuild(w.guild_id_b)) },
				{ "status", w.status }, { "result", w.result }, { "stars_a", w.stars_a }, { "stars_b", w.stars_b },
				{ "fromendseconds", (int)Math.Max(0, (Now - w.end).TotalSeconds) },
			}).ToList();
			return new Dictionary<string, object> { { "history", list } };
		}

		// Opens an attack on a castle of the other side of a running war; twice a war, once a castle.
		Dictionary<string, object> WarAttackOpen(Req r)
		{
			UpdateWars();
			int sid = r.I("WarStageId");
			War w = State.wars.FirstOrDefault(x => x.guild_war_id == sid / 1000);
			int side = sid / 100 % 10, place = sid % 100;
			int mySide = w == null ? 0 : w.guild_id_a == State.guild_id ? 1 : w.guild_id_b == State.guild_id ? 2 : 0;
			if (w == null || w.status != 1 || mySide == 0 || side == mySide) return Error(Text("war_cannot"));
			List<int> members = WarSide(w, side);
			if (place < 1 || place > members.Count) return Error(Text("war_cannot"));
			if (w.games.Count(g => g.attack_member_id == State.member_id) >= 2 || w.games.Any(g => g.attack_member_id == State.member_id && g.warstage_id == sid))
				return Error(Text("war_no_attacks"));
			string err = TakeStamina(r.I("PartyID"), Json.Int(Sys["areaStaminaCost"]));
			if (err.Length > 0) return Error(err);
			int defender = members[place - 1];
			WarGame game = new WarGame { warstage_game_id = State.nextGameId++, warstage_id = sid, attack_member_id = State.member_id, defend_member_id = defender, at = Now };
			w.games.Add(game);
			Dictionary<string, object> p = OtherPlayer(defender);
			List<object> engun = Json.List(p != null && p.ContainsKey("engun") ? p["engun"] : null);
			return new Dictionary<string, object> {
				{ "error", "" }, { "warstage_game_id", game.warstage_game_id }, { "defenderName", NameOf(defender) }, { "defenderRank", RankOf(defender) },
				{ "defenderLeague", LeagueOf(defender) }, { "defenderID", defender }, { "engunCharId", engun.Count >= 3 ? engun[1] : 0 },
				{ "engunLevel", engun.Count >= 3 ? engun[2] : 0 }, { "defenderGuild", G(GuildOf(defender)) }, { "kuni", p != null ? KE(p) : UK() },
			};
		}

		// A castle's stars count for the attacking side by how much they beat the best earlier attack on it.
		Dictionary<string, object> WarResult(Req r)
		{
			Dictionary<string, object> ans = new Dictionary<string, object> { { "error", "" }, { "NextArena", 2 } };
			War w = State.wars.FirstOrDefault(x => x.games.Any(g => g.warstage_game_id == r.I("war_game_id")));
			WarGame game = w == null ? null : w.games.First(g => g.warstage_game_id == r.I("war_game_id"));
			if (game == null || game.finished || game.attack_member_id != State.member_id)
			{
				ans["user"] = U();
				return ans;
			}
			SaveReplay(r, 3, game.warstage_game_id);
			int best = w.games.Where(g => g.warstage_id == game.warstage_id && g.finished).Select(g => g.stars).DefaultIfEmpty(0).Max();
			game.finished = true;
			game.stars = Math.Min(r.I("stars"), 5);
			game.result = r.I("Result") == 1 ? 1 : 0;
			if (game.result == 0) game.stars = 0;
			int gain = Math.Max(0, game.stars - best);
			if (w.guild_id_a == State.guild_id) w.stars_a += gain; else w.stars_b += gain;
			if (game.result == 1) AddExp(Json.Int(Json.Obj(M["war_stage"])["getexp"]));
			ans["user"] = U();
			return ans;
		}
	}
}
