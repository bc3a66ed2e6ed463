using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

// The menu's tabs and back button, the menu start and resume, and the village on ScreenHome.
public class NavTests
{
	/// <summary>
	/// Yields null when the current screen is not the home screen, so callers that read its fields
	/// must already be on the village.
	/// </summary>
	static UIScreenHome Home()
	{
		return MenuMain.inst.curScreen as UIScreenHome;
	}

	// The village plot of that slot (the plots are "block0".."block199").
	static KuniGridBlock Plot(int slot)
	{
		// Searches every loaded KuniGridBlock, and First throws when no plot has that slot, for
		// example when the Menu scene is not loaded.
		return UnityEngine.Object.FindObjectsOfType<KuniGridBlock>().First(b => b.slot == slot);
	}

	/// <summary>
	/// Null when the server has no building on that slot; tests use this to check removals. If two
	/// entries shared a slot, the first would be returned.
	/// </summary>
	static Server.OwnedBuilding Built(GamePlayer p, int slot)
	{
		return p.server.State.buildings.FirstOrDefault(b => b.kuni_slot == slot);
	}

	// A finger on the build list's row of that building.
	static void TapRow(GamePlayer p, string buildName)
	{
		// Matches the row by the text of its child "name" label. First throws if the build list is
		// closed or does not list the building, which makes a misspelled name fail loudly.
		GameObject row = UnityEngine.Object.FindObjectsOfType<xUIButton>()
			.First(b => b.name.StartsWith("build_list_base") && b.transform.Find("name").GetComponent<shadowText>().text == buildName).gameObject;
		// Down and up fall in separate engine steps, so the button sees a press and then a
		// release, as with a real tap.
		EngineLoop.FingerDown(row, row.transform.position);
		EngineLoop.Step();
		EngineLoop.FingerUp();
		EngineLoop.Step();
		// Lets the popup or request that the tap started finish before the caller asserts.
		p.Settle();
	}

	// The message of an open popup that says it (wrapped at the popup's width), or null.
	static string Message(string text)
	{
		// Line breaks are turned into spaces before comparing, so "That lot is taken." still
		// matches when the popup wraps it onto two lines.
		CommonPopup c = UnityEngine.Object.FindObjectsOfType<CommonPopup>().FirstOrDefault(x => x.msg_text != null && x.msg_text.text.Replace("\n", " ") == text);
		return c == null ? null : c.msg_text.text;
	}

	/// <summary>
	/// Last throws when no request of that name was sent, so each call also asserts that the
	/// request went out.
	/// </summary>
	static Server.Req Last(GamePlayer p, string name)
	{
		return p.server.Requests.Last(r => r.name == name);
	}

	// Builds a Gold Vault (500 lumber, 30 s) on an empty plot.
	static void BuildVault(GamePlayer p, int slot)
	{
		// Tapping an empty plot opens the build list, the row opens the purchase confirmation, and
		// DoPurchase 1 confirms it.
		Play.Input(p, "tap block" + slot);
		TapRow(p, "Gold Vault");
		Play.Input(p, "DLGConfirmBuildPurchase DoPurchase 1");
	}

	/// <summary>
	/// Tabs t1 to t7 each switch MenuMain.curScreen. Tab t5 opens the crystal shop on shop type 0,
	/// tab t7 sets the header to "Other", and going back to t1 makes the village object active
	/// again.
	/// </summary>
	[Fact]
	public void TabsOpenTheirScreens()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Assert.IsType<UIScreenHome>(MenuMain.inst.curScreen);
			Play.Input(p, "MenuMain GUIAction t2");
			Assert.IsType<UIScreenMap>(MenuMain.inst.curScreen);
			Play.Input(p, "MenuMain GUIAction t3");
			Assert.IsType<UIScreenMonster>(MenuMain.inst.curScreen);
			Play.Input(p, "MenuMain GUIAction t4");
			Assert.IsType<UIScreenGacha>(MenuMain.inst.curScreen);
			Play.Input(p, "MenuMain GUIAction t5");
			Assert.IsType<UIScreenShopCrystal>(MenuMain.inst.curScreen);
			Assert.Equal(0, MenuMain.inst.ShopTypeId);
			Play.Input(p, "MenuMain GUIAction t6");
			Assert.IsType<UIScreenGuild>(MenuMain.inst.curScreen);
			Play.Input(p, "MenuMain GUIAction t7");
			Assert.IsType<UIScreenContract>(MenuMain.inst.curScreen);
			Assert.Equal("Other", MenuMain.inst.Header.title_text.text);
			Play.Input(p, "MenuMain GUIAction t1");
			Assert.IsType<UIScreenHome>(MenuMain.inst.curScreen);
			Assert.True(MenuMain.inst.kuni.activeSelf);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void BackGoesThroughTheHistoryThenStaysHome()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// After Home, Gacha (t4) and Map (t2), one GoBack returns to Gacha. A second returns
			// Home, and a third leaves the player on Home because the history is empty.
			Play.Input(p, "MenuMain GUIAction t4", "MenuMain GUIAction t2", "MenuMain GoBack 0");
			Assert.IsType<UIScreenGacha>(MenuMain.inst.curScreen);
			Play.Input(p, "MenuMain GoBack 0");
			Assert.IsType<UIScreenHome>(MenuMain.inst.curScreen);
			Play.Input(p, "MenuMain GoBack 0");
			Assert.IsType<UIScreenHome>(MenuMain.inst.curScreen);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void CommunityTabOpensTheCommunityPage()
	{
		GamePlayer p = Play.Boot();
		// Console output is captured because the opened URL can only be checked as a printed
		// "OpenURL:" line. Output is restored before the asserts so failures print normally, and
		// again in finally in case Input throws.
		TextWriter stdout = Console.Out;
		StringWriter log = new StringWriter();
		try
		{
			Console.SetOut(log);
			Play.Input(p, "MenuMain GUIAction t8");
			Console.SetOut(stdout);
			Assert.Contains("OpenURL: https://community.example/android/chats", log.ToString());
			Assert.IsType<UIScreenHome>(MenuMain.inst.curScreen);
		}
		finally { Console.SetOut(stdout); p.Stop(); }
	}

	[Fact]
	public void MenuStartReloadsTheUserDataAndOpensTheNextArea()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// The request count is taken first because booting already sent all_data. Only the
			// requests after this point show the reload.
			int before = p.server.Requests.Count;
			// The server's coins change without the client hearing of it, so 1234 can only reach
			// DataManager through the reload that the flag requests.
			p.server.State.coins = 1234;
			GameCurrentData.ReloadUserData = true;
			GameCurrentData.NextArea = 1;
			Application.LoadLevel("Menu");
			p.Settle();
			Assert.Contains(p.server.Requests.Skip(before), r => r.name == "all_data");
			Assert.Equal(1234, (int)DataManager.inst.coins);
			// NextArea 1 opens the map screen with AreaId 0 and the stage select dialog. Both
			// flags are cleared afterward, so a later Menu load does neither again.
			Assert.IsType<UIScreenMap>(MenuMain.inst.curScreen);
			Assert.Equal(0, MenuMain.inst.AreaId);
			Assert.NotNull(p.Find("DLGStageSelect"));
			Assert.Equal(0, GameCurrentData.NextArea);
			Assert.False(GameCurrentData.ReloadUserData);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void ResumeRefreshesTheUserDataAndTheScreen()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t4");
			p.server.State.crystals = 77;
			// The pause message is expected to end in an all_data request. That request carries
			// the changed crystals into DataManager and leaves the Gacha screen open.
			Play.Input(p, "DataControl OnApplicationPause True");
			Assert.Equal("all_data", p.server.Requests.Last().name);
			Assert.Equal(77, (int)DataManager.inst.crystals);
			Assert.IsType<UIScreenGacha>(MenuMain.inst.curScreen);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void BuildOnAnEmptyPlot()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// The lumber is read before building so that the 500 deduction can be checked on both
			// the server and the client.
			int lumber = p.server.State.lumber;
			Play.Input(p, "tap block20");
			Assert.NotNull(p.Find("DLGBuildList"));
			TapRow(p, "Gold Vault");
			Assert.Equal("Build Gold Vault?", p.Find("DLGConfirmBuildPurchase").GetComponent<CommonPopup>().msg_text.text);
			Play.Input(p, "DLGConfirmBuildPurchase DoPurchase 1");

			// Request parameters are strings, so the expected build id 34 and slot 20 are compared
			// as text.
			Server.Req req = Last(p, "build_add");
			Assert.Equal("34", req.S("build_id"));
			Assert.Equal("20", req.S("slot"));
			Server.OwnedBuilding b = Built(p, 20);
			Assert.Equal(34, b.build_id);
			// Both the server entry and the client plot show state 1 right after the purchase.
			// TapAFinishedBuildToCompleteIt shows state 0 once the build is completed.
			Assert.Equal(1, b.state);
			Assert.Equal(lumber - 500, p.server.State.lumber);
			Assert.Equal(lumber - 500, (int)DataManager.inst.lumber);
			Assert.Equal("Gold Vault", Plot(20).build.data.name);
			Assert.Equal(1, Plot(20).build.userDat.state);
			// The build list is expected to close once the purchase goes through.
			Assert.Null(p.Find("DLGBuildList"));

			// The one builder is busy now: a Builder's Hut needs none.
			Play.Input(p, "tap block101");
			TapRow(p, "Builder's Hut");
			Play.Input(p, "DLGConfirmBuildPurchase DoPurchase 1");
			Assert.Equal(40, Built(p, 101).build_id);
			Assert.Equal("Builder's Hut", Plot(101).build.data.name);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void BuildShortOfGoldPaysTheRestInCrystals()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// The pause reload makes the client see only 100 coins. With that much on hand, the
			// shortfall label reads +400 and one crystal covers it.
			p.server.State.coins = 100;
			int crystals = p.server.State.crystals;
			Play.Input(p, "DataControl OnApplicationPause True", "tap block20");
			TapRow(p, "Lumber Shed");
			DLGBuyWithCrystal dlg = Play.Get<DLGBuyWithCrystal>(p);
			Assert.Equal("+400", dlg.goldCost.text);
			Assert.Equal("1", dlg.crystalCost.text);
			Assert.Equal("Not enough gold.", dlg.msg1.text);
			Play.Input(p, "DLGBuyWithCrystal DoCrystalPurchase");

			// The purchase uses 1 crystal and leaves coins at 0, so all 100 coins on hand are
			// spent as well.
			Assert.Equal("1", Last(p, "build_add").S("crystalUse"));
			Assert.Equal(35, Built(p, 20).build_id);
			Assert.Equal(0, p.server.State.coins);
			Assert.Equal(crystals - 1, p.server.State.crystals);
			Assert.Equal(crystals - 1, (int)DataManager.inst.crystals);
			Assert.Equal("Lumber Shed", Plot(20).build.data.name);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void UpgradeTheMeetingHouse()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// Upgrading the level 1 meeting house to level 2 costs 2000 coins, as shown on the
			// button. The server and client totals must each drop by that amount.
			int coins = p.server.State.coins;
			Play.Input(p, "tap block0", "kuni_lv0 OnTap 0");
			DLGBuildUpgrade dlg = Play.Get<DLGBuildUpgrade>(p);
			Assert.Equal("Meeting House Lv.1→2", dlg.V_name.text);
			Assert.Equal("2000", dlg.buttonText.text);
			Play.Input(p, "DLGBuildUpgrade DoUpgrade");

			// The build_lv request names the building by the member_build_id of the server's
			// build_id 30 entry, the one on plot 0.
			Assert.Equal(p.server.State.buildings.First(b => b.build_id == 30).member_build_id.ToString(), Last(p, "build_lv").S("member_build_id"));
			Assert.Equal(1, Built(p, 0).state);
			Assert.Equal(coins - 2000, p.server.State.coins);
			Assert.Equal(coins - 2000, (int)DataManager.inst.coins);
			Assert.Equal(1, Plot(0).build.userDat.state);
			// The plot has a countdown timer while the upgrade is in progress.
			Assert.NotNull(Plot(0).timer);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void CancelABuildGivesHalfTheCostBack()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// A 500 lumber vault is built and then canceled with half refunded, so the net change
			// is 500 − 250 = 250 lumber lost.
			int lumber = p.server.State.lumber;
			BuildVault(p, 20);
			Play.Input(p, "tap block20", "kuni_cancel OnTap 0", "DLGBuildConfirmCancel DoCancel");

			Assert.Contains(p.server.Requests, r => r.name == "build_cancel");
			Assert.Null(Built(p, 20));
			Assert.Equal(lumber - 250, p.server.State.lumber);
			Assert.Equal(lumber - 250, (int)DataManager.inst.lumber);
			Assert.Null(Plot(20).build);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void FinishAnUpgradeNowWithCrystals()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int crystals = p.server.State.crystals;
			Play.Input(p, "tap block0", "kuni_lv0 OnTap 0", "DLGBuildUpgrade DoUpgrade");
			// The upgrade started on the line above is finished at once. The popup quotes 1
			// crystal, and that is the amount taken.
			Play.Input(p, "tap block0", "kuni_now OnTap 0");
			Assert.Equal("Finish now for 1 crystals?", p.Find("DLGBuildConfirmNow").GetComponent<CommonPopup>().msg_text.text);
			Play.Input(p, "DLGBuildConfirmNow DoNow");

			Assert.Contains(p.server.Requests, r => r.name == "build_now");
			Assert.Equal(2, Built(p, 0).level);
			Assert.Equal(0, Built(p, 0).state);
			Assert.Equal(crystals - 1, p.server.State.crystals);
			Assert.Equal(crystals - 1, (int)DataManager.inst.crystals);
			Assert.Equal(2, Plot(0).build.userDat.level);
			// Finishing the upgrade also raises the client's kuni_castle to the new meeting house
			// level, 2.
			Assert.Equal(2, DataManager.inst.KuniPower.kuni_castle);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void TapAFinishedBuildToCompleteIt()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// A Gold Mine takes 20 s; the game and the server see them pass, then the game resumes (all_data).
			Play.Input(p, "tap block20");
			TapRow(p, "Gold Mine");
			// The pause reload after the wait is what lets the client learn the build has
			// finished. The plot then shows isKansei while the server still reports state 1, and
			// no engine exceptions occur during the reload.
			Play.Input(p, "DLGConfirmBuildPurchase DoPurchase 1", "wait 1300", "DataControl OnApplicationPause True");
			Assert.Equal(1, Built(p, 20).state);
			Assert.True(Plot(20).isKansei);
			Assert.Equal(0, EngineLoop.exceptions);
			Play.Input(p, "tap block20");

			// Only the tap on the finished plot sends build_kansei, which sets level 1 and state 0
			// on both sides.
			Assert.Contains(p.server.Requests, r => r.name == "build_kansei");
			Assert.Equal(1, Built(p, 20).level);
			Assert.Equal(0, Built(p, 20).state);
			Assert.Equal(1, Plot(20).build.userDat.level);
			Assert.Equal(0, Plot(20).build.userDat.state);
			Assert.False(Plot(20).isKansei);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void TapAFullMineToCollectIt()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int coins = p.server.State.coins;
			// The gold mine on plot 2 has dug for an hour (360 an hour).
			KuniGridBlock mine = Plot(2);
			Assert.True(mine.collectOn);
			Play.Input(p, "tap block2");

			Assert.Equal(Built(p, 2).member_build_id.ToString(), Last(p, "build_collect").S("member_build_id"));
			// The range allows up to 2 coins over the expected 360, since a little time passes
			// between booting and collecting.
			Assert.InRange(p.server.State.coins - coins, 360, 362);
			Assert.Equal(p.server.State.coins, (int)DataManager.inst.coins);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void CollectAllFromTheMeetingHouse()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int coins = p.server.State.coins, lumber = p.server.State.lumber;
			// A single collect-all raises both coins and lumber. The mine on plot 2 and the plot 3
			// building both lose their collect marker, and the selection is cleared.
			Play.Input(p, "tap block0", "kuni_collecta OnTap 0");

			Assert.Contains(p.server.Requests, r => r.name == "build_collect_all");
			Assert.InRange(p.server.State.coins - coins, 360, 362);
			Assert.InRange(p.server.State.lumber - lumber, 360, 362);
			Assert.Null(Home().selBlock);
			Assert.False(Plot(2).collectOn);
			Assert.False(Plot(3).collectOn);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void MoveABuildingToAnotherPlot()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// The mine's plot is taken: the server refuses, and the game shows the alert that says so.
			Play.Input(p, "tap block4", "kuni_move OnTap 0", "tap block2");
			// The refused move still reaches the server as build_move. The tower stays on plot 4
			// until the alert is closed and the move is picked again.
			Assert.Equal("2", Last(p, "build_move").S("move_slot"));
			Assert.NotNull(Message("That lot is taken."));
			Assert.Equal(50, Built(p, 4).build_id);
			Play.Input(p, "DLGConfirm Close 1", "tap block4", "kuni_move OnTap 0");
			Assert.NotNull(p.Find("bldmoveui"));
			Play.Input(p, "tap block30");

			// The accepted move empties plot 4 on both sides, puts the tower on plot 30, and
			// closes the move UI.
			Assert.Equal("30", Last(p, "build_move").S("move_slot"));
			Assert.Null(Built(p, 4));
			Assert.Equal(50, Built(p, 30).build_id);
			Assert.Null(Plot(4).build);
			Assert.Equal("Arrow Tower", Plot(30).build.data.name);
			Assert.Null(p.Find("bldmoveui"));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void ScrapABuildingForATenthOfItsCost()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int coins = p.server.State.coins;
			// The meeting house stays where it is: its menu offers no scrap; the arrow tower's does.
			Play.Input(p, "tap block0");
			Assert.Null(p.Find("kuni_ex"));
			Play.Input(p, "tap block4", "kuni_ex OnTap 0");
			// The Arrow Tower's refund of 120 gold is quoted in the popup and then added to the
			// server and client coins.
			Assert.NotNull(Message("Remove this building? You get 120 gold back."));
			Play.Input(p, "DLGConfirmDeny DoConfirm 2");

			Assert.Contains(p.server.Requests, r => r.name == "build_salvage");
			Assert.Null(Built(p, 4));
			Assert.Equal(coins + 120, p.server.State.coins);
			Assert.Equal(coins + 120, (int)DataManager.inst.coins);
			Assert.Null(Plot(4).build);

			// The gold mine is paid in lumber; its refund is gold too, as the message says. The first tap collects its stock.
			Play.Input(p, "tap block2");
			// Coins and lumber are read again only after the collecting tap, so the next change
			// reflects the salvage refund alone.
			coins = p.server.State.coins;
			int lumber = p.server.State.lumber;
			Play.Input(p, "tap block2", "kuni_ex OnTap 0");
			Assert.NotNull(Message("Remove this building? You get 100 gold back."));
			Play.Input(p, "DLGConfirmDeny DoConfirm 2");
			Assert.Null(Built(p, 2));
			Assert.Equal(coins + 100, p.server.State.coins);
			Assert.Equal(lumber, p.server.State.lumber);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void BuildingInfoShowsItsDetails()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "tap block4", "kuni_info OnTap 0");
			DLGBuildDetail dlg = Play.Get<DLGBuildDetail>(p);
			Assert.Equal("Arrow Tower Lv.1", dlg.V_name.text);
			// The type label is compared with the localized string, not fixed text, so the check
			// holds in any language.
			Assert.Equal(LocalStrings.getText("DEFENSE_FACILITY"), dlg.V_type.text);
			Play.Input(p, "DLGBuildDetail Close x");
			Assert.Null(p.Find("DLGBuildDetail"));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void BuyAShield()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int crystals = p.server.State.crystals;
			Assert.Equal(LocalStrings.getText("NONE2"), Home().shield_text.text);
			Play.Input(p, "ScreenHome AddShield");
			// The shield costs 10 crystals. Its 24 span in the buy_shield request matches the
			// client's shield of 86400, which is 24 × 3600.
			Assert.Equal("10", Play.Get<DLGPurchaseShield>(p).shieldCost.text);
			Play.Input(p, "DLGPurchaseShield BuyShield 1");

			Assert.Equal("24", Last(p, "buy_shield").S("span"));
			Assert.Equal(crystals - 10, p.server.State.crystals);
			Assert.Equal(crystals - 10, (int)DataManager.inst.crystals);
			Assert.Equal(86400, DataManager.inst.shield);
			// Once a shield is active, the home screen no longer shows the "none" text.
			Assert.NotEqual(LocalStrings.getText("NONE2"), Home().shield_text.text);
		}
		finally { p.Stop(); }
	}

	// Reinforcements need a guild: a camp asks the guild's board for them only once the player is in one.
	[Fact]
	public void AskTheGuildForReinforcements()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.PlayerState s = p.server.State;
			// A Reinforcement Camp (600 lumber, 60 s) on a special plot, finished; then the guild's invitation, accepted.
			Play.Input(p, "tap block100");
			TapRow(p, "Reinforcement Camp");
			// After the wait, the tap on plot 100 completes the camp, which is why it is level 1
			// before the reinforcement menu is used.
			Play.Input(p, "DLGConfirmBuildPurchase DoPurchase 1", "wait 3600", "tap block100");
			Assert.Equal(1, Built(p, 100).level);
			// With no guild the camp asks for none.
			Play.Input(p, "tap block100", "kuni_engun OnTap 0");
			Assert.NotNull(Message("Join a guild to request reinforcements."));
			Assert.DoesNotContain(p.server.Requests, r => r.name == "guild_keijiban");
			Play.Input(p, "DLGConfirm Close 1");
			// This opens the guild tab and its history inbox, accepts the invitation, and returns
			// to the village to select the camp again.
			Play.Input(p, "MenuMain GUIAction t6", "MenuMain OpenMPHistory x", "DLGMultiPlayerHistory ShowInbox",
				"accept_button OnTap 0", "DLGMultiPlayerHistory Close x", "MenuMain GUIAction t1", "tap block100");
			// Send is used without Settle, and RunUntil polls until the player's type 1 post
			// appears on the server board or the limit of 600 runs out. On timeout RunUntil yields
			// false, so the assert fails.
			p.Send("kuni_engun OnTap 0");
			Assert.True(p.RunUntil(() => s.board.Any(m => m.mtype == 1 && m.member_id == s.member_id), 600));

			// The filter on action "send" picks out the posting request from any other
			// guild_keijiban requests.
			Server.Req req = p.server.Requests.Last(r => r.name == "guild_keijiban" && r.S("action") == "send");
			Assert.Equal("1", req.S("mtype"));
			Assert.Equal("Requesting reinforcements. Thank you!", req.S("msg"));
			Assert.Equal(DataManager.inst.KuniPower.kuni_reinforce_cost.ToString(), req.S("engunMaxCost"));
		}
		finally { p.Stop(); }
	}

	// The rules the village rests on.

	[Fact]
	public void ServerRefusesABuildThePlayerCannotPayFor()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// The lumber went elsewhere since the game last heard: the game still offers the build, the server refuses it
			// and answers the player's state (the village's callback reads no error: the alert header carries it).
			p.server.State.lumber = 0;
			BuildVault(p, 20);
			Assert.Contains(p.server.Requests, r => r.name == "build_add");
			Assert.Equal("Not enough lumber.", DataMaster.instance.allDataReciever.error);
			Assert.NotNull(Message("Not enough lumber."));
			Assert.Null(Built(p, 20));
			Assert.Null(Plot(20).build);
			Assert.Equal(0, (int)DataManager.inst.lumber);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void BuildShortOfGoldAndCrystalsOffersTheCrystalShop()
	{
		GamePlayer p = Play.Boot();
		try
		{
			p.server.State.coins = 0;
			p.server.State.crystals = 0;
			// With no gold and no crystals, confirming the crystal offer leads to the crystal shop
			// on shop type 0 instead of a build_add request.
			Play.Input(p, "DataControl OnApplicationPause True", "tap block20");
			TapRow(p, "Lumber Shed");
			Play.Input(p, "DLGBuyWithCrystal DoCrystalPurchase");
			Assert.NotNull(Message("Not enough crystals. Buy crystals?"));
			Play.Input(p, "DLGConfirmDeny DoConfirm 2");
			Assert.DoesNotContain(p.server.Requests, r => r.name == "build_add");
			Assert.IsType<UIScreenShopCrystal>(MenuMain.inst.curScreen);
			Assert.Equal(0, MenuMain.inst.ShopTypeId);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void BuildListRefusesABuildingAtItsLimit()
	{
		GamePlayer p = Play.Boot();
		try
		{
			BuildVault(p, 20);
			Play.Input(p, "tap block21");
			TapRow(p, "Gold Vault");
			Assert.NotNull(Message("Level up your meeting house to build more."));
			// Only one build_add exists, so the second vault was refused by the client before
			// anything was sent.
			Assert.Single(p.server.Requests, r => r.name == "build_add");
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void UpgradeAboveTheMeetingHouseLevelIsRefused()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// The Arrow Tower cannot rise above the meeting house level. The refusal happens in
			// the client, so no build_lv is sent and its level stays 1.
			Play.Input(p, "tap block4", "kuni_lv0 OnTap 0", "DLGBuildUpgrade DoUpgrade");
			Assert.NotNull(Message("Your meeting house level is too low."));
			Assert.DoesNotContain(p.server.Requests, r => r.name == "build_lv");
			Assert.Equal(1, Built(p, 4).level);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void SecondShieldIsRefusedWhileOneIsActive()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// Two buy rounds run back to back. The second is refused with the alert, leaving
			// exactly one buy_shield request.
			Play.Input(p, "ScreenHome AddShield", "DLGPurchaseShield BuyShield 1", "ScreenHome AddShield", "DLGPurchaseShield BuyShield 1");
			Assert.NotNull(Message("A shield is already active."));
			Assert.Single(p.server.Requests, r => r.name == "buy_shield");
		}
		finally { p.Stop(); }
	}

	// The village view, above the village after the opening move, zooms within its range and pans up to the village's edge.
	[Fact]
	public void PinchingZoomsTheVillageDraggingPansItUpToItsEdge()
	{
		GamePlayer p = Play.Boot();
		try
		{
			RTSCam4 cam = RTSCam4.instance;
			// The camera height is bounded from 7000 to 27000, and the boot height is kept as the
			// lower bound for the check after zooming back out.
			Assert.InRange(cam.cam_height, 7000f, 27000f);
			float height = cam.cam_height;
			// Spread fingers zoom in as far as the camera goes (7000 high).
			Play.Input(p, "pinch 1000");
			Assert.Equal(7000f, cam.cam_height, 1f);

			// A drag far toward +x pans the view toward -x, as far as the village's edge (x -15136, less the camera's margin,
			// which grows with its height); closed fingers then zoom out and the view stays at the edge.
			Play.Input(p, "drag kuni 200000 0 0");
			// At height 7000 the margin height is 7000 − 6700 = 300, giving a margin of tan(10°) ×
			// 300 ≈ 52.9. The edge is therefore x ≈ −15136 + 52.9 ≈ −15083.1, within 1.
			Assert.Equal(-15136f + Mathf.Tan(10f * Mathf.Deg2Rad) * 300f, cam._tf.position.x, 1f);
			Play.Input(p, "pinch -400", "pinch -400");
			Assert.InRange(cam.cam_height, height, 27000f);
			// After zooming out, the same formula uses the new height, so the stop point moves
			// with the margin and the view stays at the edge.
			Assert.Equal(-15136f + Mathf.Tan(10f * Mathf.Deg2Rad) * (cam.cam_height - 6700f), cam._tf.position.x, 1f);
		}
		finally { p.Stop(); }
	}
}
