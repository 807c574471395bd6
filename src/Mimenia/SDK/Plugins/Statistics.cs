/*
 * Composes analytics event names from game hooks and gates them with IsLogEvent, which needs
 * legality plus a current, loaded player. Awake on the first instance keeps it across scenes and
 * registers every handler once; duplicates destroy themselves. It also sets FirstSession when no
 * saves exist. FirstSession is cleared when the app resumes after more than 180 seconds paused
 * with a loaded player. FireBaseName turns free text into uppercase, underscore-separated names of
 * at most 28 characters.
 */
using UnityEngine;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Plugins
{
	public class Statistics : MonoBehaviour
	{
		public static bool FirstSession;
		/// <summary>
		/// Copied from NativeTools.isLegal in Awake; when false, IsLogEvent always fails and no
		/// hooks are registered.
		/// </summary>
		static bool isLegal = true;

		/// <summary>
		/// Last preloader phase name, used to suppress repeated phases.
		/// </summary>
		static string exLoadEvent = string.Empty;

		public int tutorialMaxLevel = 5;
		static Statistics instance;
		bool isTutorial
		{
			get
			{
				// Counts as tutorial when there is no player or the level is at most
				// tutorialMaxLevel.
				return (Player.Current == null || (Player.Current.level <= tutorialMaxLevel));
			}
		}

		/// <summary>
		/// Last experience quarter seen, from 1 to 3.
		/// </summary>
		static int lastQuater = 0;

		public static void UserStuck(string pItem)
		{
			string eventName = string.Format("user_stuck_{0}", pItem);
		}
		
		public static void VoteRequest()
		{
			if (!IsLogEvent()) return;
			string eventName = StatisticTag.VOTE_REQUEST.ToString();
		}
		
		public static void VoteFollow()
		{
			if (!IsLogEvent()) return;
			string eventName = StatisticTag.VOTE_FOLLOW.ToString();
		}
		
		void LevelUp(int pLevel)
		{
			if (!IsLogEvent()) return;
			string eventName = string.Format("level_got_{0}", pLevel);
			// Sends the current player's level, not pLevel, to the banner router.
			BannerRouter.BannerRouter.SetEvent(BannerRouter.RouterEvent.cityLevel,Player.Current.level.ToString());
		}

		public static void CityRenamed()
		{
			if (!IsLogEvent()) return;
			string eventName = StatisticTag.TOWN_NAMED.ToString();
		}

		public static void TrackPurchase(IAP.VirtualGood pGood)
		{
			if (!IsLogEvent()) return;
			string evName = string.Format("purchase_{0}", pGood._tag);
		}

		public static void SetAge(int pVal)
		{
		}

		public static void SetGender(string pVal)
		{
		}

		public static void SetBDate(string pVal)
		{
			string result = string.Empty;

			foreach (char chr in pVal)
			{
				// Digits build up a run. At each non-digit, a run of exactly four digits is read
				// as a birth year and the age becomes the current year minus it. Example:
				// "1990-05-12" gives the age at "-". A year at the very end of the string is never
				// checked.
				if (chr >= '0' && chr <= '9') result += chr;
				else
				{
					if (result.Length == 4)
					{
						int date = 0;
						if (int.TryParse(result, out date))
						{
							SetAge(System.DateTime.Now.Year - date);
							return;
						}
					}
					result = string.Empty;
				}
			}
		}

		public static void SetUserFriendCount(int pCount)
		{
		}

        private void CurrencyChange(string pCurrency, int pCount, StatisticTag pTag, GameObject pObject)
        {
			if (!IsLogEvent()) return;
			string eventName = pTag.ToString();
			if (pObject != null)
			{
				eventName += "_" + pObject.name;
			}
			eventName = FireBaseName(eventName);
        }

		public static void PreloaderPhase(int pNumber, int pSubNum = 0)
		{
			if (!FirstSession) return;
			// Example: pNumber 2 and pSubNum 3 give "loading_2_s1_3". Only the first session
			// records phases.
			string preloader = "loading_" + pNumber + "_s1";
			if (pSubNum > 0)
			{
				preloader += "_" + pSubNum;
			}
			// A phase equal to the last one is ignored.
			if (preloader.Equals(exLoadEvent)) return;
			exLoadEvent = preloader;
		}

		static bool IsLogEvent()
		{
			if (!isLegal) return false;
			return Player.Current != null && Player.Current.IsCurrent() && Player.Current.Loaded;
		}

		static long pauseTime;

		void OnApplicationPause(bool _isPaused)
		{
			if (FirstSession)
			{
				if (_isPaused)
				{
					pauseTime = Clocks.UnixTime;
				}
				else
				{
					// A pause longer than 180 Clocks.UnixTime units ends the first session.
					if (pauseTime > 0 && Player.Current != null && Player.Current.Loaded && Clocks.UnixTime - pauseTime > 180)
					{
						FirstSession = false;
					}
				}
			}
		}

		static string FireBaseName(string pName)
		{
			string result = string.Empty;
			// Trims, then uppercases, cuts at the first '(' when it is not at the start, and maps
			// other non-alphanumerics to '_'. Example: "Tap Reward (x2)" gives "TAP REWARD ", then
			// "TAP_REWARD_".
			pName = pName.Trim().ToUpper();

			int index = pName.IndexOf('(');
			if (index > 0)
			{
				pName = pName.Substring(0, index); 
			}
			foreach (char c in pName)
			{
				if ((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')) result += c;
				else result += "_";
			}
			while (result.IndexOf("__") > 0) result = result.Replace("__", "_");
			if (result.Length > 28) return result.Substring(0, 28);
			return result;
		}


		void Awake()
		{
			if (instance == null)
			{
				isLegal = NativeTools.isLegal;
				instance = this;
				// A player with no saves starts in a first session.
				FirstSession = !Player.HaveSaves;
				DontDestroyOnLoad(gameObject);
				// The instance is kept, but no game hooks are registered when not legal.
				if (!isLegal) return;
				Player.OnAfterLoaded += (Player pPlayer, bool pIsFirstLoad) =>
				{
					if (pIsFirstLoad && pPlayer.IsCurrent())
					{
						if (!IsLogEvent()) return;
						string eventName = string.Format("load_complete");
						if (string.IsNullOrEmpty(SocialPlatforms.SocialManager.id))
						{
							SetUserFriendCount(0);
						}
					}
					if (!string.IsNullOrEmpty(RemoteConfig.groupID))
					{
					}
				};

				Player.OnLevelUp += (Player pPlayer) =>
				{
					LevelUp(pPlayer.level);
				};

				Mimenia.SDK.Items.PlayerItems.Storage.OnStorageUpdate += (PlayerItems.Storage _store, GameObject _object) =>
				{
					// Level comes before name: level 3 of "Barn" gives "STORAGE_UP_3_BARN".
					string tmp = FireBaseName(string.Format("STORAGE_UP_{1}_{0}", _store.StorageName,_store.StorageLevel));
					if(_store.StorageLevel>20) return;
				};

				Mimenia.SDK.Tutorial.TutorialBase.OnGlobalContinueEvent += (arg1, arg2) =>
				{
					// Tutorial events count only while the player is within the tutorial levels.
					if (!IsLogEvent() || !isTutorial) return;
					string tutoEvent = string.Empty;
					if (arg1.Stage == null || string.IsNullOrEmpty(arg1.Stage.name))
					{
						tutoEvent = FireBaseName("t_" + arg1.name);
					}
					else
					{
						tutoEvent = FireBaseName("t_" + arg1.name + " " + arg2 + "_" + arg1.Stage.name);
					}
				};
				
				QuestActions.OnGlobalQuestActionEnd += (pName, pStageNum) =>
				{
					if (!IsLogEvent()) return;
					// A negative stage leaves an empty suffix, as in "end_name_".
					string evName = string.Format("end_{0}_{1}", pName, pStageNum >= 0 ? pStageNum.ToString() : string.Empty);
				};
				
				PlayerItems.OnGlobalItemsUpdate += (pId, pCount, pObject, pStatisticTag) =>
				{
					if (Player.Current != null && Player.Current.Loaded)
					{
						if (pId == ItemDatabase.instance.bankCurrencyId)
						{
							CurrencyChange(ItemDatabase.instance.bankCurrency.name, pCount, pStatisticTag, pObject);
						}
						else if (pId == ItemDatabase.instance.basicCurrencyId)
						{
							CurrencyChange(ItemDatabase.instance.basicCurrency.name, pCount, pStatisticTag, pObject);
						}
						else
						{
							if (FirstSession && pId == (Player.Current.Items.Experience.id))
							{
								int l = _PlayerExperience.LevelQuater(Player.Current);
								// Quarters outside 1 to 3 are only recorded. A new quarter within
								// 1 to 3 builds a "quater_level_quarter_s1" name.
								if (l > 3 || l < 1)
									lastQuater = l;
								else if (l != lastQuater)
								{
									lastQuater = l;
									string exLoadEvent = string.Format("quater_{0}_{1}_s1", Player.Current.level, l);
								}
							}
						}
					}
				};
				EntityBuilder.OnGlobalBuilt += (pEntity, pBool) =>
				{
					if (!IsLogEvent()) return;
					int no = Player.Current.Entities.GetEntityNo(pEntity);
					string eventName = string.Format("{0}_{1}", StatisticTag.COMPLETE.ToString(), pEntity.EntityData.name);
				};
				
				PlayerItems.OnGlobalPurchased += (IAP.VirtualGood pGood) =>
				{
					TrackPurchase(pGood);
				};
			}
			else
			{
				Destroy(gameObject);
			}
		}
	}
}
