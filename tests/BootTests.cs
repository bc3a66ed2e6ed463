/*
 * Each test boots the game with Play.Boot, then checks the server's recorded requests and player
 * state against what the client holds in DataManager and DataMaster. Every test stops its player
 * in a finally block, so a failed assertion still shuts the game down. The receipt test captures
 * Console output around a single tap to read the store listener's log line. The saved-result test
 * boots twice on one data folder: the first boot saves a stage-result request, and the second must
 * resend it once and skip the download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

// The boot from the Boot scene to the menu, and the store's receipts that DataControl verifies.
public class BootTests
{
	[Fact]
	public void ReturningPlayerBootsToMenuWithTheServersData()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Assert.Equal("Menu", p.scene);
			Assert.NotNull(p.Find("MenuMain"));
			Server.PlayerState s = p.server.State;
			Assert.Equal(s.member_id.ToString(), DataManager.inst.memberId);
			Assert.Equal(s.access_token, DataManager.inst.tokenStr);
			Assert.Equal(s.nickname, DataManager.inst.nickname);
			Assert.Equal(s.crystals, (int)DataManager.inst.crystals);
			Assert.Equal(s.chars.Count, DataMaster.instance.userData.charData.charList.Count);
			// Take(3) compares only the order of the first three requests; any later boot requests
			// are not checked.
			Assert.Equal(new[] { "get_token", "all_data", "download_list" }, p.server.Requests.Select(r => r.name).Take(3));
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void NewPlayerGoesToTheTutorialBattle()
	{
		GamePlayer p = Play.Boot(newPlayer: true);
		try
		{
			Assert.Contains(p.server.Requests, r => r.name == "stage_open");
			Assert.Equal("Game", p.scenes.Last());
		}
		finally { p.Stop(); }
	}

	// A purchase the store says is paid (a test's own answer: the store stand-in answers cancelled) has its receipt
	// verified; the server finds it unpaid and answers an HTTP error, so the store listener is told the receipt failed.
	[Fact]
	public void UnpaidReceiptIsRefusedAndTheStoreListenerIsTold()
	{
		GamePlayer p = Play.Boot();
		TextWriter stdout = Console.Out;
		StringWriter log = new StringWriter();
		try
		{
			int crystals = p.server.State.crystals;
			Play.Input(p, "MenuMain GUIAction t5");
			NativeAPI.nextPurchaseAnswer = new Dictionary<string, string> { { "result", "PURCHASED" }, { "receipt", "receipt-1" }, { "checksum", "sum-1" } };
			// Output is captured only around the tap, so the listener's log line ends up in log;
			// finally restores stdout even if the tap throws.
			Console.SetOut(log);
			Play.Input(p, "button_buy OnTap 0");
			Console.SetOut(stdout);
			Server.Req r = p.server.Requests.Single(x => x.name == "verify_purchase");
			Assert.Equal("receipt-1", r.S("receipt"));
			// \w+ stands for the single word between "post" and the 403 status.
			Assert.Matches("AppleIAPListener: receipt failed to post \\w+ 403", log.ToString());
			Assert.Equal(crystals, p.server.State.crystals);
			Assert.Equal(crystals, (int)DataManager.inst.crystals);
		}
		finally { Console.SetOut(stdout); NativeAPI.nextPurchaseAnswer = null; p.Stop(); }
	}

	[Fact]
	public void SavedBattleResultIsResentOnceAtBootAndSecondBootSkipsTheDownload()
	{
		// A fresh temporary folder per run keeps earlier runs' saved data out; the finally block
		// deletes it.
		string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "boot-" + System.Guid.NewGuid().ToString("N"));
		GamePlayer p = Play.Boot(dataFolder: folder);
		stageResultParam prm = new stageResultParam();
		prm.StageID = 3;
		prm.SetParams();
		prm.SaveParams((int)DataRequest.REQUEST_NAME.STAGE_RESULT);
		// The first player must stop before the second boot reuses the same folder.
		p.Stop();

		p = Play.Boot(dataFolder: folder);
		try
		{
			Server.Req resent = p.server.Requests.Single(r => r.name == "stage_result");
			Assert.Equal("3", resent.S("StageID"));
			Assert.Equal(p.server.State.access_token, resent.S("access_token"));
			// -1 is the default returned when the key is absent.
			Assert.Equal(-1, PlayerPrefs.GetInt("SERVER_SAVED_REQUEST", -1));
			Assert.DoesNotContain(p.server.Requests, r => r.name == "download_list");
			Assert.Equal("Menu", p.scene);
		}
		finally { p.Stop(); System.IO.Directory.Delete(folder, true); }
	}
}
