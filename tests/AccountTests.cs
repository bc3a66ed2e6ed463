/*
 * Runs a booted game through scripted input lines and checks both the screens it builds and the
 * requests the in-process server records: rankings, weekly ranks and rewards, profiles, nicknames,
 * announcements, presents, help, guide, data transfer, menu screens, the popup chain after login,
 * and the return to Boot after a take-over. Each test boots its own GamePlayer with Play.Boot and
 * stops it in a finally block, so a failed assertion still shuts it down. The helpers read results
 * back: rows and labels of lists, the open dialog of a type, the message popup, captured console
 * output, and the server's request log filtered by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

// Rankings, profile, presents, information and account, and the boot's gotop.
public class AccountTests
{
	// ---- helpers ----

	// The rows a list shows: the live children of its scroll canvas.
	static List<Transform> Rows(xUIScroll scroll)
	{
		List<Transform> rows = new List<Transform>();
		Transform c = scroll.canvas.transform;
		// Rows come back in child order, which is the order the tests compare against expected
		// label sequences.
		for (int i = 0; i < c.childCount; i++) if (c.GetChild(i).gameObject) rows.Add(c.GetChild(i));
		return rows;
	}

	static string Label(Transform row, string path)
	{
		// A path or component that is not there throws, which fails the test with an exception
		// rather than an assertion message.
		return row.Find(path).GetComponent<shadowText>().text;
	}

	static T Open<T>() where T : Component
	{
		T c = Play.Get<T>(null);
		// The message names the type, so a failing test says which dialog did not open.
		Assert.True(c != null, typeof(T).Name + " is not open");
		return c;
	}

	// The message of the open plain message popup (DLGConfirm).
	static string Message(GamePlayer p)
	{
		GameObject go = p.Find("DLGConfirm");
		Assert.True(go != null, "no message popup");
		// The popup found under that name is expected to carry a CommonPopup; its msg_text is what
		// the tests compare.
		return go.GetComponent<CommonPopup>().msg_text.text;
	}

	// What the game writes to standard output while those lines run (the engine logs the addresses it opens).
	static string Output(GamePlayer p, params string[] lines)
	{
		TextWriter old = Console.Out;
		StringWriter w = new StringWriter();
		// Console.Out is restored in the finally block, so an input line that throws does not
		// leave later output captured; the returned text holds everything written by those lines,
		// and tests search it with Contains.
		Console.SetOut(w);
		try { Play.Input(p, lines); }
		finally { Console.SetOut(old); }
		return w.ToString();
	}

	// Everyone by rings, as the master data and the player's state hold them: the order of the player ranking.
	static List<string> ByRings(GamePlayer p)
	{
		List<KeyValuePair<string, int>> all = new List<KeyValuePair<string, int>> { new KeyValuePair<string, int>(p.server.State.nickname, p.server.State.rings) };
		foreach (object o in Server.Json.List(p.server.M["players"]))
		{
			Dictionary<string, object> pl = Server.Json.Obj(o);
			all.Add(new KeyValuePair<string, int>(Server.Json.Str(pl["nickname"]), Server.Json.Int(pl["rings"])));
		}
		// OrderByDescending is stable, so tied ring counts keep insertion order: the player first,
		// then the master list's order. For example, with the player at 300 and two others at 320
		// and 300, the order is the 320 entry, the player, then the other 300 entry.
		return all.OrderByDescending(x => x.Value).Select(x => x.Key).ToList();
	}

	static List<Server.Req> Sent(GamePlayer p, string name)
	{
		// The log is read under the lock on State, the same lock a test takes when it edits the
		// state; ToList copies the matches so they can be enumerated after the lock is released.
		lock (p.server.State) return p.server.Requests.Where(r => r.name == name).ToList();
	}

	// ---- rankings ----

	[Fact]
	public void LeaderboardTabsAndPaging()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain OpenLeader x");
			DLGLeaderboard lb = Open<DLGLeaderboard>();
			List<Transform> rows = Rows(lb.lbScroll);
			Server.Req first = Sent(p, "get_leaderboard").Last();
			// The first page is the all-time player board: type 0, starting at offset 0.
			Assert.Equal(0, first.I("lbtype"));
			Assert.Equal(0, first.I("fromp"));
			// Expected labels are "rank.nickname" with ranks counted from 1 in ByRings order, so
			// the board must list every player by rings held.
			Assert.Equal(ByRings(p).Select((n, i) => (i + 1) + "." + n), rows.Select(r => Label(r, "name")));
			Assert.Equal("1 - 50", lb.setrange.text);
			// The active tab is the one tinted red.
			Assert.Equal(Color.red, lb.Tabs[0].color);

			Play.Input(p, "DLGLeaderboard NextSet");
			// Paging moves the offset by 50 and the range label to 51 - 100; the seed has no
			// second page, so the list is empty.
			Assert.Equal(50, Sent(p, "get_leaderboard").Last().I("fromp"));
			Assert.Equal("51 - 100", lb.setrange.text);
			Assert.Empty(Rows(lb.lbScroll));

			Play.Input(p, "DLGLeaderboard ShowGuilds");
			Assert.Equal(1, Sent(p, "get_leaderboard").Last().I("lbtype"));
			Assert.Equal(Color.red, lb.Tabs[1].color);
			Assert.StartsWith("1.", Label(Rows(lb.lbScroll)[0], "name"));

			// The weekly boards rank by the rings won this week (the seed's), not by the rings held; Brina won none.
			Play.Input(p, "DLGLeaderboard ShowPlayersWeekly");
			// The board types are 0 players, 1 guilds, 200 players weekly and 100 guilds weekly.
			Assert.Equal(200, Sent(p, "get_leaderboard").Last().I("lbtype"));
			rows = Rows(lb.lbScroll);
			Assert.Equal(new[] { "1.Aldric", "2.Dara", "3.Veteran", "4.Corvin" }, rows.Select(r => Label(r, "name")));
			Assert.Equal(new[] { "40", "30", "25", "10" }, rows.Select(r => Label(r, "scorebg/score")));
			Assert.Equal("Rings", Label(rows[0], "scorebg/score_text"));
			// The weekly players board offers no next-page button.
			Assert.False(lb.nextButton.activeSelf);

			Play.Input(p, "DLGLeaderboard ShowGuildsWeekly");
			Assert.Equal(100, Sent(p, "get_leaderboard").Last().I("lbtype"));
			Assert.Equal(Color.red, lb.Tabs[3].color);
			rows = Rows(lb.lbScroll);
			Assert.Equal(new[] { "1.Iron Wolves", "2.Silver Dawn" }, rows.Select(r => Label(r, "name")));
			Assert.Equal(new[] { "40", "10" }, rows.Select(r => Label(r, "ringbg/rings")));
			// Only the rewards button is checked here, on the guilds weekly tab.
			Assert.True(lb.rewardButton.activeSelf);
		}
		finally { p.Stop(); }
	}

	static string Week(DateTime monday)
	{
		// Gives the week as its Monday and the Sunday six days later, each as yyyy-MM-dd, joined
		// by a tilde.
		return monday.ToString("yyyy-MM-dd") + "~" + monday.AddDays(6).ToString("yyyy-MM-dd");
	}

	// The weekly info shows this week's rank and last week's with its gift, by the rings won in each week; once seen the
	// login chain skips it, until the server's clock passes into the next week: then the chain opens it once, a week on.
	[Fact]
	public void WeeklyInfoShowsTheRanksAndOpensOnceANewWeek()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain OpenLeader x", "DLGLeaderboard ShowWeeklyInfo");
			DLGWeeklyStart w = Open<DLGWeeklyStart>();
			Assert.Single(Sent(p, "weekly_detail"));
			Assert.Equal("Most rings won this week", w.playerText.text);
			DateTime now = Server.GameServer.Now;
			// DayOfWeek counts Sunday as 0, so (day + 6) % 7 is the number of days since Monday:
			// Wednesday (3) gives 2, Monday (1) gives 0, Sunday (0) gives 6.
			DateTime monday = now.Date.AddDays(-(((int)now.DayOfWeek + 6) % 7));
			Assert.Equal(Week(monday), w.weekRange.text);
			// This week's rank is 3, last week's is 2, and last week's gift is the 20 crystals.
			Assert.Equal("3", w.selfNow.text);
			Assert.Equal("2", w.selfLast.text);
			Assert.Equal("20 crystals", w.lastPlayerGiftDesc.text);
			// The gift's picture came from the server: its icon is shown.
			Assert.True(w.lastPlayerGift.gameObject.activeSelf);
			Assert.Equal("N/A", w.guildNow.text);
			// Opening the weekly info records outcome "ranking" as "1" on the server, which is
			// what lets the login chain skip it later.
			Assert.Equal("1", p.server.State.outcome["ranking"]);

			// The rest of the login chain is cleared (login bonus present, rate-us refused), and
			// the weekly info does not come back.
			Play.Input(p, "DLGWeeklyStart Close x", "DLGLoginBonus OpenGetPresent", "DLGGetPresent Close x", "DLGRateUs NoRate");
			Assert.Null(p.Find("DLGWeeklyStart"));

			// A week later the player comes back to the game.
			Func<DateTime> clock = Server.GameServer.Clock;
			// The new clock calls the previous one on each read, so time still moves, only seven
			// days ahead.
			Server.GameServer.Clock = () => clock().AddDays(7);
			Play.Input(p, "DataControl OnApplicationPause True", "DLGLoginBonus OpenGetPresent", "DLGGetPresent Close x");
			w = Open<DLGWeeklyStart>();
			Assert.Equal(Week(monday.AddDays(7)), w.weekRange.text);
			// Nothing has been won yet in the new week, so this week shows N/A, and last week now
			// shows the rank that was this week's before.
			Assert.Equal("N/A", w.selfNow.text);
			Assert.Equal("3", w.selfLast.text);
			Assert.Equal("20 crystals", w.lastPlayerGiftDesc.text);
			// A second pause in the same week does not open it again, so only two weekly_detail
			// requests are sent in all.
			Play.Input(p, "DLGWeeklyStart Close x", "DataControl OnApplicationPause True");
			Assert.Null(p.Find("DLGWeeklyStart"));
			Assert.Equal(2, Sent(p, "weekly_detail").Count);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void WeeklyRewardsFollowTheTypeAndTheWeek()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// From the players' weekly tab the popup opens on the person rewards.
			Play.Input(p, "MenuMain OpenLeader x", "DLGLeaderboard ShowPlayersWeekly", "DLGLeaderboard ShowRewards");
			DLGWeeklyReward w = Open<DLGWeeklyReward>();
			Server.Req r = Sent(p, "weekly_reward").Last();
			// The reward request numbers its types the other way round from the board: 100 for the
			// person rewards, opened here from the players weekly tab, and 200 for guild rewards.
			// Week 0 is this week.
			Assert.Equal(100, r.I("lbtype"));
			Assert.Equal(0, r.I("week"));
			Assert.Equal("Individual", w.type_button_text.text);
			List<Transform> rows = Rows(w.rewScroll);
			Assert.Equal(2, rows.Count);
			Assert.Equal("1st", Label(rows[0], "getbg/desc"));
			Assert.Equal("20 crystals", Label(rows[1], "getbg/getdesc"));

			// One toggle of each switches to guild rewards and to week 1, last week, and the date
			// button then offers "This week".
			Play.Input(p, "DLGWeeklyReward ToggleType x", "DLGWeeklyReward ToggleDate x");
			r = Sent(p, "weekly_reward").Last();
			Assert.Equal(200, r.I("lbtype"));
			Assert.Equal(1, r.I("week"));
			Assert.Equal("Guild", w.type_button_text.text);
			Assert.Equal("This week", w.date_button_text.text);
			// Last week's rewards, of last week's dates.
			DateTime now = Server.GameServer.Now;
			// Same Monday formula as Week's callers above, seven days further back.
			DateTime monday = now.Date.AddDays(-(((int)now.DayOfWeek + 6) % 7) - 7);
			Assert.Equal(Week(monday), w.weekRange.text);
			rows = Rows(w.rewScroll);
			Assert.Single(rows);
			Assert.Equal("500 guild points", Label(rows[0], "getbg/getdesc"));
		}
		finally { p.Stop(); }
	}

	// ---- profile and nickname ----

	[Fact]
	public void ProfileOfSelfAndOfAnotherPlayer()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain OpenMyProfile");
			DLGProfile own = Open<DLGProfile>();
			// Opening one's own profile asks the server by the player's own member id.
			Assert.Equal(p.server.State.member_id, Sent(p, "member_profile").Last().I("id"));
			Assert.Equal("Veteran", own.T_name.text);
			Assert.Equal("4", own.V_rank.text);
			Assert.Equal(p.server.State.rings.ToString(), own.V_ring.text);
			Assert.False(own.change_btn.gameObject.activeSelf);

			Play.Input(p, "DLGProfile Close x", "MenuMain OpenProfile 200001");
			DLGProfile other = Open<DLGProfile>();
			// The other player's profile is a new DLGProfile, not the one closed just before.
			Assert.NotSame(own, other);
			Assert.Equal(200001, other.member_id);
			Assert.Equal("Aldric", other.T_name.text);
			Assert.Equal("8", other.V_rank.text);
			Assert.Equal("320", other.V_ring.text);
			// Each of the player's three units gets a card in the party row.
			Assert.Equal(new[] { 121, 101, 111 }, other.party.Where(s => s.transform.childCount > 0).Select(s => s.transform.GetChild(0).GetComponent<UICard>().card.id));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void NicknameChangeReachesTheServerAndTheProfile()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// The typed name has a space, and "CaptainKai" is what the server receives, so the
			// space is dropped before sending; the new name then shows in the server state, the
			// client data and the still-open profile.
			Play.Input(p, "MenuMain OpenMyProfile", "DLGProfile ChangeName", "DLGNickname EnterName", "type Captain Kai", "DLGNickname SendName x");
			Assert.Equal("CaptainKai", Sent(p, "send_nickname").Single().S("nickname"));
			Assert.Equal("CaptainKai", p.server.State.nickname);
			Assert.Equal("CaptainKai", DataManager.inst.nickname);
			Assert.Null(p.Find("DLGNickname"));
			Assert.Equal("CaptainKai", Open<DLGProfile>().T_name.text);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void NicknameTooShortIsNotSentAndOneTheServerRefusesGetsItsMessage()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// Sending with nothing typed, then with "a b", sends no request and leaves the
			// nickname dialog open.
			Play.Input(p, "MenuMain OpenMyProfile", "DLGProfile ChangeName", "DLGNickname SendName x", "DLGNickname EnterName", "type a b", "DLGNickname SendName x");
			Assert.Empty(Sent(p, "send_nickname"));
			Assert.NotNull(p.Find("DLGNickname"));

			// Ideographic spaces pass the client's check and are dropped by the server.
			Play.Input(p, "DLGNickname EnterName", "type a\u3000\u3000b", "DLGNickname SendName x");
			Assert.Single(Sent(p, "send_nickname"));
			// The server's refusal reaches the player as a message popup; the nickname is
			// unchanged and the dialog stays open.
			Assert.Equal("Names are 3 to 12 letters.", Message(p));
			Assert.Equal("Veteran", p.server.State.nickname);
			Assert.NotNull(p.Find("DLGNickname"));
		}
		finally { p.Stop(); }
	}

	// ---- information ----

	[Fact]
	public void AnnouncementListAndOneAnnouncement()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain OpenAnnounce x");
			DLGAnnounceList list = Open<DLGAnnounceList>();
			List<Transform> rows = Rows(list.msgScroll);
			// The titles appear in this order; the date is read from the last row.
			Assert.Equal(new[] { "Weekly ranking", "Guild wars", "Welcome" }, rows.Select(r => Label(r, "title")));
			Assert.Equal("2024-01-01 00:00:00", Label(rows[2], "date"));
			Assert.Equal("1 / 1", list.ShowRange.text);
			// Opening the list saves a stamp under ANNOUNCE_LAST_STAMP; the test checks that exact
			// value.
			Assert.Equal(1709510400, PlayerPrefs.GetInt("ANNOUNCE_LAST_STAMP", 0));

			Play.Input(p, "shirase_list_base OnTap 0");
			DLGAnnounce one = Open<DLGAnnounce>();
			// Tapping row 0 opens announcement 3, the first title in the list, and its own list
			// numbers the rows from "1.".
			Assert.Equal(3, one.announce_id);
			Assert.Equal("1. Weekly ranking", Label(Rows(one.msgScroll)[0], "title"));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void PresentsOneAndAllReachTheUserData()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int coins = p.server.State.coins;
			Play.Input(p, "MenuMain OpenPresents x");
			DLGPresents dlg = Open<DLGPresents>();
			// The welcome gift and the login bonus given at boot, newest first.
			Assert.Equal(new[] { "Day 1", "Welcome gift" }, Rows(dlg.msgScroll).Select(r => Label(r, "name")));
			Assert.Equal("1 / 1", dlg.ShowRange.text);

			// Tapping the first row's get button claims only "Day 1", sent by that present's
			// member_present_id.
			Play.Input(p, "present_list_base(Clone)/get_button OnTap 0");
			Server.Req one = Sent(p, "get_present").Single();
			Assert.Equal(p.server.State.presents.Single(x => x.title == "Day 1").member_present_id, one.I("member_present_id"));
			// That present is 500 coins, and the client's coins follow the server's.
			Assert.Equal(coins + 500, p.server.State.coins);
			Assert.Equal(p.server.State.coins, (int)DataManager.inst.coins);
			Assert.Equal(new[] { "Welcome gift" }, Rows(dlg.msgScroll).Select(r => Label(r, "name")));

			Play.Input(p, "DLGPresents GetAll x");
			// Receiving all is sent as member_present_id 0; the total of coins + 1000 shows the
			// welcome gift is also 500 coins.
			Assert.Equal(0, Sent(p, "get_present").Last().I("member_present_id"));
			Assert.Equal(coins + 1000, (int)DataManager.inst.coins);
			Assert.Empty(DataMaster.instance.userData.presents);
			// With the list emptied, the no-presents marker shows and the popup confirms the
			// claim.
			Assert.True(dlg.no_presents.gameObject.activeSelf);
			Assert.Equal("You received all presents.", Message(p));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void UnitPresentWaitsWhileTheUnitBoxIsFull()
	{
		GamePlayer p = Play.Boot();
		try
		{
			lock (p.server.State)
			{
				Server.PlayerState s = p.server.State;
				// A unit present (ptype 0, key 111) goes to the front of the list, so it is the
				// first row tapped.
				s.presents.Insert(0, new Server.Present { member_present_id = 900, ptype = 0, pkey = 111, pamount = 1, title = "A new unit", sent = Server.GameServer.Now });
				// Sixty units with ids 5000 to 5059 are added, which the test relies on to fill
				// the unit box.
				for (int i = 0; i < 60; i++) s.chars.Add(new Server.OwnedChar { uniqueID = (uint)(5000 + i), cardID = 101, stamAt = Server.GameServer.Now });
			}
			// The menu refreshes the user data (as the board's poll does), then the box opens.
			Play.Input(p, "MenuMain RefreshUserData", "MenuMain OpenPresents x", "present_list_base(Clone)/get_button OnTap 0");
			Assert.Equal(900, Sent(p, "get_present").Single().I("member_present_id"));
			Assert.Equal("Your unit box is full.", Message(p).Replace("\n", " "));
			// The present stays unclaimed (status 0) and stays at the top of the list.
			Assert.Equal(0, p.server.State.presents.Single(x => x.member_present_id == 900).status);
			Assert.Equal("A new unit", Label(Rows(Open<DLGPresents>().msgScroll)[0], "name"));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void HelpCategoriesOpenTheirEntries()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain LoadScreen ScreenHelp");
			UIScreenHelp help = Open<UIScreenHelp>();
			Assert.Single(Sent(p, "help"));
			List<Transform> rows = Rows(help.CategoryList);
			Assert.Equal(new[] { "Village", "Battle" }, rows.Select(r => Label(r, "name")));

			Play.Input(p, "help_cat_base OnTap 0");
			DLGHelpInfo info = Open<DLGHelpInfo>();
			Assert.Equal("Village", info.TitleText.text);
			// Only children named from help_list_base are entries; their titles are TextMesh
			// labels, not shadowText.
			Assert.Equal(new[] { "Buildings", "Resources" }, Rows(info.HelpList).Where(r => r.name.StartsWith("help_list_base")).Select(r => r.Find("title").GetComponent<TextMesh>().text));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void GuideLinksOpenTheirAddress()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain LoadScreen ScreenGuide");
			UIScreenGuide guide = Open<UIScreenGuide>();
			Assert.Single(Sent(p, "guide"));
			Assert.Equal(new[] { "Beginner's guide", "Community" }, Rows(guide.CategoryList).Select(r => Label(r, "name")));
			// Tapping the first guide entry writes that entry's OpenURL line to standard output.
			Assert.Contains("OpenURL: https://guide.example/beginner", Output(p, "help_cat_base OnTap 0"));
		}
		finally { p.Stop(); }
	}

	// ---- data transfer ----

	[Fact]
	public void TransferCodeIsIssuedAndShown()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain LoadScreen ScreenDevice");
			UIScreenDevice dev = Open<UIScreenDevice>();
			// The code field is empty until a code is issued.
			Assert.Equal("", dev.my_code.text);
			Play.Input(p, "UIScreenDevice CreateCode x");
			string code = p.server.State.transfer_code;
			Assert.Equal(8, code.Length);
			Assert.Equal(code, dev.my_code.text);
			Assert.Equal(p.server.State.member_id.ToString(), dev.my_id.text);
			// The label uses a full-width colon before the server's expiry value.
			Assert.Equal("Valid until：" + p.server.State.transfer_until, dev.untilDate.text);
		}
		finally { p.Stop(); }
	}

	// Opens the transfer screen and issues a code there, with a setting of the game's saved before.
	static GamePlayer TransferScreen()
	{
		GamePlayer p = Play.Boot();
		// A saved setting of 3 lets the tests see whether a take-over clears the player's saved
		// settings.
		PlayerPrefs.SetInt("SOME_SETTING", 3);
		Play.Input(p, "MenuMain LoadScreen ScreenDevice", "UIScreenDevice CreateCode x");
		return p;
	}

	// Takes the account over with its member id and that code.
	static void TakeOver(GamePlayer p, string code)
	{
		// Types the id and the code, submits them, and accepts the confirmation with DoConfirm 2.
		Play.Input(p, "UIScreenDevice EnterID", "type " + p.server.State.member_id, "UIScreenDevice EnterCode", "type " + code,
			"UIScreenDevice SumbitCode x", "DLGConfirmDeny DoConfirm 2");
	}

	[Fact]
	public void AccountIsTakenOverWithItsCode()
	{
		GamePlayer p = TransferScreen();
		try
		{
			// The code is typed in lower case and sent as typed, and the server still accepts it.
			string code = p.server.State.transfer_code.ToLowerInvariant();
			TakeOver(p, code);
			Server.Req r = Sent(p, "request_transfer").Single();
			Assert.Equal(code, r.S("code"));
			Assert.Equal(p.server.State.member_id.ToString(), r.S("tfid"));
			// A successful take-over clears the server's code, and the saved setting falls back to
			// the default -1.
			Assert.Equal("", p.server.State.transfer_code);
			Assert.Equal(-1, PlayerPrefs.GetInt("SOME_SETTING", -1));
			Assert.Equal("The data transfer is complete.", Message(p));

			Play.Input(p, "DLGConfirm Close x");
			// Closing the completion message lands on the home screen.
			Assert.IsType<UIScreenHome>(MenuMain.inst.curScreen);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void TransferNeedsIdAndCodeAndAWrongCodeGetsTheServersMessage()
	{
		GamePlayer p = TransferScreen();
		try
		{
			// Submitting with no id and no code shows a prompt and sends nothing.
			Play.Input(p, "UIScreenDevice SumbitCode x");
			Assert.Equal("Please enter your ID and code.", Message(p));
			Assert.Empty(Sent(p, "request_transfer"));

			string code = p.server.State.transfer_code;
			Play.Input(p, "DLGConfirm Close x");
			// A wrong code is still sent; the server keeps the issued code, the setting keeps its
			// 3, and the server's message is shown.
			TakeOver(p, "WRONG123");
			Assert.Single(Sent(p, "request_transfer"));
			Assert.Equal(code, p.server.State.transfer_code);
			Assert.Equal(3, PlayerPrefs.GetInt("SOME_SETTING", -1));
			Assert.Equal("Wrong member id or transfer code.", Message(p));
		}
		finally { p.Stop(); }
	}

	// ---- menu screens ----

	[Fact]
	public void OtherScreenOpensTheTermsTheLicenceAndTheCommunity()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// GUIAction t7 opens the screen with the terms, licence and community links.
			Play.Input(p, "MenuMain GUIAction t7");
			UIScreenContract other = Assert.IsType<UIScreenContract>(MenuMain.inst.curScreen);
			Play.Input(p, "UIScreenContract OpenWin terms");
			// Terms are asked for as type "3" and the licence as type "4".
			Assert.Equal("3", Sent(p, "get_terms").Last().S("type"));
			Assert.StartsWith("Terms of use:", Open<DLGTerms>().termstr.text);
			Play.Input(p, "DLGTerms Close x", "UIScreenContract OpenWin license");
			Assert.Equal("4", Sent(p, "get_terms").Last().S("type"));
			Assert.StartsWith("Licences:", Open<DLGTerms>().termstr.text);
			Play.Input(p, "DLGTerms Close x");
			Assert.Contains("OpenURL: https://community.example/android/chats", Output(p, "UIScreenContract OpenWin social"));
			// Opening the community link leaves the same screen instance in place.
			Assert.Same(other, MenuMain.inst.curScreen);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void FriendsScreenShowsItsLabels()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain LoadScreen ScreenFriend");
			UIScreenFriend f = Assert.IsType<UIScreenFriend>(MenuMain.inst.curScreen);
			Assert.Equal("Friends", f.GetTitleName());
			// Local_tm holds the three labels in this order.
			Assert.Equal(new[] { "Friend requests", "Find friends", "Friend list" }, f.Local_tm.Select(t => t.text));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void TopScreenStartGoesHome()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain LoadScreen ScreenTop");
			Assert.IsType<UIScreenTop>(MenuMain.inst.curScreen);
			Play.Input(p, "UIScreenTop TopStart x");
			Assert.IsType<UIScreenHome>(MenuMain.inst.curScreen);
		}
		finally { p.Stop(); }
	}

	// ---- the popup chain after a page loads ----

	[Fact]
	public void DailyLoginBonusStampsTodayAndGivesItsPresent()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Open<DLGLoginBonus>();
			// Boot alone sends one member_outcome request with key1 "daily", records it as "1" on
			// the client, and leaves the "Day 1" present unclaimed.
			Assert.Equal("daily", Sent(p, "member_outcome").Single().S("key1"));
			Assert.Equal("1", DataManager.inst.outcomeDic["daily"]);
			Assert.Contains(p.server.State.presents, x => x.title == "Day 1" && x.status == 0);

			Play.Input(p, "DLGLoginBonus OpenGetPresent");
			Assert.Equal("+500", Open<DLGGetPresent>().getnum.text);

			Play.Input(p, "DLGGetPresent Close x");
			Assert.Null(p.Find("DLGLoginBonus"));
			// The chain goes on to this week's ranking (outcome "ranking" 0), then to the rate-us question.
			Open<DLGWeeklyStart>();
			// Rate-us is not shown while the weekly popup is still open.
			Assert.Null(p.Find("DLGRateUs"));
			Play.Input(p, "DLGWeeklyStart Close x");
			Open<DLGRateUs>();
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void RatingPaysAndOpensTheStore()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int crystals = p.server.State.crystals;
			// The chain is cleared up to the rate-us popup, which is where the rating is given.
			Play.Input(p, "DLGLoginBonus OpenGetPresent", "DLGGetPresent Close x", "DLGWeeklyStart Close x");
			string log = Output(p, "DLGRateUs Rate");
			Assert.Equal(1, Sent(p, "send_rating").Single().I("resp"));
			// Rating gives 5 crystals on both the server and the client, records outcome "rateus",
			// prints the store address and closes the popup.
			Assert.Equal(crystals + 5, p.server.State.crystals);
			Assert.Equal(crystals + 5, (int)DataManager.inst.crystals);
			Assert.Equal("1", p.server.State.outcome["rateus"]);
			Assert.Contains("OpenURL: " + DataControl.APPSTORE_ID, log);
			Assert.Null(p.Find("DLGRateUs"));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void PushTokenIsSentOnceTheChainEnds()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// A token handed over early is held back: nothing is sent while popups of the chain
			// are still open.
			Play.Input(p, "DataControl SendRegId push-token-42", "DLGLoginBonus OpenGetPresent", "DLGGetPresent Close x", "DLGWeeklyStart Close x");
			Assert.Empty(Sent(p, "get_pushid_send"));
			Play.Input(p, "DLGRateUs NoRate");
			// Refusing to rate sends resp 0, and only then is the push token sent, with the
			// client's UUID.
			Assert.Equal(0, Sent(p, "send_rating").Single().I("resp"));
			Server.Req r = Sent(p, "get_pushid_send").Single();
			Assert.Equal("push-token-42", r.S("device"));
			Assert.Equal(DataManager.inst.myUUIDStr, r.S("uuid"));
		}
		finally { p.Stop(); }
	}

	// ---- gotop ----

	// A take-over ends the session it was made from: the game's next request, with the old token, is answered gotop, and
	// the game goes back through Boot (a new login; the take-over wiped the settings, so the download is offered again)
	// to the Menu.
	[Fact]
	public void AccountTakeOverEndsTheSessionAndTheNextRequestGoesBackToBoot()
	{
		GamePlayer p = TransferScreen();
		try
		{
			// The token before the take-over, to show the next request still carries it.
			string token = DataManager.inst.tokenStr;
			TakeOver(p, p.server.State.transfer_code);
			Play.Input(p, "DLGConfirm Close x", "MenuMain OpenMyProfile");
			Assert.Equal(token, Sent(p, "member_profile").Single().S("access_token"));
			// That request is answered gotop, and the game goes back to Boot.
			Assert.Equal(new[] { "Boot", "Menu", "Boot" }, p.scenes);
			// This answers the download popup offered on the new Boot, after which the game
			// reaches Menu again.
			Play.Input(p, "DLGConfirm Close 1");
			Assert.Equal(new[] { "Boot", "Menu", "Boot", "Menu" }, p.scenes);
			// The new login holds the server's new token, not the old one.
			Assert.Equal(p.server.State.access_token, DataManager.inst.tokenStr);
			Assert.NotEqual(token, DataManager.inst.tokenStr);
		}
		finally { p.Stop(); }
	}
}
