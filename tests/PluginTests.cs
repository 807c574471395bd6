/*
 * Exercises the bank, the special offer, Facebook sign-in and visits, notifications, the roulette,
 * the remote log, the quit banners, the vote and statistics on a booted game. Server answers are
 * files written into the local game server's data folder before the game asks for them. A Facebook
 * identity and friend list come from facebook.json in a fresh data folder. Purchase outcome and
 * platform are switched through the static StandardPurchasingModule.TestPaid and
 * EngineHost.Platform. xUnit builds a new instance for each test and disposes it afterwards, so
 * Dispose puts both back before the next test runs.
 */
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

	/// <summary>
	/// The folder of the local server now running, read anew on each use.
	/// </summary>
	static string ServerFolder => GameServer.LocalServer.Current.DataFolder;

	static int Gems => Player.Current.Items.ItemCount("gems");

	/// <summary>
	/// Captured when the test instance is built, before any test changes the platform, so Dispose
	/// and the bank test can restore it.
	/// </summary>
	readonly RuntimePlatform platform = EngineHost.Platform;

	public void Dispose()
	{
		// A static switch that, left on, would make the next test's purchases paid.
		StandardPurchasingModule.TestPaid = false;
		EngineHost.Platform = platform;
	}

	/// <summary>A file the game's servers answer with, in the server stand-in's folder.</summary>
	static string ServerFile(string path, byte[] content)
	{
		// The path may contain folders, such as content/twist/list.txt; they are created first.
		// The full path is returned so the caller can delete the file in finally.
		var file = Path.Combine(ServerFolder, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, content);
		return file;
	}

	/// <summary>A file the game's servers answer with, as text.</summary>
	static string ServerFile(string path, string content) => ServerFile(path, System.Text.Encoding.UTF8.GetBytes(content));

	/// <summary>A new data folder whose Facebook settings file signs in as that user, with those friends.</summary>
	static string FacebookFolder(string id, string name, params string[] friends)
	{
		var folder = Boot.NewFolder();
		// Each friend must be written "id:name" and contain a colon; "101:Bob" becomes
		// {"id":"101","name":"Bob","installed":true}.
		var list = string.Join(",", friends.Select(f => "{\"id\":\"" + f.Split(':')[0] + "\",\"name\":\"" + f.Split(':')[1] + "\",\"installed\":true}"));
		File.WriteAllText(Path.Combine(folder, "facebook.json"), "{\"user\":{\"id\":\"" + id + "\",\"name\":\"" + name + "\"},\"friends\":[" + list + "]}");
		return folder;
	}

	/// <summary>A Facebook player who has logged in once and started again: the profile is on the server.</summary>
	static string UploadedProfile(string id, string name, params string[] friends)
	{
		var folder = Boot.Game(FacebookFolder(id, name, friends));
		FirstSteps.Play();
		SignIn();
		Boot.Restart(folder);
		// The profile reaches the server only after the restart, as profiles/<id>.zip, so visits
		// in later steps can load it.
		WaitFor(() => File.Exists(Path.Combine(ServerFolder, "profiles", id + ".zip")));
		return folder;
	}

	/// <summary>Signs in from the friends window; waits for that friend's tile (their pictures come from the server).</summary>
	static void SignIn(string friend = null)
	{
		Click("friendsButton");
		Click("facebookButton");
		// With no friend given, the wait ends once the player is signed in. With a friend, it also
		// waits until that friend's tile shows on the screen.
		WaitFor(() => SocialManager.player != null && (friend == null || Program.Screen().Contains("name: " + friend)));
	}

	static void Gain(int item, int count) => Player.Current.Items.AddItem(item, count, null, StatisticTag.DEBUG);

	/// <summary>Setup: the experience for that level; the player closes the level-up window.</summary>
	static void LevelUpTo(int level)
	{
		// Exactly the experience the level needs. The wait lets the level-up window open before
		// its close button is clicked.
		Gain(Player.Current.Items.Experience.id, Player.Current.ExpNeedToLevel(level));
		Wait(3);
		Click("closeButton");
	}

	/// <summary>A click on the friend's tile in the friends window: their island loads from the server.</summary>
	static void Visit(string id)
	{
		// inviteButton is the friend's tile. The island counts as loaded only when the active
		// player is that friend and has finished loading.
		Click("inviteButton");
		WaitFor(() => Player.Active.UserId == id && Player.Active.Loaded);
		Assert.True(Player.Active.UserId == id && Player.Active.Loaded);
	}

	/// <summary>
	/// The offer counts as shown only while its button is active in the hierarchy.
	/// </summary>
	static bool OfferShown => UIMainInterface.MainInterface.SpecialOfferButton.gameObject.activeInHierarchy;

	[Fact]
	public void Bank_APack_IsAnsweredUnpaid_RefusedWithoutAValidReceipt_GrantedWhenPaid_AndCountedAfterARestart()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		int gems = Gems;
		Click("addDiamondButton");
		Wait(1.5f);
		Assert.Contains("countText: 50", Program.Screen());

		// Unpaid: the pack gives no gems, and the bank stays open.
		Click("BankItemPrefab(Clone)#1");
		Wait(0.1f);
		Assert.Equal(gems, Gems);
		Assert.True(Window<UIBank>().IsOpened);

		// Paid, on a store whose receipts the game validates: the receipt is refused.
		StandardPurchasingModule.TestPaid = true;
		EngineHost.Platform = RuntimePlatform.IPhonePlayer;
		Click("BankItemPrefab(Clone)#1");
		Wait(0.1f);
		Assert.Equal(gems, Gems);
		// A refused receipt records no purchase.
		Assert.Equal(string.Empty, BankBundles.Buyed());

		EngineHost.Platform = platform;
		Click("BankItemPrefab(Clone)#1");
		Wait(0.1f);
		// Paid on the test's own platform: 10 gems, the bank closes, and the product id with the
		// app identifier is recorded.
		Assert.Equal(gems + 10, Gems);
		Assert.False(Window<UIBank>().IsOpened);
		Assert.Equal("gems_small." + Application.identifier, BankBundles.Buyed());

		Boot.Restart(folder);
		Assert.Equal(gems + 10, Gems);
		// The count and sum of purchases survive the restart: one purchase, sum 2.
		Assert.Equal(1, BankBundles.BuyCount);
		Assert.Equal(2, BankBundles.BuySum);
	}

	[Fact]
	public void SpecialOffer_ShowsAfterLevelUp_UnpaidStays_APaidOneEndsIt_ItsCooldownKeptOverARestart()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		LevelUpTo(2);
		// The offer button appears some seconds after the level-up; 27 s covers that delay.
		Wait(27);
		Assert.True(OfferShown);

		Click("SpecialOfferButton");
		Wait(1);
		Assert.True(Window<UISuperOfferInterface>().IsOpened);
		int gems = Gems;
		Click("buyNowButton");
		Wait(1);
		Assert.Equal(gems, Gems);
		Assert.True(OfferShown);

		StandardPurchasingModule.TestPaid = true;
		Click("SpecialOfferButton");
		Wait(1);
		Click("buyNowButton");
		Wait(1);
		Assert.Equal(gems + 25, Gems);
		Assert.False(Window<UISuperOfferInterface>().IsOpened);
		Assert.False(OfferShown);

		Boot.Restart(folder);
		// Within the cooldown the offer stays hidden even after 30 s.
		Wait(30);
		Assert.False(OfferShown);
		// Setup: the 12 h cooldown nearly over.
		SpecialOffers.timeout = Mimenia.SDK.Tools.Clocks.time + 5;
		Wait(10);
		Assert.True(OfferShown);
	}

	[Fact]
	public void Facebook_LoginFromTheFriendsWindow_ListsTheFriends_AndSettingsLogsOut()
	{
		Boot.Game(FacebookFolder("100", "Ann", "101:Bob"));
		FirstSteps.Play();
		// Sign-in must not log that a setting "is not specified".
		Assert.DoesNotContain("is not specified", Output(() => SignIn("Bob")));

		Assert.True(SocialManager.facebookLoggedIn);
		Assert.Equal("Ann", SocialManager.player.name);
		Assert.Contains("name: Bob", Program.Screen());

		Click("closeButton");
		Click("settingsButton");
		// The path prefix picks the settings window's facebookButton, not the friends window's
		// button of the same name.
		Click("UISettingsInterface/facebookButton");
		Assert.False(SocialManager.facebookLoggedIn);
	}

	[Fact]
	public void VisitFriend_TileClick_LoadsTheirIsland_WhoseGiftPaysTheVisitorOnce()
	{
		// Dan's island has to be on the server before Eve, a new profile, can visit it.
		UploadedProfile("301", "Dan");

		Boot.Game(FacebookFolder("300", "Eve", "301:Dan"));
		FirstSteps.Play();
		SignIn("Dan");
		Visit("301");
		// The active player is the visited friend, not the one playing.
		Assert.False(Player.Active.IsCurrent());

		Wait(2);
		int coins = Player.Current.Items.ItemCount("coins");
		Program.Command("tap FriendGift(Clone)");
		Assert.True(Player.Current.Items.ItemCount("coins") > coins);
		// After one collection the gift from 301 can no longer be taken.
		Assert.False(Player.Current.GetComponentInChildren<FriendReward>().CanCollectReward("301"));
	}

	[Fact]
	public void PushNotifications_OnAndroid_PauseSchedulesTheDayReminders_ResumeCancelsThem()
	{
		EngineHost.Platform = RuntimePlatform.Android;
		Boot.Game();
		FirstSteps.Play();

		var shown = Output(() => Program.Command("pause"));
		// 86400 s is one day and 172800 s two days, so reminders 6 and 7 are for the first and
		// second day away.
		Assert.Contains("notification 6 in 86400 s: Island Resort: Your island misses you!", shown);
		Assert.Contains("notification 7 in 172800 s:", shown);
		Assert.Matches("notification 1 in [0-9]+ s: .*: Something on your island is ready!", shown);   // the job that ends last

		// On resume the scheduled reminders are cancelled.
		Assert.Contains("notification 6 cancelled", Output(() => Program.Command("resume")));
	}

	[Fact]
	public void FacebookStages_GiveTheirGems_InTurn_OnceSignedIn()
	{
		EngineHost.Platform = RuntimePlatform.Android;
		// Seven friends, 601:F1 to 607:F7, meet stage 3's call for 7 friends in the game.
		Boot.Game(FacebookFolder("600", "Ida", Enumerable.Range(1, 7).Select(i => 600 + i + ":F" + i).ToArray()));
		FirstSteps.Play();
		int gems = Gems;
		Click("fbButton");
		Assert.Contains("FBStage3Text: Have 7 friends in the game: 10 gems", Program.Screen());
		// Before sign-in, stage 2 gives nothing.
		Click("FBStage2");
		Assert.Equal(gems, Gems);

		// The first click on stage 1 only signs in. The second collects its 3 gems, and stages 2
		// and 3 then pay 5 and 10 in turn.
		Click("FBStage1");
		Assert.True(SocialManager.facebookLoggedIn);
		Assert.Equal(gems, Gems);

		Click("FBStage1");
		Assert.Equal(gems + 3, Gems);
		Assert.Contains("OpenURL: http://127.0.0.1/forum/", Output(() => Click("FBStage2")));
		Assert.Equal(gems + 3 + 5, Gems);
		Click("FBStage3");
		Assert.Equal(gems + 3 + 5 + 10, Gems);
		Assert.DoesNotContain("fbButton", Program.Screen());
	}

	[Fact]
	public void Roulette_AfterAVisitHome_SpinsAndPaysThePrizeOfTheSectorItStopsOn()
	{
		UploadedProfile("401", "Fay");
		// One install event answered by the server makes a spin available. The file is deleted in
		// finally so other tests do not get it.
		var check = ServerFile("polo/check.php", "[{\"event\":\"install\",\"amount\":\"1\",\"parthner\":\"com.example.farm\"}]");
		try
		{
			Boot.Game(FacebookFolder("400", "Gus", "401:Fay"));
			FirstSteps.Play();
			// Polo reads its state and asks its server from the first load on.
			WaitFor(() => Polo.state == PoloState.roll);
			Assert.Equal(PoloState.roll, Polo.state);
			SignIn("Fay");
			Visit("401");
			Wait(1);
			// Home again: Polo reads its state and asks its server once more.
			Click("ShopButton/ButtonHolder/Button");
			WaitFor(() => Polo.state == PoloState.roll);

			Click("PoloButton");
			Assert.Contains("rollButton2Label: Spin!", Program.Screen());
			Click("rollButton");
			WaitFor(() => Polo.state == PoloState.getprize);
			Assert.Contains("rollButton2Label: Take the prize", Program.Screen());
			// The sector the wheel stopped on holds the prize, and its count is taken before
			// collecting.
			var prize = UIRouletteSector.LastCollided.myItem;
			var count = Player.Current.Items.ItemCount(prize.id);

			Click("rollButton");
			Wait(1);
			Assert.Equal(count + (int)prize.Count, Player.Current.Items.ItemCount(prize.id));
			Assert.Equal(PoloState.none, Polo.state);
			Assert.False(Window<UIRoulette>().IsOpened);
			Click("PoloButton");
			Click("rollButton");
			Assert.Contains("soaringText: No offers right now", Program.Screen());   // no spin left
		}
		finally { File.Delete(check); }
	}

	[Fact]
	public void RemoteLog_AnErrorTheGameLogs_ReachesTheServersLog()
	{
		// Friend 799 never played, so loading his island fails.
		Boot.Game(FacebookFolder("700", "Lea", "799:Max"));
		FirstSteps.Play();
		SignIn("Max");
		// Max never played: his island is not on the server, and the game logs that as an error.
		Click("inviteButton");

		var log = Path.Combine(ServerFolder, "remotelog.txt");
		// The log is written asynchronously, so the test waits for the line naming ID 799.
		WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("ID 799"));
		Assert.Contains("macros/s/YOUR_SCRIPT_ID/exec l=Failed to load profile with ID 799 s= t=Error p=None", File.ReadAllText(log));
	}

	[Fact]
	public void QuitButton_WithNoBannersQuitsAtOnce_ElseShowsTheQuitWindowWithTheDownloadedBanner_WhichIsCached()
	{
		var folder = Boot.Game();
		FirstSteps.Play();
		Click("settingsButton");
		// Without a banner list, Exit quits at once with no window.
		Click("ExitButton");
		Assert.True(EngineHost.QuitRequested);

		var list = ServerFile("content/twist/list.txt", "[{\"n\":\"farm\",\"t\":1,\"c\":\"farm\",\"l\":\"https://example.com/farm\",\"p6\":\"Try our farm game!\"}]");
		// A 4×4 PNG serves as the banner picture.
		var picture = ServerFile("content/twist/farm.png", new Texture2D(4, 4).EncodeToPNG());
		try
		{
			Boot.Restart(folder);
			// The downloaded picture is cached in the profile's folder under Loaded/twist.
			var cached = Path.Combine(folder, "Loaded", "twist", "farm.png");
			WaitFor(() => File.Exists(cached));
			Assert.True(File.Exists(cached));

			// The picture is kept: the server no longer needs to have it.
			File.Delete(picture);
			Boot.Restart(folder);
			// The quit window shows banners only once the list has loaded.
			WaitFor(() => BannerRouter.Banners != null);
			Click("settingsButton");
			Click("ExitButton");
			Wait(1);
			Assert.Contains("ExitTitle: Leaving the island already?", Program.Screen());
			Assert.Contains("bannerText: Try our farm game!", Program.Screen());
			Assert.Contains("OpenURL: https://example.com/farm", Output(() => Click("bannerButton")));
			// Opening the banner's link does not quit the game.
			Assert.False(EngineHost.QuitRequested);

			Click("QuitButton");
			Assert.True(EngineHost.QuitRequested);
		}
		finally { File.Delete(list); }
	}

	/// <summary>Level 6, then a gain with 20 experience: the vote window asks, 5 s later.</summary>
	static void VoteAsked()
	{
		Boot.Game();
		FirstSteps.Play();
		LevelUpTo(6);
		// 30 experience on top of level 6; the vote window opens 5 s after such a gain, so a 6 s
		// wait covers it.
		Gain(Player.Current.Items.Experience.id, 30);
		Wait(6);
	}

	[Fact]
	public void Vote_AtLevelSix_ShowsItsTexts_RateOpensTheStorePage()
	{
		VoteAsked();
		Assert.Contains("voteTitle: Do you like the island?", Program.Screen());
		Assert.Contains("voteButtonLabel: Rate", Program.Screen());

		// Rate opens the app's store link from BundleManager and closes the vote window.
		Assert.Contains("OpenURL: " + Mimenia.SDK.Config.BundleManager.AppLink(), Output(() => Click("voteButton")));
		Assert.False(Window<UIVoteInterface>().IsOpened);
	}

	[Fact]
	public void Vote_Help_WritesAMailWithTheSave()
	{
		VoteAsked();
		var mail = Output(() => Click("reportButton"));

		Assert.Contains("OpenURL: mailto:support@example.com", mail);
		// The mail's text carries the save data_0, URL-escaped with Uri.EscapeDataString.
		Assert.Contains(Uri.EscapeDataString(PlayerPrefs.GetString("data_0")), mail);
	}

	[Fact]
	public void Statistics_AnUnlicensedCopy_ReportsNoLevelUp()
	{
		Boot.Game();
		FirstSteps.Play();
		LevelUpTo(2);
		Wait(1);

		var reports = Path.Combine(ServerFolder, "reports.txt");
		// A missing reports file counts as empty, so the check holds whether or not anything was
		// reported.
		Assert.DoesNotContain("cityLevel", File.Exists(reports) ? File.ReadAllText(reports) : string.Empty);
	}

	[Fact]
	public void FacebookStages_TooFewFriends_AskForMoreWithoutGems()
	{
		Boot.Game(FacebookFolder("610", "Jo", "611:Kim"));
		FirstSteps.Play();
		int gems = Gems;
		Click("fbButton");
		// The first click signs in and the second collects 3 gems. Stage 2 adds 5, but stage 3
		// needs 7 friends and gives nothing with one, so the stage stays at 2.
		Click("FBStage1");
		Click("FBStage1");
		Click("FBStage2");

		Click("FBStage3");
		Assert.Equal(gems + 3 + 5, Gems);
		Assert.Equal(2, UISuperFriendly.QuestStage);
		Assert.False(Window<UISuperFriendly>().IsOpened);
	}
}
