// Part of the game server stand-in: the handler table (one per REQUEST_NAME), and the boot, account, shop, present and content requests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Server
{
	public partial class GameServer
	{
		Dictionary<string, Func<Req, Dictionary<string, object>>> Handlers()
		{
			Dictionary<string, Func<Req, Dictionary<string, object>>> h = new Dictionary<string, Func<Req, Dictionary<string, object>>>();
			// boot, account, shop, presents, content
			h["get_token"] = GetToken;
			h["all_data"] = AllData;
			h["download_list"] = DownloadList;
			h["get_pushid_send"] = r => new Dictionary<string, object>();
			h["get_terms"] = GetTerms;
			h["create_transfer"] = CreateTransfer;
			h["request_transfer"] = RequestTransfer;
			h["send_nickname"] = SendNickname;
			h["send_rating"] = SendRating;
			h["member_outcome"] = MemberOutcome;
			h["user"] = SetUser;
			h["verify_purchase"] = VerifyPurchase;
			h["verify_android_purchase"] = VerifyPurchase;
			h["buy_shield"] = BuyShield;
			h["get_present"] = GetPresent;
			h["stage_reward"] = StageReward;
			h["weekly_detail"] = WeeklyDetail;
			h["weekly_reward"] = WeeklyReward;
			h["help"] = r => new Dictionary<string, object> { { "helpItems", M["help"] } };
			h["guide"] = r => new Dictionary<string, object> { { "guideItems", M["guide"] } };
			h["get_leaderboard"] = GetLeaderboard;
			// home and defense
			h["build_add"] = BuildAdd;
			h["build_lv"] = BuildLv;
			h["build_cancel"] = BuildCancel;
			h["build_now"] = BuildNow;
			h["build_kansei"] = BuildKansei;
			h["build_move"] = BuildMove;
			h["build_salvage"] = BuildSalvage;
			h["build_collect"] = BuildCollect;
			h["build_collect_all"] = BuildCollectAll;
			h["get_defense"] = r => D();
			h["save_defense"] = SaveDefense;
			// characters
			h["gacha"] = Gacha;
			h["kyouka"] = Kyouka;
			h["shinka"] = Shinka;
			h["sell"] = Sell;
			h["party_charge"] = PartyCharge;
			// stages and events
			h["stage_open"] = r => StageOpen(r, false);
			h["event_open"] = r => StageOpen(r, true);
			h["stage_result"] = r => StageResult(r, false);
			h["event_result"] = r => StageResult(r, true);
			h["stage_continue"] = Continue;
			h["event_continue"] = Continue;
			h["stage_edit"] = r => StageEdit(r, false);
			h["event_edit"] = r => StageEdit(r, true);
			h["game_poll"] = GamePoll;
			h["get_replay_data"] = GetReplayData;
			// multiplayer
			h["get_mp_stage"] = GetMpStage;
			h["get_revenge_data"] = GetRevengeData;
			h["multip_open"] = MultipOpen;
			h["multip_result"] = MultipResult;
			h["get_mp_history"] = GetMpHistory;
			h["get_inbox"] = r => Inbox();
			h["respond_inbox"] = RespondInbox;
			// guild
			h["guild_update"] = GuildUpdate;
			h["guild_member"] = GuildMember;
			h["guild_search"] = GuildSearch;
			h["guild_keijiban"] = GuildBoard;
			h["send_engun"] = SendEngun;
			h["send_replay"] = SendReplay;
			h["member_profile"] = MemberProfile;
			// guild war
			h["get_war_guilds"] = GetWarGuilds;
			h["send_war_challenge"] = SendWarChallenge;
			h["accept_war_challenge"] = r => AnswerWarChallenge(r, true);
			h["deny_war_challenge"] = r => AnswerWarChallenge(r, false);
			h["get_war_info"] = GetWarInfo;
			h["get_gwar_events"] = GetWarEvents;
			h["get_gwar_history"] = GetWarHistory;
			h["warattack_open"] = WarAttackOpen;
			h["war_result"] = WarResult;
			return h;
		}

		// ---- boot ----

		Dictionary<string, object> GetToken(Req r)
		{
			if (r.S("uuid").Length > 0) State.uuid = r.S("uuid");
			return new Dictionary<string, object> {
				{ "member_id", State.member_id.ToString() }, { "access_token", State.access_token },
				{ "t_promo", 0 }, { "inReview", 0 }, { "maintenance_msg", "" }, { "update_msg", "" },
			};
		}

		// Every master block, then the player's defense and state.
		Dictionary<string, object> AllData(Req r)
		{
			Dictionary<string, object> system = (Dictionary<string, object>)Json.Copy(Sys);
			system["resourceServer"] = new List<object> { ResourceHost };
			system["resourcePort"] = resources.port;
			return new Dictionary<string, object> {
				{ "error", "" }, { "system", system }, { "kuni", M["kuni"] }, { "char", M["char"] }, { "skill", M["skill"] },
				{ "help", new Dictionary<string, object> { { "helpItems", M["help"] } } },
				{ "guide", new Dictionary<string, object> { { "guideItems", M["guide"] } } },
				{ "defense", D() }, { "user", U() },
			};
		}

		// The resource files (tutorial scripts and the like), served over HTTPS from ResourceHost.
		Dictionary<string, object> DownloadList(Req r)
		{
			List<object> items = new List<object>();
			foreach (object o in Json.List(M["downloads"]))
			{
				Dictionary<string, object> d = Json.Obj(o);
				items.Add(new Dictionary<string, object> {
					{ "download_id", d["download_id"] }, { "name", d["name"] }, { "path", Json.Str(d["path"]).Trim('/') }, { "saveto", d["saveto"] },
					{ "type", 0 }, { "filesize", Encoding.UTF8.GetByteCount(Json.Str(d["content"])) }, { "version", d["version"] }, { "platform", 0 },
				});
			}
			return new Dictionary<string, object> { { "dlItems", items } };
		}

		Dictionary<string, object> GetTerms(Req r)
		{
			Dictionary<string, object> terms = Json.Obj(M["terms"]);
			return new Dictionary<string, object> { { "text", terms.ContainsKey(r.S("type")) ? terms[r.S("type")] : "" } };
		}

		// ---- account ----

		Dictionary<string, object> CreateTransfer(Req r)
		{
			const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < 8; i++) sb.Append(chars[rnd.Next(chars.Length)]);
			State.transfer_code = sb.ToString();
			State.transfer_until = Date(Now.AddDays(Rule("transfer_days")));
			return AE();
		}

		// Binds the player to this device when the member id and code match an unexpired code.
		Dictionary<string, object> RequestTransfer(Req r)
		{
			if (r.I("tfid") != State.member_id || State.transfer_code.Length == 0 || r.S("code").Trim().ToUpperInvariant() != State.transfer_code
				|| DateTime.Parse(State.transfer_until) < Now)
				return AE(Text("transfer_wrong"));
			State.transfer_code = "";
			State.transfer_until = "";
			// The take-over ends the session it was made from: the next request with the old token goes back to the start.
			State.access_token = "tok-" + Guid.NewGuid().ToString("N");
			return AE();
		}

		Dictionary<string, object> SendNickname(Req r)
		{
			string name = r.S("nickname").Replace(" ", "").Replace("\u3000", "");
			if (name.Length < 3 || name.Length > Rule("nickname_max")) return AE(Text("nickname_length"));
			string code = r.S("scode").Trim();
			if (code.Length > 0)
			{
				if (code == State.invitecode || !Json.List(M["players"]).Any(p => Json.Str(Json.Obj(p)["invitecode"]) == code))
					return AE(Text("invite_unknown"));
				State.outcome["invite_to"] = "1";
				GivePresent(new Dictionary<string, object> { { "ptype", PresentCoin }, { "pamount", Rule("invite_reward") }, { "title", Text("invite_title") } });
			}
			State.nickname = name;
			return AE();
		}

		// Rating the app (resp 1) pays once; either answer stops the question.
		Dictionary<string, object> SendRating(Req r)
		{
			if (r.I("resp") == 1 && State.outcome.ContainsKey("rateus") && State.outcome["rateus"] == "0") State.crystals += Rule("rating_reward");
			State.outcome["rateus"] = "1";
			return AE();
		}

		// The daily login bonus: each day's present once a day, going round the master's list.
		Dictionary<string, object> MemberOutcome(Req r)
		{
			List<object> days = Json.List(M["daily"]);
			int today = Stamp(Now.Date) / 86400;
			if (!State.dailyTaken.Contains(today))
			{
				State.dailyTaken.Add(today);
				GivePresent(Json.Obj(days[(State.dailyTaken.Count - 1) % days.Count]));
			}
			int value = (State.dailyTaken.Count - 1) % days.Count + 1;
			return new Dictionary<string, object> {
				{ "value", value }, { "present_id", Json.Obj(days[value - 1])["present_id"] }, { "presents", days }, { "user", U() },
			};
		}

		// Only the settings are taken: what the client says it owns is not trusted (purchases go through verification).
		Dictionary<string, object> SetUser(Req r)
		{
			if (r.Has("defaultParty") && r.I("defaultParty") >= 0 && r.I("defaultParty") < State.parties.Count) State.defaultParty = r.I("defaultParty");
			// The party editor sends every party as [[uid, ...], ...]; only the player's own characters are kept.
			if (r.Has("partyData"))
			{
				List<object> parties = Json.List(Json.Parse(r.S("partyData")));
				for (int i = 0; i < parties.Count && i < State.parties.Count; i++)
					State.parties[i] = Json.List(parties[i]).Select(o => (uint)Json.Int(o)).Where(u => FindChar(u) != null).ToList();
			}
			return U();
		}

		// Every purchase answers unpaid, with an HTTP error status: the game takes any other answer as a receipt taken.
		Dictionary<string, object> VerifyPurchase(Req r)
		{
			answerStatus = 402;
			return AE(Text("purchase_unpaid"));
		}

		Dictionary<string, object> BuyShield(Req r)
		{
			int cost = Json.Int(Sys["shieldCrystalCost1"]);
			if (State.shieldUntil > Now) return AE(Text("shield_active"));
			if (State.crystals < cost) return AE(Text("no_crystals"));
			State.crystals -= cost;
			int span = r.I("span") > 0 ? r.I("span") : 24;
			State.shieldUntil = Now.AddHours(span);
			return AE();
		}

		// Takes one present (member_present_id) or all of them (0).
		Dictionary<string, object> GetPresent(Req r)
		{
			int id = r.I("member_present_id");
			List<Present> take = State.presents.Where(p => p.status == 0 && (id == 0 || p.member_present_id == id)).ToList();
			if (take.Count == 0) return AE(Text("present_gone"));
			foreach (Present p in take)
			{
				if (p.ptype == PresentMonster)
				{
					if (State.chars.Count >= BoxSize()) return AE(Text("box_full"));
					AddChar(p.pkey, Math.Max(1, p.pamount));
				}
				else if (p.ptype == PresentCoin) State.coins += p.pamount;
				else if (p.ptype == PresentPoint) State.guild_point += p.pamount;
				else if (p.ptype == PresentRing) State.rings += p.pamount;
				p.status = 1;
			}
			return AE();
		}

		// ---- rewards and rankings ----

		int TotalStars()
		{
			int n = 0;
			foreach (Dictionary<string, object> a in Areas())
				foreach (object s in Json.List(a["stages"]))
				{
					StageProgress p;
					if (State.stages.TryGetValue(Json.Int(Json.Obj(s)["id"]), out p)) n += p.stars;
				}
			return n;
		}

		Dictionary<string, object> StageReward(Req r)
		{
			List<object> list = Json.List(M["stage_rewards"]);
			int total = TotalStars();
			int next = 0;
			foreach (object o in list)
			{
				int stars = Json.Int(Json.Obj(o)["stars"]);
				if (stars > total) { next = stars; break; }
			}
			return new Dictionary<string, object> { { "strewards", list }, { "total_stars", total }, { "next_stars", next } };
		}

		// Pays the star rewards the player has reached; returns the crystals paid.
		int PayStageRewards()
		{
			int total = TotalStars(), paid = 0;
			foreach (object o in Json.List(M["stage_rewards"]))
			{
				Dictionary<string, object> w = Json.Obj(o);
				if (Json.Int(w["junban"]) > State.stage_reward_clear && Json.Int(w["stars"]) <= total)
				{
					State.crystals += Json.Int(w["reward_amt"]);
					paid += Json.Int(w["reward_amt"]);
					State.stage_reward_clear = Json.Int(w["junban"]);
				}
			}
			return paid;
		}

		int NextStageReward()
		{
			foreach (object o in Json.List(M["stage_rewards"]))
			{
				Dictionary<string, object> w = Json.Obj(o);
				if (Json.Int(w["junban"]) > State.stage_reward_clear) return Json.Int(w["reward_amt"]);
			}
			return 0;
		}

		// Everyone by rings: the player and the other players of the master data.
		List<Dictionary<string, object>> Leaders()
		{
			List<Dictionary<string, object>> all = new List<Dictionary<string, object>>();
			Guild own = FindGuild(State.guild_id);
			all.Add(new Dictionary<string, object> {
				{ "nickname", State.nickname }, { "gname", own != null ? own.gname : "" }, { "ring_has", State.rings }, { "gsymbol", own != null ? own.gsymbol : 0 },
				{ "member_id", State.member_id }, { "mp_win", State.mp_win }, { "mp_loss", State.mp_loss }, { "mp_league", State.mp_league },
				{ "mp_defend_win", State.mp_defend_win }, { "mp_defend_loss", State.mp_defend_loss }, { "userRank", State.userRank },
			});
			foreach (object o in Json.List(M["players"]))
			{
				Dictionary<string, object> p = Json.Obj(o);
				Guild g = State.guilds.FirstOrDefault(x => x.members.Contains(Json.Int(p["member_id"])));
				all.Add(new Dictionary<string, object> {
					{ "nickname", p["nickname"] }, { "gname", g != null ? g.gname : "" }, { "ring_has", p["rings"] }, { "gsymbol", g != null ? g.gsymbol : 0 },
					{ "member_id", p["member_id"] }, { "mp_win", p["mp_win"] }, { "mp_loss", p["mp_loss"] }, { "mp_league", p["mp_league"] },
					{ "mp_defend_win", 0 }, { "mp_defend_loss", 0 }, { "userRank", p["userRank"] },
				});
			}
			return all.OrderByDescending(x => Json.Int(x["ring_has"])).ToList();
		}

		Dictionary<string, object> GetLeaderboard(Req r)
		{
			int from = r.I("fromp");
			int type = r.I("lbtype");
			Dictionary<string, object> ans = new Dictionary<string, object> { { "member_max", Json.Int(Sys["GUILD_MEMBER_MAX"]) }, { "title", "" }, { "column", Text("column_rings") } };
			List<Dictionary<string, object>> leaders = Leaders();
			List<Dictionary<string, object>> guilds = State.guilds.Select(g => G(g)).OrderByDescending(g => Json.Int(g["ringtotal"])).ToList();
			if (type == 0) ans["leaders"] = leaders.Skip(from).Take(50).Cast<object>().ToList();
			else if (type == 1) ans["guilds"] = guilds.Skip(from).Take(50).Cast<object>().ToList();
			else if (type == 100) ans["guildweekly"] = WeekGuilds(Monday(Now)).Skip(from).Take(50).Cast<object>().ToList();
			else if (type == 200) ans["playerweekly"] = WeekPlayers(Monday(Now)).Skip(from).Take(50).Cast<object>().ToList();
			return ans;
		}

		static DateTime Monday(DateTime t)
		{
			return t.Date.AddDays(-(((int)t.DayOfWeek + 6) % 7));
		}

		// Rings a member won in the week from that Monday: the seed's week_rings (the week before the server's first week,
		// and the first week up to its start), and the raids won.
		int WeekRings(int member_id, DateTime monday)
		{
			Dictionary<string, object> p = OtherPlayer(member_id);
			List<int> seed = member_id == State.member_id ? State.weekRings : Json.List(p != null ? p["week_rings"] : null).Select(Json.Int).ToList();
			int i = (monday - State.firstWeek).Days / 7 + 1;
			return (i >= 0 && i < seed.Count ? seed[i] : 0)
				+ State.mpGames.Where(g => g.attack_member_id == member_id && g.result == 1 && g.created >= monday && g.created < monday.AddDays(7)).Sum(g => g.rings);
		}

		// The weekly boards of that week: those who won rings in it, most first; a guild scores its members' rings.
		List<Dictionary<string, object>> WeekPlayers(DateTime monday)
		{
			List<Dictionary<string, object>> all = Leaders();
			foreach (Dictionary<string, object> p in all) p["score"] = WeekRings(Json.Int(p["member_id"]), monday);
			return all.Where(p => Json.Int(p["score"]) > 0).OrderByDescending(p => Json.Int(p["score"])).ToList();
		}

		List<Dictionary<string, object>> WeekGuilds(DateTime monday)
		{
			List<Dictionary<string, object>> all = new List<Dictionary<string, object>>();
			foreach (Guild g in State.guilds)
			{
				Dictionary<string, object> d = G(g);
				d["score"] = g.members.Sum(m => WeekRings(m, monday));
				all.Add(d);
			}
			return all.Where(g => Json.Int(g["score"]) > 0).OrderByDescending(g => Json.Int(g["score"])).ToList();
		}

		// The row of the reward table ("person" or "guild") that a rank reaches, or null.
		Dictionary<string, object> RewardFor(string key, int rank)
		{
			return Json.List(Json.Obj(Json.Obj(M["weekly"])["rewards"])[key]).Select(Json.Obj).FirstOrDefault(x => Json.Int(x["rankt"]) <= rank && rank <= Json.Int(x["rankb"]));
		}

		// A gift picture that the weekly answers name (the path as the server reads it: lower case, no slash around it).
		bool IsRewardImage(string path)
		{
			return Json.Obj(Json.Obj(M["weekly"])["rewards"]).Values.SelectMany(Json.List).Any(x => Json.Str(Json.Obj(x)["image"]).Trim('/').ToLowerInvariant() == path);
		}

		// This week's and last week's ranks (0 for none) and last week's gifts; seeing them answers the popup for the week.
		Dictionary<string, object> WeeklyDetail(Req r)
		{
			Dictionary<string, object> w = (Dictionary<string, object>)Json.Copy(M["weekly"]);
			DateTime monday = Monday(Now), last = monday.AddDays(-7);
			w["weekfrom"] = monday.ToString("yyyy-MM-dd");
			w["weekto"] = monday.AddDays(6).ToString("yyyy-MM-dd");
			w["nowSelfRank"] = WeekPlayers(monday).FindIndex(p => Json.Int(p["member_id"]) == State.member_id) + 1;
			w["nowGuildRank"] = WeekGuilds(monday).FindIndex(g => Json.Int(g["guild_id"]) == State.guild_id) + 1;
			int self = WeekPlayers(last).FindIndex(p => Json.Int(p["member_id"]) == State.member_id) + 1;
			int guild = WeekGuilds(last).FindIndex(g => Json.Int(g["guild_id"]) == State.guild_id) + 1;
			Dictionary<string, object> pg = RewardFor("person", self), gg = RewardFor("guild", guild);
			w["lastSelfRank"] = self;
			w["lastGuildRank"] = guild;
			w["lastPlayerGift"] = pg != null ? pg["image"] : "";
			w["lastPlayerGiftDesc"] = pg != null ? pg["desc"] : "";
			w["lastGuildGift"] = gg != null ? gg["image"] : "";
			w["lastGuildGiftDesc"] = gg != null ? gg["desc"] : "";
			w.Remove("rewards");
			State.outcome["ranking"] = "1";
			w["user"] = U();
			return w;
		}

		// The reward table of the person (lbtype 100) or guild (200) ranking.
		Dictionary<string, object> WeeklyReward(Req r)
		{
			Dictionary<string, object> ans = WeeklyDetail(r);
			// week 1 is last week
			if (r.I("week") == 1)
			{
				DateTime last = Monday(Now).AddDays(-7);
				ans["weekfrom"] = last.ToString("yyyy-MM-dd");
				ans["weekto"] = last.AddDays(6).ToString("yyyy-MM-dd");
			}
			Dictionary<string, object> rewards = Json.Obj(Json.Obj(M["weekly"])["rewards"]);
			string key = r.I("lbtype") == 200 ? "guild" : "person";
			List<object> list = new List<object>();
			foreach (object o in Json.List(rewards[key]))
			{
				Dictionary<string, object> it = (Dictionary<string, object>)Json.Copy(o);
				it["week"] = r.I("week");
				list.Add(it);
			}
			ans["rewardlist"] = list;
			return ans;
		}
	}
}
