/*
 * Holds static networking settings: base server and content addresses, relative path segments,
 * flags for where profiles are stored, load and repeat timeouts, and an editor folder path.
 */
using UnityEngine;
using Mimenia.SDK.IAP;


namespace Mimenia.SDK.Networking
{
	using Mimenia.SDK.Sanatorium.Model;

	public static class ServerConfig
	{
		/// <summary>
		/// Builds a new argument set on every read, holding only the current player's user id, so
		/// Player.Current must exist when it is read.
		/// </summary>
		public static MessageArgs SavedParams{
			get {
				var args = new MessageArgs ();
				args.Add (StoreParamName.userId, Player.Current.UserId);
				return args;
			}
		}

		public static string uServer = "http://game-server.example/resort2/";

		public static string uProfile = "profiles/";
		public static string uStatistic = "statistic/";
		public static string uOffers = "offers/";
		public static string uPayCheck = string.Empty;

		public static string contentURL = "http://content-server.example/content/";

		/// <summary>
		/// These two flags are independent, so a profile can be stored on the server, locally, or
		/// both.
		/// </summary>
		public static bool storeProfileOnServer = true;
		public static bool storeLocalProfile = true;

		public static readonly float LOADING_TIMEOUT = 10;
		public static readonly float REPEAT_TIMEOUT = 5;

		public const string EDITOR_SERVER_FOLDER_FORMAT = "/Resources/Islands/";

		public static string Sole = "SALT_PLACEHOLDER";
	

		private const string TEST_ENEMY_ID = "0";
			

	}
}
