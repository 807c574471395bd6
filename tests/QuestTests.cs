using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Scripted quests and their objectives, board and boat orders, achievements, the tutorial engine and
/// the friend-visit gift, from the program's start.
/// </summary>
public class QuestTests
{
	const int Coins = 1, Gems = 2, Exp = 3, Wheat = 5;

	static Player P { get { return Player.Current; } }

	static int Count(int _id) { return P.Items.ItemCount(_id); }

	static void Give(int _id, int _count)
	{
		P.Items.AddItem(_id, _count, null, StatisticTag.DEBUG, ProcessMethod.NoCheck);
		EngineHost.Run(2);
	}

	/// <summary>The player closes the welcome dialog the first tutorial leaves open.</summary>
	static void CloseWelcome()
	{
		Click(Part(GUIManager.Instance.GetWindow<UITutorialInterface>(), "nextButton"));
		EngineHost.Wait(1f);
	}

	static void Click(Component _part)
	{
		Program.Command("click " + PathOf(_part.transform));
	}

	/// <summary>A part of a window or a row, by name, wherever it sits below it.</summary>
	static Transform Part(Component _root, string _name)
	{
		return _root.GetComponentsInChildren<Transform>(true).First(t => t.name == _name);
	}

	/// <summary>The object's path, up to the first parent whose name the command line cannot carry.</summary>
	static string PathOf(Transform _t)
	{
		return _t.parent == null || _t.parent.name.Contains(" ") ? _t.name : PathOf(_t.parent) + "/" + _t.name;
	}

	[Fact]
	public void StoryQuest_AcceptedFromNotification_CollectsAndPaysReward()
	{
		Boot.Game();
		CloseWelcome();
		QuestData quest = P.Quests.QuestPending;
		Assert.Equal("q_first", quest.name);
		Assert.True(UIQuestNotification.IsVisible);

		Program.Command("click UIQuestNotification");
		QuestActionsOrder order = P.Quests.GetActive(quest);
		Assert.NotNull(order);

		Give(Wheat, 10);
		Assert.Contains(order, P.Quests.GetRewardsPending());

		int coins = Count(Coins), exp = Count(Exp);
		Click(Resources.FindObjectsOfTypeAll<UiActiveQuestButton>().First(b => b.QuestActionsOrder == order));
		Assert.True(GUIManager.Instance.GetWindow<UIQuestInterface>().IsOpened);
		Click(Part(GUIManager.Instance.GetWindow<UIQuestInterface>(), "takeRewardButton"));
		EngineHost.Wait(2f);

		Assert.Equal(coins + 100, Count(Coins));
		Assert.Equal(exp + 20, Count(Exp));
		Assert.True(P.Quests.IsComplete(quest));
	}

	[Fact]
	public void BoardOrder_SentByPlane_PaysWhenPlaneReturns()
	{
		Boot.Game();
		QuestManagerBoard board = P.BoardQuests;
		Assert.Equal(2, board.ActiveQuests.Count);
		QuestInfo order = board.ActiveQuests[0];
		var held = order.tasks.ToDictionary(t => t.itemID, t => Count(t.itemID));
		foreach (QuestTask task in order.tasks)
			Give(task.itemID, task.itemCount);
		int coins = Count(Coins), reward = order.rewards.Find(r => r.itemID == Coins).itemCount;

		Program.Command("tap Desk_plane");
		var window = GUIManager.Instance.GetWindow<UIOrdersInterface>();
		Assert.True(window.IsOpened);
		EngineHost.Wait(2f);
		Click(Part(window, "sendButton"));

		Assert.DoesNotContain(order, board.ActiveQuests);
		Assert.Equal(2, board.ActiveQuests.Count);
		Assert.All(order.tasks, t => Assert.Equal(held[t.itemID], Count(t.itemID)));
		Assert.False(board.IsRewardReady);
		Assert.Equal(coins, Count(Coins));

		EngineHost.Wait(120f);
		Assert.True(board.IsRewardReady);
		Program.Command("tap Desk_plane");
		Assert.Equal(coins + reward, Count(Coins));
	}

	[Theory]
	[InlineData(0, 3600)]
	[InlineData(1, 1800)]
	[InlineData(2, 600)]
	public void BoatOrders_SentUnfinished_ReturnsAfterThePenalty(int _completed, int _penalty)
	{
		Boot.Game();
		QuestManagerBoat boat = P.BoatQuests;
		Program.Command("tap Desk_ship");
		for (int i = 0; i < _completed; i++)
		{
			foreach (QuestTask task in boat.ActiveQuests[i].tasks)
				Give(task.itemID, task.itemCount);
			Program.Command("click PortOrderItem(Clone)#" + (i + 1));
		}

		Program.Command("click sendButton");
		Assert.True(GUIManager.Instance.GetWindow<UISkipBoat>().IsOpened);
		Program.Command("click cancelButton");

		Assert.False(Boat.instance.available);
		Assert.InRange(boat.ReturnTime - Clocks.time, _penalty - 5, _penalty);
		Assert.Equal(3, boat.IncompleteQuestCount);
	}

	[Fact]
	public void Achievement_GoalReached_RewardTakenFromItsWindow()
	{
		Boot.Game();
		Achievement coinsAchievement = P.Achievements.achivements[0];
		Give(Coins, 150);
		Assert.True(coinsAchievement.done);

		Program.Command("tap " + PathOf(Object.FindObjectsOfType<IconBubble>().First(b => b.name.StartsWith("AchievementBubble")).transform));
		var window = GUIManager.Instance.GetWindow<UIAchievementInterface>();
		Assert.True(window.IsOpened);
		EngineHost.Wait(2f);
		int gems = Count(Gems);
		Click(Part(window.GetComponentsInChildren<AchievementLine>().First(), "takeRewardButton"));

		Assert.Equal(gems + 2, Count(Gems));
		Assert.Equal(1, coinsAchievement.level);
		Assert.Equal(50, coinsAchievement.progress);
		Assert.False(coinsAchievement.done);
	}

	[Fact]
	public void Tutorial_StartsOnceOnNewProfile_NotAgainAfterRestart()
	{
		string folder = Boot.Game();
		Assert.Equal(1, Tutorials.PlayCount("first_steps"));
		Assert.Equal(10, Count(Wheat));

		Boot.Restart(folder);
		Assert.Equal(1, Tutorials.PlayCount("first_steps"));
		Assert.Equal(10, Count(Wheat));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Tutorial_WhileRunning_VetoesSavingUnlessWeak(bool _weak)
	{
		string folder = Boot.Game();
		var tutorial = Object.FindObjectsOfType<Mimenia.SDK.Tutorial.Tutorial>().First(t => t.SavegameKey == "wait_coins");
		tutorial.IsWeak = _weak;
		tutorial.Begin();
		Assert.True(Tutorials.IsPlaying("wait_coins"));
		Assert.Equal(_weak ? 0 : 1, Tutorials.PlayCount("wait_coins"));
		Give(Gems, 7);

		Boot.Restart(folder);
		Assert.Equal(_weak ? 17 : 10, Count(Gems));
	}

	[Fact]
	public void StoryQuest_ProgressSurvivesRestart_ResumesWithoutPrompt()
	{
		string folder = Boot.Game();
		Program.Command("click UIQuestNotification");
		Give(Wheat, 6);

		Boot.Restart(folder);
		Assert.Null(P.Quests.QuestPending);
		QuestActionsOrder order = P.Quests.GetActive(QuestDatabase.Instance[1]);
		Assert.Equal(6, order.Active.GetObjectives()[0].Progress);
		Give(Wheat, 4);
		Assert.Contains(order, P.Quests.GetRewardsPending());
	}

	[Fact]
	public void BoardOrder_Rejected_KeepsItsCooldownAcrossRestart_GemsSkipIt()
	{
		string folder = Boot.Game();
		Program.Command("tap Desk_plane");
		UIOrdersInterface window = GUIManager.Instance.GetWindow<UIOrdersInterface>();
		EngineHost.Wait(2f);
		Click(Part(window, "deleteButton"));
		QuestInfo rejected = P.BoardQuests.ActiveQuests[0];
		Assert.True(rejected.time > Clocks.time);

		Boot.Restart(folder);
		Assert.Equal(2, P.BoardQuests.ActiveQuests.Count);
		Assert.True(P.BoardQuests.ActiveQuests[0].time > Clocks.time);

		int gems = Count(Gems);
		Program.Command("tap Desk_plane");
		window = GUIManager.Instance.GetWindow<UIOrdersInterface>();
		EngineHost.Wait(2f);
		Click(Part(window, "speedUpButton"));
		Assert.Equal(gems - 2, Count(Gems));
		Assert.Equal(2, P.BoardQuests.ActiveQuests.Count);
		Assert.True(P.BoardQuests.ActiveQuests[0].time <= 0);
	}

	[Fact]
	public void QuestObjectives_BoardOrderAndClickerTap_CompleteTheSecondQuest()
	{
		Boot.Game();
		CloseWelcome();
		Program.Command("click UIQuestNotification");
		Give(Wheat, 10);
		P.Quests.GetReward(P.Quests.GetActive(QuestDatabase.Instance[1]));
		EngineHost.Wait(2f);
		QuestData next = P.Quests.QuestPending;
		Assert.Equal("q_board", next.name);

		Program.Command("click UIQuestNotification");
		QuestActionsOrder order = P.Quests.GetActive(next);
		Assert.All(order.Active.GetObjectives(), o => Assert.Equal(0, o.Progress));
		P.BoardQuests.complete(P.BoardQuests.ActiveQuests[0]);
		EngineHost.Wait(2f);
		Program.Command("tap " + PathOf(Object.FindObjectsOfType<ClickerObject>().First(c => c.Group != null).transform));

		Assert.All(order.Active.GetObjectives(), o => Assert.True(o.IsComplete));
		Assert.Contains(order, P.Quests.GetRewardsPending());
	}

	[Fact]
	public void FriendVisit_GiftOnTheirIsland_PaysTheVisitor()
	{
		Boot.Game();
		Player home = P;
		home.Save(true);
		UploadProfile("friend7", new zipLoader().loadFromPref("ParadiseDayFile", "data_0"));

		Players.LoadFriend("friend7", "Friend");
		Boot.WaitFor(() => !ReferenceEquals(home, Player.Active) && Player.Active.Loaded);
		EngineHost.Wait(2f);
		ClickerObject gift = Object.FindObjectsOfType<ClickerObject>().First(c => c.ClickableForOtherPlayer);
		int coins = Count(Coins);
		Program.Command("tap " + PathOf(gift.transform));

		Assert.True(Count(Coins) > coins);
		Assert.False(home.GetComponentInChildren<FriendReward>().CanCollectReward("friend7"));
	}

	/// <summary>Puts a profile on the server stand-in as its owner's game does.</summary>
	static void UploadProfile(string _id, System.Collections.Generic.Dictionary<string, string> _data)
	{
		bool done = false;
		System.Collections.IEnumerator Send()
		{
			var args = new MessageArgs { { StoreParamName.Id, _id }, { StoreParamName.LEVEL, "1" } };
			yield return P.StartCoroutine(ServerDataTransfer.SaveDataOnServer(_id, _data, args));
			done = true;
		}
		P.StartCoroutine(Send());
		Boot.WaitFor(() => done);
	}
}
