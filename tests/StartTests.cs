using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using Xunit;

/// <summary>
/// The start: the game booted as the host does, on a fresh data folder and again on the same one.
/// </summary>
public class StartTests
{
	static int Count(string item) => Player.Current.Items.ItemCount(item);

	static List<string> Entities() =>
		Player.Current.Entities.GetEntities().Select(e => e.EntityData.name).OrderBy(n => n).ToList();

	[Fact]
	public void NewProfileBoots()
	{
		Boot.Game();

		Assert.True(Player.Current.Loaded);
		Assert.True(Player.Current.IsNewProfile);
		Assert.Contains("Warehouse", Entities());
		Assert.Contains("Field", Entities());
		Assert.True(Player.Current.Quests.QuestPending != null || Player.Current.Quests.QuestsStory.GetCurrents().Count > 0);
		Assert.Equal(200, Count("coins"));   // the starting counters
		Assert.Equal(10, Count("gems"));
		Assert.Contains("text: Welcome to the island!", Program.Screen());   // the tutorial's first dialog
	}

	[Fact]
	public void ProgressSurvivesRestart()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		BuildTests.Buy(1, 1, "@12,1");
		BuildTests.Buy(2, 1, "@12,6");
		var items = Player.Current.Items;
		items.AddItem(items.GetItem("wood").id, 7, null, StatisticTag.DEBUG);
		items.AddItem(items.Experience.id, PlayerExperience.maxExp, null, StatisticTag.DEBUG);
		int wood = Count("wood"), level = Player.Current.level;
		var entities = Entities();

		Boot.Restart(folder);
		Assert.DoesNotContain("backdrop", Program.Screen());   // no window, no backdrop
		Assert.False(Player.Current.IsNewProfile);
		Assert.Equal(wood, Count("wood"));
		Assert.Equal(level, Player.Current.level);
		Assert.Equal(entities, Entities());
		Assert.Contains(Player.Current.Entities.GetEntities(), e => e is EntityFarm && e.ViewGameObject.transform.position == new Vector3(12, 0, 6));

		// The tent keeps its building and finishes it. (The save's clock is the device's, which
		// game waits here do not move, so how much is left after loading varies.)
		var tent = Player.Current.Entities.GetEntities<EntityBuilder>().Single();
		for (int i = 0; i < 40 && !tent.IsComplete; i++) Program.Command("wait 1");
		Assert.True(tent.IsComplete);
	}
}
