/*
 * Tracks per-player achievement progress and signals pending rewards on a configured map building.
 * Start gives each configured Achievement a handler for one game event: item gains, global quest
 * completions or collectable pickups. Each handler adds progress through SubmitProgress.
 * Notification then finds achievements that are done but not fully rewarded, shows an icon bubble
 * for the highest level among them and plays a looping animation on the building. Serialize and
 * Deserialize save progress, level and the reward flag by list index, so the list order must stay
 * stable between saves. Lifecycle methods and Deserialize do nothing unless Player.IsCurrent().
 */
using UnityEngine;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.GUI;

namespace Mimenia.SDK.Quests {

	public class AchievementManager : PlayerStored {

		/// <summary>
		/// Assigned in Awake only for the current player; Achievement.GetReward calls Notification
		/// through it.
		/// </summary>
		public static AchievementManager Instance;

		public const string NameShort = "ac";
		public const string NameFull = "Achievements";

		[HideInInspector]
		public bool achievementsLoaded;

		[SerializeField] private IconBubble iconPrefab;
		[SerializeField][Id(typeof(EntityDatabase))] private int achievementBuildingId;
		private MapObject _achievementBuilding;
		/// <summary>
		/// Lazily looks up the map object of the entity with achievementBuildingId among the
		/// player's entities. Only a non-null result is cached, so the lookup is retried until that
		/// entity exists.
		/// </summary>
		private MapObject achievementBuilding {
			get {
				if (_achievementBuilding == null) {
					EntityBase entityBase = Player.Entities.GetEntity (EntityDatabase.instance [achievementBuildingId]);
					_achievementBuilding = (entityBase != null) ? entityBase.GetData<ComponentMapObjectData> ().mapObject : null;
				}
				return _achievementBuilding;
			}
		}
		[SerializeField] private AnimationClip notificationClip;
		private FloatLinearTweener notificationTweener;

		[SerializeField] private Sprite[] achievementsIcons = {
		};
		/// <summary>
		/// Below this player level Notification shows neither a bubble nor the animation.
		/// </summary>
		public int appearLevel = 7;
		/// <summary>
		/// Each entry's index in this list is its save key in Serialize and Deserialize.
		/// </summary>
		public List<Achievement> achivements = new List<Achievement> ();

		protected void Awake() {
			if (!Player.IsCurrent ()) {
				return;
			}

			Instance = this;
		}

		private void Start() {
			if (!Player.IsCurrent ()) {
				return;
			}

			// Refreshes the notification once entities have loaded, when the building lookup can
			// first succeed.
			EntitiesController.OnLoaded += Notification;
			SetupAchievements ();
		}

		private void OnEnable() {
			if (!Player.IsCurrent ()) {
				return;
			}

			// A level-up can lift the player to appearLevel, so Notification is re-run then.
			Player.OnLevelUp += Notification;
		}

		private void OnDisable() {
			if (!Player.IsCurrent ()) {
				return;
			}

			Player.OnLevelUp -= Notification;
		}

		private void SetupAchievements() {
			if (!Player.IsCurrent ()) {
				return;
			}

			for (int i = 0; i < achivements.Count; ++i) {
				if (achivements [i] != null) {
					SetupAchievement(achivements [i]);
				}
			}
			achievementsLoaded = true;
		}

		/// <summary>
		/// Each case builds a closure over achievementData, giving one handler per achievement.
		/// Action types other than the three listed get no handler and never gain progress.
		/// </summary>
		private void SetupAchievement (Achievement achievementData) {
			switch (achievementData.actionType) {
				case AchievementType.Collect: {
						PlayerItemsHandler collectHandler = null;
						collectHandler = delegate(int id, int count, StatisticTag pStatisticTag) {
							// Item removals report a non-positive count and are skipped, so
							// progress never decreases here.
							if (count <= 0) {
								return;
							}
							if (!achievementData.itemIds.Contains (id)) {
								return;
							}
							// SubmitProgress returns true whenever progress is at or above a
							// positive goal, not only when the goal is first crossed, so later
							// matching events call Notification again.
							bool updatedBubbles = achievementData.SubmitProgress (count);
							if (updatedBubbles && Player.Current.level >= appearLevel) {
								Notification (Player.Entities);
							}
						};
						Player.Items.ItemsUpdatedEvent -= collectHandler;
						Player.Items.ItemsUpdatedEvent += collectHandler;
						break;
					}
				case AchievementType.Fulfill: {
						System.Action<QuestManagerBasic, QuestInfo> fulfillHandler = null;
						fulfillHandler = delegate(QuestManagerBasic qmb, QuestInfo qi) {
							// Each completed quest of the required type adds one.
							if (achievementData.questTypeNeeded != qi.type) {
								return;
							}
							bool updatedBubbles = achievementData.SubmitProgress (1);
							if (updatedBubbles && Player.level >= appearLevel) {
								Notification (Player.Entities);
							}
						};
						QuestManagerBasic.OnGlobalQuestComplete -= fulfillHandler;
						QuestManagerBasic.OnGlobalQuestComplete += fulfillHandler;
						break;
					}
				case AchievementType.Destroy: {
						System.Action<EntityCollectable> destroyHandler = null;
						destroyHandler = delegate(EntityCollectable c) {
							// The collected entity's id must be listed in entitiesIds.
							if (!achievementData.entitiesIds.Contains (c.EntityData.id)) {
								return;
							}
							bool updatedBubbles = achievementData.SubmitProgress (1);
							if (updatedBubbles && Player.level >= appearLevel) {
								Notification (Player.Entities);
							}
						};
						EntityCollectable.OnCollected -= destroyHandler;
						EntityCollectable.OnCollected += destroyHandler;
						break;
					}
				default:
					break;
			}
		}

		private void Notification(Player _player) {
			Notification (_player.Entities);
		}

		/// <summary>
		/// A null argument falls back to the current player's controller, and a controller
		/// belonging to another player is ignored.
		/// </summary>
		public void Notification(EntitiesController _entitiesController) {
			if (_entitiesController == null) {
				_entitiesController = Player.Current.Entities;
			}
			if (_entitiesController.Player != Player) {
				return;
			}
			if (_entitiesController.Player.level < appearLevel || achievementBuilding == null) {
				return;
			}

			// Takes the highest level among achievements that are done and not yet fully rewarded.
			// For example, pending achievements at levels 0 and 2 give 2, which selects
			// achievementsIcons[2]. A result of -1 means nothing is pending.
			int maxLevelDone = -1;
			for (int i = 0; i < achivements.Count; ++i) {
				Achievement a = achivements [i];
				if (a.rewardDone) {
					continue;
				}
				if (!a.done) {
					continue;
				}
				maxLevelDone = Mathf.Max (maxLevelDone, a.level);
			}
			if (maxLevelDone > -1) {
				// The old bubble is hidden first, so repeated calls do not stack bubbles.
				Bubbles.Hide (achievementBuilding.transform);

				// If there is no icon for that level, no bubble is shown, but the animation below
				// still plays.
				if (achievementsIcons.IsInRange (maxLevelDone)) {
					Bubble bubble;
					// The created bubble is used as an IconBubble; clicking it opens the
					// achievement window.
					bubble = (iconPrefab != null) ? Bubbles.BPrefab(iconPrefab.gameObject) : Bubbles.BCustom (null, null);
					(bubble as IconBubble).Set (achievementsIcons [maxLevelDone], delegate {
						GUIManager.Instanse.OpenWindow<UIAchievementInterface> ();
					});
					Bubbles.ShowCustom (achievementBuilding.bubbleNode, bubble);
				}

				// Created on the first pending notification and reused afterwards.
				if (!notificationTweener) {
					SetupNotificationTweener();
				}
				notificationTweener.PlayForward();
			} else {
				Bubbles.Hide (achievementBuilding.transform);

				if (notificationTweener) {
					notificationTweener.PlayReverse();
				}
			}
		}

		/// <summary>
		/// Adds a tweener and an Animation to the building, with the clip's speed set to 0 so only
		/// the tween moves it. Each tweened value sets the clip's normalized time and copies the
		/// first child's local position and scale onto the bubble node. When the finish callback
		/// gets true, it restarts the forward play, so the animation loops until PlayReverse is
		/// called.
		/// </summary>
		private void SetupNotificationTweener() {
			GameObject origin = achievementBuilding.gameObject;
			notificationTweener = origin.AddComponent<FloatLinearTweener>();
			Animation animation = origin.AddComponent<Animation>();
			animation.AddClip(notificationClip, notificationClip.name);
			animation.playAutomatically = false;
			AnimationState animationState = animation[notificationClip.name];
			animationState.enabled = true;
			animationState.speed = 0;
			// Captured once, so the child's offset is added to the original position each frame
			// instead of building up.
			Vector3 originalBubblePosition = achievementBuilding.bubbleNode.localPosition;
			Transform replacement = origin.transform.GetChild(0);
			notificationTweener.Set(0, 0, 1, 0.5f, 0.5f, delegate(float value) { 
					animationState.normalizedTime = value;
					animation.CrossFade(notificationClip.name);
					achievementBuilding.bubbleNode.localPosition = originalBubblePosition + replacement.localPosition;
					achievementBuilding.bubbleNode.localScale = replacement.localScale;
				}, delegate(bool direction) { 
					if (direction) {
						notificationTweener.ResetToBeginning();
						notificationTweener.PlayForward();
					}
				});
		}

		#region QUEST_SYSTEM
		public override string GetNameShort() { return NameShort; }
		public override string GetNameFull() { return NameFull; }

		protected void OnDestroy() {
		}

		public override void BeforeDeserialize() {}

		/// <summary>
		/// Keys combine the index and a suffix. For example, entry 3 writes "3_p", "3_l" and "3_r".
		/// </summary>
		public override Prime31.JsonObject Serialize() {
			Prime31.JsonObject data = new Prime31.JsonObject ();
			for (int i = 0; i < achivements.Count; i++) {
				data.Add (i + "_p", achivements [i].progress);
				data.Add (i + "_l", achivements [i].level);
				data.Add (i + "_r", achivements [i].rewardDone);
			}
			return data;
		}

		public override void Deserialize(Prime31.JsonObject _data) {
			if (!Player.IsCurrent ()) {
				return;
			}

			// A missing key reads as 0 or false, so an entry without saved data starts from level
			// 0 with no progress.
			for (int i = 0; i < achivements.Count; i++) {
				achivements [i].progress = JSONHelper.Get<int> (_data, i + "_p", 0);
				achivements [i].level = JSONHelper.Get<int> (_data, i + "_l", 0);
				achivements [i].rewardDone = JSONHelper.Get<bool> (_data, i + "_r", false);
			}
		}
		#endregion
	}

	[System.Serializable]
	public class AchievementLevel {
		public int goal;
		public Item reward;
		public string id;
	}

	[System.Serializable]
	public class Achievement {
		public string name;
		public Sprite icon;
		public int progress;
		public int maxProgress {
			get {
				// Returns -1 when level is outside the levels list.
				return levels.IsInRange (level) ? levels [level].goal : -1;
			}
		}
		public bool rewardDone { get; set; }
		public bool done {
			get {
				return progress >= maxProgress;
			}
		}
		public int level;
		public string id {
			get {
				// Returns an empty string when level is outside the levels list.
				return level >= 0 && levels.Count > level ? levels [level].id : string.Empty;
			}
		}
		public List<AchievementLevel> levels = new List<AchievementLevel>() {
		};
		public AchievementType actionType;
		public QuestType questTypeNeeded;
		[Id(typeof(EntityDatabase))]
		public List<int> entitiesIds;
		[Id(typeof(ItemDatabase))]
		public List<int> itemIds;

		/// <summary>
		/// Sorts by a score in descending order: the completed fraction, plus 1 if done, minus 5
		/// once fully rewarded. For example, 3/4 scores 0.75 and a done 4/4 scores 2, so done items
		/// come first, then unfinished ones by fraction, and fully rewarded ones last.
		/// </summary>
		public static int compare(Achievement x, Achievement y) {
			float xValue = (float)x.progress / (float)x.maxProgress;
			if (x.done) {
				xValue += 1;
			}
			if (x.rewardDone) {
				xValue -= 5;
			}

			float yValue = (float)y.progress / (float)y.maxProgress;
			if (y.done) {
				yValue += 1;
			}
			if (y.rewardDone) {
				yValue -= 5;
			}

			if (xValue > yValue) {
				return -1;
			} else {
				if (xValue < yValue) {
					return 1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Adds the amount and reports whether the current level's goal is reached.
		/// </summary>
		public bool SubmitProgress(int progressAmount = 1) {
			progress += progressAmount;
			if (maxProgress > 0 && progress >= maxProgress) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Grants the current level's reward. Before the last level, surplus progress carries over:
		/// with goal 10 and progress 13, level goes up by one and progress becomes 3. On the last
		/// level it sets rewardDone, which blocks further rewards and removes the achievement from
		/// notifications.
		/// </summary>
		public void GetReward() {
			if (rewardDone) {
				return;
			}
			AchievementLevel theLevel = levels.GetClamped<AchievementLevel>(level, null);
			Player.Current.Items.AddItem (theLevel.reward, null, StatisticTag.AchievementReward, ProcessMethod.Create);
			if (level < levels.Count - 1) {
				AchievementLevel curTheLevel = levels.GetClamped<AchievementLevel>(level, null);
				progress -= curTheLevel.goal;
				level++;
			} else {
				rewardDone = true;
			}
			// Refreshes the building bubble so it reflects the new reward state.
			AchievementManager.Instance.Notification (Player.Current.Entities);
		}
	}
}
