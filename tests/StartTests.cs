using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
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
		var screen = Program.Screen();
		Assert.Contains("diamondsCountText: 10\n  coinsCountText: 200", screen);   // the starting counters
		Assert.Contains("window UITutorialInterface", screen);
		Assert.Contains("nextButton", screen);   // its buttons, by the name a click takes
		Assert.Matches("map\n .*Rock, .*Desk_plane, Warehouse, Field", screen);   // what a tap reaches
	}

	[Fact]
	public void ProgressSurvivesRestart()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		var items = Player.Current.Items;
		items.AddItem(items.GetItem("wood").id, 7, null, StatisticTag.DEBUG);
		items.AddItem(items.Experience.id, PlayerExperience.maxExp, null, StatisticTag.DEBUG);
		int wood = Count("wood"), level = Player.Current.level;
		var entities = Entities();

		Boot.Restart(folder);
		Assert.False(Player.Current.IsNewProfile);
		Assert.Equal(wood, Count("wood"));
		Assert.Equal(level, Player.Current.level);
		Assert.Equal(entities, Entities());
	}
}
