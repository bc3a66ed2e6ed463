using System;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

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

	// J36: the history popup from the menu; the defense tab lists the raid on the player.
	[Fact]
	public void BattleHistoryListsTheRaidOnThePlayerOnTheDefenseTab()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain OpenMPHistory x");
			Dump("menu");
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

	// J35: revenge from the defense tab shows the attacker's base, then opens the party screen for a raid on him.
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

	// J37: the inbox tab lists the messages; accepting a guild invitation joins that guild and removes it.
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
			GameObject invite = rows.Single(r => Text(r, "msgbg/message") == "Join the Silver Dawn!");
			Assert.Equal("Corvin", Text(invite, "name"));
			Assert.Equal("Silver Dawn", Text(invite, "guild"));

			Play.Input(p, "accept_button OnTap 0");
			Server.Req req = p.server.Requests.Last(r => r.name == "respond_inbox");
			Assert.Equal("1", req.S("resp"));
			Assert.Equal(2, p.server.State.guild_id);
			GameObject left = Assert.Single(Rows("mp_inbox_base"));
			Assert.Equal("Welcome! Your village is waiting.", Text(left, "msgbg/message"));
		}
		finally { p.Stop(); }
	}

	// J37: a plain message has only a delete button; deleting it joins nothing.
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
			Assert.Equal("Join the Silver Dawn!", Text(left, "msgbg/message"));
		}
		finally { p.Stop(); }
	}

	static string Path(Transform t)
	{
		return t.parent == null ? "/" + t.name : Path(t.parent) + "/" + t.name;
	}

	static void Dump(string what)
	{
		Console.WriteLine("==== " + what);
		foreach (shadowText st in UnityEngine.Object.FindObjectsOfType<shadowText>())
			if (!Path(st.transform).StartsWith("/kuni") && st.text != "") Console.WriteLine(Path(st.transform) + " = " + st.text);
	}

	[Fact]
	public void Scratch()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Action<Component> prev = EngineLoop.inspectorValues;
			if (false) EngineLoop.inspectorValues = c => { prev(c); exSpriteAnimation a = c as exSpriteAnimation; if (a != null && a.animations.Count == 0) for (int k = 0; k < 41; k++) { exSpriteAnimClip clip = new exSpriteAnimClip(); clip.name = "a" + k; clip.length = 1f; a.animations.Add(clip); } };
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			System.IO.BinaryWriter w = new System.IO.BinaryWriter(ms);
			w.Write(p.server.State.member_id); w.Write(0); w.Write(200001); w.Write(1);
			w.Write(2); w.Write(0); w.Write(101);
			w.Write(183f); w.Write(5f); w.Write(0.1f);
			w.Write(1); w.Write(101); w.Write(1); w.Write(1); w.Write(1); w.Write(1);
			w.Write(0); // enemy units
			w.Write(0); // towers
			w.Write(1); w.Write(0); // attackers
			w.Write(0);
			w.Write(50);
			for (int k = 0; k < 50; k++) { w.Write(0); w.Write(100 - k); w.Write(1000f + k); w.Write(0f); w.Write(500f); w.Write(0f); w.Write(1000f + k); w.Write(0f); w.Write(500f); w.Write(0f); w.Write(0f); w.Write(0f); w.Write(0); }
			w.Write(4.5f); w.Write(4.5f);
			w.Write(0); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
			w.Flush();
			p.server.State.replays["rp_2_77"] = CLZF2.Compress(ms.ToArray());
			MenuMain.inst.WatchReplay(2, 77); p.Settle();
			Console.WriteLine("scene " + p.scene);
			Dump("replay");
			foreach (GameObject g in UnityEngine.Object.FindObjectsOfType<GameObject>())
				if (g.transform.parent == null || Path(g.transform).StartsWith("/GUI")) Console.WriteLine(Path(g.transform) + " " + g.activeSelf);
			Play.Input(p, "DLGStartReplay Close x");
			Console.WriteLine("state " + ReplayMain.replay.game_state);
			p.RunUntil(() => p.Find("DLGReplayFinished") != null, 3000);
			Console.WriteLine("state " + (ReplayMain.replay == null ? "none" : ReplayMain.replay.game_state.ToString()) + " frame " + p.frame);
			Dump("end");
			p.RunFrames(30);
			Play.Input(p, "DLGReplayFinished Close x");
			Console.WriteLine("scene " + p.scene + " state " + (ReplayMain.replay == null ? "none" : ReplayMain.replay.game_state.ToString()));
			Play.Input(p, "MenuMain OpenMPHistory x");
			Dump("menu");
			Console.WriteLine(string.Join(",", p.server.Requests.Select(r => r.name)));
		}
		finally { p.Stop(); }
	}
}
