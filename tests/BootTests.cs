using System.Linq;
using Player;
using UnityEngine;
using Xunit;

// Jobs B1, B2, B6: the boot from the Boot scene to the menu.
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

	[Fact]
	public void SavedBattleResultIsResentOnceAtBootAndSecondBootSkipsTheDownload()
	{
		string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "boot-" + System.Guid.NewGuid().ToString("N"));
		GamePlayer p = Play.Boot(dataFolder: folder);
		stageResultParam prm = new stageResultParam();
		prm.StageID = 3;
		prm.SetParams();
		prm.SaveParams((int)DataRequest.REQUEST_NAME.STAGE_RESULT);
		p.Stop();

		p = Play.Boot(dataFolder: folder);
		try
		{
			Server.Req resent = p.server.Requests.Single(r => r.name == "stage_result");
			Assert.Equal("3", resent.S("StageID"));
			Assert.Equal(p.server.State.access_token, resent.S("access_token"));
			Assert.Equal(-1, PlayerPrefs.GetInt("SERVER_SAVED_REQUEST", -1));
			Assert.DoesNotContain(p.server.Requests, r => r.name == "download_list");
			Assert.Equal("Menu", p.scene);
		}
		finally { p.Stop(); System.IO.Directory.Delete(folder, true); }
	}
}
