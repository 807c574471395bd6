/*
 * Connects the game to Tapjoy and turns earned currency into bank currency. On connect it creates
 * a banner placement ("Banner" or "Com video", depending on isLegal) and an offer-wall placement
 * "Default". Any positive balance reported is spent on Tapjoy and granted in game, at most once
 * per 5 Clocks.time units. Update polls the balance every 5 seconds after content is shown. It
 * also runs a countdown that re-shows the banner for players at level 8 or higher.
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using System.Collections;
using TapjoyUnity;

namespace Mimenia.SDK.Plugins
{
	public class TapjoyMimenia : MonoBehaviour
	{
		static bool isLegal = true;

		void Awake()
		{
			isLegal = NativeTools.isLegal;
			// These Tapjoy handlers are removed again in OnDestroy.
			Tapjoy.OnConnectSuccess += HandleConnectSuccess;
			Tapjoy.OnConnectFailure += HandleConnectFailure;
			Tapjoy.OnGetCurrencyBalanceResponse += OnGetCurrencyBalanceResponseHandler;
			Tapjoy.OnGetCurrencyBalanceResponseFailure += OnGetCurrencyBalanceResponseFailureHandler;
			Tapjoy.OnEarnedCurrency += OnGetCurrencyEarnedHandler;
			Player.OnAfterLoaded += OnGameLoaded;
			Player.OnLevelUp+=OnLevelUp;
			// If Tapjoy connected before this object woke, the connect event has already fired, so
			// setup runs here.
			if (Tapjoy.IsConnected)
			{
				HandleConnectSuccess();
			}
		}

		void OnLevelUp (Player pPlayer)
		{
			Tapjoy.SetUserLevel(Player.Current.level);
		}

		void OnGameLoaded (Player pPlayer,bool firstLoad)
		{
			if(pPlayer.IsCurrent())Tapjoy.SetUserLevel(Player.Current.level);
		}

		void OnDestroy()
		{
			Tapjoy.OnConnectSuccess -= HandleConnectSuccess;
			Tapjoy.OnConnectFailure -= HandleConnectFailure;
			Tapjoy.OnGetCurrencyBalanceResponse -= OnGetCurrencyBalanceResponseHandler;
			Tapjoy.OnGetCurrencyBalanceResponseFailure -= OnGetCurrencyBalanceResponseFailureHandler;
			Tapjoy.OnEarnedCurrency -= OnGetCurrencyEarnedHandler;
		}

		/// <summary>
		/// Countdown in seconds to the next banner attempt; ShowBanner resets it to deltatime,
		/// doubled when legal.
		/// </summary>
		private static float timer = 180;
		private static float deltatime = 180;
		[NonSerialized]
		public bool isConnected = false;

		void Update()
		{
			if (bannerShowed)
			{
				checkTimer -= Time.deltaTime;
				if (checkTimer < 0)
				{
					checkTimer = 5;
					Tapjoy.GetCurrencyBalance();
				}
			}
			// -15 means the countdown has stopped for good.
			if (timer < -15) return;
			timer -= Time.deltaTime;
			// Fires once per interval because ShowBanner resets the timer at once. When legal, a
			// bank bundle purchase stops it; otherwise players below level 8 stop it.
			if (timer < 0 && timer > -10)
			{
				if (!string.IsNullOrEmpty(IAP.BankBundles.Buyed()) && isLegal)
				{
					timer = -15;
				}
				else if (Player.Current.level >= 8)
				{
					ShowBanner();
				}
				else
				{
					timer = -15;
				}
			}
		}
		
		static bool bannerShowed = false;
		
		public static void ShowBanner()
		{
			timer = deltatime;
			if(isLegal)timer*=2;
			// The timer is reset even when no banner placement exists yet.
			if (banner == null) return;
			if (banner.IsContentReady())
			{
				banner.ShowContent();
				bannerShowed = true;
			}
			else
			{
				// Content that is not ready is only requested; it is shown on a later attempt.
				banner.RequestContent();
			}
		}

		public static bool OffersCached
		{
			get
			{
				if(place==null) return false;
				return place.IsContentReady();
			}
		}
		
		public static void ShowOffers()
		{
			if (place == null)
			{
				SoaringText.instance.Init(Language.Get("no_internet"));
				return;
			}
			if (place.IsContentReady()) 
			{
				place.ShowContent();
				// Requests fresh content right after showing so the next open has it ready.
				place.RequestContent();
				bannerShowed = true;
			} 
			else 
			{
				place.RequestContent();
			}
		}

		static float checkTimer = 0;

		static TJPlacement place;
		static TJPlacement banner;
		
		void OnApplicationPause(bool p)
		{
			if (!p)
			{
				// Restarts the delayed balance check 2 seconds after resume; stopping coroutines
				// drops any pending check.
				StopAllCoroutines();
				StartCoroutine(lateAsk());
				if (place != null && !place.IsContentReady())
				{
					place.RequestContent();
				}
			}
		}

		IEnumerator lateAsk()
		{
			yield return new WaitForSeconds(2);
			Tapjoy.GetCurrencyBalance();
		}

		long lastTimeAdd;

		void addItems(int balance)
		{
			
			// A grant within 5 Clocks.time units of the last one is deferred to a balance check 2
			// seconds later.
			if (Clocks.time - lastTimeAdd < 5)
			{
				
				StopAllCoroutines();
				StartCoroutine(lateAsk());
			}
			else
			{
				lastTimeAdd = Clocks.time;
				// Spends the whole Tapjoy balance, then grants the same amount of bank currency.
				// The source is the Farm_House view when that entity exists.
				Tapjoy.SpendCurrency(balance);
				EntityBase e = Player.Current.Entities.GetEntity("Farm_House");
				Player.Current.Items.AddItem(ItemDatabase.instance.bankCurrencyId, balance, e!=null?e.ViewGameObject:null, StatisticTag.OFFER_TAP, ProcessMethod.earned, DisplayType.Normal);
				// Ends the 5-second balance polling in Update.
				bannerShowed = false;
			}
		}
		
		void OnGetCurrencyEarnedHandler(string currencyName, int balance)
		{
			if(balance>0)
			{
				addItems(balance);
			}
		}
		
		void OnGetCurrencyBalanceResponseHandler(string currencyName, int balance) 
		{
			if(balance>0)
			{
				addItems(balance);
			}
		}

		void OnGetCurrencyBalanceResponseFailureHandler(string errorMessage) 
		{
			
		}

		public void HandleConnectSuccess()
		{
			Tapjoy.GetCurrencyBalance();
			isConnected = true;
			banner = TJPlacement.CreatePlacement(isLegal ? "Banner" : "Com video");
			banner.RequestContent();
			place = TJPlacement.CreatePlacement("Default");
			place.RequestContent();
			// Showing the banner on connect also resets the countdown.
			ShowBanner();
		}
		
		public void HandleConnectFailure()
		{
		}
		
		public void HandleViewWillOpen(int viewType)
		{
		}
		public void HandleViewDidOpen(int viewType)
		{
		}
		
		public void HandleViewWillClose(int viewType)
		{
		}
		
		public void HandleViewDidClose(int viewType)
		{
			// A closed view may have earned currency, so the balance is checked.
			Tapjoy.GetCurrencyBalance();
		}
	}
}
