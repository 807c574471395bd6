/*
 * Drives the booted game through player-style commands (taps, clicks, drags, waits) and checks
 * scripted quests, plane and boat orders, an achievement and the first tutorial by reading item
 * counts, quest managers and the text from Program.Screen. Each test starts with Boot.Game, and
 * most then call FirstSteps.Play so that the tutorial is out of the way. Boot.Restart reloads the
 * same data folder to check what a save keeps. The helpers all read Player.Current through P, so
 * they only work after a boot.
 */
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Scripted quests and their objectives, board and boat orders, achievements and the tutorial engine,
/// from the program's start.
/// </summary>
public class QuestTests
{
	const int Coins = 1, Gems = 2, Exp = 3, Wheat = 5, Pearl = 13;

	static Player P { get { return Player.Current; } }

	static int Count(int _id) { return P.Items.ItemCount(_id); }

	/// <summary>
	/// Throws if no entity has this name, because First is used; the tutorial test relies on
	/// "Field" being there.
	/// </summary>
	static Mimenia.SDK.Entities.EntityBase Entity(string _name) { return P.Entities.GetEntities().First(e => e.EntityData.name == _name); }

	static void Give(int _id, int _count)
	{
		P.Items.AddItem(_id, _count, null, StatisticTag.DEBUG, ProcessMethod.NoCheck);
		// The engine is stepped after the debug add so that listeners see the new count before the
		// caller asserts; the achievement test checks done right after Give.
		EngineHost.Run(2);
	}

	[Fact]
	public void StoryQuest_CountsTheHarvest_PaysItsReward_AndTheNextQuestComes()
	{
		Boot.Game();
		FirstSteps.Play();
		Assert.Equal("q_first", P.Quests.QuestPending.name);
		Assert.True(UIQuestNotification.IsVisible);

		Program.Command("click UIQuestNotification");
		Harvest();
		Program.Command("click QuestButton(Clone)");
		// The harvest gives two wheat, which fills the two-item objective of the first quest.
		Assert.Contains("itemProgress: 2/2", Program.Screen());

		int coins = Count(Coins), exp = Count(Exp);
		Program.Command("click takeRewardButton");
		// The reward is only counted after this wait; the next quest, q_board, is pending by then.
		Boot.Wait(2);
		Assert.Equal(coins + 100, Count(Coins));
		Assert.Equal(exp + 20, Count(Exp));
		Assert.Equal("q_board", P.Quests.QuestPending.name);

		Program.Command("click UIQuestNotification");
		Program.Command("click QuestButton(Clone)");
		Assert.Contains("itemDescription: Complete quests: Plane orders x 1", Program.Screen());
	}

	/// <summary>The player sows a seed on the field and harvests it with the basket: two wheat.</summary>
	static void Harvest()
	{
		Program.Command("tap Field");
		Program.Command("drag SowItem(Clone) Field");
		Boot.Wait(32);
		Program.Command("tap Field");
		// The second drag is the basket harvest. Boot.Output captures what the game logs, so an
		// exception raised inside the drag fails the test even though nothing is thrown here.
		Assert.DoesNotContain("Exception", Boot.Output(() => Program.Command("drag SowItem(Clone) Field")));
		Boot.Wait(1);
	}

	[Fact]
	public void BoardOrder_SentByPlane_PaysWhenPlaneReturns()
	{
		Boot.Game();
		FirstSteps.Play();
		QuestManagerBoard board = P.BoardQuests;
		Assert.Equal(2, board.ActiveQuests.Count);
		QuestInfo order = board.ActiveQuests[0];
		// Counts are recorded before the gifts, so after sending the order they must match
		// exactly, proving the order took what Give added.
		var held = order.tasks.ToDictionary(t => t.itemID, t => Count(t.itemID));
		foreach (QuestTask task in order.tasks)
			Give(task.itemID, task.itemCount);
		// Find takes the first coin reward and assumes the order has one.
		int coins = Count(Coins), reward = order.rewards.Find(r => r.itemID == Coins).itemCount;

		Program.Command("tap Desk_plane");
		Boot.Wait(2);
		Program.Command("click sendButton");

		// The sent order leaves the list, but a new one keeps the count at two.
		Assert.DoesNotContain(order, board.ActiveQuests);
		Assert.Equal(2, board.ActiveQuests.Count);
		Assert.All(order.tasks, t => Assert.Equal(held[t.itemID], Count(t.itemID)));
		Assert.False(board.IsRewardReady);
		Assert.Equal(coins, Count(Coins));

		// Coins are not paid when the order is sent, only by the tap once the plane is back.
		Boot.Wait(120);
		Assert.True(board.IsRewardReady);
		Program.Command("tap Desk_plane");
		Assert.Equal(coins + reward, Count(Coins));
	}

	[Fact]
	public void Achievement_GoalReached_RewardTakenFromItsWindow()
	{
		Boot.Game();
		FirstSteps.Play();
		Achievement coinsAchievement = P.Achievements.achivements[0];
		Give(Coins, 150);
		Assert.True(coinsAchievement.done);

		Program.Command("tap AchievementBubble(Clone)");
		Boot.Wait(2);
		int gems = Count(Gems);
		Program.Command("click takeRewardButton");

		Assert.Equal(gems + 2, Count(Gems));
		// After the reward the achievement moves to level 1 with progress 50 and is no longer
		// done.
		Assert.Equal(1, coinsAchievement.level);
		Assert.Equal(50, coinsAchievement.progress);
		Assert.False(coinsAchievement.done);
	}

	[Fact]
	public void Tutorial_WaitsForEachStep_PointsAtTheField_PaysForTheShell()
	{
		Boot.Game();
		Program.Command("tap Field");
		Assert.Contains("window UITutorialInterface", Program.Screen());
		// The arrow appears only after nextButton.
		Assert.Null(Object.FindObjectOfType<TutorialArrow>());

		Program.Command("click nextButton");
		Assert.Same(Entity("Field").ViewObjectTransform, Object.FindObjectOfType<TutorialArrow>().Target);
		Program.Command("tap Warehouse");
		// While the tutorial waits for the field, taps elsewhere are ignored and the storage
		// window stays shut.
		Assert.False(GUIManager.Instance.GetWindow<UIStorageInterface>().IsOpened);
		Assert.DoesNotMatch(@"\bshell\b", Program.Screen());

		Program.Command("tap Field");
		Assert.Null(Object.FindObjectOfType<TutorialArrow>());
		Assert.Matches(@"\bshell\b", Program.Screen());
		// The tutorial harvest gives 5 wheat, and the shell gives 5 more plus one pearl, which
		// ends the tutorial.
		Assert.Equal(5, Count(Wheat));
		Program.Command("tap Warehouse");
		Assert.False(GUIManager.Instance.GetWindow<UIStorageInterface>().IsOpened);

		Program.Command("tap shell");
		Assert.Equal(10, Count(Wheat));
		Assert.Contains("window ItemDropInterface", Program.Screen());
		Assert.Equal(1, Count(Pearl));
		Assert.False(Tutorials.IsPlaying("first_steps"));
	}

	[Fact]
	public void QuestObjectives_APlaneOrderAndAShellTap_CompleteTheSecondQuest()
	{
		Boot.Game();
		FirstSteps.Play();
		Program.Command("click UIQuestNotification");
		Give(Wheat, 2);
		Program.Command("click QuestButton(Clone)");
		Program.Command("click takeRewardButton");
		Boot.Wait(2);
		Program.Command("click UIQuestNotification");
		// Every objective starts at zero; the plane order and the shell tap then complete them all
		// at once.
		QuestActionsOrder order = P.Quests.GetActive(QuestDatabase.Instance[2]);
		Assert.All(order.Active.GetObjectives(), o => Assert.Equal(0, o.Progress));

		Program.Command("tap Desk_plane");
		Boot.Wait(2);
		Program.Command("click sendButton");
		Program.Command("click buyResourcesButton");
		Boot.Wait(2);
		Program.Command("tap BeachShell(Clone)");

		Assert.All(order.Active.GetObjectives(), o => Assert.True(o.IsComplete));
		Assert.Contains(order, P.Quests.GetRewardsPending());
	}

	[Fact]
	public void BoatOrders_SentUnfinished_ReturnsAfterThePenaltyForThoseLeft()
	{
		Boot.Game();
		FirstSteps.Play();
		QuestManagerBoat boat = P.BoatQuests;
		Program.Command("tap Desk_ship");
		foreach (QuestTask task in boat.ActiveQuests[0].tasks)
			Give(task.itemID, task.itemCount);
		Program.Command("click PortOrderItem(Clone)#1");

		Program.Command("click sendButton");
		// Sending with orders unfinished opens a skip window, and cancelling still sends the boat,
		// as the next assertion shows.
		Assert.True(GUIManager.Instance.GetWindow<UISkipBoat>().IsOpened);
		Program.Command("click cancelButton");

		Assert.False(Boat.instance.available);
		// Two left unfinished: the second penalty.
		Assert.InRange(boat.ReturnTime - Clocks.time, 1800 - 5, 1800);
		// The three counted here are the orders left unfinished when the boat went.
		Assert.Equal(3, boat.IncompleteQuestCount);
	}

	[Fact]
	public void Tutorial_LeftMidway_StartsAgainAfterARestart_AndOnceFinishedNoMore()
	{
		string folder = Boot.Game();
		Program.Command("click nextButton");
		Program.Command("tap Field");

		Boot.Restart(folder);
		Assert.Contains("window UITutorialInterface", Program.Screen());
		// After a restart the tutorial runs again but keeps the 5 wheat from the first harvest, so
		// replaying it ends at 10, not 15.
		Assert.Equal(5, Count(Wheat));
		FirstSteps.Play();
		Assert.Equal(10, Count(Wheat));

		Boot.Restart(folder);
		Assert.DoesNotContain("window UITutorialInterface", Program.Screen());
		Assert.Equal(10, Count(Wheat));
		// Finishing the tutorial is recorded, so a second restart neither shows it nor counts
		// another play.
		Assert.Equal(1, Tutorials.PlayCount("first_steps"));
	}

	[Fact]
	public void StoryQuest_ProgressSurvivesRestart_ResumesWithoutPrompt()
	{
		string folder = Boot.Game();
		FirstSteps.Play();
		Program.Command("click UIQuestNotification");
		Give(Wheat, 1);

		Boot.Restart(folder);
		// The quest was accepted before the restart, so nothing is pending and it resumes with its
		// 1 of 2 wheat.
		Assert.Null(P.Quests.QuestPending);
		QuestActionsOrder order = P.Quests.GetActive(QuestDatabase.Instance[1]);
		Assert.Equal(1, order.Active.GetObjectives()[0].Progress);
		Give(Wheat, 1);
		Assert.Contains(order, P.Quests.GetRewardsPending());
	}

	[Fact]
	public void BoardOrder_Rejected_KeepsItsCooldownAcrossRestart_GemsSkipIt()
	{
		string folder = Boot.Game();
		FirstSteps.Play();
		Program.Command("tap Desk_plane");
		Boot.Wait(2);
		Program.Command("click deleteButton");
		QuestInfo rejected = P.BoardQuests.ActiveQuests[0];
		// A rejected order's time is set ahead of the clock as its cooldown, and the save keeps
		// it.
		Assert.True(rejected.time > Clocks.time);

		Boot.Restart(folder);
		Assert.Equal(2, P.BoardQuests.ActiveQuests.Count);
		Assert.True(P.BoardQuests.ActiveQuests[0].time > Clocks.time);
		// The clock starts again from the device's time, behind the game time the first session ran.
		Boot.Wait(5);

		int gems = Count(Gems);
		Program.Command("tap Desk_plane");
		Boot.Wait(2);
		Program.Command("click speedUpButton");
		// The speed-up costs two gems and clears the cooldown, so the time drops to zero or below
		// while two orders stay listed.
		Assert.Equal(gems - 2, Count(Gems));
		Assert.Equal(2, P.BoardQuests.ActiveQuests.Count);
		Assert.True(P.BoardQuests.ActiveQuests[0].time <= 0);
	}
}
