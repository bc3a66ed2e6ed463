using System;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

// Raids, revenge, battle history, inbox, watching and sharing replays, the raid itself and the replay scene.
public class MultiplayerTests
{
	static string Text(GameObject row, string path)
	{
		return row.transform.Find(path).GetComponent<shadowText>().text;
	}

	static GameObject[] Rows(string prefab)
	{
		return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == prefab + "(Clone)" && t.gameObject.activeInHierarchy).Select(t => t.gameObject).ToArray();
	}

	// A raid from the map's raid list on the first opponent row (the weakest, Dara), fought with auto battle to its
	// result and back to the menu, which opens on the raid list again. Returns the game the server opened; rec is the
	// attack's recorder and dead the side's characters that fell in it. With shots, the catapult and then the slinger
	// throw one shot each before auto battle.
	static Server.MpGame Raid(GamePlayer p, out BattleRecorder rec, out int deadAttackers, out int deadEnemies, bool shots = false)
	{
		Play.Input(p, "MenuMain GUIAction t2", "UIScreenMap GoMulti x", "mp_stage_base OnTap 0", "UIScreenSelectParty StartBattle");
		Assert.Equal("Game", p.scene);
		Play.Input(p, "HomeMain ConfirmAndPlay x");
		Assert.True(p.RunUntil(() => HomeMain.home.game_state == GAME_STATE.PLAY, 3000));
		for (int i = 0; shots && i < 2; i++)
		{
			SiegeCatapult siege = i == 0 ? HomeMain.home.catapult : HomeMain.home.slinger;
			CatapultUI ui = i == 0 ? HomeMain.home.catapultFire : HomeMain.home.slingerFire;
			Assert.True(p.RunUntil(() => { p.Send("HomeMain GUIAction " + (i == 0 ? "catapultopen" : "slingeropen")); return ui.pullStart.activeInHierarchy; }, 1200));
			BonusStageTests.PullSpring(p, ui, -325f, 0f);
			Assert.True(p.RunUntil(() => !siege.isFiring, 600));
		}
		Play.Input(p, "HomeMain GUIAction autoOn");
		Assert.True(p.RunUntil(() => p.Find("DLGGameResult") != null, 20000));
		p.Settle();
		rec = HomeMain.home.recorder;
		deadAttackers = CharManager.instance.Attackers.Count(c => c.state == CHAR_STATE.DEAD);
		deadEnemies = CharManager.instance.Enemies.Count(c => c.state == CHAR_STATE.DEAD);
		Play.Input(p, "DLGGameResult EndStage x");
		Assert.Equal("Menu", p.scene);
		Assert.NotNull(p.Find("UIScreenSelectMultiPlayer"));
		return p.server.State.mpGames.Last();
	}

	static Server.MpGame Raid(GamePlayer p)
	{
		BattleRecorder rec;
		int da, de;
		return Raid(p, out rec, out da, out de);
	}

	// The raid list shows each opponent and what a raid wins; a raid with auto battle sends its result with
	// the replay it recorded, and the server pays it and keeps the replay.
	[Fact]
	public void RaidWithAutoBattleSendsItsResultAndReplay()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t2", "UIScreenMap GoMulti x");
			Assert.Contains(p.server.Requests, r => r.name == "get_mp_stage");
			GameObject row = p.Find("mp_stage_base");
			Assert.Equal("Dara", Text(row, "name"));
			Assert.Equal(4, Rows("mp_stage_base").Length);

			Play.Input(p, "mp_stage_base OnTap 0");
			Assert.Equal(200004, MenuMain.inst.MPMemberID);
			Play.Input(p, "UIScreenSelectParty StartBattle");
			Assert.Equal("Game", p.scene);
			Server.Req open = p.server.Requests.Single(r => r.name == "multip_open");
			Assert.Equal("200004", open.S("MPMemberID"));
			Assert.Equal("0", open.S("MPRevenge"));
			Server.MpGame g = p.server.State.mpGames.Last();
			Assert.Equal(g.game_id, DataMaster.instance.multipData.multip_game_id);
			// The defender's name stands over the castle.
			Assert.Equal("Dara", UnityEngine.Object.FindObjectsOfType<shadowText>().First(t => t.name == "nickname" && t.transform.parent.name == "mp_ui").text);

			Play.Input(p, "HomeMain ConfirmAndPlay x");
			Assert.True(p.RunUntil(() => HomeMain.home.game_state == GAME_STATE.PLAY, 3000));
			Play.Input(p, "HomeMain GUIAction autoOn");
			Assert.True(p.RunUntil(() => p.Find("DLGGameResult") != null, 20000));
			p.Settle();
			Assert.Equal(GAME_RESULT.WIN, HomeMain.home.result);
			string coins = Text(p.Find("DLGGameResult"), "coin_V");

			Play.Input(p, "DLGGameResult EndStage x");
			Server.Req res = p.server.Requests.Single(r => r.name == "multip_result");
			Assert.Equal(g.game_id.ToString(), res.S("multip_game_id"));
			Assert.Equal("1", res.S("Result"));
			Assert.True(res.files.ContainsKey("rp_2_" + g.game_id));
			Assert.Equal(res.files["rp_2_" + g.game_id], p.server.State.replays["rp_2_" + g.game_id]);
			Assert.True(g.finished);
			Assert.Equal(g.gold.ToString(), coins);
			Assert.Equal(120 + g.rings, p.server.State.rings);
			Assert.Equal("Menu", p.scene);
			Assert.Equal(p.server.State.rings, (int)DataManager.inst.rings);
		}
		finally { p.Stop(); }
	}

	// The raid's row in the history plays its replay: the scene shows the two players, then the squads, the
	// deaths and the fallen buildings that the attack recorded, and its end goes back to the menu.
	[Fact]
	public void WatchingARaidsReplayPlaysWhatTheRaidRecorded()
	{
		GamePlayer p = Play.Boot();
		try
		{
			BattleRecorder attack;
			int deadAttackers, deadEnemies;
			Server.MpGame g = Raid(p, out attack, out deadAttackers, out deadEnemies, true);
			Assert.Single(attack.AcatapultEvents);
			Assert.Single(attack.AslingerEvents);
			Play.Input(p, "UIScreenSelectMultiPlayer History");
			GameObject row = Assert.Single(Rows("mp_hist_base"));
			Assert.Equal("Dara", Text(row, "name"));
			Assert.Equal(g.rings.ToString(), Text(row, "rings"));

			Play.Input(p, "watch_button OnTap 0");
			Assert.Equal("replay", p.scene);
			Server.Req req = p.server.Requests.Single(r => r.name == "get_replay_data");
			Assert.Equal(p.server.State.member_id.ToString(), req.S("attack_member_id"));
			Assert.Equal("200004", req.S("defend_member_id"));
			GameObject start = p.Find("DLGStartReplay");
			Assert.Equal("Veteran", Text(start, "attackName"));
			Assert.Equal("Dara", Text(start, "defendName"));

			BattleRecorder replay = ReplayMain.replay.replayer;
			Assert.Equal(attack.AunitCount, replay.PAnunits);
			Assert.Equal(attack.EunitDie.Length, replay.PEnunits);
			Play.Input(p, "DLGStartReplay Close x");
			Assert.True(p.RunUntil(() => p.Find("DLGReplayFinished") != null, 20000));
			for (int i = 0; i < replay.PAnunits; i++) Assert.Equal(attack.AunitDie[i] == 0, replay.PAunits[i].flag.gameObject.activeSelf);
			for (int i = 0; i < replay.PEnunits; i++) Assert.Equal(attack.EunitDie[i] == 0, replay.PEunits[i].flag.gameObject.activeSelf);
			Assert.Equal(deadAttackers, replay.Pattackers.Count(c => c.gchar.state == CHAR_STATE.DEAD));
			Assert.Equal(deadEnemies, replay.Penemies.Count(c => c.gchar.state == CHAR_STATE.DEAD));
			Assert.Contains(replay.Ptowers, t => t.mapBuild != null && t.mapBuild.type == BUILDING_TYPE.HOMEBASE && t.mapBuild.state == OBJECT_STATE.DESTROYED);
			// The catapult and the slinger stand on the attacker's edge, as in the raid, and each threw its shot.
			foreach (SiegeCatapult engine in new SiegeCatapult[] { ReplayMain.replay.catapult, ReplayMain.replay.slinger })
			{
				Assert.Equal(CHAR_SIDE.ATTACKER, engine.side);
				Assert.Equal(200f, engine.transform.position.x);
				Assert.Equal(2, engine.nShots);
			}
			Assert.Equal(0, EngineLoop.exceptions);

			p.Settle();
			Play.Input(p, "DLGReplayFinished Close x");
			Assert.Equal("Menu", p.scene);
			Assert.Contains("all_data", p.server.Requests.SkipWhile(r => r.name != "get_replay_data").Select(r => r.name));
		}
		finally { p.Stop(); }
	}

	// Leaving a replay while it plays goes back to the menu at once, without its end.
	[Fact]
	public void LeavingAReplayEarlyReturnsToTheMenu()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Raid(p);
			Play.Input(p, "UIScreenSelectMultiPlayer History", "watch_button OnTap 0", "DLGStartReplay Close x");
			Assert.Equal(GAME_STATE.PLAY, ReplayMain.replay.game_state);
			Play.Input(p, "ReplayMain ReturnToHome");
			Assert.Equal("Menu", p.scene);
			Assert.Null(p.Find("DLGReplayFinished"));
			Assert.Equal(new[] { "replay", "Menu" }, p.scenes.Skip(p.scenes.Count - 2));
		}
		finally { p.Stop(); }
	}

	// A guild member shares a raid's replay from the history with a comment: it is posted on the guild board.
	[Fact]
	public void SharingAReplayPostsItOnTheGuildBoard()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain OpenMPHistory x", "DLGMultiPlayerHistory ShowInbox", "accept_button OnTap 0", "DLGMultiPlayerHistory Close x");
			Server.MpGame g = Raid(p);
			Play.Input(p, "UIScreenSelectMultiPlayer History", "share_button OnTap 0");
			Assert.Null(p.Find("DLGMultiPlayerHistory"));
			Play.Input(p, "DLGPostReplay EnterName", "type What a raid!", "DLGPostReplay SendReplay x");
			Server.Req req = p.server.Requests.Single(r => r.name == "send_replay");
			Assert.Equal("What a raid!", req.S("comment"));
			Assert.Equal(g.game_id.ToString(), req.S("gameid"));
			Assert.Equal("2", req.S("gametype"));
			Assert.Equal("1", req.S("guild_id"));
			Server.BoardMessage post = p.server.State.board.Last();
			Assert.Equal(1, post.guild_id);
			Assert.Equal("What a raid!:2:" + g.game_id, post.msg);
			Assert.Null(p.Find("DLGPostReplay"));
		}
		finally { p.Stop(); }
	}

	// With a shield up, a raid asks first: declining sends nothing, agreeing opens the raid and ends the shield.
	[Fact]
	public void RaidingWhileShieldedAsksFirstAndEndsTheShield()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "UIScreenHome AddShield", "DLGPurchaseShield BuyShield x");
			Assert.True(p.server.State.shieldUntil > Server.GameServer.Now);
			Play.Input(p, "MenuMain GUIAction t2", "UIScreenMap GoMulti x", "mp_stage_base OnTap 0", "UIScreenSelectParty StartBattle");
			Assert.Equal("Attacking will remove your shield. Attack anyway?", p.Find("DLGConfirmDeny").GetComponent<CommonPopup>().msg_text.text);
			Play.Input(p, "DLGConfirmDeny DoConfirm 1");
			Assert.DoesNotContain(p.server.Requests, r => r.name == "multip_open");
			Assert.NotNull(p.Find("UIScreenSelectParty"));

			Play.Input(p, "UIScreenSelectParty StartBattle", "DLGConfirmDeny DoConfirm 2");
			Assert.Contains(p.server.Requests, r => r.name == "multip_open");
			Assert.True(p.server.State.shieldUntil < Server.GameServer.Now);
			Assert.Equal("Game", p.scene);
		}
		finally { p.Stop(); }
	}

	// A revenge raid is the last on that attack: back in the history its revenge button is gone.
	[Fact]
	public void ARevengeRaidHidesTheRevengeButton()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.MpGame raided = p.server.State.mpGames.Single();
			Play.Input(p, "MenuMain OpenMPHistory x", "DLGMultiPlayerHistory ShowDefense", "revenge_button OnTap 0", "DLGConfirmRevenge GoRevenge x", "UIScreenSelectParty StartBattle");
			Assert.Equal(raided.game_id.ToString(), p.server.Requests.Single(r => r.name == "multip_open").S("MPRevenge"));
			Assert.True(raided.revenge);
			Play.Input(p, "HomeMain ConfirmAndPlay x");
			Assert.True(p.RunUntil(() => HomeMain.home.game_state == GAME_STATE.PLAY, 3000));
			Play.Input(p, "HomeMain GUIAction autoOn");
			Assert.True(p.RunUntil(() => p.Find("DLGGameResult") != null, 20000));
			p.Settle();
			Play.Input(p, "DLGGameResult EndStage x", "UIScreenSelectMultiPlayer History", "DLGMultiPlayerHistory ShowDefense");
			GameObject row = Assert.Single(Rows("mp_hist_base"));
			Assert.Equal("Aldric", Text(row, "name"));
			Assert.False(row.transform.Find("revenge_button").gameObject.activeSelf);
		}
		finally { p.Stop(); }
	}

	// The history popup from the menu; the defense tab lists the raid on the player.
	[Fact]
	public void BattleHistoryListsTheRaidOnThePlayerOnTheDefenseTab()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain OpenMPHistory x");
			Assert.Contains(p.server.Requests, r => r.name == "get_mp_history");
			Assert.Empty(Rows("mp_hist_base"));

			Play.Input(p, "DLGMultiPlayerHistory ShowDefense");
			GameObject row = Assert.Single(Rows("mp_hist_base"));
			Assert.Equal("Aldric", Text(row, "name"));
			Assert.Equal("Iron Wolves", Text(row, "guild"));
			Assert.Equal("-10", Text(row, "rings"));
			Assert.Equal("200", Text(row, "coins"));
			Assert.Equal("100", Text(row, "ore"));
			Assert.Equal(Color.red, row.transform.Find("rings").GetComponent<shadowText>().fColor);
			Assert.True(row.transform.Find("revenge_button").gameObject.activeSelf);
			Assert.False(row.transform.Find("watch_button").gameObject.activeSelf);
			Assert.False(row.transform.Find("stars/star3").GetChild(0).gameObject.activeSelf);
			Assert.True(row.transform.Find("stars/star2").GetChild(0).gameObject.activeSelf);
		}
		finally { p.Stop(); }
	}

	// Revenge from the defense tab shows the attacker's base, then opens the party screen for a raid on him.
	[Fact]
	public void RevengeShowsTheAttackerAndOpensThePartyScreen()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int game = p.server.State.mpGames.Single().game_id;
			Play.Input(p, "MenuMain OpenMPHistory x", "DLGMultiPlayerHistory ShowDefense", "revenge_button OnTap 0");
			Server.Req req = p.server.Requests.Single(r => r.name == "get_revenge_data");
			Assert.Equal("200001", req.S("revenge_member_id"));
			Assert.Equal(game.ToString(), req.S("mpgameid"));
			GameObject dlg = p.Find("DLGConfirmRevenge");
			Assert.Equal("Aldric", Text(dlg, "name"));
			Assert.Equal("30/-10", Text(dlg, "rings"));
			Assert.Equal("800", Text(dlg, "coins"));

			Play.Input(p, "DLGConfirmRevenge GoRevenge x");
			Assert.Null(p.Find("DLGMultiPlayerHistory"));
			Assert.NotNull(p.Find("ScreenSelectParty"));
			Assert.Equal(BATTLE_TYPE.MULTIP, MenuMain.inst.battle);
			Assert.Equal(200001, MenuMain.inst.MPMemberID);
			Assert.Equal(game, MenuMain.inst.MPRevenge);
		}
		finally { p.Stop(); }
	}

	// The inbox tab lists the messages; accepting a guild invitation joins that guild at the rank it offers and
	// removes it.
	[Fact]
	public void InboxAcceptingAGuildInvitationJoinsThatGuild()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain OpenMPHistory x", "DLGMultiPlayerHistory ShowInbox");
			Assert.Contains(p.server.Requests, r => r.name == "get_inbox");
			GameObject[] rows = Rows("mp_inbox_base");
			Assert.Equal(2, rows.Length);
			GameObject invite = rows.Single(r => Text(r, "msgbg/message") == "Rejoin us as sub-leader!");
			Assert.Equal("Aldric", Text(invite, "name"));
			Assert.Equal("Iron Wolves", Text(invite, "guild"));

			Play.Input(p, "accept_button OnTap 0");
			Server.Req req = p.server.Requests.Last(r => r.name == "respond_inbox");
			Assert.Equal("1", req.S("resp"));
			Assert.Equal(1, p.server.State.guild_id);
			Assert.Equal(3, p.server.State.grank);
			GameObject left = Assert.Single(Rows("mp_inbox_base"));
			Assert.Equal("Welcome! Your village is waiting.", Text(left, "msgbg/message"));
		}
		finally { p.Stop(); }
	}

	// A plain message has only a delete button; deleting it joins nothing.
	[Fact]
	public void InboxDeletingAMessageRemovesOnlyThatMessage()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain OpenMPHistory x", "DLGMultiPlayerHistory ShowInbox");
			GameObject welcome = Rows("mp_inbox_base").Single(r => Text(r, "msgbg/message") == "Welcome! Your village is waiting.");
			Assert.False(welcome.transform.Find("msgbg/accept_button").gameObject.activeSelf);
			Play.Input(p, "delete_button OnTap 0");
			Assert.Equal("0", p.server.Requests.Last(r => r.name == "respond_inbox").S("resp"));
			Assert.Equal(0, p.server.State.guild_id);
			GameObject left = Assert.Single(Rows("mp_inbox_base"));
			Assert.Equal("Rejoin us as sub-leader!", Text(left, "msgbg/message"));
		}
		finally { p.Stop(); }
	}
}
