using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Boot;

/// <summary>
/// The core jobs (player, save and load, friends, items, storage, levels, remote tuning,
/// localisation) on a booted game.
/// </summary>
public class CoreTests
{
	const string Sole = "ParadiseDayFile";

	static PlayerItems Items => Player.Current.Items;

	static int Count(string item) => Items.ItemCount(item);

	static int Id(string item) => ItemDatabase.instance.GetItemDataByName(item).id;

	static void Add(string item, int count) => Items.AddItem(Id(item), count, null, StatisticTag.DEBUG);

	/// <summary>Uploads a profile to the server stand-in as its owner's game does (SAVE under the owner's id).</summary>
	static void Upload(string id, Dictionary<string, string> data, int level)
	{
		bool uploaded = false;
		IEnumerator Send()
		{
			var args = new MessageArgs { { StoreParamName.Id, id }, { StoreParamName.LEVEL, level.ToString() } };
			yield return Player.Current.StartCoroutine(ServerDataTransfer.SaveDataOnServer(id, data, args));
			uploaded = true;
		}
		Player.Current.StartCoroutine(Send());
		WaitFor(() => uploaded);
	}

	static bool Opened<T>() where T : WindowBase => GUIManager.Instance.GetWindow<T>().IsOpened;

	/// <summary>The entries of a save slot as the game reads them.</summary>
	static Dictionary<string, string> Slot(string key = "data_0") => new zipLoader().loadFromPref(Sole, key);

	/// <summary>How many of an item a save slot holds.</summary>
	static int Saved(string item, string key = "data_0")
	{
		var slot = Slot(key);
		if (!slot.ContainsKey("it")) return 0;
		using var doc = JsonDocument.Parse(slot["it"]);
		return doc.RootElement.GetProperty("st").EnumerateArray()
			.SelectMany(s => s.GetProperty("i").EnumerateArray())
			.Where(i => i.GetProperty("i").GetInt32() == Id(item)).Sum(i => i.GetProperty("c").GetInt32());
	}

	/// <summary>Quits (which saves), changes data_0 as the test says, and starts again.</summary>
	internal static void RestartWith(string folder, Action<Dictionary<string, string>> edit)
	{
		EngineHost.Quit();
		var data = Slot();
		edit(data);
		ServerDataTransfer.SaveDataOnPref(Sole, data, "data_0");
		PlayerPrefs.Save();
		Program.Boot(folder);
	}

	[Fact]
	public void Save_RunsEveryThreeMinutesAndOnPause_UnlessVetoed()
	{
		Boot.Game();
		FirstSteps.Play();
		Add("wood", 3);
		Wait(181);
		Assert.Equal(Count("wood"), Saved("wood"));

		Add("wood", 2);
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		Assert.Equal(Count("wood"), Saved("wood"));

		Player.CanSaveDelegate veto = (ref bool canSave) => canSave = false;
		Player.CanSave += veto;
		try
		{
			int saved = Saved("wood");
			Add("wood", 1);
			Wait(1);
			EngineHost.Pause(true);
			Assert.Equal(saved, Saved("wood"));
		}
		finally { Player.CanSave -= veto; }
	}

	[Fact]
	public void BrokenSave_ReportDialogRepairLoadsTheBackup()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		Add("wood", 4);
		Boot.Restart(folder);   // the clean load copies data_0 into data_1
		int wood = Count("wood");

		RestartWith(folder, data => data["it"] = "{\"st\":[1]}");
		Assert.True(Opened<UIDialog>());
		Assert.Contains("Your progress could not be loaded.", Program.Screen());

		Assert.Contains("buttons: ButtonPrefab(Clone)#1, ButtonPrefab(Clone)#2", Program.Screen());
		Program.Command("click ButtonPrefab(Clone)#2");   // "Repair"
		Wait(1);
		Assert.Equal(wood, Count("wood"));
		Assert.True(Player.Current.Loaded);
	}

	[Fact]
	public void BrokenData0_FallsBack_WithoutSpreadingIntoTheBackups()
	{
		var folder = Boot.Game();
		Add("wood", 4);
		Boot.Restart(folder);   // the clean load copies data_0 into data_1
		int wood = Count("wood");

		EngineHost.Quit();
		PlayerPrefs.SetString("data_0", "broken");
		PlayerPrefs.Save();
		for (int i = 0; i < 3; i++) Program.Boot(folder);   // three starts that end before any save
		Assert.Equal(wood, Count("wood"));
	}

	[Fact]
	public void Delete_NextStartIsANewProfile()
	{
		var folder = Boot.Game();
		Add("wood", 4);
		Add("exp", PlayerExperience.maxExp);
		Player.Current.Save(true);

		Player.Current.Delete();
		Program.Boot(folder);   // no quit: a quit would save again

		Assert.Equal(5, Count("wood"));   // the starting items
		Assert.Equal(1, Player.Current.level);
	}

	[Fact]
	public void CloudProfile_ReportsTheUploadedLevel()
	{
		Boot.Game();
		Player.CloudInfo info = null;
		bool done = false;
		Player.Current.CheckUploadedProfile(i => { info = i; done = true; });
		WaitFor(() => done);
		Assert.True(done);
		Assert.Null(info);   // nothing uploaded yet

		var me = Player.Current.UserId;
		Player.Current.Save(true);
		Upload(me, Slot(), 6);
		Player.Current.CheckUploadedProfile(i => info = i);
		WaitFor(() => info != null);
		Assert.Equal(6, info.Level);
		Assert.True(Math.Abs((DateTime.Now - info.SaveTime).TotalMinutes) < 5);
	}

	[Fact]
	public void VisitFriend_ShowsTheirIsland_ThenGoHome()
	{
		Boot.Game();
		FirstSteps.Play();
		Player.Current.Save(true);
		var friend = Slot();
		friend["lvl"] = "7";
		Upload("friend42", friend, 7);
		Player home = Player.Current;

		Players.LoadFriend("friend42", "Friend");
		WaitFor(() => !ReferenceEquals(home, Player.Active) && Player.Active.Loaded);
		Assert.NotSame(home, Player.Active);
		Assert.Equal(7, Player.Active.level);
		Assert.Equal(1, Player.Current.level);

		Wait(1);
		Program.Command("click ShopButton/ButtonHolder/Button");   // the shop button turns into "go home" while visiting
		WaitFor(() => ReferenceEquals(home, Player.Active));
		Assert.Same(home, Player.Active);
	}

	[Theory]
	[InlineData(0, false, true)]
	[InlineData(1, true, true)]
	[InlineData(2, true, false)]
	public void DayChange_AndDailyStreak_FollowTheLastSave(int daysAgo, bool dateChanged, bool daily)
	{
		var folder = Boot.Game();
		RestartWith(folder, data => data["last"] = DateTime.Now.AddDays(-daysAgo).ToBinary().ToString());
		Assert.Equal(dateChanged, Player.Current.IsDateChanged);
		Assert.Equal(daily, Player.Current.IsDaily);
	}

	[Fact]
	public void VersionChange_GivesTheUpdatePack_Once()
	{
		var folder = Boot.Game();
		int gems = Count("gems");
		RestartWith(folder, data => data["ver"] = "0.9");
		Assert.True(Player.Current.VersionLoaded < Player.VersionCurrent);
		Assert.Equal(gems + 5, Count("gems"));

		Boot.Restart(folder);
		Assert.Equal(gems + 5, Count("gems"));
	}

	[Fact]
	public void LevelUp_FromExperience_GivesTheRewardAndCarriesTheRest()
	{
		Boot.Game();
		int coins = Count("coins"), gems = Count("gems");
		Add("exp", PlayerExperience.maxExp + 10);
		Assert.Equal(2, Player.Current.level);
		Assert.Equal(10, Count("exp"));
		Assert.Equal(coins + 100, Count("coins"));
		Assert.Equal(gems + 1, Count("gems"));
	}

	[Fact]
	public void LevelUp_MarksTheNewBuildingsInTheShop()
	{
		Boot.Game();
		var chicken = EntityDatabase.instance["Chicken"].id;
		Assert.False(Player.Current.IsNewBuilding(chicken));
		Add("exp", PlayerExperience.maxExp);
		Wait(5);   // the experience bar's animation announces the level
		Assert.True(Player.Current.IsNewBuilding(chicken));
		// Level 2 brings more fields and chickens.
		Assert.Contains("newItemsInShopCountText: 2", Program.Screen());
	}

	[Fact]
	public void CustomData_SurvivesARestart()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		PlayerData.Set("visits", 3);
		Boot.Restart(folder);
		Assert.Equal(3, PlayerData.Get<int>("visits"));
	}

	[Fact]
	public void AddItems_IntoAFullStorage_AddsNothingAndOffersTheUpgrade()
	{
		Boot.Game();
		var storage = Items.GetStorage(Id("wood"));
		int free = storage.Size - storage.CurrentAmount, wood = Count("wood"), wheat = Count("wheat");
		bool added = Items.AddItems(new List<Item> { new Item(Id("wheat"), 1), new Item(Id("wood"), free) }, null, StatisticTag.DEBUG);
		Assert.False(added);
		Assert.Equal(wood, Count("wood"));
		Assert.Equal(wheat, Count("wheat"));
		Assert.True(Opened<UIExtendStorageInterface>());
	}

	[Fact]
	public void RemoveItems_WithOneShort_SpendsNothing()
	{
		Boot.Game();
		int coins = Count("coins"), wood = Count("wood");
		bool spent = Items.RemoveItems(new List<Item> { new Item(Id("coins"), 1), new Item(Id("wood"), wood + 1) }, null, StatisticTag.DEBUG);
		Assert.False(spent);
		Assert.Equal(coins, Count("coins"));
		Assert.Equal(wood, Count("wood"));
	}

	[Fact]
	public void ExtendStorage_FromTheWindow_PaysAndGrows()
	{
		Boot.Game();
		FirstSteps.Play();
		var storage = Items.GetStorage(Id("wood"));
		int size = storage.Size, coins = Count("coins"), wood = Count("wood");
		var price = storage.UpgradePrice();
		UIExtendStorageInterface.Show(storage);
		Program.Command("click extendButton");
		Assert.Equal(size + 20, storage.Size);
		Assert.Equal(coins - price.First(i => i.id == Id("coins")).Count, Count("coins"));
		Assert.Equal(wood - price.First(i => i.id == Id("wood")).Count, Count("wood"));
	}

	[Fact]
	public void DelayedEffects_ShowOnlyWhenReleased()
	{
		Boot.Game();
		var shown = new List<int>();
		PlayerItemsHandlerVisualGlobal seen = (p, id, count, o, type, first) => shown.Add(id);
		PlayerItems.ItemUpdatedEventEndGlobal += seen;
		try
		{
			Items.EffectDelayBegin();
			Add("wood", 1);
			var held = Items.EffectDelayEnd();
			Assert.Empty(shown);
			Items.EffectDelayExecute(held);
			Assert.Equal(new[] { Id("wood") }, shown);
		}
		finally { PlayerItems.ItemUpdatedEventEndGlobal -= seen; }
	}

	[Fact]
	public void RemoteConfig_StaysOffOutsideAStoreInstall()
	{
		var folder = Boot.Game();
		var bakery = EntityDatabase.instance["Bakery"].shopPacks[0];
		int price = bakery.price;
		string json = "{\"entity_Bakery_1_price\":\"" + (price + 7) + "\"}";
		PlayerPrefs.SetString("remote_data", json);
		PlayerPrefs.SetString("remote_group", Mimenia.SDK.Tools.StringUtils.Md5Sum(json, "remoteConfig"));
		Boot.Restart(folder);
		Assert.Equal(price, EntityDatabase.instance["Bakery"].shopPacks[0].price);
		Assert.True(string.IsNullOrEmpty(RemoteConfig.groupID));
	}

	[Fact]
	public void SwitchLanguage_FromSettings_ChangesTextsAndIsKept()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		string english = Language.Get("Error");
		UISettingsInterface.Show();
		Program.Command("click LanguageRU");
		Assert.Equal(LanguageCode.RU, Language.CurrentLanguage);
		Assert.NotEqual(english, Language.Get("Error"));

		Boot.Restart(folder);
		Assert.Equal(LanguageCode.RU, Language.CurrentLanguage);
	}
}
