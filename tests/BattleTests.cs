using System;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

// Jobs J31-J33, J40-J42 (stages, events and their party) and G1, G3-G13 (the battle in scene Game).
public class BattleTests
{
	[Fact]
	public void Probe()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t2", "area1 OnTap 0");
			Console.WriteLine("popup " + (p.Find("DLGStageSelect") != null));
			GameObject row = UnityEngine.Object.FindObjectsOfType<xUIButton>().Select(b => b.gameObject).FirstOrDefault(g => g.name.StartsWith("stage_base") && g.transform.Find("label").GetComponent<shadowText>().text == "1-1");
			Console.WriteLine("row " + (row != null));
			row.GetComponent<xUIButton>().OnTap(0);
			p.Settle();
			Console.WriteLine("screen " + (p.Find("UIScreenSelectParty") != null));
			Play.Input(p, "UIScreenSelectParty StartBattle");
			Console.WriteLine("scene " + p.scene + " state " + (HomeMain.home == null ? "-" : HomeMain.home.game_state.ToString()));
			HomeMain h = HomeMain.home;
			Console.WriteLine("t " + h.load_level_t + " paused " + h.isGamePaused + " en " + h.enabled + " act " + h.gameObject.activeInHierarchy + " frame " + p.frame + " ts " + Time.timeScale + " dt " + Time.deltaTime);
			Play.Input(p, "HomeMain ConfirmAndPlay x");
			Console.WriteLine("state " + HomeMain.home.game_state);
			p.RunUntil(() => HomeMain.home.game_state == GAME_STATE.PLAY, 3000);
			Console.WriteLine("state " + HomeMain.home.game_state);
			Play.Input(p, "HomeMain GUIAction autoOn");
			p.RunUntil(() => HomeMain.home.game_state != GAME_STATE.PLAY, 20000);
			Console.WriteLine("state " + HomeMain.home.game_state + " result " + HomeMain.home.result + " time " + HomeMain.home.GameTimeRemain);
		}
		finally { p.Stop(); }
	}
}
