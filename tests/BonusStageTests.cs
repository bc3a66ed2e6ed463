using System;
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

// Jobs J33 (the bonus stage) and G7 (the catapult and slinger in battle).
public class BonusStageTests
{
	// Gives the player a catapult (building 44) at that level on a free plot and reloads the player's data.
	static void GiveCatapult(GamePlayer p, int level)
	{
		Server.PlayerState s = p.server.State;
		s.buildings.Add(new Server.OwnedBuilding { member_build_id = s.nextBuildId++, build_id = 44, kuni_slot = 20, level = level, collectedAt = Server.GameServer.Now });
		Play.Input(p, "MenuMain RefreshUserData");
	}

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

	[Fact]
	public void BonusStageOpensWithoutAPartyAndRunsInGoldShootMode()
	{
		GamePlayer p = Play.Boot();
		try
		{
			GiveCatapult(p, 2);
			OpenEventRow(p, "EX-2");
			UIScreenBonusStage screen = p.Find("UIScreenBonusStage").GetComponent<UIScreenBonusStage>();
			Assert.Equal("2", screen.att_lv.text);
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
		}
		finally { p.Stop(); }
	}

	// The player's finger on the catapult's pull spring: down on its grip, pulled back by (dx, dy) GUI points over ten
	// frames and let go (the spring takes screen points, which are GUI points less its toCenter).
	static void PullSpring(GamePlayer p, CatapultUI ui, float dx, float dy)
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
			GiveCatapult(p, 1);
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
