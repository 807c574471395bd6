using System;
using System.Collections.Generic;
using System.Linq;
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
		var hut = Player.Current.Entities.GetEntities<EntityRepairable>().Single();
		int wood = Items.ItemCount(9);

		Program.Command("tap OldHut");
		Assert.True(IsOpen<UIRepairableInterface>());
		Program.Command("click UIRepairableInterface/upgradeButton");
		Assert.Equal(wood - 5, Items.ItemCount(9));
		Assert.True(hut.IsRepairing);
		Assert.NotNull(hut.ViewGameObject.GetComponentInChildren<TentGenerator>());

		Program.Command("wait 31");
		Program.Command("tap OldHut");
		Assert.Equal(10, Items.ItemCount(3));
		Program.Command("wait 6");
		Assert.True(hut.IsRepaired);
		Assert.Equal(1, hut.ViewGameObject.GetComponentInChildren<ModeSwitcher>().Mode);
	}

	static T Spawn<T>(EntityCategory _category, Vector3 _position) where T : EntityBase =>
		(T)EntityBase.Create(EntityDatabase.instance.GetByCategory(_category).Cast<EntityData>().First(), _position, null, Player.Current.Entities);

	[Fact]
	public void ACustomerOrdersGoodsAndPaysOrIsTurnedAway()
	{
		Boot.Game();
		var customer = Spawn<EntityCustomer>(EntityCategory.Customer, new Vector3(-3, 0, 1));
		Program.Command("wait 5");
		Assert.NotNull(customer.Quest);
		Assert.Equal(CustomerSpawner.QuestPoolSize - 1, CustomerSpawner.CurrentQuestPool);

		UIShopInTouristZoneInterface.Show(customer);
		Program.Command("click cancelButton");
		Assert.Null(customer.Quest);
		Assert.False(IsOpen<UIShopInTouristZoneInterface>());

		Program.Command("wait 16");
		var quest = customer.Quest;
		Assert.NotNull(quest);
		int coins = Items.ItemCount(1);
		int reward = quest.rewards.Where(r => r.itemID == 1).Sum(r => r.itemCount);
		Assert.True(customer.TryCompleteQuest());
		Assert.Null(customer.Quest);
		Assert.Equal(coins + reward, Items.ItemCount(1));
	}

	[Fact]
	public void TouristsComeInARushAndPayJoyAtAStall()
	{
		Boot.Game();
		var stall = Spawn<EntityStall>(EntityCategory.Shop, new Vector3(-8, 0, -4));
		Program.Command("wait 2");
		TouristSpawner.SpeedUp();
		Program.Command("wait 10");

		var tourist = Player.Current.Entities.GetEntities<EntityTourist>().Single();
		Assert.Equal(stall.SellingItem.id, tourist.Quest.tasks.First().itemID);
		int joy = Items.ItemCount(4);
		int reward = tourist.Quest.rewards.Where(r => r.itemID == 4).Sum(r => r.itemCount);
		Assert.True(tourist.TryCompleteQuest());
		Assert.Equal(joy + reward, Items.ItemCount(4));
		Assert.Equal(1, tourist.QuestsComplete);
	}

	[Fact]
	public void TheCanoeSellsBuysAndBringsTheSaleMoneyBack()
	{
		Boot.Game();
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

		Assert.True(trader.Sell(new List<Item> { new Item(9, 2) }));
		var reward = trader.Reward.Single();
		Assert.False(trader.IsAvailable);
		Program.Command("wait 20");
		trader.SpeedUp();
		Program.Command("wait 40");
		Assert.True(Tuzeme.instance.available);
		coins = Items.ItemCount(1);
		Assert.True(trader.GetReward(reward));
		Assert.Equal(coins + (int)reward.Count, Items.ItemCount(1));
		Assert.Empty(trader.Reward);
	}

	[Fact]
	public void TheBoatAndThePlaneOpenTheirWindowsWhenDocked()
	{
		Boot.Game();
		Program.Command("wait 30");
		Assert.True(Airplane.instance.available);
		Program.Command("tap Airplane");
		Assert.True(IsOpen<UIOrdersInterface>());
		GUIManager.Instanse.CloseAllWindows();
		Program.Command("wait 1");

		Assert.True(Boat.instance.available);
		Program.Command("tap Boat");
		Assert.True(IsOpen<UISkipBoat>());

		bool returned = false;
		Boat.instance.Send();
		Assert.False(Boat.instance.available);
		Program.Command("wait 30");
		Boat.instance.Summon(() => returned = true);
		Program.Command("wait 60");
		Assert.True(Boat.instance.available);
		Assert.True(returned);
	}

	[Fact]
	public void TheMoneyTreePaysItsDailyBonusOnce()
	{
		Boot.Game();
		int coins = Items.ItemCount(1);
		Assert.True(EntityDaily.Current.CollectAll());
		Assert.Equal(coins + ClickerManager.Instance.DailyBonusFind(0).Coins, Items.ItemCount(1));
		Assert.False(EntityDaily.Current.CollectAll());
		Assert.True(EntityDaily.Current.IsCollected);
	}

	[Fact]
	public void ResearchingRuinsRunsAJobAndTheTapCollectsTheBonus()
	{
		Boot.Game();
		var ruins = Player.Current.Entities.GetEntities<EntityAncient>().Single();
		int coins = Items.ItemCount(1);
		Program.Command("tap Ruins");
		Assert.True(IsOpen<UIAncient>());
		Program.Command("click sendButton");
		Assert.Equal(coins - 20, Items.ItemCount(1));
		Assert.NotNull(ruins.CurrentJob);

		Program.Command("wait 61");
		int pearls = Items.ItemCount(13);
		Program.Command("tap Ruins");
		Assert.True(Items.ItemCount(13) > pearls);
		Assert.Equal(1, ruins.CurrentLevel);
		Assert.False(ruins.Job.GotDrop());
	}

	[Fact]
	public void ZooJoyBuysTheRewardsItReaches()
	{
		Boot.Game();
		var zoo = Player.Current.GetComponentInChildren<ZooRewards>();
		var first = zoo.GetNextReward();
		Assert.False(zoo.TakeReward());

		Items.AddItem(4, first.JoyRequired, null, StatisticTag.NONE);
		var task = first.tasks.Single();
		int have = Items.ItemCount(task.itemID);
		Assert.True(zoo.TakeReward());
		Assert.Equal(QuestState.Complete, first.state);
		Assert.Equal(have + task.itemCount, Items.ItemCount(task.itemID));
		Assert.NotSame(first, zoo.GetNextReward());
	}

	[Fact]
	public void AnItemLyingOnTheMapIsSavedAndPickedUpByTap()
	{
		string folder = Boot.Game();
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
	[InlineData(100, 0, true)]    // the price in coins
	[InlineData(0, 0, true)]      // coins short: the rest in gems, no dialog
	[InlineData(0, -10, false)]   // neither: the area stays locked, nothing is taken
	public void AnAreaIsBoughtWithCoinsOrGemsOrStaysLocked(int _extraCoins, int _extraGems, bool _unlocked)
	{
		Boot.Game();
		if (_extraCoins > 0) Items.AddItem(1, _extraCoins, null, StatisticTag.NONE);
		if (_extraGems < 0) Items.RemoveItem(new Item(2, -_extraGems), null, StatisticTag.NONE);
		int coins = Items.ItemCount(1), gems = Items.ItemCount(2);

		Program.Command("tap area_beach");
		Program.Command("click UIExtendAreaInterface/upgradeButton");

		Assert.Equal(_unlocked, AreaManager.unlockedAreas[1]);
		Assert.Equal(_unlocked ? 0 : 1, Player.Current.Entities.GetEntities<EntityZoneHider>().Count);
		if (_unlocked)
		{
			Assert.Equal(Math.Max(0, coins - 300), Items.ItemCount(1));
			Assert.Equal(coins >= 300 ? gems : gems - Payment.GetHardPrice(new Item(1, 300 - coins)), Items.ItemCount(2));
		}
		else Assert.Equal((coins, gems), (Items.ItemCount(1), Items.ItemCount(2)));
	}

	[Fact]
	public void UsedCustomerOrdersComeBackAfterTheCooldownAndAcrossARestart()
	{
		string folder = Boot.Game();
		var customer = Spawn<EntityCustomer>(EntityCategory.Customer, new Vector3(-3, 0, 1));
		Program.Command("wait 5");
		int size = CustomerSpawner.QuestPoolSize;
		Assert.Equal(size - 1, CustomerSpawner.CurrentQuestPool);
		Assert.True(customer.TryRejectQuest());
		Program.Command("wait 16");
		Assert.NotNull(customer.Quest);
		Assert.Equal(size - 2, CustomerSpawner.CurrentQuestPool);
		Assert.True(customer.TryRejectQuest());
		Program.Command("wait 16");
		Assert.Null(customer.Quest);

		Program.Command("wait " + CustomerSpawner.QuestPoolCooldown);
		Assert.NotNull(customer.Quest);
		Assert.Equal(size - 2, CustomerSpawner.CurrentQuestPool);
		Boot.Restart(folder);
		// The order in a customer's hands is saved as available again.
		Assert.Equal(size - 1, CustomerSpawner.CurrentQuestPool);
	}

	[Fact]
	public void TheCanoeAsksBeforeTakingTheLastSeedsAndRefusesGoodsNotHeld()
	{
		string folder = Boot.Game();
		var trader = Trader.Current;
		Program.Command("wait 40");
		Assert.False(trader.Sell(new List<Item> { new Item(9, 99) }));
		Assert.True(Tuzeme.instance.available);

		int wheat = Items.ItemCount(5);
		Assert.False(trader.Sell(new List<Item> { new Item(5, wheat) }));
		Assert.True(IsOpen<UILastSeed>());
		Assert.Equal(wheat, Items.ItemCount(5));
		Assert.Empty(trader.Reward);

		Assert.True(trader.Sell(new List<Item> { new Item(9, 1) }));
		Boot.Restart(folder);
		Assert.Single(Trader.Current.Reward);
		Assert.False(Trader.Current.IsAvailable);
	}

	[Fact]
	public void ARerolledStallChangesWhatItsTouristAsksFor()
	{
		Boot.Game();
		var stall = Spawn<EntityStall>(EntityCategory.Shop, new Vector3(-8, 0, -4));
		Program.Command("wait 2");
		TouristSpawner.SpeedUp();
		Program.Command("wait 10");
		var tourist = Player.Current.Entities.GetEntities<EntityTourist>().Single();
		var other = stall.GetPossibleItems().First(i => i != stall.SellingItem);
		int gems = Items.ItemCount(2), price = (int)stall.GetResetPrice().Count;

		Assert.True(stall.ResetCurrentItem(other));
		Assert.Equal(gems - price, Items.ItemCount(2));
		Assert.Equal(other.id, tourist.Quest.tasks.First().itemID);
	}

	[Fact]
	public void ATouristLeavesAfterThreeRequests()
	{
		Boot.Game();
		Spawn<EntityStall>(EntityCategory.Shop, new Vector3(-8, 0, -4));
		Program.Command("wait 2");
		TouristSpawner.SpeedUp();
		Program.Command("wait 10");
		var tourist = Player.Current.Entities.GetEntities<EntityTourist>().Single();
		for (int i = 0; i < EntityTourist.QuestsMax; i++)
		{
			for (int s = 0; s < 200 && tourist.Quest == null; s += 5) Program.Command("wait 5");
			Assert.True(tourist.TryCompleteQuest());
		}
		Program.Command("wait 30");
		Assert.Null(tourist.ViewGameObject);
		Assert.Null(tourist.Quest);
	}
}
