using System.Linq;
using Player;
using UnityEngine;
using Xunit;

// Gacha, shop and characters, from the menu's character and gacha tabs.
public class CharTests
{
	static string Label(GamePlayer p, string owner, string child)
	{
		return p.Find(owner).transform.Find(child).GetComponent<shadowText>().text;
	}

	static string Message(GamePlayer p, string popup)
	{
		return p.Find(popup).GetComponent<CommonPopup>().msg_text.text;
	}

	// A message without its spacing: the game wraps long messages at its own width.
	static string Words(string text)
	{
		return text.Replace("\n", "").Replace(" ", "");
	}

	static xUIScreen Screen(GamePlayer p)
	{
		return MenuMain.inst.curScreen;
	}

	// A tap on the card of that character in the list on screen (the cards carry no names of their own).
	static void TapCard(GamePlayer p, uint uid)
	{
		Card(uid).OnTap(0);
		p.Settle();
	}

	static UICard Card(uint uid)
	{
		return Object.FindObjectsOfType<UICard>().First(c => c.card != null && c.card.uniqueID == uid);
	}

	static Server.OwnedChar Char(GamePlayer p, uint uid)
	{
		return p.server.State.chars.FirstOrDefault(c => c.uniqueID == uid);
	}

	// One draw for guild points: the drawn character joins the list, its detail opens, closing it goes back to the gacha.
	[Fact]
	public void GachaPointDrawAddsTheCharacterAndPaysThePoints()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.PlayerState s = p.server.State;
			int points = s.guild_point, count = s.chars.Count;
			Play.Input(p, "MenuMain GUIAction t4", "UIScreenGacha OpenGachaConfirm 1", "DLGGachaConfirm RequestGacha");
			Assert.Equal(points - 100, s.guild_point);
			Assert.Equal(points - 100, (int)DataManager.inst.guild_point);
			Assert.Equal(count + 1, s.chars.Count);
			Assert.Equal(s.chars.Count, DataMaster.instance.userData.charData.charList.Count);
			int drawn = DataMaster.instance.gachaData.get_items.Single().char_id;
			Assert.Equal(drawn, s.chars.Last().cardID);
			Assert.Equal(DataMaster.instance.charData.GetCardDataByID(drawn).name, Label(p, "DLGCharDetail", "T_name"));
			Play.Input(p, "DLGCharDetail Close 1");
			Assert.IsType<UIScreenGacha>(Screen(p));
		}
		finally { p.Stop(); }
	}

	// Ten draws for crystals with the decide ticket, the race picked (Elf), go through the ten-draw animation to the
	// result list; with the crystals spent, another ten draws offer the crystal shop.
	[Fact]
	public void GachaTenCrystalDrawsShowTheResultList()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.PlayerState s = p.server.State;
			int count = s.chars.Count;
			Play.Input(p, "MenuMain GUIAction t4", "UIScreenGacha OpenGachaConfirm 4", "DLGGachaConfirmWithType SetRace 2");
			Assert.Equal("250 " + LocalStrings.getText("INDIVIDUAL"), Label(p, "DLGGachaConfirm", "price"));
			p.Send("DLGGachaConfirm RequestGacha");
			Assert.True(p.RunUntil(() => Screen(p) != null && Screen(p).gameObject.name == "ScreenGachaAnimate10", 2000));
			Assert.IsType<UIScreenGachaAnimate>(Screen(p));
			p.Settle();
			Assert.Equal("2", p.server.Requests.Single(r => r.name == "gacha").S("race"));
			Assert.Equal(0, s.ticketdecide);
			Assert.Equal(0, s.crystals);
			Assert.Equal(count + 10, s.chars.Count);
			Assert.All(s.chars.Skip(count), c => Assert.Equal(2, DataMaster.instance.charData.GetCardDataByID(c.cardID).race));
			UIScreenGachaResult result = Assert.IsType<UIScreenGachaResult>(Screen(p));
			Assert.Equal(10, result.gachaList.cards.Count);
			Play.Input(p, "MenuMain GUIAction t4", "UIScreenGacha OpenGachaConfirm 4");
			Assert.Equal(Words(LocalStrings.getText("NOT_ENOUGH_CRYSTAL_GO_SHOP")), Words(Message(p, "DLGConfirmDeny")));
			Play.Input(p, "DLGConfirmDeny DoConfirm 2");
			Assert.IsType<UIScreenShopCrystal>(Screen(p));
			Assert.Single(p.server.Requests, r => r.name == "gacha");
		}
		finally { p.Stop(); }
	}

	// A crystal pack from the shop tab: the store stand-in answers unpaid, so nothing is verified and the crystals stay.
	[Fact]
	public void BuyingCrystalsUnpaidLeavesTheCrystals()
	{
		GamePlayer p = Play.Boot();
		try
		{
			int crystals = p.server.State.crystals;
			Play.Input(p, "MenuMain GUIAction t5");
			Assert.IsType<UIScreenShopCrystal>(Screen(p));
			Assert.Equal("10" + LocalStrings.getText("INDIVIDUAL"), p.Find("store_item_base_0").transform.Find("amount").GetComponent<shadowText>().text);
			int before = p.server.Requests.Count;
			Play.Input(p, "button_buy OnTap 0");
			Assert.DoesNotContain(p.server.Requests.Skip(before), r => r.name == "verify_purchase" || r.name == "verify_android_purchase" || r.name == "user");
			Assert.Equal(crystals, p.server.State.crystals);
			Assert.Equal(crystals, (int)DataManager.inst.crystals);
		}
		finally { p.Stop(); }
	}

	// The shop's trade law notice asks the server for its text and shows it.
	[Fact]
	public void LegalNoticeShowsTheServersText()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t5", "UIScreenShopCrystal ShowTerms 1");
			Assert.Equal("1", p.server.Requests.Last(r => r.name == "get_terms").S("type"));
			DLGTerms dlg = Play.Get<DLGTerms>(p);
			Assert.Equal(LocalStrings.getText("TRADE_LAW_DESCRIBED"), dlg.title.text);
			Assert.StartsWith("Notice under the specified commercial transactions act", dlg.termstr.text.Replace("\n", " "));
		}
		finally { p.Stop(); }
	}

	// The paid and free crystal breakdown.
	[Fact]
	public void PaidCrystalBreakdownSplitsTheCrystals()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t5", "UIScreenShopCrystal ShowCrystalPaid");
			DLGPaidCrystal dlg = Play.Get<DLGPaidCrystal>(p);
			Assert.Equal(LocalStrings.getText("NUMBER_CRYSTAL_PURCHASED") + "：" + DataManager.inst.crystal_purchased, dlg.paid.text);
			Assert.Equal(LocalStrings.getText("FREE_CRYSTAL") + "：" + (p.server.State.crystals - p.server.State.crystal_purchased), dlg.free.text);
		}
		finally { p.Stop(); }
	}

	// The shop menu lists the server's shop kinds; a row opens that kind's shop.
	[Fact]
	public void ShopMenuRowOpensThatShop()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t5", "UIScreenShopCrystal SetPage ScreenShopMenu");
			Assert.IsType<UIScreenShopMenu>(Screen(p));
			Assert.Equal("Crystals", p.Find("shop_menu_base").transform.GetChild(0).GetComponent<GameStringsFont>().text);
			Play.Input(p, "shop_menu_base OnTap 0");
			Assert.IsType<UIScreenShopCrystal>(Screen(p));
			Assert.Equal(0, MenuMain.inst.ShopTypeId);
		}
		finally { p.Stop(); }
	}

	// A long press on a card in the character list opens its detail with the character's values.
	[Fact]
	public void CharacterDetailShowsTheCard()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t3", "UIScreenMonster StartFuse 1");
			Card(2).OpenCardShousai();
			p.Settle();
			Assert.Equal("Swordsman", Label(p, "DLGCharDetail", "T_name"));
			Assert.Equal("3", Label(p, "DLGCharDetail", "V_lvl"));
			Assert.Equal("5", Label(p, "DLGCharDetail", "V_maxlvl"));
			Assert.Equal("Stone Skin", Label(p, "DLGCharDetail", "V_skillname"));
			Play.Input(p, "DLGCharDetail GoPowerup 1");
			Assert.IsType<UIScreenConfirmChooseMaterial>(Screen(p));
			Assert.Equal(2u, MenuMain.inst.selectedEnhanceCharUniqueID);
		}
		finally { p.Stop(); }
	}

	// Enhance: pick the character, take the free one-star materials, fuse; level and experience come from the server.
	[Fact]
	public void EnhanceFusesTheMaterialsIntoTheCharacter()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.PlayerState s = p.server.State;
			int coins = s.coins, expBefore = Char(p, 2).exp;
			Play.Input(p, "MenuMain GUIAction t3", "UIScreenMonster StartFuse 1");
			TapCard(p, 2);
			Play.Input(p, "DLGConfirmEnhance OKButton", "UIScreenConfirmChooseMaterial AutoPick");
			Assert.Equal("100", Label(p, "ScreenConfirmChooseMaterial", "DV_expget"));
			p.Send("UIScreenConfirmChooseMaterial StartEnhance");
			Assert.True(p.RunUntil(() => Screen(p) is UIScreenEnhanceAnimate, 2000));
			Assert.True(p.RunUntil(() => Screen(p) is UIScreenEnhanceResult, 2000));
			// Skip while the bar fills: no level was gained, so no level-up flash or arrows play.
			Assert.True(p.RunUntil(() => Label(p, "ScreenEnhanceResult", "V_level") == "3", 2000));
			p.Send("UIScreenEnhanceResult Skip");
			p.Settle();
			Assert.False(((UIScreenEnhanceResult)Screen(p)).arrows_base.activeSelf);
			Server.Req req = p.server.Requests.Last(r => r.name == "kyouka");
			Assert.Equal("2", req.S("target"));
			Assert.Null(Char(p, 7));
			Assert.Null(Char(p, 8));
			Assert.True(s.coins < coins);
			Assert.Equal(s.coins, (int)DataManager.inst.coins);
			UIScreenEnhanceResult result = Assert.IsType<UIScreenEnhanceResult>(Screen(p));
			userCharData mine = DataMaster.instance.userData.charData.GetCharDataByUniqueID(2);
			Assert.Equal(Char(p, 2).level, mine.level);
			Assert.Equal(Char(p, 2).exp, mine.exp);
			Assert.Equal(expBefore + 100, Char(p, 2).exp);
			Assert.Equal(string.Format(LocalStrings.getText("GOT_EXP_UP"), (int)((float)Char(p, 2).exp / expBefore * 100f)), Label(p, "ScreenEnhanceResult", "DV_getexp"));
			Assert.Equal("3", Label(p, "ScreenEnhanceResult", "V_level"));
			Play.Input(p, "UIScreenEnhanceResult Finish 1");
			Assert.IsType<UIScreenMonster>(Screen(p));
		}
		finally { p.Stop(); }
	}

	// Evolve a character at its max level with the materials it needs: it becomes the evolved card at level one.
	[Fact]
	public void EvolveTurnsTheCharacterIntoItsEvolution()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.PlayerState s = p.server.State;
			int coins = s.coins;
			Play.Input(p, "MenuMain GUIAction t3", "UIScreenMonster StartFuse 1", "UIScreenSelectChar SetMode evolve");
			TapCard(p, 1);
			Play.Input(p, "DLGConfirmEvolve OKButton");
			Assert.IsType<UIScreenConfirmEvolve>(Screen(p));
			Assert.Equal("Knight", Label(p, "ScreenConfirmEvolve", "E_DV_name"));
			// The material list shows each material held and how many.
			Play.Input(p, "UIScreenConfirmEvolve EvoList x");
			Transform rows = Play.Get<UIEvoSozaiListScroll>(p).canvas.transform;
			Assert.Equal(new[] { "x2 Ember Stone", "x1 Tide Pearl" }, Enumerable.Range(0, rows.childCount)
				.Select(i => rows.GetChild(i).Find("snum").GetComponent<shadowText>().text + " " + rows.GetChild(i).Find("sname").GetComponent<shadowText>().text));
			Play.Input(p, "DLGEvoSozaiList Close x");
			p.Send("UIScreenConfirmEvolve StartEvolve");
			Assert.True(p.RunUntil(() => Screen(p) is UIScreenShinkaAnimate, 2000));
			Assert.True(p.RunUntil(() => Screen(p) is UIScreenShinkaResult, 3000));
			p.Settle();
			Assert.Equal(102, Char(p, 1).cardID);
			Assert.Equal(1, Char(p, 1).level);
			Assert.Equal(0, s.evosozai[1]);
			Assert.True(s.coins < coins);
			Assert.Equal(102, DataMaster.instance.userData.charData.GetCharDataByUniqueID(1).cardID);
			Assert.Equal("Knight", Label(p, "ScreenShinkaResult", "V_name"));
			Play.Input(p, "UIScreenShinkaResult Finish 1");
			Assert.IsType<UIScreenMonster>(Screen(p));
		}
		finally { p.Stop(); }
	}

	// Sell two characters picked from the list: they leave the list and their price comes in.
	[Fact]
	public void SellingCharactersPaysTheirPrice()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.PlayerState s = p.server.State;
			int coins = s.coins, count = s.chars.Count;
			Play.Input(p, "MenuMain GUIAction t3", "UIScreenMonster SetPage ScreenSellChar", "UIScreenSellChar MutliPick");
			TapCard(p, 7);
			TapCard(p, 8);
			Play.Input(p, "DLGCharList SelectOK");
			string price = p.Find("ScreenSellChar").transform.Find("V_Sell").GetComponent<GameStringsFont>().text;
			Play.Input(p, "UIScreenSellChar Sell");
			Assert.Equal("{\"ids\":[7,8]}", p.server.Requests.Last(r => r.name == "sell").S("char_ids"));
			Assert.Equal(coins + int.Parse(price), s.coins);
			Assert.Equal(count - 2, s.chars.Count);
			Assert.Equal(count - 2, DataMaster.instance.userData.charData.charList.Count);
			Assert.Equal(s.coins, (int)DataManager.inst.coins);
			Assert.Equal(LocalStrings.getText("SOLD"), Message(p, "DLGConfirm"));
		}
		finally { p.Stop(); }
	}

	// Swap a party member for one from the list; leaving the party screen saves the parties on the server.
	[Fact]
	public void PartySwapIsSavedWhenLeavingTheScreen()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t3", "UIScreenMonster SetPage ScreenParty", "party_base SetIcon 1");
			TapCard(p, 6);
			Play.Input(p, "DLGPartySwapConfirm Confirmed");
			Assert.Equal(6u, Play.Get<UIScreenParty>(p).pCanvases[0].cards[1].uniqueID);
			Play.Input(p, "MenuMain GUIAction t3");
			Assert.Equal(new uint[] { 1, 6, 3, 4 }, p.server.State.parties[0]);
			Assert.Equal(new uint[] { 1, 6, 3, 4 }, DataMaster.instance.userData.charData.partyData[0]);
		}
		finally { p.Stop(); }
	}

	// The sort button sorts the character list by the key picked in the sort popup, highest level first.
	[Fact]
	public void SortingTheListByLevel()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t3", "UIScreenMonster StartFuse 1", "button_sort OnTap 0", "DLGSortChar DoSort level");
			UICharListScroll list = Play.Get<UIScreenSelectChar>(p).ScrollCharSelect;
			Assert.Equal(SORT_TYPE.LEVEL, list.sortType);
			Assert.Equal((int)SORT_TYPE.LEVEL, PlayerPrefs.GetInt("LAST_CHAR_SORT", 0));
			int[] levels = list.cards.Select(c => c.level).ToArray();
			Assert.Equal(levels.OrderByDescending(l => l).ToArray(), levels);
			Assert.Equal(5, levels[0]);
		}
		finally { p.Stop(); }
	}

	// Lock a character from the character select; the lock is kept and the list marks it.
	[Fact]
	public void LockingACharacterMarksIt()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t3", "UIScreenMonster StartFuse 1", "UIScreenSelectChar SetMode lock");
			TapCard(p, 7);
			Play.Input(p, "DLGConfirmLock OKButton");
			Assert.True(DataManager.inst.IsLockedUnit(7));
			Assert.True(Card(7).isLocked);
			Assert.False(Card(8).isLocked);
		}
		finally { p.Stop(); }
	}

	// The dictionary lists every character of the master data and counts the ones met.
	[Fact]
	public void DictionaryListsEveryCharacter()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t3", "UIScreenMonster SetPage ScreenDictionary");
			UIDictionaryScroll list = Play.Get<UIDictionaryScroll>(p);
			int all = DataMaster.instance.charData.cardData.Count;
			Assert.Equal(DataMaster.instance.charData.cardData.Select(c => c.id).OrderBy(i => i), list.cards.Select(c => c.id));
			Assert.Equal(p.server.State.dicList.Count + "/" + all, list.dic_numbers.text);
			UIDictCard met = Object.FindObjectsOfType<UIDictCard>().First(c => c.card.id == 111);
			UIDictCard unmet = Object.FindObjectsOfType<UIDictCard>().First(c => c.card.id == 171);
			Assert.NotNull(met.doOnHeld);
			Assert.Null(unmet.doOnHeld);
			met.OnHeld(null);
			p.Settle();
			Assert.Equal("Archer", Label(p, "DLGCharDetail", "T_name"));
		}
		finally { p.Stop(); }
	}

	// Rules of the gacha: 100 points a draw; short of points the game says so and asks nothing (short of crystals:
	// the ten-draw test).
	[Fact]
	public void GachaShortOfPointsGetsTheGamesMessage()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.PlayerState s = p.server.State;
			Play.Input(p, "MenuMain GUIAction t4", "UIScreenGacha OpenGachaConfirm 2");
			Assert.Equal(Words(LocalStrings.getText("GUILD_POINT_MISS")), Words(Message(p, "DLGConfirm")));
			Assert.Null(p.Find("DLGGachaConfirm"));
			Assert.DoesNotContain(p.server.Requests, r => r.name == "gacha");
			Assert.Equal(300, s.guild_point);
		}
		finally { p.Stop(); }
	}

	// Rules of the gacha: a five-star ticket pays a single rare draw instead of crystals.
	[Fact]
	public void GachaTicketPaysTheRareDraw()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Server.PlayerState s = p.server.State;
			Play.Input(p, "MenuMain GUIAction t4", "UIScreenGacha OpenGachaConfirm 3");
			Assert.Equal("5" + LocalStrings.getText("STAR_TICKETS") + LocalStrings.getText("SHEET"), Label(p, "DLGGachaConfirm", "price"));
			Play.Input(p, "DLGGachaConfirm RequestGacha");
			Assert.Equal("ticket", p.server.Requests.Last(r => r.name == "gacha").S("payment"));
			Assert.Equal(0, s.ticket5star);
			Assert.Equal(0, DataManager.inst.ticket5star);
			Assert.Equal(250, s.crystals);
			Assert.Equal(161, s.chars.Last().cardID);
		}
		finally { p.Stop(); }
	}

	// Rules of enhance: no materials gets the game's message; the automatic pick takes only free one-star characters
	// (not in a party, not defending, not locked); a material of three stars or more asks first; the cost grows by a
	// tenth for each material past the first.
	[Fact]
	public void EnhanceMaterialRules()
	{
		GamePlayer p = Play.Boot();
		try
		{
			DataManager.inst.AddLockedUnit(8);
			Play.Input(p, "MenuMain GUIAction t3", "UIScreenMonster StartFuse 1");
			TapCard(p, 2);
			Play.Input(p, "DLGConfirmEnhance OKButton", "UIScreenConfirmChooseMaterial StartEnhance");
			Assert.Equal(LocalStrings.getText("SELECT_MATERIAL"), Message(p, "DLGConfirm"));
			Play.Input(p, "DLGConfirm Close 1", "UIScreenConfirmChooseMaterial AutoPick");
			UIScreenConfirmChooseMaterial screen = Assert.IsType<UIScreenConfirmChooseMaterial>(Screen(p));
			UIEnhancePick pick = screen.transform.Find("SozaiChoose").GetComponent<UIEnhancePick>();
			Assert.Equal(new uint[] { 7 }, pick.GetCurrentSet());
			Assert.Equal("200", Label(p, "ScreenConfirmChooseMaterial", "DV_needcoin"));
			Play.Input(p, "UIScreenConfirmChooseMaterial MutliPick");
			TapCard(p, 6);
			Play.Input(p, "DLGCharList SelectOK");
			Assert.Equal(new uint[] { 7, 6 }, pick.GetCurrentSet());
			Assert.Equal("220", Label(p, "ScreenConfirmChooseMaterial", "DV_needcoin"));
			Play.Input(p, "UIScreenConfirmChooseMaterial StartEnhance");
			Assert.Equal(LocalStrings.getText("ASK_FOR_COMBINE_TROOPS"), Message(p, "DLGConfirmDeny"));
			Play.Input(p, "DLGConfirmDeny DoConfirm 1");
			Assert.DoesNotContain(p.server.Requests, r => r.name == "kyouka");
			Assert.NotNull(Char(p, 6));
		}
		finally { p.Stop(); }
	}

	// Rules of evolve: only a character at its max level evolves; below it the game says which level it needs.
	[Fact]
	public void EvolveBelowMaxLevelGetsTheGamesMessage()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t3", "UIScreenMonster StartFuse 1", "UIScreenSelectChar SetMode evolve");
			TapCard(p, 2);
			Play.Input(p, "DLGConfirmEvolve OKButton", "UIScreenConfirmEvolve StartEvolve");
			Assert.Equal(string.Format(LocalStrings.getText("evolutionerrormessage1"), 5, 3), Message(p, "DLGConfirm"));
			Assert.DoesNotContain(p.server.Requests, r => r.name == "shinka");
			Assert.Equal(101, Char(p, 2).cardID);
		}
		finally { p.Stop(); }
	}

	// Rules of selling: a character of three stars or more asks first, and saying no sells nothing.
	[Fact]
	public void SellingARareCharacterAsksFirst()
	{
		GamePlayer p = Play.Boot();
		try
		{
			Play.Input(p, "MenuMain GUIAction t3", "UIScreenMonster SetPage ScreenSellChar", "UIScreenSellChar MutliPick");
			TapCard(p, 6);
			Play.Input(p, "DLGCharList SelectOK", "UIScreenSellChar Sell");
			Assert.Equal(LocalStrings.getText("ASK_FOR_SELL_TROOPS"), Message(p, "DLGConfirmDeny"));
			Play.Input(p, "DLGConfirmDeny DoConfirm 1");
			Assert.DoesNotContain(p.server.Requests, r => r.name == "sell");
			Assert.NotNull(Char(p, 6));
		}
		finally { p.Stop(); }
	}
}
