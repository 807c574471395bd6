using System;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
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
	static T Window<T>() where T : WindowBase => GUIManager.Instance.GetWindow<T>();

	static void Do(string line) => Program.Command(line);

	static int Count(string item) => Player.Current.Items.ItemCount(item);

	static int Id(string item) => ItemDatabase.instance.GetIDByName(item);

	/// <summary>A fresh game with the first tutorial played through, so no window is open.</summary>
	static string Start()
	{
		string folder = Boot.Game();
		FirstSteps.Play();
		return folder;
	}

	[Fact]
	public void MainInterface_ShowsTheStartingCounters_AndFollowsTheItems()
	{
		Start();
		Assert.Contains("coinsCountText: 200", Program.Screen());
		Assert.Contains("diamondsCountText: 10", Program.Screen());

		Player.Current.Items.RemoveItem(Player.Current.Items.Coins.id, 50, null, StatisticTag.shop);
		Wait(1);
		Assert.Contains("coinsCountText: 150", Program.Screen());

		Player.Current.Items.AddItem(Player.Current.Items.Coins.id, 100, null, StatisticTag.shop);
		Wait(3);
		Assert.Contains("coinsCountText: 250", Program.Screen());
	}

	[Fact]
	public void Shop_OpensFromItsButton_BrowsesTabsAndSubcategories_DragOutStartsPlacing()
	{
		Start();
		Do("click ShopButton/ButtonHolder/Button");
		Wait(1);
		Assert.Contains("title: Bakery", Program.Screen());

		Do("click TabPrefab(Clone)#3");
		Wait(1);
		Assert.Contains("titleText: Pens", Program.Screen());
		Assert.Contains("title: Chicken coop", Program.Screen());

		Do("click subCategoryItem/nextHolder/next");
		Wait(1);
		Assert.Contains("title: Chicken", Program.Screen());
		Assert.DoesNotContain("title: Chicken coop", Program.Screen());

		Do("click TabPrefab(Clone)#5");
		Wait(1);
		Assert.Contains("titleText: Roads", Program.Screen());
		Do("click TabPrefab(Clone)#1");
		Wait(1);
		Do("drag ShopItemPrefab @12,1");
		Wait(0.5f);
		Assert.False(Window<ShopWindow>().IsOpened);
		Assert.Contains("Bakery", Program.Screen().Split("map\n")[1]);   // placed where it was dropped, and paid for
		Assert.Contains("coinsCountText: 100", Program.Screen());
	}

	[Fact]
	public void Shop_AnItemWithoutItsParent_ItsButtonShowsTheParent()
	{
		Start();
		ShopWindow.Show(EntityCategory.Animal);
		Wait(1);
		Assert.Contains("title: Chicken", Program.Screen());
		Assert.DoesNotContain("title: Chicken coop", Program.Screen());

		Do("click parentButton");
		Wait(1);
		Assert.True(Window<ShopWindow>().IsOpened);
		Assert.Contains("title: Chicken coop", Program.Screen());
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

		Do("click StorageItemPrefab(Clone)");
		Wait(1);
		Assert.True(Window<UIItemHint>().IsOpened);
		Assert.Contains("titleText: Axe", Program.Screen());
	}

	[Fact]
	public void ExtendStorage_PaysTheUpgradeAndGrowsTheStorage()
	{
		Start();
		var barn = Player.Current.Items.Storages[0];
		int size = barn.Size;
		Do("tap Warehouse");
		Wait(1);

		Do("click extendButton");
		Wait(1);
		Assert.True(Window<UIExtendStorageInterface>().IsOpened);
		Do("click extendButton");
		Wait(1);

		Assert.Equal(size + 20, barn.Size);
		Assert.Equal(0, Count("wood"));
		Assert.Equal(150, Count("coins"));
	}

	[Fact]
	public void ExtendStorage_BuysTheMissingPartWithGems()
	{
		Start();
		var barn = Player.Current.Items.Storages[0];
		int size = barn.Size;
		Player.Current.Items.RemoveItem(Id("wood"), 3, null, StatisticTag.shop);
		int gems = Count("gems");

		UIExtendStorageInterface.Show(barn);
		Wait(1);
		Do("click extendButton");
		Wait(1);

		Assert.Equal(size + 20, barn.Size);
		Assert.Equal(0, Count("wood"));
		Assert.Equal(gems - Payment.GetHardPrice(new Mimenia.SDK.Items.Item(Id("wood"), 3)), Count("gems"));
	}

	[Fact]
	public void Bank_ListsThePacks_BuyingStaysUnpaid()
	{
		Start();
		Do("click addDiamondButton");
		Wait(2);
		var bank = Window<UIBank>();
		Assert.True(bank.IsOpened);
		var packs = bank.GetComponentsInChildren<BankItem>();
		Assert.Equal(2, packs.Length);

		packs[0].OnClick();
		Wait(1);
		Assert.Equal(10, Count("gems"));
	}

	/// <summary>The sounds the AudioController plays now (each lives as long as its sound).</summary>
	static string[] Playing() => UnityEngine.Object.FindObjectsOfType<AudioObject>().Select(a => a.audioID).ToArray();

	[Fact]
	public void Settings_SoundOffSilencesAShellTap_MusicOffItsCategory_KeptAfterARestart()
	{
		string folder = Start();
		Do("click settingsButton");
		Do("click soundButton");
		Do("click musicButton");
		Do("click WindowBackground");
		int exp = Count("exp");
		Do("tap BeachShell(Clone)");
		Assert.Equal(exp + 1, Count("exp"));
		Assert.Empty(Playing());
		Assert.Equal(0, AudioController.GetCategoryVolume("Music"));

		Boot.Restart(folder);
		Assert.Equal(0, AudioController.GetCategoryVolume("Music"));
		Do("click settingsButton");
		Do("click soundButton");
		Do("click WindowBackground");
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
		Assert.Equal("MainCyrillic", Program.Find("coinsCountText").GetComponent<UnityEngine.UI.Text>().font.name);

		Boot.Restart(folder);
		Do("tap Warehouse");
		Assert.Contains("storeName: Амбар", Program.Screen());
		Assert.Equal("MainCyrillic", Program.Find("coinsCountText").GetComponent<UnityEngine.UI.Text>().font.name);
	}

	[Theory]
	[InlineData("LanguageEN")]
	[InlineData("LanguageRU")]
	public void Screens_OfTheJobs_MissNoText(string language)
	{
		Boot.Game();
		string seen = Program.Screen();
		FirstSteps.Play();
		Do("click settingsButton");
		Do("click " + language);
		seen += Program.Screen();
		Do("click WindowBackground");
		foreach (string lines in new[] { "tap Warehouse;click StorageItemPrefab(Clone)", "tap Warehouse;click rightButton;click StorageItemPrefab(Clone)#2",
			"tap Warehouse;click rightButton;click TabPrefab(Clone)#2;click StorageItemPrefab(Clone)", "tap Field", "tap OldHut", "tap Desk_plane",
			"tap Desk_ship", "tap Boat", "click ShopButton/ButtonHolder/Button" })
		{
			foreach (string line in lines.Split(';'))
				Do(line);
			Wait(1);
			seen += Program.Screen();
			GUIManager.Instance.CloseAllWindows(true);
			Wait(1);
		}
		Assert.DoesNotContain(Language.MissingMark, seen);
	}

	[Fact]
	public void Notifications_OnAPause_SayWhatKindOfJobEndsLast()
	{
		var platform = EngineHost.Platform;
		EngineHost.Platform = RuntimePlatform.Android;
		try
		{
			Start();
			Do("pause");
			Assert.Contains(LocalNotification.Pending.Values, n => n.id == 1 && n.message == "Something on your island is ready!");
		}
		finally
		{
			EngineHost.Platform = platform;
		}
	}

	[Fact]
	public void LevelUp_WindowWaitsUntilTheOpenWindowCloses_ANewItemsClickOpensItsHint()
	{
		Start();
		Window<SampleWindow>().Open();

		Player.Current.Items.AddItem(Player.Current.Items.Experience.id, 60, null, StatisticTag.shop);
		Wait(3);
		Assert.Equal(2, Player.Current.level);
		Assert.False(Window<UILevelUpInterface>().IsOpened);

		Do("click SampleWindow/closeButtonHolder/closeButton");
		Wait(2);
		Assert.True(Window<UILevelUpInterface>().IsOpened);
		Assert.Contains("You have reached level 2!", Program.Screen());

		Do("click NewItemPrefab(Clone)#1");
		Assert.True(Window<UIQuestHint>().IsOpened);
		Assert.True(Window<UILevelUpInterface>().IsOpened);
		Assert.Contains("window UIQuestHint\n  titleText: Field", Program.Screen());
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
		var quest = UIOrdersInterface.Selected;
		int gems = Count("gems");

		Do("click sendButton");
		Wait(1);
		Assert.True(Window<UINeedResourcesInterface>().IsOpened);
		Do(buy ? "click buyResourcesButton" : "click UINeedResourcesInterface/closeButtonHolder/closeButton");
		Wait(1);

		Assert.Equal(sent, !Player.Current.BoardQuests.ActiveQuests.Contains(quest));
		Assert.Equal(sent, Count("gems") < gems);
		Assert.Equal(bankOpens, Window<UIBank>().IsOpened);
	}

	[Fact]
	public void Dialog_AButtonRunsItsAction_ACloseRunsTheCallOnCloseOne()
	{
		Start();
		int pressed = 0, onClose = 0;
		UIDialog.Show("Title", "Text", new UIDialog.ButtonInfo("OK", () => pressed++), new UIDialog.ButtonInfo("Later", () => onClose++, UIDialog.ButtonType.Red, true));
		Wait(1);
		Assert.Contains("DialogText: Text", Program.Screen());

		Do("click ButtonPrefab(Clone)");
		Wait(1);
		Assert.Equal((1, 0), (pressed, onClose));
		Assert.False(Window<UIDialog>().IsOpened);

		UIDialog.Show("Title", "Text", new UIDialog.ButtonInfo("OK", () => pressed++), new UIDialog.ButtonInfo("Later", () => onClose++, UIDialog.ButtonType.Red, true));
		GUIManager.Instance.CloseAllWindows();
		Wait(1);
		Assert.Equal((1, 1), (pressed, onClose));
	}

	[Fact]
	public void ConfirmAction_ConfirmRunsTheAction_CancelTheOther()
	{
		Start();
		int confirmed = 0, cancelled = 0;
		UIConfirmAction.Instance.Open();
		UIConfirmAction.Instance.Init(() => confirmed++, () => cancelled++, "Home");
		Do("click ConfirmButton");
		Wait(1);
		Assert.Equal((1, 0), (confirmed, cancelled));
		Assert.False(UIConfirmAction.Instance.IsOpened);

		UIConfirmAction.Instance.Open();
		UIConfirmAction.Instance.Init(() => confirmed++, () => cancelled++, "Home");
		Do("click CancelButton");
		Wait(1);
		Assert.Equal((1, 1), (confirmed, cancelled));
	}

	[Fact]
	public void ItemDrop_ShowsQueuedGainsOneAtATime_AfterTheOpenWindowCloses()
	{
		Start();
		int shown = 0;
		Action<WindowBase> opened = w => { if (w is ItemDropInterface) shown++; };
		GUIManager.OnWindowOpened += opened;
		try
		{
			Window<SampleWindow>().Open();
			ItemDropInterface.instance.Show(Id("wood"), 2);
			ItemDropInterface.instance.Show(Id("axe"), 1);
			Wait(1);
			Assert.Equal(0, shown);

			Do("click SampleWindow/closeButtonHolder/closeButton");
			Wait(0.2f);
			Assert.Equal(1, shown);
			Assert.True(ItemDropInterface.instance.IsOpened);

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
	public void Window_OpeningClosesTheOthers_UnlessNoCloseallOnOpen()
	{
		Start();
		var sample = Window<SampleWindow>();
		var info = Window<UISystemInfo>();

		sample.Open();
		info.Show("info");
		Wait(1);
		Assert.False(sample.IsOpened);
		Assert.True(info.IsOpened);

		sample.Settings |= WindowBase.WindowSettings.NoCloseallOnOpen;
		sample.Open();
		Wait(1);
		Assert.True(sample.IsOpened);
		Assert.True(info.IsOpened);
	}

	[Fact]
	public void Window_CanOpenVetoes_ManualCloseOnlyStaysUnlessForced()
	{
		Start();
		var sample = Window<SampleWindow>();
		Func<WindowBase, bool> refuse = w => false;

		sample.CanOpen += refuse;
		sample.Open();
		Assert.False(sample.IsOpened);

		sample.CanOpen -= refuse;
		sample.Settings |= WindowBase.WindowSettings.ManualCloseOnly;
		sample.Open();
		GUIManager.Instance.CloseAllWindows();
		Wait(1);
		Assert.True(sample.IsOpened);

		GUIManager.Instance.CloseAllWindows(true);
		Wait(1);
		Assert.False(sample.IsOpened);
	}
}
