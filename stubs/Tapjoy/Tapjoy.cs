// Stands in for the Tapjoy SDK for Unity (namespace TapjoyUnity): no offer wall or ads here. The
// SDK counts as connected from the start (as when it auto-connects at launch); the virtual-currency
// balance is 0 and nothing is ever earned; placements never have content ready. Events are raised
// at once, from the call that causes them.
using System.Collections.Generic;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public delegate void OnConnectSuccessHandler();
		public delegate void OnConnectFailureHandler();
		public delegate void OnGetCurrencyBalanceResponseHandler(string currencyName, int balance);
		public delegate void OnGetCurrencyBalanceResponseFailureHandler(string error);
		public delegate void OnEarnedCurrencyHandler(string currencyName, int amount);

		public static event OnConnectSuccessHandler OnConnectSuccess;
		public static event OnConnectFailureHandler OnConnectFailure;
		public static event OnGetCurrencyBalanceResponseHandler OnGetCurrencyBalanceResponse;
		public static event OnGetCurrencyBalanceResponseFailureHandler OnGetCurrencyBalanceResponseFailure;
		public static event OnEarnedCurrencyHandler OnEarnedCurrency;

		static bool connected = true;

		/// <summary>The level last set by SetUserLevel.</summary>
		public static int UserLevel { get; private set; }

		/// <summary>Events tracked, as "category/name/value", in order.</summary>
		public static readonly List<string> TrackedEvents = new List<string>();

		public static bool IsConnected
		{
			get { return connected; }
		}

		public static void SetUserLevel(int level)
		{
			UserLevel = level;
		}

		/// <summary>Answers with OnGetCurrencyBalanceResponse: a balance of 0.</summary>
		public static void GetCurrencyBalance()
		{
			OnGetCurrencyBalanceResponseHandler h = OnGetCurrencyBalanceResponse;
			if (h != null)
				h(string.Empty, 0);
		}

		/// <summary>The balance is 0: there is nothing to spend.</summary>
		public static void SpendCurrency(int amount)
		{
		}

		public static void TrackEvent(string category, string name, long value)
		{
			TrackedEvents.Add(category + "/" + name + "/" + value);
		}
	}

	/// <summary>An ad or offer-wall placement: its content is never ready here.</summary>
	public class TJPlacement
	{
		public string Name { get; private set; }

		/// <summary>How often content was requested.</summary>
		public int Requests { get; private set; }

		TJPlacement(string name)
		{
			Name = name;
		}

		public static TJPlacement CreatePlacement(string placementName)
		{
			return new TJPlacement(placementName);
		}

		/// <summary>Asks for content; none ever comes.</summary>
		public void RequestContent()
		{
			Requests++;
		}

		public bool IsContentReady()
		{
			return false;
		}

		/// <summary>There is no content to show: nothing happens.</summary>
		public void ShowContent()
		{
		}
	}
}
