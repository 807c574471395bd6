using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Plugins;
using UnityEngine;
using Xunit;
using static Boot;

/// <summary>
/// The core rules on a booted game: the save (when it runs, a broken one falling back), the day
/// change, the update pack, remote tuning.
/// </summary>
public class CoreTests
{
	const string Sole = "ParadiseDayFile";

	static PlayerItems Items => Player.Current.Items;

	static int Count(string item) => Items.ItemCount(item);

	static int Id(string item) => ItemDatabase.instance.GetItemDataByName(item).id;

	static void Add(string item, int count) => Items.AddItem(Id(item), count, null, StatisticTag.DEBUG);

	/// <summary>Quits (which saves), changes data_0 as the test says, and starts again.</summary>
	internal static void RestartWith(string folder, Action<Dictionary<string, string>> edit)
	{
		EngineHost.Quit();
		var data = new zipLoader().loadFromPref(Sole, "data_0");
		edit(data);
		ServerDataTransfer.SaveDataOnPref(Sole, data, "data_0");
		PlayerPrefs.Save();
		Program.Boot(folder);
	}

	[Fact]
	public void Save_RunsEveryThreeMinutesAndOnPause()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		Add("wood", 3);
		int wood = Count("wood");
		Wait(181);
		Program.Boot(folder);   // no quit, which would save: the start loads what the game saved itself
		Assert.Equal(wood, Count("wood"));

		Add("wood", 2);
		Program.Command("pause");
		Program.Boot(folder);
		Assert.Equal(wood + 2, Count("wood"));
	}

	/// <summary>A profile given wood and started again: the clean load copies data_0 into data_1.</summary>
	static (string folder, int wood) SavedWithABackup()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		Add("wood", 4);
		Boot.Restart(folder);
		return (folder, Count("wood"));
	}

	[Fact]
	public void BrokenSave_ReportDialogRepairLoadsTheBackup()
	{
		var (folder, wood) = SavedWithABackup();

		RestartWith(folder, data => data["it"] = "{\"st\":[1]}");
		Program.Command("tap @-12,8");   // on the dialog's backdrop, which stays under it
		Program.Command("tap Warehouse");
		Assert.Contains("Your progress could not be loaded.", Program.Screen());
		Assert.Single(Program.Screen().Split('\n'), l => l.StartsWith("window "));
		Assert.Contains("buttons: ButtonPrefab(Clone)#1, ButtonPrefab(Clone)#2", Program.Screen());
		Program.Command("click ButtonPrefab(Clone)#2");   // "Repair"
		Wait(1);
		Assert.Equal(wood, Count("wood"));
		Assert.True(Player.Current.Loaded);
	}

	[Fact]
	public void BrokenData0_FallsBack_WithoutSpreadingIntoTheBackups()
	{
		var (folder, wood) = SavedWithABackup();

		EngineHost.Quit();
		PlayerPrefs.SetString("data_0", "broken");
		PlayerPrefs.Save();
		for (int i = 0; i < 3; i++) Program.Boot(folder);   // three starts that end before any save
		Assert.Equal(wood, Count("wood"));
		Assert.False(Player.Current.IsNewProfile);
	}

	[Theory]
	[InlineData(0, false, true)]
	[InlineData(1, true, true)]
	[InlineData(2, true, false)]
	public void DayChange_AndDailyStreak_FollowTheLastSave(int daysAgo, bool dateChanged, bool daily)
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		RestartWith(folder, data => data["last"] = DateTime.Now.AddDays(-daysAgo).ToBinary().ToString());
		Assert.Equal(dateChanged, Player.Current.IsDateChanged);
		Assert.Equal(daily, Player.Current.IsDaily);
	}

	[Fact]
	public void RemoteConfig_StaysOffOutsideAStoreInstall()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		var bakery = EntityDatabase.instance["Bakery"].shopPacks[0];
		int price = bakery.price;
		string json = "{\"entity_Bakery_1_price\":\"" + (price + 7) + "\"}";
		PlayerPrefs.SetString("remote_data", json);
		PlayerPrefs.SetString("remote_group", Mimenia.SDK.Tools.StringUtils.Md5Sum(json, "remoteConfig"));
		Boot.Restart(folder);
		Assert.Equal(price, EntityDatabase.instance["Bakery"].shopPacks[0].price);
		Assert.True(string.IsNullOrEmpty(RemoteConfig.groupID));
	}
}
