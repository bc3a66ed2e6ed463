using System;
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

// Stages, events and their party, and the battle in scene Game.
public class BattleTests
{
	// The stage rows that the map's stage popup lists, found by their label ("2-1").
	static xUIButton StageRow(string label)
	{
		return UnityEngine.Object.FindObjectsOfType<xUIButton>().FirstOrDefault(b => b.name.StartsWith("stage_base")
			&& b.transform.Find("label").GetComponent<shadowText>().text == label);
	}

	// Taps a button that the code wired with doOnTap (a row made at run time), then lets the game settle.
	static void TapButton(GamePlayer p, xUIButton b)
	{
		b.OnTap(0);
		p.Settle();
	}

	// The map (tab 2), an area, a stage row, the party screen's start: the battle opens in scene Game.
	static void OpenStage(GamePlayer p, int area, string label)
	{
		Play.Input(p, "MenuMain GUIAction t2", "area" + area + " OnTap 0");
		TapButton(p, StageRow(label));
		Play.Input(p, "UIScreenSelectParty StartBattle");
	}

	// After the result: the finish button, then each popup of the end chain is closed until the menu loads.
	static void FinishToMenu(GamePlayer p)
	{
		Play.Input(p, "DLGGameResult EndStage x");
		for (int i = 0; i < 5 && p.scene == "Game"; i++)
		{
			CommonPopup pop = UnityEngine.Object.FindObjectsOfType<CommonPopup>().FirstOrDefault(c => !(c is DLGGameResult));
			if (pop != null) pop.Close("1");
			p.Settle();
		}
	}

	// The map's event list, the event's first banner, a stage row of the event, the party screen's start.
	static void OpenEventStage(GamePlayer p, string label)
	{
		Play.Input(p, "MenuMain GUIAction t2", "UIScreenMap OpenEvents x");
		TapButton(p, UnityEngine.Object.FindObjectsOfType<xUIButton>().First(b => b.name.StartsWith("event_base")));
		TapButton(p, StageRow(label));
		Play.Input(p, "UIScreenSelectParty StartBattle");
	}

	// A stage of the master data the server holds for this run.
	static Dictionary<string, object> MasterStage(GamePlayer p, string list, int id)
	{
		foreach (object a in (List<object>)p.server.M[list])
			foreach (object st in (List<object>)((Dictionary<string, object>)a)["stages"])
				if (Convert.ToInt32(((Dictionary<string, object>)st)["id"]) == id)
					return (Dictionary<string, object>)st;
		return null;
	}

	// The squad of the party's first member: its card in the card row, its unit on the field.
	static UnitObject FirstSquad(GamePlayer p, out string card)
	{
		card = "card" + p.server.State.parties[p.server.State.defaultParty][0];
		return p.Find(card).transform.Find("unittouch").GetComponent<UnitDragDrop>().dropAreaMObj;
	}

	// The player's finger put down on that object, moved over ten frames to the world point and lifted (the input
	// line "drag" for an object that shares its name with others).
	static void Drag(GamePlayer p, GameObject on, Vector3 to)
	{
		Vector3 from = on.transform.position;
		EngineLoop.FingerDown(on, from);
		p.RunFrames(1);
		for (int i = 1; i <= 10; i++)
		{
			EngineLoop.FingerMove(Vector3.Lerp(from, to, i / 10f));
			p.RunFrames(1);
		}
		EngineLoop.FingerUp();
		p.RunFrames(1);
	}

	[Fact]
	public void StoryStageFromTheMapIsWonWithAutoBattleAndTheResultReachesTheServer()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int coins = p.server.State.coins;
			OpenStage(p, 2, "2-1");
			Server.Req open = p.server.Requests.Single(r => r.name == "stage_open");
			Assert.Equal(2001, open.I("StageID"));
			Assert.Equal(2, open.I("AreaID"));
			Assert.Equal(p.server.State.defaultParty + 1, open.I("PartyID"));
			Assert.Equal("Game", p.scene);
			Assert.Equal(GAME_STATE.SET, HomeMain.home.game_state);
			Assert.Equal(GAME_MODE.ANNIHILATE, HomeMain.home.game_mode);
			// The party's squads and the stage's two enemy squads stand on the field.
			Assert.Equal(p.server.State.parties[p.server.State.defaultParty].Count, UnitManager.instance.GetTargetUnits(CHAR_SIDE.ENEMY).Count);
			Assert.Equal(2, UnitManager.instance.GetTargetUnits(CHAR_SIDE.ATTACKER).Count);

			Play.Input(p, "HomeMain ConfirmAndPlay x", "HomeMain GUIAction autoOn");
			Assert.True(GameCurrentData.autoBattle);
			Assert.True(p.RunUntil(() => p.Find("DLGGameResult") != null, 20000));
			Assert.Equal(GAME_RESULT.WIN, HomeMain.home.result);
			Assert.All(CharManager.instance.Enemies, c => Assert.Equal(CHAR_STATE.DEAD, c.state));

			FinishToMenu(p);
			Server.Req res = p.server.Requests.Single(r => r.name == "stage_result");
			Assert.Equal(1, res.I("Result"));
			Assert.Equal(2001, res.I("StageID"));
			Assert.InRange(res.I("stars"), 1, 5);
			Assert.True(p.server.State.stages[2001].clear);
			Assert.Equal(res.I("stars"), p.server.State.stages[2001].stars);
			Assert.Equal("Menu", p.scene);
			Assert.True(p.server.State.coins > coins);
			Assert.Equal(p.server.State.coins, (int)DataManager.inst.coins);
			// Leaving the battle's scene destroys it once, with no exception on the way.
			Assert.Equal(0, EngineLoop.exceptions);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void LostEventBattleIsContinuedForCrystalsWithTheFullTime()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// The event stage EX-1 with a time limit too short to win in.
			MasterStage(p, "events", 9101)["timelimit"] = 8L;
			OpenEventStage(p, "EX-1");
			Server.Req open = p.server.Requests.Single(r => r.name == "event_open");
			Assert.Equal(9101, open.I("EventID"));
			Assert.Equal(9001, open.I("EventArID"));
			Assert.Equal("Game", p.scene);
			Assert.Equal(BATTLE_TYPE.EVENT, GameCurrentData.battle);

			Play.Input(p, "HomeMain ConfirmAndPlay x");
			Assert.True(p.RunUntil(() => p.Find("DLGContinue") != null, 5000));
			p.Settle();
			Assert.Equal(GAME_RESULT.LOSE, HomeMain.home.result);
			int crystals = p.server.State.crystals;
			Assert.Equal(crystals.ToString(), p.Find("DLGContinue").GetComponent<DLGContinue>().shojiCrystal.text);

			Play.Input(p, "DLGContinue Continue");
			Assert.Equal(9101, p.server.Requests.Single(r => r.name == "event_continue").I("EventID"));
			Assert.Equal(crystals - 5, p.server.State.crystals);
			Assert.Equal(GAME_STATE.PLAY, HomeMain.home.game_state);
			Assert.True(HomeMain.home.GameTimeRemain > 0f);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void ContinueWithoutCrystalsOpensTheInBattleShopWherePurchasesStayUnpaid()
	{
		GamePlayer p = Play.Boot();
		try
		{
			p.server.State.crystals = 0;
			Play.Input(p, "MenuMain RefreshUserData");
			MasterStage(p, "events", 9101)["timelimit"] = 8L;
			OpenEventStage(p, "EX-1");
			Play.Input(p, "HomeMain ConfirmAndPlay x");
			Assert.True(p.RunUntil(() => p.Find("DLGContinue") != null, 5000));
			p.Settle();

			// Too few crystals: the game asks whether to go to the shop.
			Play.Input(p, "DLGContinue Continue", "DLGConfirmDeny DoConfirm 2");
			Assert.Null(p.Find("DLGContinue"));
			Assert.NotNull(p.Find("DLGGameShop"));
			xUIButton[] buy = UnityEngine.Object.FindObjectsOfType<xUIButton>().Where(b => b.name == "button_buy").ToArray();
			Assert.Equal(DataMaster.instance.systemData.storeItems.Count(x => x.type == 0), buy.Length);
			TapButton(p, buy[0]);
			Assert.Equal(0, p.server.State.crystals);
			Assert.DoesNotContain(p.server.Requests, r => r.name == "user" || r.name == "event_continue");

			// Leaving the shop brings the continue offer back.
			Play.Input(p, "DLGGameShop Cancel");
			Assert.NotNull(p.Find("DLGContinue"));
			Assert.Equal(GAME_STATE.RESULT, HomeMain.home.game_state);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void RetreatFromThePauseMenuEndsTheBattleAsALoss()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int coins = p.server.State.coins;
			OpenStage(p, 1, "1-1");
			Play.Input(p, "HomeMain ConfirmAndPlay x", "HomeMain GUIAction pause");
			Assert.NotNull(p.Find("DLGGamePause"));
			Assert.Equal(0f, Time.timeScale);
			Play.Input(p, "DLGGamePause Retreat");
			Assert.Equal(0f, Time.timeScale);
			// A lost battle's result closes by itself: the result goes out and the menu loads.
			Play.Input(p, "DLGConfirmDeny DoConfirm 2");
			Assert.Equal(1f, Time.timeScale);
			Server.Req res = p.server.Requests.Single(r => r.name == "stage_result");
			Assert.Equal((int)GAME_RESULT.QUIT, res.I("Result"));
			Assert.Equal(0, res.I("stars"));
			Assert.Equal(coins, p.server.State.coins);
			Assert.Equal("Menu", p.scene);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void TappingASquadsCardSelectsItAndASecondTapUsesItsSkill()
	{
		GamePlayer p = Play.Boot();
		try
		{
			OpenStage(p, 1, "1-1");
			Play.Input(p, "HomeMain ConfirmAndPlay x");
			string card;
			UnitObject squad = FirstSquad(p, out card);
			Play.Input(p, card + " OnTap 0");
			Assert.True(squad.flag.selected);

			float power = PlayerManager.instance.power_units;
			Play.Input(p, card + " OnTap 0");
			Assert.NotNull(p.Find("DLGSkillUI"));
			Assert.Equal(0f, Time.timeScale);
			Play.Input(p, "DLGSkillUI DoSkill");
			Assert.Null(p.Find("DLGSkillUI"));
			Assert.Equal(1f, Time.timeScale);
			Assert.True(PlayerManager.instance.power_units < power);
			Assert.NotEmpty(SkillManager.instance.AttackSkill);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void PartyThatJustPlayedADearStageIsRechargedWithCrystalsToPlayItAgain()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.PlayerState s = p.server.State;
			int crystals = s.crystals;
			// 2-1 costs more than half of a full party's stamina (seconds of rest): played and left, it cannot be played again at once.
			OpenStage(p, 2, "2-1");
			Play.Input(p, "HomeMain ConfirmAndPlay x", "HomeMain GUIAction pause", "DLGGamePause Retreat", "DLGConfirmDeny DoConfirm 2");
			Assert.Equal("Menu", p.scene);
			OpenStage(p, 2, "2-1");
			DLGStaminaCharge charge = p.Find("DLGStaminaCharge").GetComponent<DLGStaminaCharge>();
			Assert.Equal(crystals.ToString(), charge.crs_hasV.text);
			Assert.Equal(s.parties[s.defaultParty].Count.ToString(), charge.crs_needV.text);
			Assert.Single(p.server.Requests, r => r.name == "stage_open");

			Play.Input(p, "DLGStaminaCharge Accept x");
			Server.Req req = p.server.Requests.Single(r => r.name == "party_charge");
			Assert.Equal(s.defaultParty + 1, req.I("partyindex"));
			Assert.Equal(2001, req.I("stageID"));
			Assert.Equal(crystals - s.parties[s.defaultParty].Count, s.crystals);
			// The start is tried again and now goes through.
			Assert.Equal(2001, p.server.Requests.Last(r => r.name == "stage_open").I("StageID"));
			Assert.Equal(2, p.server.Requests.Count(r => r.name == "stage_open"));
			Assert.Equal("Game", p.scene);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void StageCostingMoreStaminaThanTheMaximumCannotBeStarted()
	{
		GamePlayer p = Play.Boot();
		try
		{
			MasterStage(p, "areas", 1001)["usestamina"] = (long)(DataManager.inst.KuniPower.maxStam + 1);
			Play.Input(p, "MenuMain RefreshUserData");
			OpenStage(p, 1, "1-1");
			Assert.Equal(LocalStrings.getText("NOT_ENOUGH_STAMINA"), p.Find("DLGConfirm").GetComponent<CommonPopup>().msg_text.text);
			Assert.Null(p.Find("DLGStaminaCharge"));
			Assert.DoesNotContain(p.server.Requests, r => r.name == "stage_open");
			Assert.Equal("Menu", p.scene);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void StarRewardsPopupListsTheRewardsAndTheStarsCollected()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t2", "UIScreenMap OpenRewards x");
			Assert.Contains(p.server.Requests, r => r.name == "stage_reward");
			DLGStageReward pop = p.Find("DLGStageReward").GetComponent<DLGStageReward>();
			int stars = p.server.State.stages.Values.Sum(x => x.stars);
			Assert.Equal(stars.ToString(), pop.total_v.text);
			int rows = ((List<object>)p.server.M["stage_rewards"]).Count;
			Assert.Equal(rows, pop.rewScroll.canvas.transform.childCount);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void DraggingFromASquadOrdersItAlongThePathDrawn()
	{
		GamePlayer p = Play.Boot();
		try
		{
			OpenStage(p, 1, "1-1");
			Play.Input(p, "HomeMain ConfirmAndPlay x");
			string card;
			UnitObject squad = FirstSquad(p, out card);
			Vector3 target = new Vector3(300f, 0f, 150f);
			float before = Vector3.Distance(squad.centerObj.transform.position, target);
			Drag(p, squad.centerObj, target);
			Assert.True(squad.isDragMoving);
			Assert.True(squad.flag.selected);
			p.RunFrames(300);
			Assert.True(Vector3.Distance(squad.centerObj.transform.position, target) < before / 2f);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void PinchingZoomsTheCameraDraggingPansItUpToTheEdgeResetBringsItBackAndSelectingASquadFocusesIt()
	{
		GamePlayer p = Play.Boot();
		try
		{
			OpenStage(p, 1, "1-1");
			Play.Input(p, "HomeMain ConfirmAndPlay x");
			RTSCam3 cam = RTSCam3.instance;
			// The battle's view starts over the front squad on the ground (the stand-in's start pose: height 596.55, pitch 50).
			Vector3 faces = cam.gameStartPosition - new Vector3(0f, 596.55f, 596.55f / Mathf.Tan(50f * Mathf.Deg2Rad));
			Assert.Contains(UnitManager.instance.playerUnits, u => Vector3.Distance(u.spawnPosition, faces) < 1f);
			Assert.InRange(cam.FocusPoint.x, 0f, 1600f);
			Assert.InRange(cam.FocusPoint.z, 0f, 1000f);
			float height = cam.cam_height;
			// Spread fingers zoom in as far as the camera goes (412.7 high); closed, they zoom out.
			Play.Input(p, "pinch 400");
			Assert.Equal(412.7f, cam.cam_height, 0.1f);
			Play.Input(p, "pinch -400");
			Assert.True(cam.cam_height > height);

			// The field follows the finger: a drag far toward +x pans the camera toward -x, as far as the field's edge.
			Vector3 rig = cam._tf.position;
			GameObject ground = GameObject.Find("stage_root").transform.GetChild(0).Find("Terrain").gameObject;
			Drag(p, ground, ground.transform.position + new Vector3(5000f, 0f, 0f));
			p.RunFrames(30);
			Assert.True(rig.x - cam._tf.position.x > 100f);
			Assert.InRange(cam.FocusPoint.x, 0f, 200f);

			// The reset moves the camera back onto its rig, then gives the input back (checked then: the battle's shakes
			// move the camera again).
			Assert.True(cam._camtf.localPosition.magnitude > 50f);
			p.Send("HomeMain GUIAction camreset");
			Assert.True(p.RunUntil(() => cam.enabled, 120));
			Assert.True(cam._camtf.localPosition.magnitude < 1f);

			string card;
			UnitObject squad = FirstSquad(p, out card);
			Play.Input(p, card + " OnTap 0");
			Assert.True(Vector3.Distance(squad.centerObj.transform.position, cam.FocusPoint) < 1f);
		}
		finally { p.Stop(); }
	}
}
