/*
 * Drives the game client through scripted input lines and checks both the client's screens and the
 * in-process server's state for the guild features. In() sends each line and lets the game settle
 * before the next one, so each assertion sees the finished result of the step before it. S() and
 * Sent() read the server's live state and its request log, and Texts(), Message(), BoardTexts()
 * and MemberLabel() read what the UI currently shows. SubLeader() and AtWar() build on each other
 * to bring a fresh boot into a guild with a board, and then into a running war. Every test boots
 * its own player and stops it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

// The guild screen, search, joining, making and running a guild, the guild board and guild war.
public class GuildTests
{
	// Play.Input, each line delivered.
	static void In(GamePlayer p, params string[] lines)
	{
		foreach (string line in lines)
		{
			// Send returning false fails the test with the line itself as the message; Settle
			// after every line keeps steps from overlapping.
			Assert.True(p.Send(line), line);
			p.Settle();
		}
	}

	static Server.PlayerState S(GamePlayer p)
	{
		// This is the server's live state, not a copy, so tests that write to it (rings, coins,
		// stamina) take its lock first.
		return p.server.State;
	}

	static Server.Guild G(GamePlayer p, int guild_id)
	{
		// Single throws when no guild, or more than one, has that id, so a missing guild fails
		// here rather than later.
		return S(p).guilds.Single(g => g.guild_id == guild_id);
	}

	// The last request of that name the server answered.
	static Server.Req Sent(GamePlayer p, string name)
	{
		// Last throws when no request of that name was logged, which makes a request that was
		// never sent fail the test; the state's lock is held while the log is read.
		lock (S(p)) return p.server.Requests.Last(r => r.name == name);
	}

	// The texts shown on the labels of the objects of that name (clones included).
	static List<string> Texts(string name)
	{
		// Order follows whatever FindObjectsOfType returns, which is why several asserts sort the
		// texts before comparing.
		return UnityEngine.Object.FindObjectsOfType<shadowText>().Where(t => t.gameObject.name == name || t.gameObject.name == name + "(Clone)").Select(t => t.text).ToList();
	}

	static string Message(GamePlayer p)
	{
		// The name prefix also matches DLGConfirmDeny, and LastOrDefault picks the most recent
		// matching popup; with none open the helper returns null.
		CommonPopup c = UnityEngine.Object.FindObjectsOfType<CommonPopup>().LastOrDefault(x => x.msg_text != null && x.gameObject.name.StartsWith("DLGConfirm"));
		return c == null ? null : c.msg_text.text;
	}

	// The returning player's inbox holds Aldric's letter asking them back to the Iron Wolves (guild 1) as sub-leader:
	// accepting it makes them an officer of a guild with an elder below them, Dara's join request and the Silver Dawn's
	// war challenge on its board. The guild screen, open behind the inbox, sees the new guild and starts the board.
	static void SubLeader(GamePlayer p)
	{
		// The inbox is opened from the menu after the guild tab, so the guild screen is already
		// live when the invitation is accepted.
		In(p, "MenuMain GUIAction t6", "MenuMain OpenMPHistory x", "DLGMultiPlayerHistory ShowInbox", "accept_button OnTap 0", "DLGMultiPlayerHistory Close x");
		Assert.Equal(1, DataMaster.instance.userData.guildData.guild_id);
		// grank 3 is the rank the guild screen labels "Sub-leader".
		Assert.Equal(3, DataMaster.instance.userData.guildData.grank);
	}

	[Fact]
	public void GuildScreenShowsNoGuildThenTheGuildAndItsRank()
	{
		GamePlayer p = Play.Boot();
		try
		{
			In(p, "MenuMain GUIAction t6");
			UIScreenGuild screen = Play.Get<UIScreenGuild>(p);
			Assert.True(screen.NoGuild.activeSelf);
			Assert.False(screen.HasGuild.activeSelf);

			SubLeader(p);
			screen = Play.Get<UIScreenGuild>(p);
			Assert.True(screen.HasGuild.activeSelf);
			Assert.Equal("Iron Wolves", screen.gname.text);
			Assert.Equal("IW", screen.V_attval[0].text);
			Assert.Equal("3", screen.V_attval[3].text);
			Assert.Equal("Sub-leader", screen.V_attval[4].text);
			Assert.True(screen.gedit.gameObject.activeSelf);
			// The guild_keijiban request shows the screen started reading the board as soon as it
			// saw the new guild.
			Assert.Contains(p.server.Requests, r => r.name == "guild_keijiban");
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void SearchByNameAndOpenTheGuildWithItsMembers()
	{
		GamePlayer p = Play.Boot();
		try
		{
			In(p, "MenuMain GUIAction t6", "UIScreenGuild OpenJoinGuild", "DLGGuildJoin EnterSearch", "type iron", "DLGGuildJoin DoSearch x");
			// The typed search text travels as the request's sword field.
			Assert.Equal("iron", Sent(p, "guild_search").S("sword"));
			Assert.Equal(new[] { "Iron Wolves" }, Texts("name"));
			// The member text is count over capacity.
			Assert.Equal(new[] { "2/20" }, Texts("member"));

			In(p, "guild_list_base OnTap 0");
			DLGGuildDetail detail = Play.Get<DLGGuildDetail>(p);
			Assert.Equal("Iron Wolves", detail.V_name.text);
			Assert.Equal("Anyone can join", detail.V_attval[1].text);
			Assert.Equal(1, Sent(p, "guild_member").I("guild_id"));
			Assert.Equal(new[] { "Leader", "Elder" }, Texts("role"));
			Assert.Contains("Aldric", Texts("name"));
			Assert.Contains("Brina", Texts("name"));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void SuggestListsGuildsWithRoomThatThePlayerMayEnter()
	{
		GamePlayer p = Play.Boot();
		try
		{
			In(p, "MenuMain GUIAction t6", "UIScreenGuild OpenJoinGuild", "DLGGuildJoin DoSuggest x");
			Assert.Equal("YES", Sent(p, "guild_search").S("suggest"));
			// Sorted because the two rows' order on screen is not fixed.
			Assert.Equal(new[] { "Iron Wolves", "Silver Dawn" }, Texts("name").OrderBy(x => x));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void JoinAnOpenGuild()
	{
		GamePlayer p = Play.Boot();
		try
		{
			In(p, "MenuMain GUIAction t6", "UIScreenGuild OpenJoinGuild", "DLGGuildJoin EnterSearch", "type iron", "DLGGuildJoin DoSearch x",
				"guild_list_base OnTap 0", "DLGGuildDetail Join x");
			// Iron Wolves accepts anyone, so Join goes straight to the join action without a
			// request dialog.
			Assert.Equal("join", Sent(p, "guild_update").S("action"));
			Assert.Equal(1, S(p).guild_id);
			Assert.Contains(S(p).member_id, G(p, 1).members);
			Assert.Equal(1, DataMaster.instance.userData.guildData.guild_id);
			UIScreenGuild screen = Play.Get<UIScreenGuild>(p);
			Assert.True(screen.HasGuild.activeSelf);
			Assert.Equal("Iron Wolves", screen.gname.text);
			Assert.Equal("Member", screen.V_attval[4].text);
			// A successful join closes the join dialog as well.
			Assert.Null(Play.Get<DLGGuildJoin>(p));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void ApplyToAnApprovalGuildThenCancel()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// Silver Dawn needs approval, so Join opens DLGRequestJoin, and the typed note goes
			// out as msg.
			In(p, "MenuMain GUIAction t6", "UIScreenGuild OpenJoinGuild", "DLGGuildJoin EnterSearch", "type silver", "DLGGuildJoin DoSearch x",
				"guild_list_base OnTap 0", "DLGGuildDetail Join x", "DLGRequestJoin EnterName", "type Please let me in", "DLGRequestJoin Request");
			Server.Req r = Sent(p, "guild_update");
			Assert.Equal("joinrequest", r.S("action"));
			Assert.Equal("Please let me in", r.S("msg"));
			Assert.Equal(new[] { 2 }, S(p).joinRequests);
			Assert.Equal(0, S(p).guild_id);
			Assert.Equal("Silver Dawn", DataMaster.instance.userData.guildData.shinseiList.Single().gname);
			// The pending application shows as a row in the status list on the guild screen.
			Assert.Equal("Silver Dawn", p.Find("guild_status_list").transform.Find("gname").GetComponent<shadowText>().text);

			// The row's rem_btn withdraws the application, which empties both the server's and the
			// client's lists.
			In(p, "rem_btn OnTap 0");
			Assert.Equal("joincancel", Sent(p, "guild_update").S("action"));
			Assert.Empty(S(p).joinRequests);
			Assert.Empty(DataMaster.instance.userData.guildData.shinseiList);
			Assert.Equal("Your application has been cancelled.", Message(p));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void TooFewRingsForTheGuildGetsTheGamesMessage()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// RefreshUserData true makes the client reload the lowered ring count before the check
			// runs; the game's message calls rings "cups".
			lock (S(p)) S(p).rings = 50;
			In(p, "MenuMain RefreshUserData true", "MenuMain GUIAction t6", "UIScreenGuild OpenJoinGuild", "DLGGuildJoin EnterSearch", "type silver",
				"DLGGuildJoin DoSearch x", "guild_list_base OnTap 0", "DLGGuildDetail Join x");
			Assert.Equal("You do not have enough cups to join this guild.", Message(p));
			Assert.Null(Play.Get<DLGRequestJoin>(p));
			// The refusal happens on the client, so no guild_update ever reaches the server.
			Assert.DoesNotContain(p.server.Requests, r => r.name == "guild_update");
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void MakeAGuildForGoldEditItAndLeave()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int coins = S(p).coins;
			// TypeSelect 1 becomes ginvtype 1 ("Approval required"), one CupAdd gives gmincup 100,
			// and the space in the typed name is dropped.
			In(p, "MenuMain GUIAction t6", "UIScreenGuild OpenMakeGuild", "DLGGuildMake EnterName", "type Red Foxes", "DLGGuildMake TypeSelect 1",
				"DLGGuildMake CupAdd x", "DLGGuildMake SelectSymbol");
			// A tap on the fifth symbol of the list.
			Play.Get<DLGSymbolList>(p).symScroll.canvas.transform.GetChild(4).GetComponent<xUIButton>().OnTap(0);
			// The symbol tap bypasses In(), so the settle is done by hand.
			p.Settle();
			In(p, "DLGGuildMake Make");
			Server.Req r = Sent(p, "guild_update");
			Assert.Equal("make", r.S("action"));
			Assert.Equal("RedFoxes", r.S("gname"));
			Assert.Equal(100, r.I("gmincup"));
			// The fifth child gives gsymbol 4, so symbols are counted from zero.
			Assert.Equal(4, r.I("gsymbol"));
			Server.Guild g = G(p, S(p).guild_id);
			Assert.Equal("RedFoxes", g.gname);
			Assert.Equal(1, g.ginvtype);
			Assert.Equal(4, S(p).grank);
			// Making a guild costs 5000 gold, taken on the server and mirrored in the client's
			// DataManager.
			Assert.Equal(coins - 5000, S(p).coins);
			Assert.Equal(coins - 5000, (int)DataManager.inst.coins);
			UIScreenGuild screen = Play.Get<UIScreenGuild>(p);
			Assert.Equal("RedFoxes", screen.gname.text);
			Assert.Equal("Approval required", screen.V_attval[1].text);
			Assert.Equal("100 cups", screen.V_attval[2].text);
			Assert.Equal("Leader", screen.V_attval[4].text);

			// Editing reuses DLGGuildMake; the gold check at 218 shows that an edit charges
			// nothing.
			In(p, "UIScreenGuild GuildEdit", "DLGGuildMake EnterName", "type Blue Foxes", "DLGGuildMake TypeSelect 2", "DLGGuildMake Make");
			Assert.Equal("edit", Sent(p, "guild_update").S("action"));
			Assert.Equal("BlueFoxes", g.gname);
			Assert.Equal(2, g.ginvtype);
			Assert.Equal("BlueFoxes", screen.gname.text);
			Assert.Equal("Anyone can join", screen.V_attval[1].text);
			Assert.Equal(coins - 5000, S(p).coins);

			// DoConfirm 2 is the confirming choice of the deny/confirm popup.
			In(p, "UIScreenGuild Leave", "DLGConfirmDeny DoConfirm 2");
			Assert.Equal("leave", Sent(p, "guild_update").S("action"));
			Assert.Equal(0, S(p).guild_id);
			// When the player who made the guild leaves it, the guild is removed from the server.
			Assert.DoesNotContain(g, S(p).guilds);
			Assert.Equal("You have left the guild.", Message(p));
			Assert.True(screen.NoGuild.activeSelf);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void TooLittleGoldOrAShortNameGetsTheGamesMessage()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// An empty name is refused before gold is checked.
			In(p, "MenuMain GUIAction t6", "UIScreenGuild OpenMakeGuild", "DLGGuildMake Make");
			Assert.Equal("A guild name needs at least 3 characters.", Message(p));
			In(p, "DLGConfirm Close 0");
			// 4999 is one short of the 5000 cost, the closest value that must still be refused.
			lock (S(p)) S(p).coins = 4999;
			In(p, "MenuMain RefreshUserData true", "DLGGuildMake EnterName", "type Red Foxes", "DLGGuildMake Make");
			Assert.Equal("Not enough gold to create a guild.", Message(p));
			Assert.DoesNotContain(p.server.Requests, r => r.name == "guild_update");
			Assert.Equal(0, S(p).guild_id);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void DemotePromoteAndKickAMember()
	{
		GamePlayer p = Play.Boot();
		try
		{
			SubLeader(p);
			// 200002 is Brina, the elder under the sub-leader.
			In(p, "MenuMain OpenProfile 200002");
			DLGProfile profile = Play.Get<DLGProfile>(p);
			Assert.Equal("Brina", profile.T_name.text);
			Assert.Equal("Elder", profile.T_guildrole.text);
			// kanri is the management panel, shown only for a member the viewer may manage.
			Assert.True(profile.kanri.activeSelf);
			In(p, "demote_btn OnTap 0");
			Assert.Equal(0, Sent(p, "guild_update").I("reply"));
			// Demote sends reply 0, and the Elder drops from rank 2 to 1; promote (reply 1) at 269
			// brings her back to 2.
			Assert.Equal(1, G(p, 1).ranks[200002]);

			In(p, "MenuMain OpenProfile 200002", "promote_btn OnTap 0");
			Server.Req r = Sent(p, "guild_update");
			Assert.Equal("rank", r.S("action"));
			Assert.Equal(1, r.I("reply"));
			Assert.Equal(200002, r.I("action_member_id"));
			Assert.Equal(2, G(p, 1).ranks[200002]);

			// Each action reopens the profile, since the tap closes it.
			In(p, "MenuMain OpenProfile 200002", "kick_btn OnTap 0", "DLGConfirmDeny DoConfirm 2");
			Assert.Equal("kick", Sent(p, "guild_update").S("action"));
			Assert.DoesNotContain(200002, G(p, 1).members);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void AMemberOfHigherRankCannotBeManaged()
	{
		GamePlayer p = Play.Boot();
		try
		{
			SubLeader(p);
			In(p, "MenuMain OpenProfile 200001");
			DLGProfile profile = Play.Get<DLGProfile>(p);
			Assert.Equal("Leader", profile.T_guildrole.text);
			// Aldric (200001) leads and outranks the sub-leader, so the panel stays hidden.
			Assert.False(profile.kanri.activeSelf);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void InviteAPlayerWithoutAGuild()
	{
		GamePlayer p = Play.Boot();
		try
		{
			SubLeader(p);
			// 200004 is Dara, who has no guild, so the invite button shows.
			In(p, "MenuMain OpenProfile 200004");
			DLGProfile profile = Play.Get<DLGProfile>(p);
			Assert.Equal("Dara", profile.T_name.text);
			Assert.True(profile.invite_btn.gameObject.activeSelf);
			In(p, "invite_btn OnTap 0", "DLGConfirmDeny DoConfirm 2");
			Server.Req r = Sent(p, "guild_update");
			Assert.Equal("invite", r.S("action"));
			Assert.Equal(200004, r.I("action_member_id"));
			Assert.Equal(1, r.I("guild_id"));
			Assert.Equal("Guild invitation sent.", Message(p));

			// A player in another guild is refused, with a text that says why.
			In(p, "DLGConfirm Close x", "DLGProfile Close x", "MenuMain OpenProfile 200003", "invite_btn OnTap 0", "DLGConfirmDeny DoConfirm 2");
			Assert.Equal(200003, Sent(p, "guild_update").I("action_member_id"));
			// The refusal text may wrap, so line breaks are turned into spaces before comparing.
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<CommonPopup>(), c => c.msg_text != null && c.msg_text.text.Replace("\n", " ") == "That player is already in a guild.");
		}
		finally { p.Stop(); }
	}

	// The texts of the board's rows (TextMesh "msg" in each row).
	static List<string> BoardTexts()
	{
		// Board rows draw with TextMesh rather than shadowText, and their names carry an index and
		// "(Clone)".
		return UnityEngine.Object.FindObjectsOfType<TextMesh>().Where(t => t.gameObject.name == "msg" && t.transform.parent != null && t.transform.parent.name.StartsWith("board_msg_base")).Select(t => t.text).ToList();
	}

	[Fact]
	public void ReadTheBoardAndPostAMessage()
	{
		GamePlayer p = Play.Boot();
		try
		{
			SubLeader(p);
			In(p, "MenuMain OpenKeijiban x");
			Assert.NotNull(Play.Get<DLGKeijiban>(p));
			Assert.Contains("Welcome to the Iron Wolves!", BoardTexts());
			Assert.Contains("Troops for the weekend raid, please.", BoardTexts());

			// The wait lets the post's reply come back and the board redraw; a plain text post
			// goes out with mtype 0.
			In(p, "DLGKeijiban EnterMsg", "type Hello wolves", "DLGKeijiban SendMsg x", "DLGConfirmPost DoPostMessage", "wait 200");
			Server.Req r = p.server.Requests.Last(x => x.name == "guild_keijiban" && x.S("action") == "send");
			Assert.Equal("Hello wolves", r.S("msg"));
			Assert.Equal(0, r.I("mtype"));
			Assert.Contains(S(p).board, m => m.guild_id == 1 && m.member_id == S(p).member_id && m.msg == "Hello wolves");
			Assert.Contains("Hello wolves", BoardTexts());
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void TheBoardThreadReadsTheBoardFromApiGuildBoard()
	{
		GamePlayer p = Play.Boot();
		try
		{
			SubLeader(p);
			int n;
			// Counting first and skipping that many leaves out the board request SubLeader already
			// caused.
			lock (S(p)) n = p.server.Requests.Count;
			In(p, "UIKeijiban GetKeiMessage");
			Server.Req r;
			lock (S(p)) r = p.server.Requests.Skip(n).First(x => x.name == "guild_keijiban");
			Assert.Equal(1, r.I("guild_id"));
			Assert.Equal("get", r.S("action"));
			Assert.Contains(MenuMain.inst.keijiban.boardData.bmessages, m => m.msg == "Welcome to the Iron Wolves!");
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void AcceptAJoinRequestOnTheBoard()
	{
		GamePlayer p = Play.Boot();
		try
		{
			SubLeader(p);
			In(p, "MenuMain OpenKeijiban x");
			Assert.Contains("May I join the Iron Wolves?", BoardTexts());
			// Row 5 of the board holds Dara's join request, and the tap goes to its accept_btn
			// child.
			In(p, "board_msg_base5(Clone)/accept_btn OnTap 0", "wait 200");
			Server.Req r = Sent(p, "guild_update");
			Assert.Equal("joinreply", r.S("action"));
			Assert.Equal(1, r.I("reply"));
			// The server adds Dara at once, while the client's board data only changes on a later
			// poll.
			Assert.Contains(200004, G(p, 1).members);
			// The reply's callback is empty (as the first commit left it): the next poll's data drops the request, the rows
			// stay until a new message comes.
			Assert.DoesNotContain(MenuMain.inst.keijiban.boardData.bmessages, m => m.member_id == 200004);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void ARejectedRequestLeavesTheGuildAsItWas()
	{
		GamePlayer p = Play.Boot();
		try
		{
			SubLeader(p);
			// A denial sends reply 0 and also removes the request from the server's board.
			In(p, "MenuMain OpenKeijiban x", "board_msg_base5(Clone)/deny_btn OnTap 0");
			Assert.Equal(0, Sent(p, "guild_update").I("reply"));
			Assert.DoesNotContain(200004, G(p, 1).members);
			Assert.DoesNotContain(S(p).board, m => m.member_id == 200004);
		}
		finally { p.Stop(); }
	}

	// A label of the member list's row of that member.
	static string MemberLabel(string nickname, string label)
	{
		// Single fails if the nickname shows in no member row or in more than one; the label is
		// read from that row's sibling of the given name.
		shadowText name = UnityEngine.Object.FindObjectsOfType<shadowText>().Single(t => t.gameObject.name == "name" && t.text == nickname && t.transform.parent.name.StartsWith("gldmember_list_base"));
		return name.transform.parent.Find(label).GetComponent<shadowText>().text;
	}

	[Fact]
	public void SendAUnitToAMembersTroopRequestThenTheMemberListCountsIt()
	{
		GamePlayer p = Play.Boot();
		try
		{
			SubLeader(p);
			int guildPoints = S(p).guild_point;
			// Row 2 is Brina's troop request, and its sendTroops button opens the unit picker.
			In(p, "MenuMain OpenKeijiban x", "board_msg_base2(Clone)/sendTroops OnTap 0");
			Assert.NotNull(Play.Get<DLGSendTroops>(p));
			In(p, "card_base OnTap 0");
			Server.Req r = Sent(p, "send_engun");
			Assert.Equal(200002, r.I("to_member_id"));
			Assert.Contains(S(p).sentChars, c => c.sender_id == S(p).member_id && c.member_id == 200002);
			// Each unit sent earns the sender 10 guild points.
			Assert.Equal(guildPoints + 10, S(p).guild_point);
			Assert.Null(Play.Get<DLGSendTroops>(p));

			// The member list counts the units each sent and got: the player's to Brina, and Brina's that Aldric holds.
			In(p, "DLGKeijiban Close x", "UIScreenGuild GuildInfo");
			// Only the player's one unit to Brina plus Brina's seeded unit with Aldric are
			// counted, so every value is 0 or 1.
			Assert.Equal(new[] { "1", "0" }, new[] { MemberLabel("Veteran", "sentV"), MemberLabel("Veteran", "getV") });
			Assert.Equal(new[] { "1", "1" }, new[] { MemberLabel("Brina", "sentV"), MemberLabel("Brina", "getV") });
			Assert.Equal(new[] { "0", "1" }, new[] { MemberLabel("Aldric", "sentV"), MemberLabel("Aldric", "getV") });
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void AcceptAWarChallengeOnTheBoard()
	{
		GamePlayer p = Play.Boot();
		try
		{
			SubLeader(p);
			In(p, "MenuMain OpenKeijiban x");
			Assert.Contains("Silver Dawn has challenged your guild to a war!", BoardTexts());
			// Row 6 holds Silver Dawn's challenge; running wars have status 1.
			In(p, "board_msg_base6(Clone)/acceptWar OnTap 0", "wait 200");
			Server.Req r = Sent(p, "accept_war_challenge");
			Assert.Equal(1, r.I("guild_id"));
			Assert.Equal(2, r.I("challenge_guild_id"));
			Server.War war = S(p).wars.Single(w => w.status == 1);
			// The challenging guild takes side a.
			Assert.Equal(2, war.guild_id_a);
			Assert.Contains(DataMaster.instance.userData.guildData.wars, w => w.guild_war_id == war.guild_war_id && w.status == 1);
			Assert.Contains("You accepted the guild war against Silver Dawn.", BoardTexts());
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void DeclineAWarChallenge()
	{
		GamePlayer p = Play.Boot();
		try
		{
			SubLeader(p);
			In(p, "MenuMain OpenKeijiban x", "board_msg_base6(Clone)/declineWar OnTap 0", "wait 200");
			Assert.Equal(2, Sent(p, "deny_war_challenge").I("challenge_guild_id"));
			// Declining leaves no war with status 0 or 1 on the server.
			Assert.DoesNotContain(S(p).wars, w => w.status < 2);
			Assert.Contains("You rejected the guild war against Silver Dawn.", BoardTexts());
		}
		finally { p.Stop(); }
	}

	// As sub-leader, accepts the Silver Dawn's challenge on the board: the war runs, the Silver Dawn on side a,
	// one castle a side (Corvin's and the player's).
	static Server.War AtWar(GamePlayer p)
	{
		SubLeader(p);
		// The board is closed before returning so that later input reaches the menu.
		In(p, "MenuMain OpenKeijiban x", "board_msg_base6(Clone)/acceptWar OnTap 0", "wait 200", "DLGKeijiban Close x");
		return S(p).wars.Single(w => w.status == 1);
	}

	[Fact]
	public void AMemberBelowElderIsToldOnlyTheLeaderStartsAWar()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// Joining the open guild gives the plain member rank, which is too low to open the war
			// tab.
			In(p, "MenuMain GUIAction t6", "UIScreenGuild OpenJoinGuild", "DLGGuildJoin EnterSearch", "type iron", "DLGGuildJoin DoSearch x",
				"guild_list_base OnTap 0", "DLGGuildDetail Join x", "MenuMain GUIAction t9");
			Assert.Equal("Only the guild leader can start a guild war.", Message(p));
			Assert.Null(Play.Get<UIScreenStartWar>(p));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void ChallengeAGuildFromTheWarTab()
	{
		GamePlayer p = Play.Boot();
		try
		{
			SubLeader(p);
			In(p, "MenuMain GUIAction t9");
			Assert.NotNull(Play.Get<UIScreenStartWar>(p));
			Server.Req r = Sent(p, "get_war_guilds");
			Assert.Equal(1, r.I("guild_id"));
			// Three members: Aldric, Brina and the returning player.
			Assert.Equal(3, r.I("member_count"));
			Assert.Equal(new[] { "Silver Dawn" }, Texts("name"));

			In(p, "button_challenge OnTap 0", "DLGConfirmDeny DoConfirm 2", "wait 200");
			Assert.Equal(2, Sent(p, "send_war_challenge").I("challenge_guild_id"));
			Server.War w = S(p).wars.Single(x => x.status == 1);
			// Here the player's guild challenges, so it takes side a.
			Assert.Equal(1, w.guild_id_a);
			Assert.Equal(2, w.guild_id_b);
			Assert.Equal("Your war challenge has been sent.", Message(p));
			// The challenge is also recorded as a board entry with this exact text.
			Assert.Contains(S(p).board, m => m.guild_id == 1 && m.msg == "2:5:Silver Dawn");
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void WarStatusShowsBothSidesStarsAndAttacksLeft()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.War w = AtWar(p);
			In(p, "MenuMain GUIAction t9");
			UIScreenGuildWar screen = Play.Get<UIScreenGuildWar>(p);
			Assert.NotNull(screen);
			Assert.Equal(w.guild_war_id, Sent(p, "get_war_info").I("guild_war_id"));
			Assert.Equal("Iron Wolves", screen.guild_name_a.text);
			Assert.Equal("Silver Dawn", screen.guild_name_b.text);
			Assert.Equal("0", Texts("guild_stars_a").Single());
			Assert.Equal("0", Texts("guild_stars_b").Single());
			Assert.Equal("Attacks left: 2", Texts("myattacks").Single());
			// Castle names carry a "1." prefix and are sorted because their order is not fixed.
			Assert.Equal(new[] { "1.Corvin", "1.Veteran" }, Texts("name").OrderBy(x => x));
			Assert.Single(DataMaster.instance.warDetail.guild_stages_b.stages);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void AttackAnEnemyCastleThenTheEventLogListsTheAttack()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.War w = AtWar(p);
			In(p, "MenuMain GUIAction t9", "castle_b OnTap 0");
			DLGWarStageDetail detail = Play.Get<DLGWarStageDetail>(p);
			Assert.NotNull(detail);
			Assert.Contains("1.Corvin", Texts("name"));
			In(p, "DLGWarStageDetail GoAttack x");
			Assert.NotNull(Play.Get<UIScreenSelectParty>(p));
			Assert.Equal(BATTLE_TYPE.WAR, MenuMain.inst.battle);

			In(p, "UIScreenSelectParty StageStart x");
			Server.Req r = Sent(p, "warattack_open");
			// The stage id is the war id times 1000 plus 101, so war 7 attacks stage 7101.
			Assert.Equal(w.guild_war_id * 1000 + 101, r.I("WarStageId"));
			Server.WarGame game = w.games.Single();
			Assert.Equal(200003, game.defend_member_id);
			Assert.Equal(S(p).member_id, game.attack_member_id);
			Assert.Equal("Corvin", DataMaster.instance.warData.defenderName);
			Assert.Equal("Game", p.scene);

			// The battle: start it, then withdraw; the result goes to the server and the game returns to the menu.
			In(p, "HomeMain ConfirmAndPlay x");
			// RunUntil polls the condition with a 6000 limit and returns false on timeout, which
			// fails the assert.
			Assert.True(p.RunUntil(() => HomeMain.home.game_state == GAME_STATE.PLAY, 6000));
			// Retreating and confirming ends the battle with nothing won, hence 0 stars at 574.
			In(p, "HomeMain GUIAction pause", "DLGGamePause Retreat", "DLGConfirmDeny DoConfirm 2");
			Assert.True(p.RunUntil(() => p.scene == "Menu", 6000));
			p.Settle();
			Server.Req result = Sent(p, "war_result");
			Assert.Equal(game.warstage_game_id, result.I("war_game_id"));
			Assert.True(game.finished);
			Assert.Equal(0, game.stars);

			// The event log shows how long ago the attack was made, as of its opening (the line's 5 s settle before now).
			In(p, "MenuMain GUIAction t9", "wait 600", "UIScreenGuildWar Events");
			Assert.Equal(w.guild_war_id, Sent(p, "get_gwar_events").I("guild_war_id"));
			Assert.NotNull(Play.Get<DLGGuildWarEvents>(p));
			Assert.Contains("Veteran", Texts("name"));
			double ago = (Server.GameServer.Now - game.at).TotalSeconds;
			// The shown age was computed when the log opened, before now, so it can only be equal
			// to or under ago, and is allowed to lag by up to 10 seconds.
			Assert.InRange(TimeSpan.Parse(Texts("date").Single().Replace(" ago", "")).TotalSeconds, ago - 10, ago);

			// With the party out of stamina, a second attack offers the refill, charged for the castle's stage.
			lock (S(p)) foreach (Server.OwnedChar c in S(p).chars) { c.stamina = 0; c.stamAt = Server.GameServer.Now; }
			int crystals = S(p).crystals;
			In(p, "DLGGuildWarEvents Close x", "MenuMain RefreshUserData", "castle_b OnTap 0", "DLGWarStageDetail GoAttack x", "UIScreenSelectParty StageStart x", "DLGStaminaCharge Accept x");
			Assert.Equal(w.guild_war_id * 1000 + 101, Sent(p, "party_charge").I("stageID"));
			// The refill costs one crystal for each character in the default party.
			Assert.Equal(crystals - S(p).parties[S(p).defaultParty].Count, S(p).crystals);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void WarHistoryListsTheEndedWarsOnlyAndItsDetailAgrees()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.War running = AtWar(p);
			In(p, "MenuMain GUIAction t9", "UIScreenGuildWar History");
			Assert.Equal(1, Sent(p, "get_gwar_history").I("guild_id"));
			Assert.NotNull(Play.Get<DLGGuildWarHistory>(p));
			// The seed's war that ended three days ago, not the running one.
			Assert.Equal(new[] { "Iron Wolves", "Silver Dawn" }, Texts("guild"));
			// Side a ended with 4 stars to side b's 2, so the history shows a win.
			Assert.Equal(new[] { "4", "2" }, Texts("stars"));
			Assert.Equal("Win", Texts("result").Single());
			// The age of a war that ended three days ago renders from 72 hours; only the start is
			// checked so that minutes may drift.
			Assert.StartsWith("72:0", Texts("date").Single());

			// Its detail: the castles it started with (not the player, who joined later) and the stars of its castle battles.
			In(p, "detail_button OnTap 0");
			// The detail asks for the ended war's info, not the running war's.
			Assert.NotEqual(running.guild_war_id, Sent(p, "get_war_info").I("guild_war_id"));
			Assert.Equal("4", Texts("guild_stars_a").Single());
			Assert.Equal("2", Texts("guild_stars_b").Single());
			Assert.Equal(new[] { "1.Aldric", "1.Corvin" }, Texts("name").OrderBy(x => x));
		}
		finally { p.Stop(); }
	}
}
