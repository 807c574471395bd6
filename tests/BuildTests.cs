using System;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Boot;

/// <summary>
/// Building on the island: buying and placing buildings and roads, production, farms, plants,
/// animals, garbage, clickers, selling, and the island's save.
/// </summary>
public class BuildTests
{
	static PlayerItems Items => Player.Current.Items;

	static int Count(string item) => Items.ItemCount(item);

	static int Id(string item) => ItemDatabase.instance.GetItemDataByName(item).id;

	static void Add(string item, int count) => Items.AddItem(Id(item), count, null, StatisticTag.DEBUG, ProcessMethod.ForceAdd);

	static EntityData Data(string name) => EntityDatabase.instance[name];

	static T Find<T>(string name) where T : class =>
		Player.Current.Entities.GetEntities().FirstOrDefault(e => e.EntityData.name == name) as T;

	/// <summary>The entity of that name that was not on the map before.</summary>
	static T Added<T>(string name, System.Collections.Generic.List<EntityBase> before) where T : class =>
		Player.Current.Entities.GetEntities().FirstOrDefault(e => e.EntityData.name == name && !before.Contains(e)) as T;

	static System.Collections.Generic.List<EntityBase> Entities() => Player.Current.Entities.GetEntities().ToList();

	/// <summary>The camera's tap on the entity's view, as the host's "tap" gives it.</summary>
	static void Tap(EntityBase entity)
	{
		GameCamera.instance.TapObject(entity.ViewGameObject);
		EngineHost.Run(2);
	}

	/// <summary>A pointer click on a UI object, as the host's "click" gives it.</summary>
	static void Click(GameObject target)
	{
		var data = new PointerEventData(EventSystem.current) { position = target.transform.position, pointerPress = target };
		ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
		ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler);
		ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerClickHandler);
		EngineHost.Run(2);
	}

	/// <summary>A pointer drag from a UI object to a screen point, the pointer resting there.</summary>
	static void Drag(GameObject from, Vector2 to)
	{
		var data = new PointerEventData(EventSystem.current) { position = from.transform.position, pressPosition = from.transform.position, pointerPress = from, dragging = true };
		data.pointerDrag = ExecuteEvents.GetEventHandler<IBeginDragHandler>(from) ?? from;
		ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
		Vector2 start = data.position;
		for (int i = 1; i <= 5; i++)
		{
			var next = start + (to - start) * (i / 5f);
			data.delta = next - data.position;
			data.position = next;
			ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
			EngineHost.Step();
		}
		data.dragging = false;
		ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
	}

	/// <summary>Drags the entity's shop item out of the shop onto the ground point.</summary>
	static void BuyFromShop(string entity, Vector3 ground)
	{
		var shop = GUIManager.Instance.GetWindow<ShopWindow>();
		// After a building is paid for, the shop opens again by itself.
		if (!shop.IsOpened) Click(ShopButton.Instance.Button.gameObject);
		var path = shop.GetItemPath(Data(entity));
		EngineHost.Run(10); // the tabs fill one a frame
		Click(shop.GetCategoryObject(path).gameObject);
		var item = shop.GetItemObject(path);
		Vector2 screen = Camera.main.WorldToScreenPoint(ground);
		Input.SetMouse(screen, false);
		EngineHost.Step(); // the engine reads the pointer once a frame
		// Sideways out of the list, as a finger takes a building out of the shop.
		Drag(item.gameObject, new Vector2(screen.x, item.transform.position.y));
		EngineHost.Run(3);
		Input.SetMouse(Vector3.zero, false);
	}

	/// <summary>A finished building put on the map, as a tent gives it when opened.</summary>
	static T Place<T>(string name, Vector3 at) where T : EntityBase
	{
		var entity = EntityBase.Create(Data(name), at, _controller: Player.Current.Entities);
		entity.ViewObjectCreate();
		EngineHost.Run(2);
		return (T)entity;
	}

	/// <summary>A window's serialized part.</summary>
	static T Part<T>(object window, string field) =>
		(T)window.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);

	static ItemData Item(string name) => (ItemData)ItemDatabase.instance.GetItemDataByName(name);

	[Fact]
	public void BuyAndPlaceBuilding()
	{
		Boot.Game();
		int coins = Count("coins"), exp = Count("exp");
		var before = Entities();

		BuyFromShop("Bakery", new Vector3(12, 0, 1));
		var tent = Added<EntityBuilder>("Bakery", before);
		Assert.NotNull(tent);
		Assert.Equal(coins - 100, Count("coins"));
		Assert.False(tent.IsComplete);

		Wait(32);
		Assert.True(tent.IsComplete);
		Tap(tent);
		Wait(5);
		Assert.NotNull(Added<EntityCrafter>("Bakery", before));
		Assert.DoesNotContain(tent, Player.Current.Entities.GetEntities());
		Assert.Equal(exp + 10, Count("exp"));
	}

	[Fact]
	public void LayRoad()
	{
		var folder = Boot.Game();
		int coins = Count("coins");
		var road = Mimenia.SDK.Road.TheRoad.Instance;

		BuyFromShop("Highway", new Vector3(-5, 0, -8));
		var dragged = Map.instance.DraggedObject;
		var bub = Bubbles.Get(dragged.BubbleNode, "Confirm").bubbles[0];
		GameCamera.instance.TapObject(bub.gameObject);
		EngineHost.Run(3);
		var edit = GUIManager.Instance.GetWindow<UIRoadEditInterface>();
		Assert.True(edit.IsOpened);
		Assert.Equal("5", edit.PaymentText.text);
		Click(edit.ConfirmButton.gameObject);
		Assert.Equal(coins - 5, Count("coins"));
		Assert.Single(road.Points);
		Assert.False(edit.IsOpened);

		Boot.Restart(folder);
		Assert.Single(Mimenia.SDK.Road.TheRoad.Instance.Points);
	}

	[Fact]
	public void StartProductionAndCollect()
	{
		Boot.Game();
		var bakery = Place<EntityCrafter>("Bakery", new Vector3(12, 0, 1));
		var jobs = bakery.GetData<ComponentJobQueueData>();
		var bread = Item("bread");
		Add("egg", 1);
		int wheat = Count("wheat"), exp = Count("exp");

		// The factory window pays for the recipe, then queues the job.
		Payment.Pay(bread.GetRecipe(bakery), StatisticTag.Craft, () => jobs.AddJob(bread));
		Assert.Equal(wheat - 2, Count("wheat"));
		Assert.Equal(0, Count("egg"));
		Assert.Equal(EntityState.PRODUCE, bakery.CurrentEntityState);

		Tap(bakery);
		Assert.Equal(0, Count("bread"));
		Wait(61);
		Assert.True(jobs.GotDrop());
		Tap(bakery);
		Wait(1);
		Assert.Equal(1, Count("bread"));
		Assert.Equal(exp + 4, Count("exp"));
		Assert.False(jobs.GotDrop());
	}

	[Fact]
	public void SpeedUpAndBuyQueueSlot()
	{
		Boot.Game();
		var bakery = Place<EntityCrafter>("Bakery", new Vector3(12, 0, 1));
		var jobs = bakery.GetData<ComponentJobQueueData>();
		Assert.Equal(10, Count("gems"));

		// The third slot costs "i * 10" gems with i = 1.
		Assert.True(jobs.SlotPurchase());
		Assert.Equal(3, jobs.GetQueueSlots());
		Assert.Equal(0, Count("gems"));

		jobs.AddJob(Item("bread"));
		Assert.False(jobs.SpeedUp());
		Assert.True(jobs.GotJob());

		// One gem per started 300 seconds left: 60 s cost 1.
		Add("gems", 1);
		Assert.True(jobs.SpeedUp());
		Assert.Equal(0, Count("gems"));
		Assert.True(jobs.GotDrop());
	}

	[Fact]
	public void FarmGrowsAndHarvests()
	{
		Boot.Game();
		var field = Find<EntityFarm>("Field");
		var jobs = field.GetData<ComponentJobQueueData>();
		var wheat = Item("wheat");
		int seeds = Count("wheat");

		Assert.True(EntityFarm.IsLastSeed(new Item(wheat.id, seeds)));
		Assert.False(EntityFarm.IsLastSeed(new Item(wheat.id, 1)));

		// The sowing window takes the seed, then starts the crop.
		Assert.True(Items.RemoveItems(wheat.GetRecipe(field).Components, field.ViewGameObject, StatisticTag.RECIPE, DisplayType.Normal));
		jobs.AddJob(wheat);
		Assert.Equal(seeds - 1, Count("wheat"));
		Assert.False(EntityFarm.IsAllSpent(wheat));

		Wait(31);
		Assert.True(jobs.GotDrop());
		Assert.True(jobs.ClaimDropAll(true));
		Assert.Equal(seeds + 1, Count("wheat"));
	}

	[Fact]
	public void PlantRegrowsUntilDeadThenIsRemoved()
	{
		Boot.Game();
		var tree = Place<EntityPlant>("AppleTree", new Vector3(12, 0, 1));
		Assert.Equal(2, tree.Lives);

		for (int crop = 0; crop < 3; crop++)
		{
			Wait(46);
			for (int i = 0; i < 3; i++) Tap(tree);
		}
		Assert.Equal(9, Count("apple"));
		Assert.True(tree.IsDead);

		Assert.True(tree.Collect());
		Wait(2);
		Assert.DoesNotContain(tree, Player.Current.Entities.GetEntities());
	}

	[Fact]
	public void ClearGarbageWithTool()
	{
		Boot.Game();
		var rock = Find<EntityGarbage>("Rock");
		Assert.Equal(2, rock.Lives);
		int axes = Count("axe");

		Assert.True(rock.Collect());
		Wait(2);
		Assert.Equal(1, rock.Lives);
		Assert.True(Count("axe") <= axes);

		while (Count("axe") > 0) Items.RemoveItem(Id("axe"), 1, null, StatisticTag.DEBUG);
		Assert.False(rock.Collect());
		Assert.Equal(1, rock.Lives);

		Add("axe", 1);
		Assert.True(rock.Collect());
		Wait(2);
		Assert.DoesNotContain(rock, Player.Current.Entities.GetEntities());
	}

	[Fact]
	public void SellPlacedBuilding()
	{
		Boot.Game();
		var bakery = Place<EntityCrafter>("Bakery", new Vector3(12, 0, 1));
		int coins = Count("coins");

		var seller = EntitySeller.Sell(bakery, new Item(Id("coins"), 50));
		EngineHost.Run(2);
		Assert.DoesNotContain(bakery, Player.Current.Entities.GetEntities());
		Assert.Equal(coins, Count("coins"));

		Tap(seller);
		Assert.Equal(coins + 50, Count("coins"));
		Assert.DoesNotContain(seller, Player.Current.Entities.GetEntities());
	}

	[Fact]
	public void IslandSurvivesRestart()
	{
		var folder = Boot.Game();
		var before = Entities();
		BuyFromShop("Bakery", new Vector3(12, 0, 1));
		BuyFromShop("Field", new Vector3(12, 0, 6));
		Assert.NotNull(Added<EntityFarm>("Field", before));
		int count = Player.Current.Entities.GetEntities().Count;

		Boot.Restart(folder);
		Assert.Equal(count, Player.Current.Entities.GetEntities().Count);
		Assert.Contains(Player.Current.Entities.GetEntities(), e => e is EntityFarm && e.ViewGameObject.transform.position == new Vector3(12, 0, 6));

		// The tent keeps its building and finishes it. (The save's clock is the device's, which
		// game waits here do not move, so how much is left after loading varies.)
		var tent = Player.Current.Entities.GetEntities<EntityBuilder>().First(b => b.Entity == Data("Bakery"));
		for (int i = 0; i < 40 && !tent.IsComplete; i++) Wait(1);
		Assert.True(tent.IsComplete);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void BuildingShortOfCoinsAsksForGems(bool accept)
	{
		Boot.Game();
		Items.RemoveItem(Id("coins"), 150, null, StatisticTag.DEBUG);
		Add("gems", 1000);
		int gems = Count("gems");
		var before = Entities();

		BuyFromShop("Bakery", new Vector3(12, 0, 1));
		var window = GUIManager.Instance.GetWindow<UINeedResourcesInterface>();
		Assert.True(window.IsOpened);
		int price = int.Parse(Part<UnityEngine.UI.Text>(window, "priceText").text);
		Assert.True(price > 0);

		Click(Part<UnityEngine.UI.Button>(window, accept ? "buyResourcesButton" : "closeButton").gameObject);
		Wait(1);

		var tent = Added<EntityBuilder>("Bakery", before);
		Assert.Equal(accept, tent != null);
		Assert.Equal(accept ? 0 : 50, Count("coins"));
		Assert.Equal(accept ? gems - price : gems, Count("gems"));
		if (accept) Assert.NotNull(tent.GetData<ComponentJobQueueData>().GetCurrentJob());
	}

	[Fact]
	public void AnimalInPenIsFedAndCollected()
	{
		Boot.Game();
		var coop = Place<EntityYard>("ChickenCoop", new Vector3(11, 0, 2));
		var chicken = Place<EntityAnimal>("Chicken", new Vector3(5, 0, -7));
		Assert.Same(coop, chicken.Yard);
		Assert.Contains(chicken, coop.Units);

		// The feeding window pays for the feed, then starts the job.
		var jobs = chicken.GetData<ComponentJobQueueData>();
		var egg = Item("egg");
		int wheat = Count("wheat");
		Payment.Pay(egg.GetRecipe(chicken).Components, StatisticTag.MONEYSINK, () => jobs.AddJob(egg), null, null, true);
		Assert.Equal(wheat - 1, Count("wheat"));

		Wait(41);
		Assert.True(jobs.ClaimDropAll(true));
		Assert.Equal(1, Count("egg"));
	}

	[Fact]
	public void TapClicker()
	{
		var folder = Boot.Game();
		// A shell still popping in takes no taps: its collider is off.
		Func<ClickerObject> ready = () => ClickerObject.Existing.FirstOrDefault(c => c.Group != null && c.GetComponent<Collider>().enabled);
		for (int i = 0; i < 20 && ready() == null; i++) Wait(0.5f);
		var shell = ready();
		var group = shell.Group;
		int exp = Count("exp");

		GameCamera.instance.TapObject(shell.gameObject);
		EngineHost.Run(2);
		Assert.Equal(1, Player.Current.Clickers.GetClicks(group));
		Assert.Equal(exp + 1, Count("exp"));
		Wait(1);
		Assert.DoesNotContain(shell, ClickerObject.Existing);

		// The group's next shell comes back 5 to 10 seconds later.
		Wait(10);
		Assert.Contains(ClickerObject.Existing, c => c.Group == group);

		// Saved counts come back less one restored click at least: two clicks load as one.
		for (int i = 0; i < 20 && ready() == null; i++) Wait(0.5f);
		GameCamera.instance.TapObject(ready().gameObject);
		EngineHost.Run(2);
		Assert.Equal(2, Player.Current.Clickers.GetClicks(group));
		Boot.Restart(folder);
		Assert.Equal(1, Player.Current.Clickers.GetClicks(ClickerManager.Instance.FindGroup<ClickerManager.PrefabGroup>(group.Index)));
	}

	[Fact]
	public void MapObjectsSelectOnTap()
	{
		Boot.Game();
		var palm = Find<EntityBase>("Palm").GetData<ComponentMapObjectData>().mapObject;
		var rock = Find<EntityBase>("Rock").GetData<ComponentMapObjectData>().mapObject;

		Program.Command("tap Palm");
		Assert.Same(palm, Map.instance.SelectedObject);

		// A long press selects only what may be moved; litter may not.
		GameCamera.instance.TapObject(rock.gameObject, true);
		EngineHost.Run(2);
		Assert.Same(palm, Map.instance.SelectedObject);

		// A tap on bare ground clears the selection.
		GameCamera.instance.Tap(Camera.main.WorldToScreenPoint(new Vector3(-12, 0, 8)));
		EngineHost.Run(2);
		Assert.Null(Map.instance.SelectedObject);
	}

	[Fact]
	public void CollectIntoFullStorageOffersMoreRoom()
	{
		Boot.Game();
		var bakery = Place<EntityCrafter>("Bakery", new Vector3(12, 0, 1));
		var jobs = bakery.GetData<ComponentJobQueueData>();
		jobs.AddJob(Item("bread"));
		Wait(61);
		while (Items.CanAddItem(Id("wood"), 1, ProcessMethod.Reject)) Add("wood", 1);

		Tap(bakery);
		Assert.True(GUIManager.Instance.GetWindow<UIExtendStorageInterface>().IsOpened);
		Assert.Equal(0, Count("bread"));
		Assert.True(jobs.GotDrop());
	}

	[Fact]
	public void AviaryPaysJoyWhenAnimalsMeet()
	{
		Boot.Game();
		var aviary = Place<EntityAviary>("Aviary", new Vector3(11, 0, 2));
		int joy = Count("joy");

		Place<EntityAnimal>("Parrot", new Vector3(5, 0, -7));
		Wait(5);
		Assert.Equal(joy, Count("joy"));

		// 15 joy for each animal in the aviary when a new one joins.
		Place<EntityAnimal>("Parrot", new Vector3(5, 0, -7));
		Wait(5);
		Assert.Equal(2, aviary.Units.Count);
		Assert.Equal(joy + 30, Count("joy"));
	}
}
