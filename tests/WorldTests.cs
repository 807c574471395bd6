using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;
using Xunit;

/// <summary>The world around the island: areas, repairs, visitors, the canoe, vehicles, the money tree, research, zoo rewards, loose items.</summary>
public class WorldTests
{
	static PlayerItems Items => Player.Current.Items;

	static bool IsOpen<T>() where T : WindowBase => GUIManager.GetOpened().Any(w => w is T);

	[Fact]
	public void BuyingAnAreaUnlocksItAndSurvivesARestart()
	{
		string folder = Boot.Game();
		FirstSteps.Play();
		Items.AddItem(1, 200, null, StatisticTag.NONE);
		int coins = Items.ItemCount(1);

		Program.Command("tap area_beach");
		Assert.True(IsOpen<UIExtendAreaInterface>());
		Program.Command("click UIExtendAreaInterface/upgradeButton");

		Assert.Equal(coins - 300, Items.ItemCount(1));
		Assert.True(AreaManager.unlockedAreas[1]);
		Assert.False(IsOpen<UIExtendAreaInterface>());
		Assert.Empty(Player.Current.Entities.GetEntities<EntityZoneHider>());
		Boot.Restart(folder);
		Assert.True(AreaManager.unlockedAreas[1]);
		Assert.Empty(Player.Current.Entities.GetEntities<EntityZoneHider>());
		Assert.True(AreaManager.instance.Areas[1].area.Unlocked);
	}

	[Fact]
	public void RepairingABuildingRunsAJobAndTheTapClaimsIt()
	{
		Boot.Game();
		FirstSteps.Play();
		var hut = Player.Current.Entities.GetEntities<EntityRepairable>().Single();
		Items.RemoveItem(new Item(9, Items.ItemCount(9) - 2), null, StatisticTag.NONE);   // 2 of the 5 wood
		int gems = Items.ItemCount(2);

		// Its window opened three times: the short wood is bought once, for one gem.
		for (int i = 0; i < 3; i++)
		{
			Program.Command("tap OldHut");
			if (i < 2) Program.Command("click WindowBackground");
		}
		Assert.True(IsOpen<UIRepairableInterface>());
		Program.Command("click buyItemButton");
		Assert.Equal((gems - 1, 5), (Items.ItemCount(2), Items.ItemCount(9)));
		Program.Command("click UIRepairableInterface/upgradeButton");
		Assert.Equal(0, Items.ItemCount(9));
		Assert.True(hut.IsRepairing);
		Assert.NotNull(hut.ViewGameObject.GetComponentInChildren<TentGenerator>());

		Program.Command("wait 31");
		Program.Command("tap OldHut");
		Assert.Equal(10, Items.ItemCount(3));
		Program.Command("wait 6");
		Assert.True(hut.IsRepaired);
		Assert.Equal(1, hut.ViewGameObject.GetComponentInChildren<ModeSwitcher>().Mode);
	}

	static EntityCustomer Customer => Player.Current.Entities.GetEntities<EntityCustomer>().Single();

	static void Give(QuestInfo _order)
	{
		foreach (var task in _order.tasks)
			Items.AddItem(task.itemID, task.itemCount, null, StatisticTag.NONE, ProcessMethod.NoCheck);
	}

	static int Reward(QuestInfo _order, int _item) => _order.rewards.Where(r => r.itemID == _item).Sum(r => r.itemCount);

	/// <summary>Taps the customer as a player does while it walks about (on its way a tap passes it):
	/// again a second later, once what the tap opened instead is closed, until its window opens.</summary>
	static void TapCustomer()
	{
		Program.Command("tap Customer");
		for (int s = 0; s < 60 && !IsOpen<UIShopInTouristZoneInterface>(); s++)
		{
			if (Program.Screen().Contains("\nbackdrop")) Program.Command("click WindowBackground");
			Program.Command("wait 1");
			Program.Command("tap Customer");
		}
	}

	[Fact]
	public void TheIslandsCustomerIsServedByDraggingGoodsAndPays()
	{
		Boot.Game();
		FirstSteps.Play();
		var order = Customer.Quest;
		TapCustomer();
		Assert.True(IsOpen<UIShopInTouristZoneInterface>());
		Program.Command("drag TaskItem(Clone) npcBorders");
		Assert.True(IsOpen<UINeedResourcesInterface>());
		Assert.Same(order, Customer.Quest);

		var held = order.tasks.Select(t => Items.ItemCount(t.itemID)).ToList();
		Give(order);
		int coins = Items.ItemCount(1);
		Program.Command("click closeButton");
		TapCustomer();
		Program.Command("drag TaskItem(Clone) npcBorders");
		Assert.Null(Customer.Quest);
		Assert.False(IsOpen<UIShopInTouristZoneInterface>());
		Assert.Equal(coins + Reward(order, 1), Items.ItemCount(1));
		Assert.Equal(held, order.tasks.Select(t => Items.ItemCount(t.itemID)));
	}

	/// <summary>A stall bought from the shop (out of the list past the screen's edge, then onto free
	/// ground), and the tourist that comes to it once the game saves (every three minutes).</summary>
	static EntityTourist StallAndTourist()
	{
		Program.Command("click ShopButton/ButtonHolder/Button");
		Program.Command("wait 1");
		Program.Command("click TabPrefab(Clone)#4");
		Program.Command("wait 1");
		Program.Command("drag ShopItemPrefab(Clone) @50,1");
		Program.Command("drag Stall @-8,-4");
		Program.Command("click closeButton");
		Program.Command("wait 200");
		var tourist = Player.Current.Entities.GetEntities<EntityTourist>().Single();
		for (int s = 0; s < 120 && !tourist.IsWaitingForQuest; s += 5) Program.Command("wait 5");
		return tourist;
	}

	/// <summary>Once the tourist asks, gives it what it asks for and drags the goods to it.</summary>
	static void Serve(EntityTourist _tourist)
	{
		for (int s = 0; s < 600 && !_tourist.IsWaitingForQuest; s += 5) Program.Command("wait 5");
		Give(_tourist.Quest);
		Program.Command("tap Tourist");
		Program.Command("drag TaskItem(Clone) npcBorders");
	}

	[Fact]
	public void ABoughtStallDrawsATouristWhoIsServedPaysCoinsAndJoyAndLeavesAfterThreeRequests()
	{
		string folder = Boot.Game();
		FirstSteps.Play();
		var tourist = StallAndTourist();
		Assert.Equal(200 - 80, Items.ItemCount(1));
		var stall = Player.Current.Entities.GetEntities<EntityStall>().Single();
		Assert.True(Vector3.Distance(stall.GetTargetPosition(), tourist.ViewObjectWorldPosition) < 1f);   // it walked there
		var order = tourist.Quest;
		Assert.Equal(stall.SellingItem.id, order.tasks.Single().itemID);
		TapCustomer();   // a window of the customer's two goods, then the tourist's shows its one
		Program.Command("click WindowBackground");
		Program.Command("wait 1");
		Program.Command("tap Tourist");
		Assert.Contains("drags: TaskItem(Clone)\n", Program.Screen());
		Program.Command("click WindowBackground");
		Program.Command("wait 1");

		int coins = Items.ItemCount(1), joy = Items.ItemCount(4);
		Serve(tourist);
		Assert.Equal(coins + Reward(order, 1), Items.ItemCount(1));
		Assert.Equal(joy + Reward(order, 4), Items.ItemCount(4));
		Assert.Equal(1, tourist.QuestsComplete);

		// Waiting for its next request over a restart, it asks again.
		Boot.Restart(folder);
		tourist = Player.Current.Entities.GetEntities<EntityTourist>().Single();
		for (int i = 1; i < EntityTourist.QuestsMax; i++) Serve(tourist);
		Assert.Equal(EntityTourist.QuestsMax, tourist.QuestsComplete);
		Program.Command("wait 30");
		Assert.Null(tourist.ViewGameObject);
		Assert.Null(tourist.Quest);
	}

	[Fact]
	public void TheCanoeSellsBuysAndBringsTheSaleMoneyBack()
	{
		Boot.Game();
		FirstSteps.Play();
		var trader = Trader.Current;
		Program.Command("wait 40");
		Assert.True(trader.IsAvailable);
		Program.Command("tap Tuzeme");
		Assert.True(IsOpen<UIAborigeneShip>());

		var had = trader.Items.Select(i => i.id).Distinct().ToDictionary(id => id, id => Items.ItemCount(id));
		int coins = Items.ItemCount(1);
		Program.Command("click ImportBox(Clone)");
		var goods = trader.Items.Single(i => i.IsBought);
		Assert.Equal(coins - (int)trader.GetBuyPrice(goods).Count, Items.ItemCount(1));
		Assert.Equal(had[goods.id] + (int)goods.Count, Items.ItemCount(goods.id));

		// Two wood chosen from the storage's materials for the first box, three wheat from its goods
		// for the second, each box showing its coins (90 % of the base price), and the canoe sent.
		int wood = Items.ItemCount(9);
		Program.Command("click ExportBox(Clone)#1");
		Program.Command("click TabPrefab(Clone)#2");
		Program.Command("wait 1");
		Program.Command("click StorageItemPrefab(Clone)");
		Program.Command("click upButton");
		Program.Command("click sendOrder");
		Program.Command("click ExportBox(Clone)#2");
		Program.Command("wait 1");
		Program.Command("click StorageItemPrefab(Clone)");
		Program.Command("click upButton");
		Program.Command("click upButton");
		Program.Command("click sendOrder");
		Assert.Contains("priceText: 7\n  itemCountText: x2\n  priceText: 8\n  itemCountText: x3", Program.Screen());
		Program.Command("click sendOrder");
		Assert.Equal(wood - 2, Items.ItemCount(9));
		Assert.Equal(2, trader.Reward.Count);
		Assert.False(trader.IsAvailable);

		// The canoe's own round (ten minutes docked, one away) brings it back before the sale's
		// time is up: the rest is bought with gems, then each box pays the coins it showed.
		Program.Command("wait 660");
		int gems = Items.ItemCount(2);
		Program.Command("tap Tuzeme");
		Program.Command("click SpeedUpButton");
		Assert.True(Items.ItemCount(2) < gems);
		Program.Command("wait 1");
		coins = Items.ItemCount(1);
		Program.Command("tap Tuzeme");
		Program.Command("click ExportBox(Clone)#1");
		Assert.Equal(coins + 7, Items.ItemCount(1));

		// Two wood loaded into the emptied box: the coin left slides back over it, and the order
		// sent while it shows takes no wood; that coin, now the first box, still pays.
		wood = Items.ItemCount(9);
		Program.Command("click ExportBox(Clone)#1");
		Program.Command("click TabPrefab(Clone)#2");
		Program.Command("wait 1");
		Program.Command("click StorageItemPrefab(Clone)");
		Program.Command("click upButton");
		Program.Command("click sendOrder");
		Program.Command("click sendOrder");
		Assert.Equal(wood, Items.ItemCount(9));
		Program.Command("click ExportBox(Clone)#1");
		Assert.Equal(coins + 7 + 8, Items.ItemCount(1));
		Assert.Empty(trader.Reward);
	}

	[Fact]
	public void ThePlaneOpensItsWindowWhenDocked()
	{
		Boot.Game();
		FirstSteps.Play();
		Program.Command("wait 30");
		Assert.True(Airplane.instance.available);
		// An area's window open, a tap on the plane (an object at the map's root) closes it and deselects the area.
		Program.Command("tap area_beach");
		Assert.DoesNotContain("NullReferenceException", Boot.Output(() => Program.Command("tap Airplane")));
		Assert.False(IsOpen<UIExtendAreaInterface>());
		Program.Command("tap Airplane");
		Assert.True(IsOpen<UIOrdersInterface>());
	}

	[Fact]
	public void ThreeOrdersLoadedAtThePortSendTheBoatWhichIsSpedUpAndBringsItsBonus()
	{
		Boot.Game();
		FirstSteps.Play();
		var port = Player.Current.BoatQuests;
		Program.Command("tap Desk_ship");
		Program.Command("click PortOrderItem(Clone)#1");
		Assert.True(IsOpen<UINeedResourcesInterface>());

		var orders = port.ActiveQuests.ToList();
		orders.ForEach(Give);
		Program.Command("click closeButton#1");
		Program.Command("tap Desk_ship");
		for (int i = 1; i <= 3; i++) Program.Command("click PortOrderItem(Clone)#" + i);
		Assert.All(orders, o => Assert.Equal(QuestState.Complete, o.state));
		Assert.False(Boat.instance.available);
		Assert.Equal(orders.SelectMany(o => o.rewards).Count(r => r.Data.category > ItemCategory.Currency), port.BonusList.Count);

		int gems = Items.ItemCount(2);
		Program.Command("tap Desk_ship");
		string shown = Program.Screen();
		Assert.Matches(@"timeText: \d+:\d+\n  gemCount: \d+\n  buttons: NextOrderItem\(Clone\)", shown);   // time, price, the bonus coming
		Program.Command("wait 2");
		Assert.True(string.CompareOrdinal(Regex.Match(Program.Screen(), @"timeText: \S+").Value, Regex.Match(shown, @"timeText: \S+").Value) < 0);   // its time counts down
		Program.Command("click NextOrderItem(Clone)");
		Assert.DoesNotContain("#!#", Program.Screen());   // its hint
		Program.Command("click extendButton");
		Assert.True(Items.ItemCount(2) < gems);
		for (int s = 0; s < 60 && !Boat.instance.available; s++) Program.Command("wait 1");
		Assert.True(port.ReturnTime == 0 && Boat.instance.available);

		var bonus = port.BonusList.ToList();
		int coins = Items.ItemCount(1), had = Items.ItemCount(bonus[0].id);
		if (Program.Screen().Contains("closeButton")) Program.Command("click closeButton");   // a level-up, where the orders' experience brought one
		Program.Command("tap Desk_ship");
		Assert.Empty(port.BonusList);
		Assert.Equal(coins + 50, Items.ItemCount(1));
		Assert.Equal(had + bonus.Where(b => b.id == bonus[0].id).Sum(b => (int)b.Count), Items.ItemCount(bonus[0].id));
	}

	/// <summary>The save as a day later finds it: the last save and every job's start a day back.</summary>
	static void DayLater(Dictionary<string, string> _save)
	{
		_save["last"] = DateTime.FromBinary(long.Parse(_save["last"])).AddDays(-1).ToBinary().ToString();
		_save["en"] = Regex.Replace(_save["en"], "\"t\":(\\d+)", m => "\"t\":" + (long.Parse(m.Groups[1].Value) - 86400));
	}

	[Fact]
	public void TheMoneyTreeGivesItsFirstRewardThenTheDailyBonusOnceADay()
	{
		string folder = Boot.Game();
		FirstSteps.Play();
		CoreTests.RestartWith(folder, DayLater);
		int gems = Items.ItemCount(2);
		Program.Command("tap MoneyTree");
		Program.Command("wait 3");
		Assert.Equal(gems + 10, Items.ItemCount(2));

		int coins = Items.ItemCount(1);
		Program.Command("tap MoneyTree");
		Assert.True(IsOpen<UIDailyBonus>());
		Program.Command("wait 3");
		Assert.Contains("dayText: Day 2\n  countText: 35", Program.Screen());   // the days between prevButton and nextButton
		Program.Command("drag machete MoneyTree");
		Assert.Equal(coins + ClickerManager.Instance.DailyBonusFind(EntityDaily.Current.InARow).Coins, Items.ItemCount(1));
		Program.Command("tap MoneyTree");
		Assert.False(IsOpen<UIDailyBonus>());
		Assert.True(EntityDaily.Current.IsCollected);
	}

	[Fact]
	public void ResearchingRuinsRunsAJobAndTheTapCollectsTheBonus()
	{
		Boot.Game();
		FirstSteps.Play();
		var ruins = Player.Current.Entities.GetEntities<EntityAncient>().Single();
		int coins = Items.ItemCount(1);
		Program.Command("tap Ruins");
		Assert.True(IsOpen<UIAncient>());
		Assert.Contains("countText: 200/20", Program.Screen());   // what research needs
		Assert.Contains("chanceText: 100%", Program.Screen());    // what it brings
		Program.Command("click infoButton");
		Assert.Contains("countText: +1", Program.Screen());   // the hint: the next level's bonus
		Program.Command("click MobItem(Clone)");
		Assert.Contains("titleText: Customer", Program.Screen());   // the character's hint
		Assert.DoesNotContain(Language.MissingMark, Program.Screen());
		Program.Command("click UIQuestHint");
		Program.Command("click sendButton");
		Assert.Equal(coins - 20, Items.ItemCount(1));
		Assert.NotNull(ruins.CurrentJob);

		Program.Command("wait 61");
		int pearls = Items.ItemCount(13);
		Program.Command("tap Ruins");
		Assert.True(Items.ItemCount(13) > pearls);
		Assert.Equal(1, ruins.CurrentLevel);
		Assert.False(ruins.Job.GotDrop());

		// The level-up window shows the bonus gained once its character's animation has played.
		Program.Command("wait 6");
		Assert.True(IsOpen<UIAncientLvlUp>());
		Assert.DoesNotContain("LvlUpBonusCount", Program.Screen());
		Program.Command("wait 3");
		Assert.Contains("LvlUpBonusCount: +1", Program.Screen());
	}

	[Fact]
	public void JoyShowsTheZooGiftWhoseWindowTakesTheRewardReached()
	{
		Boot.Game();
		FirstSteps.Play();
		var zoo = Player.Current.Zoo;
		var first = zoo.GetNextReward();
		Assert.DoesNotContain("BubbleShiningIcon", Program.Screen());

		// Joy, as tourists pay it at a stall: two for each good served, and one tourist's order, of a
		// drawn size, falls short of the first gift, so the joy is given here.
		Items.AddItem(4, first.JoyRequired, null, StatisticTag.TouristCompleteQuest);
		var task = first.tasks.Single();
		int have = Items.ItemCount(task.itemID);
		Program.Command("tap BubbleShiningIcon(Clone)");
		Assert.True(IsOpen<UIHotelInterface>());
		Assert.Equal(QuestState.Complete, first.state);
		Assert.Equal(have + task.itemCount, Items.ItemCount(task.itemID));
		var next = zoo.GetNextReward();
		Assert.NotEqual(QuestState.Complete, next.state);

		// A gift the joy does not reach yet is bought from its hint.
		Item cost;
		zoo.GetCost(next, out cost);
		int gems = Items.ItemCount(2);
		Program.Command("click Gift(Clone)#6");
		Assert.True(IsOpen<UIHotelHint>());
		Assert.DoesNotMatch(@"\bGift\b(?!\()", Program.Screen());   // no blank Gift button on the hint
		Program.Command("click okButton");
		Assert.Equal(QuestState.Complete, next.state);
		Assert.Equal(gems - (int)cost.Count, Items.ItemCount(2));

		// The building the gift shows on is the zoologist's house.
		Program.Command("click CloseButton");
		Program.Command("tap Statue");
		Assert.True(IsOpen<UIZoologistHouse>());
	}

	[Fact]
	public void AnItemLyingOnTheMapIsSavedAndPickedUpByTap()
	{
		string folder = Boot.Game();
		FirstSteps.Play();
		ItemObject.Create(new Item(9, 3), new Vector3(2, 0, 2));
		Boot.Restart(folder);
		Assert.Equal(9, ItemObject.Items.Single().Item.id);

		int wood = Items.ItemCount(9);
		Program.Command("tap wood");
		Assert.Equal(wood + 3, Items.ItemCount(9));
		Assert.Empty(ItemObject.Items);
	}

	// Rules and error paths the jobs rest on.

	[Theory]
	[InlineData(0, true)]     // the rest in gems, no dialog
	[InlineData(10, false)]   // no gems either: the area stays locked, nothing is taken
	public void AnAreaShortOfCoinsIsBoughtWithGemsOrStaysLocked(int _gemsTaken, bool _unlocked)
	{
		Boot.Game();
		FirstSteps.Play();
		if (_gemsTaken > 0) Items.RemoveItem(new Item(2, _gemsTaken), null, StatisticTag.NONE);
		int coins = Items.ItemCount(1), gems = Items.ItemCount(2);

		Program.Command("tap area_beach");
		Program.Command("click UIExtendAreaInterface/upgradeButton");

		Assert.Equal(_unlocked, AreaManager.unlockedAreas[1]);
		Assert.Equal(_unlocked ? 0 : 1, Player.Current.Entities.GetEntities<EntityZoneHider>().Count);
		if (_unlocked)
		{
			Assert.Equal(0, Items.ItemCount(1));
			Assert.Equal(gems - Payment.GetHardPrice(new Item(1, 300 - coins)), Items.ItemCount(2));
		}
		else Assert.Equal((coins, gems), (Items.ItemCount(1), Items.ItemCount(2)));
	}

	[Fact]
	public void TheAreaWindowsRowBuysTheShortCoinsAndShowsTheFullNeed()
	{
		Boot.Game();
		FirstSteps.Play();
		Program.Command("tap area_beach");
		Program.Command("click buyItemButton");
		Assert.Contains("countText: 300/300", Program.Screen());   // the full need, not the 100 bought
	}

	[Fact]
	public void UsedCustomerOrdersComeBackAfterTheCooldownAndAcrossARestart()
	{
		string folder = Boot.Game();
		FirstSteps.Play();
		int size = CustomerSpawner.QuestPoolSize;
		Assert.Equal(size - 1, CustomerSpawner.CurrentQuestPool);
		TapCustomer();
		Program.Command("click cancelButton");
		Assert.Null(Customer.Quest);
		Program.Command("wait 16");
		Assert.NotNull(Customer.Quest);
		Assert.Equal(size - 2, CustomerSpawner.CurrentQuestPool);
		TapCustomer();
		Program.Command("click cancelButton");
		Program.Command("wait 16");
		Assert.Null(Customer.Quest);

		Program.Command("wait " + CustomerSpawner.QuestPoolCooldown);
		Assert.NotNull(Customer.Quest);
		Assert.Equal(size - 2, CustomerSpawner.CurrentQuestPool);
		Boot.Restart(folder);
		// The order in a customer's hands is saved as available again.
		Assert.Equal(size - 1, CustomerSpawner.CurrentQuestPool);
	}

	[Fact]
	public void TheCanoeAsksBeforeTakingTheLastSeeds_TheSaleMoneyWaitsOverARestart()
	{
		string folder = Boot.Game();
		FirstSteps.Play();
		var trader = Trader.Current;
		Items.RemoveItem(new Item(5, Items.ItemCount(5) - 1), null, StatisticTag.NONE);   // one wheat seed left
		Program.Command("wait 40");
		Program.Command("tap Tuzeme");
		Program.Command("click ExportBox(Clone)#1");
		Program.Command("wait 1");
		Program.Command("click StorageItemPrefab(Clone)");   // the wheat, among the goods
		Program.Command("click sendOrder");
		Program.Command("click sendOrder");
		Assert.True(IsOpen<UILastSeed>());
		Assert.Equal(1, Items.ItemCount(5));
		Assert.Empty(trader.Reward);

		Program.Command("click okButton");
		Assert.Equal(0, Items.ItemCount(5));
		Assert.Single(trader.Reward);
		Boot.Restart(folder);
		Assert.Single(Trader.Current.Reward);
		Assert.False(Trader.Current.IsAvailable);
	}

	[Fact]
	public void TheKioskListsTheStallsGoods_OneChosenIsPaidInGemsAndIsWhatItsTouristAsksFor()
	{
		Boot.Game();
		FirstSteps.Play();
		var tourist = StallAndTourist();
		var stall = Player.Current.Entities.GetEntities<EntityStall>().Single();
		Program.Command("tap Stall");
		Program.Command("click closeButton");
		Program.Command("wait 1");
		Program.Command("tap Stall");   // reopened: the list shows on the first click
		Program.Command("wait 1");
		Program.Command("click listButton");
		Program.Command("wait 1");
		Assert.Contains("itemName: " + Language.Get(stall.SellingItem.name), Program.Screen());
		Assert.Contains("KioskLine(Clone)#" + stall.GetPossibleItems().Count + ",", Program.Screen());
		int line = stall.GetPossibleItems().FindIndex(i => i != stall.SellingItem);
		var other = stall.GetPossibleItems()[line];
		int gems = Items.ItemCount(2), price = (int)stall.GetResetPrice().Count;

		Program.Command("click KioskLine(Clone)#" + (line + 1));
		Program.Command("click replaceButton");
		Assert.Equal(gems - price, Items.ItemCount(2));
		Assert.Same(other, stall.SellingItem);
		Assert.Equal(other.id, tourist.Quest.tasks.First().itemID);
	}
}
