using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

// First run (terms and nickname), the guided tutorial, skipping it, and the stage editor.
public class TutorialTests
{
	static DLGTutorial Tutorial(GamePlayer p)
	{
		return Play.Get<DLGTutorial>(p);
	}

	// The tutorial's speech bubble (the game has settled: its text is typed out).
	static string Said(GamePlayer p)
	{
		return Tutorial(p).fuku_text.text.Trim();
	}

	// A battle with auto play, its result, and the popups of the end closed until the menu loads.
	static void WinBattle(GamePlayer p)
	{
		Play.Input(p, "HomeMain ConfirmAndPlay x", "HomeMain GUIAction autoOn");
		Assert.True(p.RunUntil(() => p.Find("DLGGameResult") != null, 20000));
		Play.Input(p, "DLGGameResult EndStage x");
		for (int i = 0; i < 5 && p.scene == "Game"; i++)
		{
			CommonPopup pop = Object.FindObjectsOfType<CommonPopup>().FirstOrDefault(c => !(c is DLGGameResult));
			if (pop != null) pop.Close("1");
			p.Settle();
		}
		Assert.Equal("Menu", p.scene);
	}

	// The first battle's tutorial, won: the new player reaches the menu at step 1.
	static GamePlayer FirstBattle()
	{
		GamePlayer p = Play.Boot(newPlayer: true);
		Assert.Equal("Game", p.scene);
		Assert.StartsWith("Welcome, commander!", Said(p));
		Play.Input(p, "battleStart OnTap 0");
		Assert.Null(Tutorial(p));
		Assert.Equal(1, DataManager.inst.tutorial_step);
		WinBattle(p);
		return p;
	}

	// The first battle, the menu's map step, the second battle, the defense step, up to the end (step 6), each step
	// reaching the server with the next request.
	[Fact]
	public void GuidedTutorialRunsFromTheFirstBattleToTheEnd()
	{
		GamePlayer p = FirstBattle();
		try
		{
			Server.PlayerState s = p.server.State;
			Assert.Equal("1", p.server.Requests.Single(r => r.name == "stage_result").S("tutorial_step"));
			Play.Input(p, "DLGContractAgree AgreeSelect", "DLGContractAgree Agree", "DLGNickname EnterName", "type Rookie", "DLGNickname SendName x");
			Assert.StartsWith("Your first victory!", Said(p));
			Play.Input(p, "MenuMain GUIAction t2");
			Assert.Null(Tutorial(p));
			Assert.Equal(2, DataManager.inst.tutorial_step);

			Play.Input(p, "area1 OnTap 0");
			Object.FindObjectsOfType<xUIButton>().First(b => b.name.StartsWith("stage_base") && b.transform.Find("label").GetComponent<shadowText>().text == "1-2").OnTap(0);
			p.Settle();
			Play.Input(p, "UIScreenSelectParty StartBattle");
			Assert.Equal(2, s.tutorial_step);
			Assert.Equal("Game", p.scene);
			Assert.StartsWith("Tap a squad", Said(p));
			Play.Input(p, "DLGTutorial TapBack");
			Assert.Null(Tutorial(p));
			Assert.Equal(4, DataManager.inst.tutorial_step);
			WinBattle(p);
			Assert.Equal(4, s.tutorial_step);

			Play.Input(p, "MenuMain GUIAction t1", "UIScreenHome SetDefense");
			Assert.Equal("SetDefense", p.scene);
			Assert.StartsWith("Tap an empty slot", Said(p));
			Play.Input(p, "UIDefenseParty SetIcon 2");
			Object.FindObjectsOfType<UICard>().First(c => c.card != null && c.card.uniqueID == 2).OnTap(0);
			p.Settle();
			Assert.StartsWith("Place it where you like", Said(p));
			Play.Input(p, "DLGTutorial TapBack");
			Assert.Null(Tutorial(p));
			Assert.Equal(5, DataManager.inst.tutorial_step);
			Play.Input(p, "DefenseMain Save");
			Assert.Equal("Menu", p.scene);
			// Six characters are too few for the fuse lesson: the menu passes over it to the end of the tutorial.
			Assert.Equal(6, DataManager.inst.tutorial_step);
			Play.Input(p, "MenuMain GUIAction t1");
			Assert.Equal(6, s.tutorial_step);
		}
		finally { p.Stop(); }
	}

	// A new player who has come so far in the tutorial (the server's saved step), booted to where that step is played.
	static GamePlayer AtStep(int step)
	{
		GamePlayer p = new GamePlayer(null, true);
		p.Start();
		p.server.State.tutorial_step = step;
		p.Settle();
		if (p.Find("DLGConfirm") != null) p.Send("DLGConfirm Close 1");
		p.Settle();
		return p;
	}

	// Back from the first battle, the menu asks for the terms (GET_TERMS type 3) and then a nickname (SEND_NICKNAME),
	// then the tutorial goes on.
	[Fact]
	public void FirstRunAgreesToTheTermsAndNamesThePlayer()
	{
		GamePlayer p = AtStep(1);
		try
		{
			Assert.Equal("Menu", p.scene);
			Assert.Equal("3", p.server.Requests.Single(r => r.name == "get_terms").S("type"));
			DLGContractAgree terms = Play.Get<DLGContractAgree>(p);
			Assert.StartsWith("Terms of use:", terms.termstr.text);
			// Agree without the tick: an arrow points at the box and the terms stay.
			Play.Input(p, "DLGContractAgree Agree");
			Assert.True(terms.showArrow.activeSelf);
			Play.Input(p, "DLGContractAgree AgreeSelect", "DLGContractAgree Agree");
			Assert.Null(Play.Get<DLGContractAgree>(p));

			// A name under three letters is not sent.
			Play.Input(p, "DLGNickname EnterName", "type Al", "DLGNickname SendName x");
			Assert.DoesNotContain(p.server.Requests, r => r.name == "send_nickname");
			Play.Input(p, "DLGNickname EnterName", "type Rookie Red", "DLGNickname SendName x");
			Assert.Equal("RookieRed", p.server.Requests.Single(r => r.name == "send_nickname").S("nickname"));
			Assert.Equal("RookieRed", p.server.State.nickname);
			Assert.Equal("RookieRed", DataManager.inst.nickname);
			Assert.Null(Play.Get<DLGNickname>(p));
			Assert.NotNull(Tutorial(p));
			Assert.False(Tutorial(p).skipall.activeSelf);
		}
		finally { p.Stop(); }
	}

	// From step 2 on, the tutorial's skip button asks and, answered yes, ends the tutorial (step 99), which the next
	// request takes to the server.
	[Fact]
	public void SkippingTheTutorialEndsIt()
	{
		GamePlayer p = AtStep(4);
		try
		{
			Play.Input(p, "UIScreenHome SetDefense");
			Assert.Equal("SetDefense", p.scene);
			Assert.True(Tutorial(p).skipall.activeSelf);
			Play.Input(p, "DLGTutorial SkipTutorial");
			Assert.Equal(LocalStrings.getText("ASK_SKIPTUTORIAL"), p.Find("DLGConfirmDeny").GetComponent<CommonPopup>().msg_text.text.Replace("\n", " "));
			Play.Input(p, "DLGConfirmDeny DoConfirm 2");
			Assert.Equal(99, DataManager.inst.tutorial_step);
			Play.Input(p, "DefenseMain Cancel");
			Assert.Equal("Menu", p.scene);
			Assert.Equal(99, p.server.State.tutorial_step);
		}
		finally { p.Stop(); }
	}

	// The stage editor's scene (dotnet run --project stubs/Player -- StageMaker), past its download popup.
	static GamePlayer StageMaker()
	{
		GamePlayer p = new GamePlayer(null, false);
		p.Start("StageMaker");
		p.Settle();
		p.Send("DLGConfirm Close 1");
		p.Settle();
		return p;
	}

	// The developer's stage editor opens stage 1-1 (STAGE_OPEN), a building is moved and an enemy squad's path is
	// drawn, and STAGE_EDIT saves the layout into the server's stage.
	[Fact]
	public void StageEditorSavesTheEditedLayout()
	{
		GamePlayer p = StageMaker();
		try
		{
			Server.Req open = p.server.Requests.Single(r => r.name == "stage_open");
			Assert.Equal(1, open.I("AreaID"));
			Assert.Equal(1001, open.I("StageID"));
			Assert.True(GameCurrentData.IsEditMode);
			Assert.Equal(GAME_STATE.SET, HomeMain.home.game_state);
			Assert.Null(p.Find("TopMain"));

			Play.Input(p, "drag tower_1(Clone) 1260 0 710", "StageMaker MoveEnemy x");
			UnitObject squad = UnitManager.instance.enemyUnits[0];
			Play.Input(p, "drag " + squad.name + " 1000 0 200");
			string path = squad.DragPathToString();
			Assert.StartsWith("1000:0:450,", path);
			Play.Input(p, "StageMaker SaveChanges x");

			Server.Req edit = p.server.Requests.Single(r => r.name == "stage_edit");
			Assert.Equal(1001, edit.I("stageID"));
			Assert.Equal(path, edit.S("path_0"));
			Dictionary<string, object> stage = Server.Json.Obj(Server.Json.List(Server.Json.Obj(Server.Json.List(p.server.M["areas"])[0])["stages"])[0]);
			Assert.Equal(path, Server.Json.Str(Server.Json.Obj(Server.Json.List(stage["enemy"])[0])["mpath"]));
			Dictionary<string, object> tower = Server.Json.Obj(Server.Json.List(stage["tower"])[0]);
			Assert.Equal(1250, Server.Json.Int(tower["start_x"]));
			Assert.Equal(700, Server.Json.Int(tower["start_y"]));
		}
		finally { p.Stop(); }
	}

	// For an event stage: the editor chosen on the command line (--edit event:9101) opens it with EVENT_OPEN, and
	// EVENT_EDIT saves the moved building into the server's event stage.
	[Fact]
	public void StageEditorOpensAndSavesAnEventStage()
	{
		Scenes.editorChoice = "event:9101";
		GamePlayer p = StageMaker();
		try
		{
			Assert.Equal(9101, p.server.Requests.Single(r => r.name == "event_open").I("EventID"));
			Assert.Equal(BATTLE_TYPE.EVENT, GameCurrentData.battle);
			Assert.Equal(GAME_STATE.SET, HomeMain.home.game_state);

			Play.Input(p, "drag tower_1(Clone) 1260 0 710", "StageMaker SaveChanges x");
			Assert.Equal(9101, p.server.Requests.Single(r => r.name == "event_edit").I("eventID"));
			Dictionary<string, object> stage = Server.Json.Obj(Server.Json.List(Server.Json.Obj(Server.Json.List(p.server.M["events"])[0])["stages"])[0]);
			Dictionary<string, object> tower = Server.Json.Obj(Server.Json.List(stage["tower"])[0]);
			Assert.Equal(1250, Server.Json.Int(tower["start_x"]));
			Assert.Equal(700, Server.Json.Int(tower["start_y"]));
		}
		finally { Scenes.editorChoice = "stage:1-1"; p.Stop(); }
	}
}
