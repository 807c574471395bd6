using UnityEngine;
using Mimenia.SDK.IAP;


namespace Mimenia.SDK.Networking
{
	using Mimenia.SDK.Sanatorium.Model;

	public static class ServerConfig
	{
		public static MessageArgs SavedParams{
			get {
				var args = new MessageArgs ();
				args.Add (StoreParamName.userId, Player.Current.UserId);
				return args;
			}
		}

		/// <summary>
		/// Every server address of the game points at this machine: the server stand-in answers at
		/// the environment variable GAME_SERVER_URL, or at http://127.0.0.1:8580/ when it is unset.
		/// </summary>
		public static readonly string localServer = LocalServerURL();

		static ServerConfig()
		{
			uServer = Local(uServer);
			contentURL = Local(contentURL);
		}

		static string LocalServerURL()
		{
			string url = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL");
			if (string.IsNullOrEmpty(url))
				url = "http://127.0.0.1:8580/";
			return url.EndsWith("/") ? url : url + "/";
		}

		/// <summary>
		/// The same path on the local server: "http://host/a/b" gives localServer + "a/b".
		/// </summary>
		public static string Local(string pURL)
		{
			return localServer + new System.Uri(pURL).PathAndQuery.TrimStart('/');
		}

		public static string uServer = "http://game-server.example/resort2/";

		public static string uProfile = "profiles/";
		public static string uStatistic = "statistic/";
		public static string uOffers = "offers/";
		public static string uPayCheck = string.Empty;

		public static string contentURL = "http://content-server.example/content/";

		public static bool storeProfileOnServer = true;
		public static bool storeLocalProfile = true;

		/// <summary>
		/// Timeouts, presumably seconds.
		/// </summary>
		public static readonly float LOADING_TIMEOUT = 10;
		public static readonly float REPEAT_TIMEOUT = 5;

		public const string EDITOR_SERVER_FOLDER_FORMAT = "/Resources/Islands/";

		public static string Sole = "SALT_PLACEHOLDER";
	

		private const string TEST_ENEMY_ID = "0";
			

	}
}
