using System;
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

// The bonus stage, and the catapult and slinger in battle.
public class BonusStageTests
{
	static void TapButton(GamePlayer p, xUIButton b)
	{
		b.OnTap(0);
		p.Settle();
	}

	// The map's event list, the event's banner, the stage row of that label.
	static void OpenEventRow(GamePlayer p, string label)
	{
		Play.Input(p, "MenuMain GUIAction t2", "UIScreenMap OpenEvents x");
		TapButton(p, UnityEngine.Object.FindObjectsOfType<xUIButton>().First(b => b.name.StartsWith("event_base")));
		TapButton(p, UnityEngine.Object.FindObjectsOfType<xUIButton>().First(b => b.name.StartsWith("stage_base")
			&& b.transform.Find("label").GetComponent<shadowText>().text == label));
	}

	// The player's catapult (building 44, level 1) and slinger (55) stand in the village from the start.
	[Fact]
	public void BonusStageOpensWithoutAPartyAndRunsInGoldShootMode()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int coins = p.server.State.coins;
			OpenEventRow(p, "EX-2");
			UIScreenBonusStage screen = p.Find("UIScreenBonusStage").GetComponent<UIScreenBonusStage>();
			Assert.Equal("1", screen.att_lv.text);
			Assert.Equal("250", screen.hutGold[1].text);
			Assert.Equal("600", screen.hutHP[1].text);

			Play.Input(p, "UIScreenBonusStage StartBattle");
			Server.Req open = p.server.Requests.Single(r => r.name == "event_open");
			Assert.Equal(9102, open.I("EventID"));
			Assert.Equal(-1, open.I("PartyID"));
			Assert.Equal("Game", p.scene);
			Assert.Equal(GAME_MODE.GOLDSHOOT, HomeMain.home.game_mode);
			// Gold shoot: ten catapult shots on a one-second reload, no auto-battle, no slinger.
			Assert.Equal(10, HomeMain.home.catapult.nShots);
			Assert.Equal("10", HomeMain.home.catapultFire.numshot.text);
			Assert.False(HomeMain.home.AutoOn.activeSelf);
			Assert.Null(HomeMain.home.slinger);
			Play.Input(p, "HomeMain ConfirmAndPlay x");
			Assert.Equal(GAME_STATE.PLAY, HomeMain.home.game_state);

			// Ten shots at the level-1 gold hut destroy it: its 100 gold is the bonus. The stage ends with the last shot.
			SiegeCatapult cat = HomeMain.home.catapult;
			GoldBonusBuilding hut = BuildingManager.instance.GetAllTargets(CHAR_SIDE.ATTACKER).OfType<GoldBonusBuilding>().First(b => b.Level == 1);
			while (cat.nShots > 0)
			{
				Assert.True(p.RunUntil(() => { p.Send("HomeMain GUIAction catapultopen"); return HomeMain.home.catapultFire.pullStart.activeInHierarchy; }, 600));
				PullSpring(p, HomeMain.home.catapultFire, -250f, 0f);
				Assert.True(p.RunUntil(() => !cat.isFiring || cat.nShots == 0, 600));
			}
			Assert.True(p.RunUntil(() => p.Find("DLGGameResult") != null, 600));
			Assert.Equal(BUILDING_STATE.DESTROYED, hut.state);
			Assert.Equal(100, HomeMain.home.BonusGoldGet);
			Assert.Equal(GAME_RESULT.WIN, HomeMain.home.result);
			Play.Input(p, "DLGGameResult EndStage x");
			Assert.Equal(100, p.server.Requests.Single(r => r.name == "event_result").I("bonusGold"));
			Assert.Equal(coins + 300 + 100, p.server.State.coins);
		}
		finally { p.Stop(); }
	}

	// The ore bonus stage (game mode 10) opens UIScreenBonusStage2 with the player's slinger, which has ten shots there.
	[Fact]
	public void OreBonusStageRunsWithTheSlinger()
	{
		GamePlayer p = Play.Boot();
		try
		{
			OpenEventRow(p, "EX-3");
			UIScreenBonusStage2 screen = p.Find("UIScreenBonusStage2").GetComponent<UIScreenBonusStage2>();
			Assert.Equal("1", screen.att_lv.text);
			Play.Input(p, "UIScreenBonusStage2 StartBattle", "HomeMain ConfirmAndPlay x");
			Assert.Equal(GAME_MODE.ORESHOOT, HomeMain.home.game_mode);
			Assert.Equal(10, HomeMain.home.slinger.nShots);
			Assert.Null(HomeMain.home.catapult);
			Assert.Equal(3, BuildingManager.instance.GetAllTargets(CHAR_SIDE.ATTACKER).OfType<OreBonusBuilding>().Count());
		}
		finally { p.Stop(); }
	}

	// The player's finger on the catapult's pull spring: down on its grip, pulled back by (dx, dy) GUI points over ten
	// frames and let go (the spring takes screen points, which are GUI points less its toCenter).
	internal static void PullSpring(GamePlayer p, CatapultUI ui, float dx, float dy)
	{
		xUIPullSpring spring = ui.pullSpring;
		Vector2 grip = new Vector2(ui.pullStart.transform.position.x, ui.pullStart.transform.position.y) - spring.toCenter;
		spring.OnTouchDown(0, grip);
		p.RunFrames(1);
		for (int i = 1; i <= 10; i++)
		{
			spring.OnTouchMove(0, grip + new Vector2(dx, dy) * (i / 10f));
			p.RunFrames(1);
		}
		spring.OnTouchUp(0, grip + new Vector2(dx, dy), TapType.SINGLE);
	}

	[Fact]
	public void CatapultShotIsPulledFromTheSpringAndLandsOnTheEnemyCastle()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t2", "area1 OnTap 0");
			TapButton(p, UnityEngine.Object.FindObjectsOfType<xUIButton>().First(b => b.name.StartsWith("stage_base")
				&& b.transform.Find("label").GetComponent<shadowText>().text == "1-1"));
			Play.Input(p, "UIScreenSelectParty StartBattle", "HomeMain ConfirmAndPlay x");
			Assert.Equal(GAME_MODE.BASE, HomeMain.home.game_mode);
			SiegeCatapult cat = HomeMain.home.catapult;
			CatapultUI ui = HomeMain.home.catapultFire;
			Assert.Equal(3, cat.nShots);
			MapBuilding castle = BuildingManager.instance.GetTargetHomeBase(CHAR_SIDE.ATTACKER);
			float hp = castle.hp;

			// The catapult loads for its level's reload time (10 s); the player taps its button until its panel opens
			// with the pull grip.
			Assert.True(p.RunUntil(() => { Play.Input(p, "HomeMain GUIAction catapultopen"); return ui.pullStart.activeInHierarchy; }, 1200));
			Assert.True(cat.selected);
			// Pulled straight back from the castle: the hit marker lies in front of the castle, the rock flies.
			PullSpring(p, ui, -325f, 0f);
			Assert.Equal(2, cat.nShots);
			Assert.Equal("2", ui.numshot.text);
			Assert.True(cat.isFiring);
			Assert.Equal(castle.center.z, cat.target_hit_area.transform.position.z, 1);
			Assert.True(p.RunUntil(() => !cat.isFiring, 600));
			// The rock lands on the castle's ground and its blast takes hit points off the castle.
			Assert.Equal(0f, cat.rocks[0].transform.position.y);
			Assert.True(Vector3.Distance(cat.rocks[0].transform.position, castle.center) < cat.explosiveRange);
			Assert.True(p.RunUntil(() => castle.hp < hp, 120));
		}
		finally { p.Stop(); }
	}
}
