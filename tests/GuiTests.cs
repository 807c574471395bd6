/*
 * Drives the game's windows with the same text commands a player would type, then checks the
 * outcome three ways: the text dump from Program.Screen, a window's IsOpened flag from GUIManager,
 * and the player's item counts. Each test boots a fresh profile and plays the first tutorial
 * through, because the tutorial refuses every tap it did not ask for. A Wait call sits between a
 * command and its check so that timed effects have happened by then. Gain and Id put items in
 * directly rather than earning them. Tests of persistence restart on the same folder and check
 * again.
 */
using System;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using UnityEngine;
using Xunit;
using static Boot;

/// <summary>
/// The windows as the player uses them, on a booted game: clicks, taps and drags go through
/// Program.Command, as typed into the host.
/// </summary>
public class GuiTests
{
	/// <summary>
	/// Returns the single instance GUIManager keeps for that window type, so IsOpened can be read
	/// without parsing the screen dump.
	/// </summary>
	static T Window<T>() where T : WindowBase => GUIManager.Instance.GetWindow<T>();

	static void Do(string line) => Program.Command(line);

	static int Count(string item) => Player.Current.Items.ItemCount(item);

	static int Id(string item) => ItemDatabase.instance.GetIDByName(item);

	/// <summary>Setup: gives the player items (or experience) that other jobs would bring.</summary>
	static void Gain(string item, int count, DisplayType display = DisplayType.Normal) =>
		Player.Current.Items.AddItem(Id(item), count, null, StatisticTag.DEBUG, ProcessMethod.Reject, display);

	/// <summary>A fresh game with the first tutorial played through, so no window is open.</summary>
	static string Start()
	{
		// The folder is returned so that a test can call Boot.Restart on the same profile.
		string folder = Boot.Game();
		FirstSteps.Play();
		return folder;
	}

	[Fact]
	public void Shop_OpensFromItsButton_BrowsesTabsSubcategoriesAndParents_DragOutStartsPlacing()
	{
		Start();
		Do("click ShopButton/ButtonHolder/Button");
		Wait(1);
		Assert.Contains("title: Bakery", Program.Screen());

		// A "#n" suffix picks one of several objects that share a name, as the screen dump numbers
		// them.
		Do("click TabPrefab(Clone)#3");
		Wait(1);
		Assert.Contains("titleText: Pens", Program.Screen());
		Assert.Contains("title: Chicken coop", Program.Screen());

		// An animal without its pen: its button leads back to the pen.
		Do("click subCategoryItem/nextHolder/next");
		Wait(1);
		Assert.Contains("title: Chicken", Program.Screen());
		Assert.DoesNotContain("title: Chicken coop", Program.Screen());
		Do("click parentButton#1");
		Wait(1);
		Assert.Contains("title: Chicken coop", Program.Screen());

		Do("click TabPrefab(Clone)#5");
		Wait(1);
		Assert.Contains("titleText: Roads", Program.Screen());
		Do("click TabPrefab(Clone)#1");
		Wait(1);
		// Tab 1 holds the Bakery. Dragging its item onto map cell 12,1 closes the shop and starts
		// placing the building there.
		Do("drag ShopItemPrefab @12,1");
		Wait(0.5f);
		Assert.False(Window<ShopWindow>().IsOpened);
		// Only the part of the dump after the "map" heading is searched, so the name must come
		// from a placed building and not from leftover shop text.
		Assert.Contains("Bakery", Program.Screen().Split("map\n")[1]);   // placed where it was dropped, and paid for
		Assert.Contains("coinsCountText: 100", Program.Screen());
	}

	[Fact]
	public void Storage_OpensOnTheWarehouse_SwitchesStorages_ItemClickShowsItsHint()
	{
		Start();
		Do("tap Warehouse");
		Wait(1);
		Assert.True(Window<UIStorageInterface>().IsOpened);
		Assert.Contains("storeName: Barn", Program.Screen());

		Do("click rightButton");
		Wait(1);
		Assert.Contains("storeName: Toolshed", Program.Screen());
		Assert.Contains("countText: 2", Program.Screen());

		// The command's console output must not report the path as not found; otherwise the click
		// reached no item and the hint check below would prove nothing.
		Assert.DoesNotContain("not found!", Output(() => Do("click StorageItemPrefab(Clone)")));
		Wait(1);
		Assert.True(Window<UIItemHint>().IsOpened);
		Assert.Contains("titleText: Axe", Program.Screen());
	}

	/// <summary>Opens the Barn from the Warehouse, clicks its extend button, then the upgrade window's.</summary>
	static void ExtendTheBarn()
	{
		// Both windows name their button extendButton. The text check confirms the upgrade window
		// is up before the second click, which would otherwise hit the storage window's button
		// again.
		Do("tap Warehouse");
		Wait(1);
		Do("click extendButton");
		Wait(1);
		Assert.Contains("text: Upgrade the storage to 80 places", Program.Screen());
		Do("click extendButton");
		Wait(1);
	}

	[Fact]
	public void ExtendStorage_PaysTheUpgradeAndGrowsTheStorage()
	{
		Start();
		ExtendTheBarn();
		Wait(2);
		// The count shows 80 places where the Barn had 60.
		Assert.Contains("count: 10/80", Program.Screen());   // the Barn again, grown by 20 places
		Assert.Equal(0, Count("wood"));
		Assert.Equal(150, Count("coins"));
	}

	/// <summary>The sounds the AudioController plays now (each lives as long as its sound).</summary>
	static string[] Playing() => UnityEngine.Object.FindObjectsOfType<AudioObject>().Select(a => a.audioID).ToArray();

	[Fact]
	public void Settings_SoundOffSilencesAShellTap_MusicOffItsCategory_KeptAfterARestart()
	{
		string folder = Start();
		Do("click settingsButton");
		// Both buttons switch their setting off. The backdrop click then closes the settings
		// window so the shell tap reaches the island.
		Do("click soundButton");
		Do("click musicButton");
		Do("click WindowBackground");
		int exp = Count("exp");
		Do("tap BeachShell(Clone)");
		// The tap still pays its one experience; only its sound is gone.
		Assert.Equal(exp + 1, Count("exp"));
		Assert.Empty(Playing());
		Assert.Equal(0, AudioController.GetCategoryVolume("Music"));

		// The sound is switched back on after the restart, while music must still be muted from
		// the saved setting.
		Boot.Restart(folder);
		Assert.Equal(0, AudioController.GetCategoryVolume("Music"));
		Do("click settingsButton");
		Do("click soundButton");
		Do("click WindowBackground");
		// After a restart the shells are not on the island at once, so the test waits for one to
		// appear before tapping.
		WaitFor(() => Program.Screen().Contains("BeachShell(Clone)"));
		exp = Count("exp");
		Do("tap BeachShell(Clone)#1");
		Assert.Equal(exp + 1, Count("exp"));
		Assert.Equal(new[] { "shell" }, Playing());
	}

	[Fact]
	public void Russian_ShowsRussianTextsInItsFont_AndStaysAfterARestart()
	{
		string folder = Start();
		Do("click settingsButton");
		Do("click LanguageRU");
		Do("click WindowBackground");
		Do("tap Warehouse");
		Assert.Contains("storeName: Амбар", Program.Screen());
		Assert.Contains("nameText: Товары", Program.Screen());
		// Program.Find returns the game object, and its Text component's font shows the Cyrillic
		// font is in use.
		Assert.Equal("MainCyrillic", Program.Find("coinsCountText").GetComponent<UnityEngine.UI.Text>().font.name);

		Boot.Restart(folder);
		Do("tap Warehouse");
		Assert.Contains("storeName: Амбар", Program.Screen());
		Assert.Equal("MainCyrillic", Program.Find("coinsCountText").GetComponent<UnityEngine.UI.Text>().font.name);
	}

	[Fact]
	public void LevelUp_FromAQuestsReward_CarriesTheRest_ItsWindowAndRewardWaitForTheOpenWindow_NewItemsShowTheirHint()
	{
		Start();
		// Worked numbers: 40 experience plus the quest's 20 makes 60. Level 2 needs 50, so the
		// player reaches level 2 with 10 left over.
		Gain("exp", 40);   // 10 short of level 2
		Do("click UIQuestNotification");
		Gain("wheat", 2);   // the first quest's harvest
		Do("click QuestButton(Clone)");
		Do("click takeRewardButton");   // 100 coins and 20 experience
		// The open storage window holds back the level-up window and its reward until it closes.
		Do("tap Warehouse");
		Wait(3);
		Assert.Equal((2, 10), (Player.Current.level, Count("exp")));
		Assert.Contains("coinsCountText: 300", Program.Screen());
		Assert.Contains("newItemsInShopCountText: 2", Program.Screen());   // level 2 brings more fields and chickens
		Assert.False(Window<UILevelUpInterface>().IsOpened);

		Do("click WindowBackground");
		Wait(2);
		Assert.Contains("You have reached level 2!", Program.Screen());
		// The hint opens above the level-up window, which stays open under it.
		Do("click NewItemPrefab(Clone)#1");
		Assert.True(Window<UILevelUpInterface>().IsOpened);
		Assert.Contains("window UIQuestHint\n  titleText: Field", Program.Screen());

		// The level's reward shows on the counters once its window closes.
		Do("click closeButton");
		Wait(3);
		Assert.Contains("coinsCountText: 400", Program.Screen());
		Assert.Contains("diamondsCountText: 11", Program.Screen());
	}

	[Fact]
	public void ExtendStorage_BuysTheMissingPartWithGems_AndPaysTheRestOnce()
	{
		Start();
		// With 3 wood fewer the upgrade lacks them. Gems must drop by exactly their hard price,
		// and coins must end at 150, as in the test where the wood sufficed, so the coins are
		// taken once.
		Player.Current.Items.RemoveItem(Id("wood"), 3, null, StatisticTag.shop);
		int gems = Count("gems");
		ExtendTheBarn();
		// Storage 0 is the Barn, the one the Warehouse opens.
		Assert.Equal(80, Player.Current.Items.Storages[0].Size);
		Assert.Equal(0, Count("wood"));
		Assert.Equal(150, Count("coins"));
		Assert.Equal(gems - Payment.GetHardPrice(new Mimenia.SDK.Items.Item(Id("wood"), 3)), Count("gems"));
	}

	[Fact]
	public void Screens_OfTheJobs_MissNoText()
	{
		// The screen before the tutorial is included in the check as well.
		Boot.Game();
		string seen = Program.Screen();
		FirstSteps.Play();
		Do("click settingsButton");
		// English is chosen explicitly so the check covers the English texts.
		Do("click LanguageEN");
		seen += Program.Screen();
		Do("click WindowBackground");
		Wait(1);   // the settings window closes (a hint opened meanwhile would go with it)
		// Each entry is one job's commands joined by ';'. The screen after them is kept, then a
		// backdrop click closes whatever opened before the next job.
		foreach (string lines in new[] { "tap Warehouse;click StorageItemPrefab(Clone)", "tap Warehouse;click rightButton;click StorageItemPrefab(Clone)#2",
			"tap Warehouse;click rightButton;click TabPrefab(Clone)#2;click StorageItemPrefab(Clone)", "tap Field", "tap OldHut", "tap Desk_plane",
			"tap Desk_ship", "tap Boat", "click ShopButton/ButtonHolder/Button" })
		{
			foreach (string line in lines.Split(';'))
				Do(line);
			Wait(1);
			seen += Program.Screen();
			Do("click WindowBackground");
			Wait(1);
		}
		// A text the localization could not find shows this mark somewhere in the collected
		// screens.
		Assert.DoesNotContain(Language.MissingMark, seen);
	}

	[Theory]
	[InlineData(true, true, true, false)]
	[InlineData(true, false, false, false)]
	[InlineData(false, true, false, true)]
	public void OrderBoard_SendingWithMissingItems_OffersThemForGems(bool hasGems, bool buy, bool sent, bool bankOpens)
	{
		Start();
		if (!hasGems)
			Player.Current.Items.RemoveItem(Player.Current.Items.Gems.id, Count("gems"), null, StatisticTag.shop);
		Do("tap Desk_plane");
		Wait(2);
		Assert.True(Window<UIOrdersInterface>().IsOpened);
		// The order is captured before sending; a sent order no longer appears among the active
		// quests.
		var quest = UIOrdersInterface.Selected;
		int gems = Count("gems");

		Do("click sendButton");
		Wait(1);
		Assert.True(Window<UINeedResourcesInterface>().IsOpened);
		// The three rows: with gems and buying, the order is sent. With gems but closing, nothing
		// is sent. Without gems, buying sends nothing and opens the bank instead.
		Do(buy ? "click buyResourcesButton" : "click UINeedResourcesInterface/closeButtonHolder/closeButton");
		Wait(1);

		Assert.Equal(sent, !Player.Current.BoardQuests.ActiveQuests.Contains(quest));
		Assert.Equal(sent, Count("gems") < gems);
		Assert.Equal(bankOpens, Window<UIBank>().IsOpened);
	}

	[Fact]
	public void Vote_StaysThroughABackdropClick_WhichClosesTheOtherWindows()
	{
		Start();
		// This experience brings the player to level 6; the next gain is what asks for a vote.
		Gain("exp", Player.Current.ExpNeedToLevel(6));
		Gain("exp", 30);   // the vote is asked from level 6, on a gain
		Wait(6);
		// The first backdrop click closes the level-up window, and the vote window opens after it.
		Do("click WindowBackground");
		Wait(1);
		Assert.False(Window<UILevelUpInterface>().IsOpened);
		Assert.True(Window<UIVoteInterface>().IsOpened);

		Do("click WindowBackground");
		Wait(1);
		Assert.True(Window<UIVoteInterface>().IsOpened);
		Do("click closeButton");
		Assert.False(Window<UIVoteInterface>().IsOpened);
	}

	[Fact]
	public void ItemDrop_GainsPopUpOneAtATime_AfterTheOpenWindowCloses()
	{
		Start();
		int shown = 0;
		// The GUIManager event is static, so the handler is removed in finally; otherwise it would
		// keep counting in later tests.
		Action<WindowBase> opened = w => { if (w is ItemDropInterface) shown++; };
		GUIManager.OnWindowOpened += opened;
		try
		{
			Do("tap Warehouse");
			// Gains shown in the popup, as the roulette's prize is.
			Gain("pearl", 1, DisplayType.Popup);
			Gain("card_parrot", 1, DisplayType.Popup);
			Wait(1);
			Assert.Equal(0, shown);
			Assert.True(Window<UIStorageInterface>().IsOpened);

			// Once the storage window closes, the first popup opens within 0.2 s. The second waits
			// until the first has gone, about 3 s.
			Do("click WindowBackground");
			Wait(0.2f);
			Assert.Equal(1, shown);
			Wait(3);
			Assert.Equal(2, shown);
			Assert.False(ItemDropInterface.instance.IsOpened);
		}
		finally
		{
			GUIManager.OnWindowOpened -= opened;
		}
	}

	[Fact]
	public void RoadStretchRemoval_Cancelled_KeepsTheRoad()
	{
		Start();
		Do("click ShopButton/ButtonHolder/Button");
		Wait(1);
		Do("click TabPrefab(Clone)#5");
		Wait(1);
		// The road is dropped at -2,-8 and extended with the bubble button to 2,-8, then
		// confirmed. Its 3 points are the baseline that the cancelled removal must keep.
		Do("drag ShopItemPrefab @-2,-8");
		Do("tap BubbleCustomButton(Clone)");
		Do("click WindowBackground@2,-8");
		Wait(1);
		Do("click ConfirmButton");
		Wait(1);
		Assert.Equal(3, Mimenia.SDK.Road.TheRoad.Instance.Points.Count);

		// Tapping a road cell between its ends brings up the delete bubble for that stretch.
		Do("tap @0,-8");
		Wait(1);
		Do("tap RoadDeleteBubble");
		Assert.Contains("Question: Remove this stretch of road?", Program.Screen());
		Do("click CancelButton");
		Wait(1);
		Assert.Equal(3, Mimenia.SDK.Road.TheRoad.Instance.Points.Count);
		Assert.DoesNotContain("RoadDeleteBubble", Program.Screen());
	}
}
