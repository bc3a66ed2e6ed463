using System.Linq;
using Player;
using UnityEngine;
using Xunit;

// Jobs J16/D1-D5 (set defense) and J69/V1-V4 (visit another player's village).
public class DefenseTests
{
	// J69/V1: a profile's village button takes the player to that player's village, built from MEMBER_PROFILE (visit=1).
	[Fact]
	public void VisitShowsTheOtherPlayersVillage()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain OpenProfile 200001", "DLGProfile GoVillage");
			Assert.Equal("Visit", p.scene);
			Server.Req req = p.server.Requests.Last(r => r.name == "member_profile");
			Assert.Equal("200001", req.S("id"));
			Assert.Equal("1", req.S("visit"));
			Assert.NotNull(Play.Get<UIScreenVisitHome>(p));
			Assert.Equal("Aldric", VisitMain.inst.Header.T_name.text);
			int[] shown = Object.FindObjectsOfType<KuniGridBlock>().Where(b => b.build != null).Select(b => b.build.userDat.build_id).OrderBy(i => i).ToArray();
			Assert.Equal(new[] { 30, 34, 50 }, shown);
			Assert.True(Object.FindObjectsOfType<KuniGridBlock>().Where(b => b.build != null).All(b => b.isShowOnly));
		}
		finally { p.Stop(); }
	}

	// V2-V4: inspect a building there, open the player's profile, go home.
	[Fact]
	public void VisitInspectProfileAndReturnHome()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain OpenProfile 200002", "DLGProfile GoVillage", "tap block0", "ScreenVisitHome KuniMenu info");
			DLGBuildDetail detail = Play.Get<DLGBuildDetail>(p);
			Assert.NotNull(detail);
			Assert.StartsWith(DataMaster.instance.kuniData.GetBuildById(30).name + " Lv.", detail.V_name.text);

			Play.Input(p, "DLGBuildDetail Close 0", "VisitMain OpenMyProfile");
			DLGProfile profile = Play.Get<DLGProfile>(p);
			Assert.Equal("Brina", profile.T_name.text);
			Assert.False(profile.change_btn.gameObject.activeSelf);

			int profiles = p.server.Requests.Count(r => r.name == "member_profile");
			Play.Input(p, "DLGProfile Close 0", "VisitMain ReturnToHome");
			Assert.Equal("Menu", p.scene);
			Assert.Equal(profiles, p.server.Requests.Count(r => r.name == "member_profile"));
			Assert.NotNull(Play.Get<UIScreenHome>(p));
			Assert.Equal(p.server.State.nickname, DataManager.inst.nickname);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void ExploreDefense()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "UIScreenHome SetDefense");
			System.Console.WriteLine("scene " + p.scene + " inst " + (DefenseMain.inst != null));
			System.Console.WriteLine("towers " + DataMaster.instance.defenseData.towers.Count + " defenders " + DataMaster.instance.defenseData.defenders.Count);
			foreach (MapBuilding b in BuildingManager.instance.GetAllTargets(CHAR_SIDE.ENEMY)) System.Console.WriteLine(" bld " + b.name + " " + b.Tower_id + " at " + b.transform.position + " grids " + b.grids.Count);
			Play.Input(p, "UIDefenseParty SetIcon 0");
			System.Console.WriteLine("charlist " + (Play.Get<DLGCharList>(p) != null));
			Object.FindObjectsOfType<UICard>().First(c => c.card != null && c.card.uniqueID == 1).OnTap(0);
			p.Settle();
			UIDefenseParty party = DefenseMain.inst.defense_party;
			System.Console.WriteLine("unit0 " + (party.units[0] != null) + " card " + (party.cards[0] != null ? party.cards[0].uniqueID.ToString() : "-"));
			if (party.units[0] != null) System.Console.WriteLine(" at " + party.units[0].transform.position + " center " + party.units[0].centerObj.transform.position);
			Play.Input(p, "DefenseMain Save");
			System.Console.WriteLine("scene " + p.scene);
			foreach (Server.Req r in p.server.Requests.Where(r => r.name == "save_defense")) System.Console.WriteLine(string.Join("&", r.form.Select(kv => kv.Key + "=" + kv.Value)));
		}
		finally { p.Stop(); }
	}
}
