using System;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using Xunit;
using static Boot;

/// <summary>
/// Building on the island as a player does it, typed through Program.Command: buying and placing
/// buildings and roads, production, farms, plants, animals, garbage, clickers, and the island's save.
/// </summary>
public class BuildTests
{
	static void Do(string line) => Program.Command(line);

	static string Screen() => Program.Screen();

	/// <summary>Taps a map object and lets the camera settle on it, as a player waits to see it.</summary>
	static void Tap(string name)
	{
		Do("tap " + name);
		Wait(1);
	}

	static bool Opened<T>() where T : WindowBase => GUIManager.Instance.GetWindow<T>().IsOpened;

	static int Count(string item) => Player.Current.Items.ItemCount(item);

	static T Find<T>(string name) where T : EntityBase =>
		Player.Current.Entities.GetEntities().OfType<T>().FirstOrDefault(e => e.EntityData.name == name);

	static ComponentJobQueueData Jobs(string name) => Find<EntityBase>(name).GetData<ComponentJobQueueData>();

	/// <summary>Drags a shop item (1st or 2nd on the tab, behind the subcategory arrow when next)
	/// onto the map point.</summary>
	internal static void Buy(int tab, int item, string at, bool next = false)
	{
		if (!Opened<ShopWindow>()) Do("click ShopButton/ButtonHolder/Button");
		Wait(1);
		Do("click TabPrefab(Clone)#" + tab);
		Wait(1);
		if (next) Do("click subCategoryItem/nextHolder/next");
		Wait(1);
		Do("drag " + (item == 1 ? "ShopItemPrefab " : "ShopItemPrefab(Clone)#1 ") + at);
		Wait(1);
	}

	/// <summary>The Bakery bought, built and opened from its tent.</summary>
	static void Bakery()
	{
		Buy(1, 1, "@12,1");
		Wait(33);
		Tap("Bakery");
		Wait(2);
	}

	[Fact]
	public void BuyAndPlaceBuilding()
	{
		Boot.Game();
		FirstSteps.Play();
		Buy(1, 1, "@12,1");
		var tent = Player.Current.Entities.GetEntities<EntityBuilder>().Single();
		Assert.Equal(100, Count("coins"));
		Assert.False(tent.IsComplete);

		Wait(33);
		Assert.True(tent.IsComplete);
		Tap("Bakery");
		Wait(2);
		Assert.NotNull(Find<EntityCrafter>("Bakery"));
		Assert.Empty(Player.Current.Entities.GetEntities<EntityBuilder>());
		Assert.Equal(10, Count("exp"));
	}

	[Fact]
	public void BakeryMakesBreadFromARecipeDraggedOntoIt()
	{
		Boot.Game();
		FirstSteps.Play();
		Bakery();
		Tap("Bakery");
		Assert.Contains("titleText: Bakery", Screen());

		// Dropped on bare ground the recipe queues nothing and asks for nothing.
		int coins = Count("coins");
		Do("drag RecipeItem(Clone) @-8,-4");
		Assert.False(Opened<UINeedResourcesInterface>());
		Assert.False(Jobs("Bakery").GotJob());
		Assert.Equal(coins, Count("coins"));
		Assert.Equal(10, Count("wheat"));

		// No egg yet: the missing one is offered for a gem first.
		Do("drag RecipeItem(Clone) Bakery");
		Assert.Contains("window UINeedResourcesInterface", Screen());
		Do("click buyResourcesButton");
		Assert.Equal(9, Count("gems"));
		Assert.Equal(8, Count("wheat"));
		Assert.True(Jobs("Bakery").GotJob());

		Wait(62);
		Tap("Bakery");
		Wait(1);
		Assert.Equal(1, Count("bread"));
		Assert.Equal(14, Count("exp"));
	}

	[Fact]
	public void BakeryJobSpedUpForAGem_OneClickOneJob_AlsoWhenReopenedWhileItsWindowCloses()
	{
		Boot.Game();
		FirstSteps.Play();
		Bakery();
		Tap("Bakery");
		Do("drag RecipeItem(Clone) Bakery");
		Do("click buyResourcesButton");
		Tap("Bakery");   // the factory window is still closing
		Do("drag RecipeItem(Clone) Bakery");
		Do("click buyResourcesButton");
		Assert.Equal(2, Jobs("Bakery").GetJobs().Count);

		Tap("Bakery");
		Wait(1);
		Assert.Contains("JobPriceText: 1", Screen());
		Do("click speedUpButton");
		Assert.Single(Jobs("Bakery").GetJobs());
		Assert.True(Jobs("Bakery").GotDrop());
		Assert.Equal(7, Count("gems"));
	}

	[Fact]
	public void BakerySlotBoughtForGems_ThenTooFewGemsOpensTheBank()
	{
		Boot.Game();
		FirstSteps.Play();
		Bakery();
		Tap("Bakery");
		Wait(1);
		Assert.Contains("SlotPrice3: 10", Screen());

		Do("click SlotBuyButton3");
		Assert.Equal(0, Count("gems"));
		Assert.Equal(3, Jobs("Bakery").GetQueueSlots());
		Assert.Contains("SlotPrice4: 20", Screen());

		Do("click SlotBuyButton4");
		Assert.True(Opened<UIBank>());
		Assert.Equal(3, Jobs("Bakery").GetQueueSlots());
	}

	[Fact]
	public void FieldSownWithSeedsAndHarvestedWithTheBasket()
	{
		Boot.Game();
		FirstSteps.Play();
		int wheat = Count("wheat");
		Tap("Field");
		Do("drag SowItem(Clone) Field");
		Assert.Equal(wheat - 1, Count("wheat"));
		Assert.True(Jobs("Field").GotJob());

		Wait(32);
		Tap("Field");
		Do("drag SowItem(Clone) Field");
		Assert.Equal(wheat + 1, Count("wheat"));
		Assert.False(Jobs("Field").GotDrop());
	}

	[Fact]
	public void AppleTreePlantedAndHarvestedUntilDead_ThenTheAxeClearsIt()
	{
		Boot.Game();
		FirstSteps.Play();
		Buy(4, 1, "@12,1");
		Assert.Equal(170, Count("coins"));
		Do("click closeButton");
		for (int crop = 1; crop <= 3; crop++)
		{
			Wait(47);
			// Each tap picks an apple and opens the plants window, the next one lands on its backdrop.
			for (int i = 0; i < 5; i++) Tap("AppleTree");
			Assert.Equal(3 * crop, Count("apple"));
			if (crop == 1) Assert.Equal(1, Find<EntityPlant>("AppleTree").Lives);   // the next crop has taken one
		}
		Assert.True(Find<EntityPlant>("AppleTree").IsDead);

		// The last tap opened the dead tree's window.
		Do("drag SowItem(Clone) AppleTree");
		Wait(2);
		Assert.Null(Find<EntityPlant>("AppleTree"));
		Assert.Equal(1, Count("axe"));
	}

	[Fact]
	public void ChickensFedInTheirCoopLayEggs()
	{
		Boot.Game();
		FirstSteps.Play();
		Buy(3, 1, "@12,1");
		Assert.DoesNotContain("Audio item with name ''", Boot.Output(() => { Buy(3, 1, "@13,2", true); Wait(10); }));   // the chicken's bubble has its sound
		Assert.Equal(115, Count("coins"));
		int wheat = Count("wheat");
		Do("click closeButton");

		Tap("ChickenCoop");
		Do("drag SowItem(Clone)#2 Chicken");
		Assert.Equal(wheat - 1, Count("wheat"));

		// The backdrop closes its windows; tapped again while it works, its speed-up finishes the job.
		Tap("ChickenCoop");
		Tap("ChickenCoop");
		Do("click speedUpButton");
		Do("drag SowItem(Clone)#1 Chicken");
		Assert.Equal(1, Count("egg"));
	}

	[Fact]
	public void AviaryJoyRisesWhenItsAnimalsMeet()
	{
		Boot.Game();
		FirstSteps.Play();
		Buy(3, 2, "@12,1");
		Buy(3, 2, "@12,1", true);
		Wait(5);
		Assert.Equal(0, Count("joy"));

		// 15 joy for each animal in the aviary when a new one joins.
		Buy(3, 2, "@11,0", true);
		Wait(5);
		Assert.Equal(2, Find<EntityAviary>("Aviary").Units.Count);
		Assert.Equal(30, Count("joy"));
	}

	[Fact]
	public void AxeDraggedOverTheRockTakesALifeAndDropsWood_WithoutAnAxeItIsOffered()
	{
		Boot.Game();
		FirstSteps.Play();
		int wood = Count("wood");
		for (int life = 2; life >= 1; life--)
		{
			Tap("Rock");
			Do("drag SowItem(Clone) Rock");
			Wait(2);
			Assert.Equal(life, Find<EntityGarbage>("Rock").Lives);
		}
		Assert.Equal(0, Count("axe"));
		Assert.Equal(wood + 4, Count("wood"));

		Tap("Rock");
		Do("drag SowItem(Clone) Rock");
		Assert.Contains("window UINeedResourcesInterface\n  needResourcesTitle: Not enough resources\n  countText: 1\n  descriptionLabel: Buy what is missing for gems?\n  priceText: 1", Screen());
		Do("click buyResourcesButton");
		Wait(2);
		Assert.Null(Find<EntityGarbage>("Rock"));
		Assert.Equal(9, Count("gems"));
	}

	[Fact]
	public void ShellTapDropsAShellOrPearl()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		// A shell still popping in takes no taps: until its collider is on, the map does not list it.
		for (int i = 0; i < 20 && !Screen().Contains("BeachShell(Clone)"); i++) Wait(0.5f);
		var group = ClickerManager.Instance.FindGroup<ClickerManager.PrefabGroup>(2);
		int found = Count("shell") + Count("pearl"), exp = Count("exp");

		Do("tap BeachShell(Clone)");
		Assert.Equal(found + 1, Count("shell") + Count("pearl"));
		Assert.Equal(exp + 1, Count("exp"));
		Assert.Equal(1, Player.Current.Clickers.GetClicks(group));

		// Saved counts come back less one restored click at least: two clicks load as one.
		for (int i = 0; i < 30 && !Screen().Contains("BeachShell(Clone)"); i++) Wait(0.5f);
		Do("tap BeachShell(Clone)");
		Assert.Equal(2, Player.Current.Clickers.GetClicks(group));
		Boot.Restart(folder);
		Assert.Equal(1, Player.Current.Clickers.GetClicks(ClickerManager.Instance.FindGroup<ClickerManager.PrefabGroup>(2)));
	}

	[Fact]
	public void MapObjectsSelectOnTap()
	{
		Boot.Game();
		FirstSteps.Play();
		var palm = Find<EntityBase>("Palm").GetData<ComponentMapObjectData>().mapObject;
		var rock = Find<EntityBase>("Rock").GetData<ComponentMapObjectData>().mapObject;

		Tap("Palm");
		Assert.Same(palm, Map.instance.SelectedObject);

		// A long press selects only what may be moved; litter may not.
		Do("hold Rock");
		Assert.Same(palm, Map.instance.SelectedObject);

		// A tap on bare ground clears the selection.
		Do("tap @-12,8");
		Assert.Null(Map.instance.SelectedObject);
	}

	[Fact]
	public void HighwayLaidExtendedPaidForAndAStretchRemoved_IsKept()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		var road = Mimenia.SDK.Road.TheRoad.Instance;
		Buy(5, 1, "@-2,-8");
		Tap("BubbleCustomButton(Clone)");
		Assert.Contains("PaymentText: 5", Screen());
		Do("click WindowBackground@2,-8");
		Wait(1);
		Do("click WindowBackground@2,-4");
		Wait(1);
		Assert.Contains("PaymentText: 25", Screen());   // 5 tiles at 5
		Do("click ConfirmButton");
		Wait(1);
		Assert.Equal(175, Count("coins"));
		Assert.Equal(5, road.Points.Count);

		// The straight stretch up to the corner goes; the corner and the rest stay.
		Tap("@2,-6");
		Tap("RoadDeleteBubble");
		Assert.Contains("Question: Remove this stretch of road?", Screen());
		Do("click ConfirmButton");
		Wait(1);
		Assert.Equal(3, road.Points.Count);

		Boot.Restart(folder);
		Assert.Equal(3, Mimenia.SDK.Road.TheRoad.Instance.Points.Count);
	}

	[Fact]
	public void PathLaidExtendedAndPaidFor_IsKept()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		Buy(5, 2, "@3.5,-7.5");
		Tap("BubbleCustomButton(Clone)");
		Do("drag PathFlag @3.5,-3.5");   // the flag lays a tile each half cell the finger moves
		Wait(1);
		Assert.Contains("PaymentText: 10", Screen());   // 5 tiles at 2
		Do("click ConfirmButton");
		Assert.Equal(190, Count("coins"));

		Boot.Restart(folder);
		Assert.Equal(5, Mimenia.SDK.Road.Path.Instance.Points.Count);
	}

	// Rules and error paths the jobs rest on.

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void BuildingShortOfCoinsAsksForGems(bool accept)
	{
		Boot.Game();
		FirstSteps.Play();
		Buy(4, 2, "@-4,3");
		Buy(1, 1, "@12,1");
		Assert.Equal(20, Count("coins"));

		// The coop costs 60: the 40 missing coins are offered for a gem.
		Buy(3, 1, "@12,6");
		Assert.Contains("window UINeedResourcesInterface\n  needResourcesTitle: Not enough resources\n  countText: 40\n  descriptionLabel: Buy what is missing for gems?\n  priceText: 1", Screen());
		Do(accept ? "click buyResourcesButton" : "click closeButton");
		Wait(1);

		Assert.Equal(accept, Find<EntityYard>("ChickenCoop") != null);
		Assert.Equal(accept ? 0 : 20, Count("coins"));
		Assert.Equal(accept ? 9 : 10, Count("gems"));
	}

	[Fact]
	public void HarvestIntoAFullStorage_AddsNothingAndOffersMoreRoom()
	{
		Boot.Game();
		FirstSteps.Play();
		Tap("Field");
		Do("drag SowItem(Clone) Field");
		Wait(32);
		var items = Player.Current.Items;
		var barn = items.GetStorage(items.GetItem("wheat").id);
		items.AddItem(items.GetItem("wood").id, barn.Size - barn.CurrentAmount, null, StatisticTag.DEBUG, ProcessMethod.ForceAdd);
		int wheat = Count("wheat"), exp = Count("exp");

		Tap("Field");
		Do("drag SowItem(Clone) Field");
		Assert.Contains("window UIExtendStorageInterface", Screen());
		Assert.Contains("text: Upgrade the storage to 80 places", Screen());
		// Nothing of the harvest is given, not even the experience, and the field keeps it.
		Assert.Equal((wheat, exp), (Count("wheat"), Count("exp")));
		Assert.Equal(barn.Size, barn.CurrentAmount);
		Assert.True(Jobs("Field").GotDrop());
	}

	[Fact]
	public void OldSaveMigratedByEveryPack_ItsPalmSoldByTappingTheSeller()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		int coins = Count("coins"), gems = Count("gems");
		// The old save's field stands on the spot of 1.0's statue.
		CoreTests.RestartWith(folder, data => { data["ver"] = "0.9"; data["en"] = data["en"].Replace("{\"eId\":27}", "{\"eId\":27,\"x\":0,\"z\":-6}"); });
		Wait(2);

		Assert.Equal(gems + 5, Count("gems"));   // the items pack
		Assert.True(Player.Current.Quests.QuestsStory.IsComplete(QuestDatabase.Instance[1]));   // the tutorial played
		Assert.True(Player.Current.Entities.GetEntities<EntityBuilder>().Single().IsComplete);   // the field packed into its tent
		Assert.Null(Find<EntityBase>("Palm"));
		var map = Screen().Split("map\n")[1];
		Assert.Contains("Seller", map);
		Assert.NotEqual(new Vector3(0, 0, -6), Find<EntityBase>("Statue").ViewObjectWorldPosition);   // moved off the field
		Assert.Contains("Field", map);
		Assert.DoesNotContain("Field#", map);   // no view left where the packed field stood
		Assert.DoesNotContain("Palm", map);
		Tap("Field");   // out of its tent
		Wait(2);
		Tap("Field");
		Assert.Contains("window UISowingInterface", Screen());
		Do("click WindowBackground");
		Wait(1);

		Tap("Seller");
		Assert.Equal(coins + 50, Count("coins"));
		Assert.Null(Find<EntitySeller>("Seller"));

		Boot.Restart(folder);
		Assert.Null(Find<EntityBase>("Palm"));
		Assert.Equal(coins + 50, Count("coins"));
		Assert.Equal(gems + 5, Count("gems"));   // the pack given once
	}
}
