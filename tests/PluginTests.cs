using System;
using System.IO;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Networking;
using UnityEngine;
using UnityEngine.Purchasing;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.BannerRouter;
using Xunit;
using static Boot;

/// <summary>
/// Bank, offers, social, the game server and the plug-ins, on a booted game.
/// </summary>
public class PluginTests : IDisposable
{
	static T Window<T>() where T : WindowBase => GUIManager.Instance.GetWindow<T>();

	static void Click(string path) => Program.Command("click " + path);

	static string ServerFolder => ((GameServer.LocalServer)typeof(Program).GetField("server", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).DataFolder;

	static int Gems => Player.Current.Items.ItemCount("gems");

	readonly RuntimePlatform platform = EngineHost.Platform;

	public void Dispose()
	{
		StandardPurchasingModule.TestPaid = false;
		EngineHost.Platform = platform;
	}

	/// <summary>What the game printed (Application.OpenURL prints the address it would open).</summary>
	static string Output(Action action)
	{
		var console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try { action(); }
		finally { Console.SetOut(console); }
		return output.ToString();
	}

	/// <summary>A file the game's servers answer with, in the server stand-in's folder.</summary>
	static string ServerFile(string path, byte[] content)
	{
		var file = Path.Combine(ServerFolder, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, content);
		return file;
	}

	/// <summary>A new data folder whose Facebook settings file signs in as that user, with those friends.</summary>
	static string FacebookFolder(string id, string name, params string[] friends)
	{
		var folder = Boot.NewFolder();
		var list = string.Join(",", friends.Select(f => "{\"id\":\"" + f.Split(':')[0] + "\",\"name\":\"" + f.Split(':')[1] + "\",\"installed\":true}"));
		File.WriteAllText(Path.Combine(folder, "facebook.json"), "{\"user\":{\"id\":\"" + id + "\",\"name\":\"" + name + "\"},\"friends\":[" + list + "]}");
		return folder;
	}

	/// <summary>A Facebook player who has logged in once and started again: the profile is on the server.</summary>
	static string UploadedProfile(string id, string name, params string[] friends)
	{
		var folder = Boot.Game(FacebookFolder(id, name, friends));
		SocialManager.FacebookLogin();
		Wait(1);
		Boot.Restart(folder);
		WaitFor(() => File.Exists(Path.Combine(ServerFolder, "profiles", id + ".zip")));
		return folder;
	}

	static void LevelUpTo(int level)
	{
		var items = Player.Current.Items;
		GUIManager.Instance.CloseAllWindows(true);
		items.AddItem(items.Experience.id, Player.Current.ExpNeedToLevel(level), null, Mimenia.SDK.Plugins.StatisticTag.DEBUG);
		Wait(3);
		GUIManager.Instance.CloseAllWindows(true);
	}

	/// <summary>The packs the bank lists, after its list has filled in.</summary>
	static BankItem[] BankItems()
	{
		Wait(1.5f);
		return Window<UIBank>().GetComponentsInChildren<BankItem>();
	}

	[Fact]
	public void Bank_BuyingAPack_GrantsOnlyWhenPaid()
	{
		Boot.Game();
		int gems = Gems;
		Click("addDiamondButton");
		var packs = BankItems();
		Assert.True(Window<UIBank>().IsOpened);
		Assert.Equal(2, packs.Length);

		packs[0].OnClick();
		Wait(0.1f);
		Assert.Equal(gems, Gems);
		Assert.Equal(string.Empty, BankBundles.Buyed());

		StandardPurchasingModule.TestPaid = true;
		packs[0].OnClick();
		Wait(0.1f);
		Assert.Equal(gems + 10, Gems);
		Assert.False(Window<UIBank>().IsOpened);
		Assert.Equal("gems_small." + Application.identifier, BankBundles.Buyed());
	}

	[Fact]
	public void Bank_PaidPurchase_OnAValidatingStore_IsRefusedWithoutAValidReceipt()
	{
		Boot.Game();
		int gems = Gems;
		EngineHost.Platform = RuntimePlatform.IPhonePlayer;
		StandardPurchasingModule.TestPaid = true;

		IAPWrapper.Purchase(BankBundles.getByTag("gems_small").tag);
		Wait(0.1f);

		Assert.Equal(gems, Gems);
		Assert.Equal(0, BankBundles.BuyCount);
	}

	[Fact]
	public void PurchaseHistory_CountsAndSumsThePacksBought_AcrossRestarts()
	{
		var folder = Boot.Game();
		int gems = Gems;
		StandardPurchasingModule.TestPaid = true;
		IAPWrapper.Purchase(BankBundles.getByTag("gems_small").tag);
		IAPWrapper.Purchase(BankBundles.getByTag("gems_big").tag);
		Wait(0.1f);

		Boot.Restart(folder);

		Assert.Equal(2, BankBundles.BuyCount);
		Assert.Equal(2 + 5, BankBundles.BuySum);
		Assert.Equal(gems + 10 + 50, Gems);
	}

	[Fact]
	public void SpecialOffer_ShowsAfterLevelUp_AndBuyingItEndsIt()
	{
		Boot.Game();
		LevelUpTo(2);
		Wait(27);
		var button = UIMainInterface.MainInterface.SpecialOfferButton.gameObject;
		Assert.True(button.activeInHierarchy);

		Click("SpecialOfferButton");
		Wait(1);
		Assert.True(Window<UISuperOfferInterface>().IsOpened);
		int gems = Gems;
		StandardPurchasingModule.TestPaid = true;
		Click("buyNowButton");
		Wait(1);

		Assert.Equal(gems + 25, Gems);
		Assert.False(Window<UISuperOfferInterface>().IsOpened);
		Assert.False(button.activeInHierarchy);
	}

	[Fact]
	public void SpecialOffer_ComesBackOnceTheCooldownHasPassed()
	{
		Boot.Game();
		// An earlier offer's cooldown, ending in 5 s.
		SpecialOffers.timeout = Mimenia.SDK.Tools.Clocks.time + 5;
		LevelUpTo(2);
		Wait(27);

		Assert.True(UIMainInterface.MainInterface.SpecialOfferButton.gameObject.activeInHierarchy);
	}

	[Fact]
	public void Facebook_LoginFromTheFriendsWindow_ListsTheFriends_AndSettingsLogsOut()
	{
		Boot.Game(FacebookFolder("100", "Ann", "101:Bob"));
		GUIManager.Instance.CloseAllWindows(true);
		Click("friendsButton");
		Click("facebookButton");
		Wait(1);

		Assert.True(SocialManager.facebookLoggedIn);
		Assert.Equal("Ann", SocialManager.player.name);
		Assert.Contains("name: Bob", Program.Screen());

		GUIManager.Instance.CloseAllWindows(true);
		Click("settingsButton");
		Click("UISettingsInterface/facebookButton");
		Assert.False(SocialManager.facebookLoggedIn);
	}

	[Fact]
	public void ProfileUpload_OnTheFirstLoadOfAKnownFacebookPlayer_StoresItOnTheServer()
	{
		UploadedProfile("201", "Cid");

		var stored = Path.Combine(ServerFolder, "profiles", "201.zip");
		Assert.True(File.Exists(stored));
		var zip = new zipLoader();
		Assert.True(zip.LoadZip(File.ReadAllBytes(stored), "201"));
		Assert.Equal(Player.Current.level.ToString(), zip.loaded["lvl"]);
	}

	[Fact]
	public void VisitFriend_TileClick_LoadsTheFriendsProfileFromTheServer()
	{
		UploadedProfile("301", "Dan");

		Boot.Game(FacebookFolder("300", "Eve", "301:Dan"));
		GUIManager.Instance.CloseAllWindows(true);
		Click("friendsButton");
		Click("facebookButton");
		Wait(1);
		Click("inviteButton");
		WaitFor(() => Player.Active.UserId == "301" && Player.Active.Loaded);

		Assert.Equal("301", Player.Active.UserId);
		Assert.True(Player.Active.Loaded);
		Assert.False(Player.Active.IsCurrent());
	}

	[Fact]
	public void LocalSave_IsAPasswordZipInBase64_ThatOnlyTheGameReads()
	{
		Boot.Game();
		Player.Current.Save(true);

		var bytes = Convert.FromBase64String(PlayerPrefs.GetString("data_0"));
		Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(bytes, 0, 2));
		Assert.ThrowsAny<Exception>(() => new zipLoader().LoadZip(bytes, "someone else"));
		var sole = (string)typeof(Player).GetField("Sole", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		Assert.True(ServerDataTransfer.getDataFromPref(sole, "data_0"));
		Assert.Equal(Player.Current.level.ToString(), ServerDataTransfer.getCachedString(sole, "lvl"));
	}

	[Fact]
	public void PlugIns_AfterTheLoad_OnlyThoseForThisPlatformRun()
	{
		Boot.Game();
		LocalNotification.Sent.Clear();

		Assert.True(UnityEngine.Object.FindObjectOfType<TapjoyMimenia>().isActiveAndEnabled);
		Assert.True(UnityEngine.Object.FindObjectOfType<Polo>().isActiveAndEnabled);
		Assert.True(UnityEngine.Object.FindObjectOfType<Statistics>().isActiveAndEnabled);
		// Push notifications are for Android builds: here the plug-in is gone and a pause schedules nothing.
		Assert.Null(UnityEngine.Object.FindObjectOfType<PushNotifications>());
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		Assert.Empty(LocalNotification.Sent);
	}

	[Fact]
	public void PushNotifications_OnAndroid_PauseSchedulesTheDayReminders_ResumeCancelsThem()
	{
		EngineHost.Platform = RuntimePlatform.Android;
		Boot.Game();

		var shown = Output(() => Program.Command("pause"));
		Assert.Contains("notification 6 in 86400 s: Island Resort: Your island misses you!", shown);
		Assert.Contains("notification 7 in 172800 s:", shown);

		Assert.Contains("notification 6 cancelled", Output(() => Program.Command("resume")));
	}

	[Fact]
	public void Statistics_AnUnlicensedCopy_ReportsNoLevelUp()
	{
		Boot.Game();
		LevelUpTo(2);
		Wait(1);

		var reports = Path.Combine(ServerFolder, "reports.txt");
		Assert.DoesNotContain("cityLevel", File.Exists(reports) ? File.ReadAllText(reports) : string.Empty);
	}

	[Fact]
	public void Tapjoy_ConnectedWithNoBalanceAndNoOffers_CreditsNothing()
	{
		Boot.Game();
		int gems = Gems;

		Assert.False(TapjoyMimenia.OffersCached);
		TapjoyMimenia.ShowOffers();
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		Wait(3);

		Assert.Equal(gems, Gems);
	}

	[Fact]
	public void Polo_ThePrizeTheRouletteStopsOn_IsPaidOnce()
	{
		Boot.Game();
		Assert.Equal(PoloState.none, Polo.state);
		var wood = Player.Current.Items.GetItem("wood");
		int count = (int)wood.Count;

		Polo.SetBonus(new Mimenia.SDK.Items.Item(wood.id, 3));
		Assert.Equal(PoloState.getprize, Polo.state);
		Polo.AddItems();
		Polo.AddItems();

		Assert.Equal(count + 3, Player.Current.Items.ItemCount("wood"));
		Assert.Equal(PoloState.none, Polo.state);
	}

	[Fact]
	public void QuitWindow_ShowsTheDownloadedBanner_WhichIsCached_AndQuitEndsTheGame()
	{
		var folder = Boot.Game();
		var list = ServerFile("content/twist/list.txt", System.Text.Encoding.UTF8.GetBytes("[{\"n\":\"farm\",\"t\":1,\"c\":\"farm\",\"l\":\"https://example.com/farm\",\"p6\":\"Try Farm Town!\"}]"));
		var picture = ServerFile("content/twist/farm.png", new Texture2D(4, 4).EncodeToPNG());
		try
		{
			Boot.Restart(folder);
			var cached = Path.Combine(folder, "Loaded", "twist", "farm.png");
			WaitFor(() => File.Exists(cached));
			Assert.True(File.Exists(cached));

			// The picture is kept: the server no longer needs to have it.
			File.Delete(picture);
			Boot.Restart(folder);
			WaitFor(() => BannerRouter.Banners != null);
			QuitWindow.Show(true);
			Wait(1);
			Assert.Contains("Try Farm Town!", Program.Screen());
			Assert.Contains("OpenURL: https://example.com/farm", Output(() => Click("bannerButton")));

			Click("QuitButton");
			Assert.True(EngineHost.QuitRequested);
		}
		finally { File.Delete(list); }
	}

	[Fact]
	public void QuitWindow_WithNoBanners_QuitsAtOnce()
	{
		Boot.Game();
		QuitWindow.Show(true);

		Assert.True(EngineHost.QuitRequested);
		Assert.False(Window<QuitWindow>().IsOpened);
	}

	[Fact]
	public void Vote_OpensTheStorePage_AndHelpWritesAMailWithTheSave()
	{
		Boot.Game();
		GUIManager.Instance.CloseAllWindows(true);
		bool voted = false;

		UIVoteInterface.Show(() => voted = true);
		Assert.Contains("OpenURL: " + Mimenia.SDK.Config.BundleManager.AppLink(), Output(() => Click("voteButton")));
		Assert.True(voted);

		UIVoteInterface.Show(null);
		var mail = Output(() => Click("reportButton"));
		Assert.Contains("OpenURL: mailto:", mail);
		Assert.Contains(Uri.EscapeDataString(PlayerPrefs.GetString("data_0")), mail);
	}
}
