/*
 * Each test boots its own GamePlayer, sends input strings through Play.Input, then checks the
 * scene name, the requests the server recorded and the server's player state, stopping the player
 * in finally. The visit tests go through a profile into another village and back home. The defense
 * tests open the defense scene, then edit, save or cancel, and reopen it to see what GET_DEFENSE
 * brings back. Squads and Tower read the live defense scene, so they work only after SetDefense
 * has opened it.
 */
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

// Set defense, and visit another player's village.
public class DefenseTests
{
	// A profile's village button takes the player to that player's village, built from MEMBER_PROFILE (visit=1).
	[Fact]
	public void VisitShowsTheOtherPlayersVillage()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain OpenProfile 200001", "DLGProfile GoVillage");
			Assert.Equal("Visit", p.scene);
			// Last takes the most recent member_profile request; its id and visit flag below show
			// it is the one that built the visited village.
			Server.Req req = p.server.Requests.Last(r => r.name == "member_profile");
			Assert.Equal("200001", req.S("id"));
			Assert.Equal("1", req.S("visit"));
			Assert.NotNull(Play.Get<UIScreenVisitHome>(p));
			Assert.Equal("Aldric", VisitMain.inst.Header.T_name.text);
			// Only grid blocks holding a building count; the ids are sorted so the comparison does
			// not depend on scene order.
			int[] shown = Object.FindObjectsOfType<KuniGridBlock>().Where(b => b.build != null).Select(b => b.build.userDat.build_id).OrderBy(i => i).ToArray();
			Assert.Equal(new[] { 30, 32, 50 }, shown);
			Assert.True(Object.FindObjectsOfType<KuniGridBlock>().Where(b => b.build != null).All(b => b.isShowOnly));
		}
		finally { p.Stop(); }
	}

	// Inspect a building there, open the player's profile, go home.
	[Fact]
	public void VisitInspectProfileAndReturnHome()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// The block must be tapped before kuni_info OnTap, which then opens the detail of the
			// building on that block.
			Play.Input(p, "MenuMain OpenProfile 200002", "DLGProfile GoVillage", "tap block0", "kuni_info OnTap 0");
			DLGBuildDetail detail = Play.Get<DLGBuildDetail>(p);
			Assert.NotNull(detail);
			// The name comes from master data for build id 30, and only the prefix is checked
			// because the level follows it.
			Assert.StartsWith(DataMaster.instance.kuniData.GetBuildById(30).name + " Lv.", detail.V_name.text);

			Play.Input(p, "DLGBuildDetail Close 0", "VisitMain OpenMyProfile");
			DLGProfile profile = Play.Get<DLGProfile>(p);
			Assert.Equal("Brina", profile.T_name.text);
			// The change button is hidden because the profile belongs to the visited player, not
			// to this one.
			Assert.False(profile.change_btn.gameObject.activeSelf);

			// The count is taken before going home, so the check after it proves the return sent
			// no new member_profile request.
			int profiles = p.server.Requests.Count(r => r.name == "member_profile");
			Play.Input(p, "DLGProfile Close 0", "VisitMain ReturnToHome");
			Assert.Equal("Menu", p.scene);
			Assert.Equal(profiles, p.server.Requests.Count(r => r.name == "member_profile"));
			Assert.NotNull(Play.Get<UIScreenHome>(p));
			Assert.Equal(p.server.State.nickname, DataManager.inst.nickname);
		}
		finally { p.Stop(); }
	}

	/// <summary>
	/// Units are indexed by slot minus one, and null entries are empty slots.
	/// </summary>
	static UnitObject[] Squads()
	{
		return DefenseMain.inst.defense_party.units;
	}

	/// <summary>
	/// First throws when no tower with that clone name is in the scene, which fails the test.
	/// </summary>
	static MapBuilding Tower(int towerId)
	{
		return Object.FindObjectsOfType<MapBuilding>().First(b => b.name == "tower_" + towerId + "(Clone)");
	}

	// The home screen's defense button fetches the saved defense and opens the defense scene with its towers and squads.
	[Fact]
	public void SetDefenseOpensTheSavedDefense()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.PlayerState s = p.server.State;
			Play.Input(p, "UIScreenHome SetDefense");
			Assert.Contains(p.server.Requests, r => r.name == "get_defense");
			Assert.Equal("SetDefense", p.scene);
			Assert.NotNull(DefenseMain.inst);
			Assert.Equal(2, DataMaster.instance.defenseData.towers.Count);
			Assert.True(Tower(1).transform.position.x > GridManager.instance.gridW / 2);
			Assert.True(Tower(4).transform.position.x > GridManager.instance.gridW / 2);
			UnitObject[] squads = Squads();
			Assert.Equal(s.defenders.Count, squads.Count(u => u != null));
			foreach (Server.Defender d in s.defenders)
			{
				// Server slots start at 1 and arrays at 0, so slot 1 reads index 0.
				UnitObject u = squads[d.slot - 1];
				Assert.Equal(d.member_char_id, DefenseMain.inst.defense_party.cards[d.slot - 1].uniqueID);
				// The server's start_y is the scene's z; y stays 0.
				Assert.Equal(new Vector3(d.start_x, 0, d.start_y), u.transform.position);
			}
		}
		finally { p.Stop(); }
	}

	// Move a tower, put a squad in an empty slot, draw a squad's route and set its speed and delay, save; the next
	// GET_DEFENSE brings back what was saved.
	[Fact]
	public void EditedDefenseIsSavedAndComesBack()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.PlayerState s = p.server.State;
			Play.Input(p, "UIScreenHome SetDefense", "drag tower_4(Clone) 1160 0 760");
			// Dropped at 1160,760, the tower is expected at 1150,750, so placement moves it off
			// the raw drag point.
			Assert.Equal(new Vector3(1150, 0, 750), Tower(4).transform.position);

			// Index 2 is the third slot; tapping card 5 must fill it and close the character list.
			Play.Input(p, "UIDefenseParty SetIcon 2");
			Object.FindObjectsOfType<UICard>().First(c => c.card != null && c.card.uniqueID == 5).OnTap(0);
			p.Settle();
			Assert.Null(Play.Get<DLGCharList>(p));
			Assert.NotNull(Squads()[2]);
			Assert.Equal(5u, DefenseMain.inst.defense_party.cards[2].uniqueID);

			// UnitObj1 is the squad in index 1, dragged by its drop icon.
			Play.Input(p, "drag UnitObj1/griddropicon(Clone) 1110 0 260");
			Assert.Equal(new Vector3(1100, 0, 250), Squads()[1].transform.position);

			Vector3 sp = DefenseMain.inst.speed_slider.transform.position;
			Vector3 dp = DefenseMain.inst.delay_slider.transform.position;
			// In route mode, dragging UnitObj0 draws a route ending at 1000,0,800; the speed
			// slider moves 50 left and the delay slider 50 right.
			Play.Input(p, "DefenseMain SetMode route", "drag UnitObj0 1000 0 800",
				"drag speed_slider " + (sp.x - 50) + " " + sp.y + " " + sp.z, "drag delay_slider " + (dp.x + 50) + " " + dp.y + " " + dp.z);
			UnitObject squad = Squads()[0];
			// Another squad with a lower top speed selected, then this one again: it keeps its own speed.
			float set = squad.goPathSpeed;
			// The other squad's top speed is below the chosen speed, so reselecting it would lower
			// this squad's speed if the slider were shared.
			Assert.True(set > Squads()[1].originalSpeed);
			Play.Input(p, "tap UnitObj1", "tap UnitObj0");
			Assert.Equal(set, squad.goPathSpeed);
			string path = squad.DragPathToString();
			Assert.EndsWith("1000:0:800", path);
			Assert.NotEqual(10, (int)squad.goPathSpeed);
			Assert.True(squad.goPathSpeed <= squad.originalSpeed);
			Assert.True(squad.goPathDelay > 0);
			// Cast to int because the saved defender stores speed and delay as whole numbers.
			int speed = (int)squad.goPathSpeed, delay = (int)squad.goPathDelay;
			uint first = DefenseMain.inst.defense_party.cards[0].uniqueID;

			Play.Input(p, "DefenseMain Save");
			Assert.Equal("Menu", p.scene);
			Server.Req save = p.server.Requests.Single(r => r.name == "save_defense");
			Assert.Equal(path, save.S("path_0"));
			// Three defenders now, since slot 3 was filled with card 5.
			Assert.Equal(3, s.defenders.Count);
			Server.Defender saved = s.defenders.Single(d => d.slot == 1);
			Assert.Equal(first, saved.member_char_id);
			Assert.Equal(path, saved.mpath);
			Assert.Equal(speed, saved.speed);
			Assert.Equal(delay, saved.delay);
			Assert.Equal(5u, s.defenders.Single(d => d.slot == 3).member_char_id);
			Assert.Equal(1100f, s.defenders.Single(d => d.slot == 2).start_x);
			Assert.Equal(250f, s.defenders.Single(d => d.slot == 2).start_y);

			// Reopening must send a second get_defense and rebuild the scene from what was saved.
			Play.Input(p, "UIScreenHome SetDefense");
			Assert.Equal(2, p.server.Requests.Count(r => r.name == "get_defense"));
			defenseCharDataObject back = DataMaster.instance.defenseData.defenders.Single(d => d.slot == 1);
			Assert.Equal(path, back.mpath);
			Assert.Equal(speed, (int)back.speed);
			Assert.Equal(delay, (int)back.delay);
			Assert.Equal(new Vector3(1150, 0, 750), Tower(4).transform.position);
			Assert.Equal(5u, DefenseMain.inst.defense_party.cards[2].uniqueID);
			Assert.Equal(speed, (int)Squads()[0].goPathSpeed);
		}
		finally { p.Stop(); }
	}

	// Cancel: back to the menu, nothing sent, nothing changed.
	[Fact]
	public void CancelLeavesTheDefenseAsItWas()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.PlayerState s = p.server.State;
			float x = s.defenders[0].start_x;
			// The tower move before Cancel must never reach the server.
			Play.Input(p, "UIScreenHome SetDefense", "drag tower_4(Clone) 1160 0 760", "DefenseMain Cancel");
			Assert.Equal("Menu", p.scene);
			Assert.DoesNotContain(p.server.Requests, r => r.name == "save_defense");
			Assert.Empty(s.towerPlaces);
			Assert.Equal(x, s.defenders[0].start_x);
		}
		finally { p.Stop(); }
	}

	// A slot at or above the town's slot count is locked: the game's own message, no character list.
	[Fact]
	public void LockedDefenseSlotSaysSo()
	{
		GamePlayer p = Play.Boot();
		try
		{
			// Slots are indexed from 0, so the index equal to kuni_slots is the first locked one.
			Play.Input(p, "UIScreenHome SetDefense", "UIDefenseParty SetIcon " + DataManager.inst.KuniPower.kuni_slots);
			Assert.Null(Play.Get<DLGCharList>(p));
			// Newlines in the popup text become spaces before comparing with the localized string.
			Assert.Equal(LocalStrings.getText("RELEASED_EXPLAIN"), p.Find("DLGConfirm").GetComponent<CommonPopup>().msg_text.text.Replace("\n", " "));
		}
		finally { p.Stop(); }
	}
}
