using System;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class NavTests
{
	readonly ITestOutputHelper o;
	public NavTests(ITestOutputHelper o) { this.o = o; }

	static void TapObject(GamePlayer p, GameObject go)
	{
		EngineLoop.FingerDown(go, go.transform.position);
		EngineLoop.Step();
		EngineLoop.FingerUp();
		EngineLoop.Step();
		p.Settle();
	}

	void Dump(string what)
	{
		MenuMain m = MenuMain.inst;
		o.WriteLine(what + ": screen " + (m.curScreen == null ? "null" : m.curScreen.GetType().Name) + " loaded " + typeof(MenuMain).GetField("loadedScreen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(m) + " popups " + string.Join(",", UnityEngine.Object.FindObjectsOfType<CommonPopup>().Where(c => !(c is DLGRateUs)).Select(c => c.GetType().Name + ":" + (c.msg_text != null ? c.msg_text.text : ""))));
	}

	[Fact]
	public void Scratch()
	{
		GamePlayer p = Play.Boot();
		try
		{
			MenuMain m = MenuMain.inst;
			UIScreenHome h = m.curScreen as UIScreenHome;
			var blocks = UnityEngine.Object.FindObjectsOfType<KuniGridBlock>();
			o.WriteLine("blocks " + blocks.Length + " slots " + string.Join(",", blocks.Where(b => b.build != null).Select(b => b.name + ":" + b.slot + ":" + b.build.data.name)));
			Dump("start");
			Play.Input(p, "tap block20");
			Dump("tap20");
			var rows = UnityEngine.Object.FindObjectsOfType<xUIButton>().Where(b => b.name.StartsWith("build_list_base")).ToArray();
			o.WriteLine("rows " + string.Join(",", rows.Select(r => r.transform.Find("name").GetComponent<shadowText>().text)));
			GameObject vault = rows.First(r => r.transform.Find("name").GetComponent<shadowText>().text == "Gold Vault").gameObject;
			TapObject(p, vault);
			Dump("tapvault");
			Play.Input(p, "DLGConfirmBuildPurchase DoPurchase 1");
			Dump("purchase");
			o.WriteLine(string.Join(" ", p.server.Requests.Select(r => r.name)));
			o.WriteLine("server " + string.Join(",", p.server.State.buildings.Select(b => b.build_id + "@" + b.kuni_slot + " L" + b.level + " s" + b.state)) + " coins " + p.server.State.coins + " lumber " + p.server.State.lumber);
			var b20 = blocks.First(b => b.slot == 20);
			o.WriteLine("block20 " + (b20.build == null ? "empty" : b20.build.data.name + " state " + b20.build.userDat.state));
		}
		finally { p.Stop(); }
	}

	string Srv(GamePlayer p)
	{
		var s = p.server.State;
		return "server " + string.Join(",", s.buildings.Select(b => b.build_id + "@" + b.kuni_slot + " L" + b.level + " s" + b.state)) + " coins " + s.coins + " lumber " + s.lumber + " cry " + s.crystals + " | client coins " + DataManager.inst.coins + " lumber " + DataManager.inst.lumber + " cry " + DataManager.inst.crystals;
	}

	[Fact]
	public void Scratch2()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int n0 = p.server.Requests.Count;
			Action req = () => { o.WriteLine("  req " + string.Join(" ", p.server.Requests.Skip(n0).Select(r => r.name))); n0 = p.server.Requests.Count; };
			o.WriteLine(Srv(p));
			Play.Input(p, "tap block0");
			Dump("tap0");
			o.WriteLine("menu " + string.Join(",", GameObject.Find("kuniM") == null ? new string[0] : new string[0]));
			Play.Input(p, "ScreenHome KuniMenu lv");
			Dump("lv");
			Play.Input(p, "DLGBuildUpgrade DoUpgrade");
			Dump("upgrade"); req(); o.WriteLine(Srv(p));
			Play.Input(p, "tap block0");
			Play.Input(p, "ScreenHome KuniMenu now");
			Dump("now");
			Play.Input(p, "DLGBuildConfirmNow DoNow");
			Dump("donow"); req(); o.WriteLine(Srv(p));
			Play.Input(p, "tap block2");
			Dump("collect"); req(); o.WriteLine(Srv(p));
			Play.Input(p, "tap block0", "ScreenHome KuniMenu collectall");
			Dump("collectall"); req(); o.WriteLine(Srv(p));
			Play.Input(p, "tap block3", "ScreenHome KuniMenu move", "tap block30");
			Dump("move"); req(); o.WriteLine(Srv(p));
			Play.Input(p, "tap block4", "ScreenHome KuniMenu info");
			Dump("info");
			Play.Input(p, "DLGBuildDetail Close x");
			Play.Input(p, "tap block4", "ScreenHome KuniMenu ex");
			Dump("ex");
			Play.Input(p, "DLGConfirmDeny DoConfirm 2");
			Dump("ex2"); req(); o.WriteLine(Srv(p));
			Play.Input(p, "ScreenHome AddShield");
			Dump("shield");
			Play.Input(p, "DLGPurchaseShield BuyShield 1");
			Dump("shield2"); req(); o.WriteLine(Srv(p) + " shield " + p.server.State.shieldUntil + " client " + DataManager.inst.shield);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void Scratch3()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int n0 = p.server.Requests.Count;
			Action req = () => { o.WriteLine("  req " + string.Join(" ", p.server.Requests.Skip(n0).Select(r => r.name))); n0 = p.server.Requests.Count; };
			foreach (string t in new[] { "t2", "t3", "t4", "t5", "t6", "t1" })
			{
				Play.Input(p, "MenuMain GUIAction " + t);
				Dump(t);
			}
			Play.Input(p, "MenuMain GUIAction t4", "MenuMain GUIAction t2", "MenuMain GoBack 0");
			Dump("back1");
			Play.Input(p, "MenuMain GoBack 0");
			Dump("back2");
			Play.Input(p, "MenuMain GoBack 0");
			Dump("back3");
			var sw = new System.IO.StringWriter();
			var old = Console.Out; Console.SetOut(sw);
			Play.Input(p, "MenuMain GUIAction t8");
			Console.SetOut(old);
			o.WriteLine("t8 out: " + sw.ToString());
			req();
			// resume
			p.server.State.coins = 100;
			Play.Input(p, "DataControl OnApplicationPause True");
			Dump("resume"); req(); o.WriteLine(Srv(p));
			// shortfall
			Play.Input(p, "tap block20");
			var rows = UnityEngine.Object.FindObjectsOfType<xUIButton>().Where(b => b.name.StartsWith("build_list_base")).ToArray();
			o.WriteLine("rows " + rows.Length + " builder " + DataManager.inst.KuniPower.kuni_builder + " busy " + DataManager.inst.KuniPower.kuni_builder_busy);
			var row = rows.First(r => r.transform.Find("name").GetComponent<shadowText>().text == "Lumber Shed");
			o.WriteLine("row active " + row.gameObject.activeInHierarchy + " enabled " + row.enabled + " tap " + (row.doOnTap != null) + " layer " + row.gameObject.layer);
			o.WriteLine("sel " + (((UIScreenHome)MenuMain.inst.curScreen).selBlock == null ? "null" : ((UIScreenHome)MenuMain.inst.curScreen).selBlock.name) + " screens " + UnityEngine.Object.FindObjectsOfType<UIScreenHome>().Length + " lists " + UnityEngine.Object.FindObjectsOfType<DLGBuildList>().Length);
			o.WriteLine("limit " + string.Join(",", DataMaster.instance.userData.kuniData.buildLimit.Select(kv => kv.Key + "=" + kv.Value.current + "/" + kv.Value.max)));
			row.OnTap(0);
			o.WriteLine("bwc0 " + UnityEngine.Object.FindObjectsOfType<DLGBuyWithCrystal>().Length + " coins " + DataManager.inst.coins);
			p.Settle();
			Dump("short");
			o.WriteLine("bwc " + (p.Find("DLGBuyWithCrystal") != null) + " " + UnityEngine.Object.FindObjectsOfType<DLGBuyWithCrystal>().Length);
			Play.Input(p, "DLGBuyWithCrystal DoCrystalPurchase");
			Dump("short2"); req(); o.WriteLine(Srv(p));
			var ob = p.server.State.buildings.First(b => b.kuni_slot == 20);
			ob.finishAt = DateTime.UtcNow.AddSeconds(-1);
			var blk = UnityEngine.Object.FindObjectsOfType<KuniGridBlock>().First(b => b.slot == 20);
			o.WriteLine("kansei after " + p.RunUntil(() => blk.isKansei, 4000) + " frame " + p.frame);
			Play.Input(p, "tap block20");
			Dump("kansei"); req(); o.WriteLine(Srv(p));
			// route
			GameCurrentData.ReloadUserData = true;
			GameCurrentData.NextArea = 1;
			Application.LoadLevel("Menu");
			p.Settle();
			Dump("route"); req(); o.WriteLine(string.Join(",", p.scenes));
		}
		finally { p.Stop(); }
	}
}
