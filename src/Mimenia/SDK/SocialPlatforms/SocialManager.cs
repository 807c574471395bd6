/*
 * Connects the game's player to Facebook: on the player's first load it initializes the SDK, and
 * it handles login, fetches the user's profile and friend list, caches friend pictures as PNG
 * files and queues per-friend profile downloads from the game server. Friend and profile data live
 * in static fields shared by every caller, and Serialize/Deserialize persist them with the
 * player's save under "friends" and "pl". A successful login runs OnFBLogin, which raises OnLogin
 * and then requests profile and friends; the friends callback merges entries through Load, then
 * loads icons one by one before raising OnFriendsLoaded. Profile downloads are chained:
 * DownLoadProfile marks a friend, CheckLoad picks one and replaces any running loader, and each
 * finished loader calls CheckLoad again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Facebook.Unity;
using Aarquie.FileManager;
using JetBrains.Annotations;
using Prime31;
using Mimenia.SDK.Config;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.SocialPlatforms {
	public class SocialManager : PlayerStored {
		public delegate void EventHandler();
		public delegate void PhotoEventHandler(Texture2D photo);

		public new const string NameShort = "sm";
		public new const string NameFull = "SocialManager";

		/// <summary>
		/// Cached by the instance getter; static, so all callers share the one component.
		/// </summary>
		private static SocialManager _instance;

		/// <summary>
		/// Shared friend list, filled by Load from saves and from the friends query and matched by
		/// id, so repeated loads update entries instead of adding duplicates; Deserialize clears it
		/// first.
		/// </summary>
		public static readonly List<SocialData> friends = new List<SocialData>();
		public static SocialData player;
		/// <summary>
		/// Folder for cached friend pictures, set in Awake; SocialData.photo and DownloadPicture
		/// build their paths from it.
		/// </summary>
		public static string basePath;

		/// <summary>
		/// Handle of the current ProfileLoader step, kept so CheckLoad can stop it before starting
		/// another.
		/// </summary>
		Coroutine _loader;
		/// <summary>
		/// True while loadIcons walks the whole friend list; single LoadIcon requests wait on it.
		/// </summary>
		bool allIconsLoading;
		/// <summary>
		/// Set only by a first player load and cleared by OnFBInitComplete, so only the first SDK
		/// init after that load fetches friends.
		/// </summary>
		private static bool _FirstLoad = false;

		/// <summary>
		/// Prefers the SDK access token's user id; without one it reports "Empty AT" through
		/// WebGLGateway and falls back to the saved profile id, or an empty string when no profile
		/// exists.
		/// </summary>
		public static string id {
			get {
				if (AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.UserId != null) {
					return AccessToken.CurrentAccessToken.UserId;
				}
				WebGLGateway.SendMsg("Empty AT", "MimeniaEvt");
				return (player == null)? String.Empty : player.id;
			}
		}

		/// <summary>
		/// Lazily looks up the component on the current player object and caches it; yields null if
		/// that object has none.
		/// </summary>
		public static SocialManager instance {
			get {
				if (_instance != null) {
					return _instance;
				}

				_instance = Player.Current.GetComponent<SocialManager>();
				return _instance;
			}
		}

		public override string GetNameShort() {
			return SocialManager.NameShort;
		}

		public override string GetNameFull() {
			return SocialManager.NameFull;
		}

		/// <summary>
		/// If the instance getter finds a different component, this object is deactivated and
		/// nothing else runs; backslashes are stripped from the picture folder path.
		/// </summary>
		void Awake() {
			if (instance != null && !instance.Equals(this)) {
				gameObject.SetActive(false);
				return;
			}

			basePath = string.Format("{0}/{1}", Application.persistentDataPath, "FBTextures").Replace("\\",string.Empty).Trim();

			// Removing before adding keeps a single subscription if Awake runs again.
			Player.OnAfterLoaded -= OnAfterLoaded;
			Player.OnAfterLoaded += OnAfterLoaded;
		}

		/// <summary>
		/// Only the first load of a player starts SDK initialization; later loads are ignored.
		/// </summary>
		void OnAfterLoaded (Player pPlayer, bool pFirstLoad) {
			if (pFirstLoad) {
				_FirstLoad = pFirstLoad;
				Init();
			}
		}

		/// <summary>
		/// Init this instance.
		/// </summary>
		public static void Init() {
			FB.Init(OnFBInitComplete);
		}

		/// <summary>
		/// Writes every friend under "friends" and the profile under "pl", the same keys
		/// Deserialize reads.
		/// </summary>
		public override JsonObject Serialize () {
			JsonObject jsonObject = new JsonObject();
			JsonArray jsonArray = new JsonArray();
			foreach (SocialData socialData in friends) {
				jsonArray.Add(socialData.Serialize());
			}
			jsonObject.Add("friends", jsonArray);
			if (player!=null) {
				jsonObject["pl"] = player.Serialize();
			}
			
			return jsonObject;
		}

		/// <summary>
		/// Only the current player restores the shared static data. Friends are replaced rather
		/// than merged, while a save without "pl" keeps the existing profile.
		/// </summary>
		public override void Deserialize([CanBeNull] JsonObject _data) {
			if (!this.Player.IsCurrent()) {
				return;
			}

			friends.Clear();

			var friendslist = JSONHelper.Get<JsonArray>(_data, "friends", null);
			if (friendslist != null) {
				Load(friendslist, true);
			}

			var plData = JSONHelper.Get<JsonObject>(_data, "pl", null);
			if (plData != null) {
				player = new SocialData();
				player.Parse(plData);
			}
		}

		/// <summary>
		/// Friends are fetched only if the user is already logged in at the first init; clearing
		/// the flag makes later inits skip this.
		/// </summary>
		static void OnFBInitComplete() {
			if (facebookLoggedIn && _FirstLoad) {
				GetFriends();
			}

			_FirstLoad = false;

			var keyHash = (FB.FacebookImpl as Facebook.Unity.Mobile.Android.AndroidFacebook) != null ? (FB.FacebookImpl as Facebook.Unity.Mobile.Android.AndroidFacebook).KeyHash : string.Empty;
		}

		/// <summary>
		/// Gets a value indicating whether facebook logged in.
		/// </summary>
		/// <returns><c>true</c> if facebook logged in; otherwise, <c>false</c>.</returns>
		public static bool facebookLoggedIn { get{ return FB.IsLoggedIn; } }

		public static event Action<bool> OnLogin;
		public static event Action<List<SocialData>> OnFriendsLoaded;


		/// <summary>
		/// Facebooks the login.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void FacebookLogin(InitDelegate callback = null) {
			Player.Current.Save(false);

			// An error or a dialog that ends without a login both raise OnLogin(false); on success
			// the caller's callback runs before OnFBLogin raises OnLogin(true) and fetches profile
			// and friends.
			FB.LogInWithReadPermissions(new string[] { "public_profile", "user_friends" }, (result) => 
			{
				if (result.Error != null) {
					Debug.LogError("<color=blue>FB:</color> login error " + result.Error);
					OnLogin.Execute(false);
				} else if (FB.IsLoggedIn) {
					if (callback != null)
						callback();
					OnFBLogin();
				} else {
					OnLogin.Execute(false);
				}
			});
		}

		/// <summary>
		/// Ons the F b login.
		/// </summary>
		private static void OnFBLogin() {
			OnLogin.Execute(true);
			GetMyInfo();
			GetFriends();
		}

		/// <summary>
		/// Gets my info facebook.
		/// </summary>
		private static void GetMyInfo() {
			// The response replaces the profile, and the player is saved right away so Serialize
			// stores it under "pl".
			FB.API("/me?fields=id,birthday,name,gender", HttpMethod.GET, (result) => 
			{
				if (!string.IsNullOrEmpty(result.Error)) {
					Debug.LogError("<color=blue>FB:</color> Profile load error: " + result.Error);
					return;
				}
				
				var friendsJson = Json.decode<JsonObject>(result.RawResult);
				
				player = new SocialData();
				player.Parse(friendsJson);

				Player.Current.Save(false);

			});
		}

		/// <summary>
		/// Gets the friends.
		/// </summary>
		private static void GetFriends() {
			// Asks for at most 500 friends in a single call; no further pages are requested.
			var query = "/me/friends?limit=500&fields=installed,id,birthday,name,gender";
			
			FB.API(query, HttpMethod.GET, (result) => 
			{
				// A failed friends query logs the user out.
				if (!string.IsNullOrEmpty(result.Error)) {
					Debug.LogError("<color=blue>FB:</color> Friends load error: " + result.Error);
					FacebookLogout();
					return;
				}
				
				var friendsJson = Json.decode<JsonObject>(result.RawResult);

				// Entries are merged into the friend list, then pictures load one friend at a time
				// on the component.
				if (friendsJson.ContainsKey("data"))
					Load((JsonArray)friendsJson["data"], false);

				instance.StartCoroutine(instance.loadIcons());
			});
			
		}

		/// <summary>
		/// Friends the selector.
		/// </summary>
		/// <param name="_title">Title.</param>
		/// <param name="_message">Message.</param>
		/// <param name="_max">Max.</param>
		/// <param name="_selectionType">Selection type.</param>
		public static void FriendSelector(string _title, string _message, int _max = -1, FriendSelectionType _selectionType = FriendSelectionType.NON_PLAYERS) {
			// Only a positive maximum is passed; the default -1 leaves the recipient count to the
			// SDK.
			int? maxRecipientsResult = null;
			if (_max > 0)
				maxRecipientsResult = _max;

			List<object> filters = new List<object>();
			// ALL sends no filter; other values index FriendFilterTypes by enum value, e.g.
			// PLAYERS (1) selects "app_users".
			if (_selectionType != FriendSelectionType.ALL)
				filters.Add(FriendFilterTypes[(int)_selectionType]);

			FB.AppRequest(
				message: _message,										//required
				filters: filters.Count > 0? filters : null,				//This string is used to filter friends, the most common being app_users and app_non_users to show only app users and non-users, respectively, or a user ID to show suggested friends. There are many pre-defined filters described here https://developers.facebook.com/docs/games_services/gamerequests#filters.
				maxRecipients: maxRecipientsResult,						//Optional param, max is 50
				data: "{}",
				title: _title,
				callback: null											//This function will be triggered after the request is returned and will return the user Ids invited and the request id
			);
		}

		/// <summary>
		/// Apps the request.
		/// </summary>
		public static void AppRequest () {
			Player.Current.Save(false);

			// Without a login this only starts FacebookLogin; the request is not sent after it.
			if (facebookLoggedIn) {
				FB.AppRequest (
					message: "Please Help!",
					to: null,
					filters: null,
					excludeIds: null,
					maxRecipients: null,
					data: string.Empty,
					title: string.Empty,
					callback: null
				);
			} else {
				FacebookLogin();
			}
		}
		
		/// <summary>
		/// Facebooks the logout.
		/// </summary>
		public static void FacebookLogout() {
			FB.LogOut();
		}

		/// <summary>
		/// Facebooks the post level up.
		/// </summary>
		/// <param name="level">Level.</param>
		public static void FacebookPostLevelUp (int level) {
			// Shares only when logged in, using the localized "lvl_up_post_title" text formatted
			// with the level as title.
			if (!FB.IsLoggedIn) return;

			Player.Current.Save(false);

			FB.ShareLink(
				contentURL: new Uri(BundleManager.forumLink),
				contentTitle: Language.Format(Language.Get("lvl_up_post_title"), level),
				contentDescription: Language.Get("lvl_up_post"),
				photoURL: new Uri("https://images.example/resort/512.jpg"),
				callback: ShareResultCall
			);
		}

		/// <summary>
		/// Facebooks the post ancient level up.
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="text">Text.</param>
		/// <param name="ancientName">Ancient name.</param>
		public static void FacebookPostAncientLevelUp (string title, string text, string ancientName = "512") {
			// Same share flow as FacebookPostLevelUp, but with title and text supplied by the
			// caller.
			if (!FB.IsLoggedIn) return;

			Player.Current.Save(false);

			FB.ShareLink(
				contentURL: new Uri(BundleManager.forumLink),
				contentTitle: title,
				contentDescription: text,
				photoURL: new Uri("https://images.example/resort/ruin.jpg"),
				callback: ShareResultCall
			);
		}
		
		/// <summary>
		/// Shares the result call.
		/// </summary>
		/// <param name="results">Results.</param>
		private static void ShareResultCall(IResult results) {
			// On a share error, asks for publish permission (if not granted yet) and then retries as
			// a level-up post, whatever was shared first.
			if (!string.IsNullOrEmpty(results.Error) && !HasPublishPermission()) {
				
				List<string> permissions = new List<string>();
				permissions.Add("publish_actions");
				
				FB.LogInWithPublishPermissions(permissions, (result) => {
					// The retry runs only if the new login had no error, was not cancelled and
					// actually granted the permission; it posts the current player level.
					if (string.IsNullOrEmpty(result.Error) && !result.Cancelled && HasPublishPermission())	FacebookPostLevelUp(Player.Current.level);
				});
			}
		}

		/// <summary>
		/// True only when a token exists and its permission list contains "publish_actions".
		/// </summary>
		private static bool HasPublishPermission() {
			var token = AccessToken.CurrentAccessToken;
			return token != null && token.Permissions != null && new List<string>(token.Permissions).Contains("publish_actions");
		}
		
		public static string UnicodeToCharacter(string inStr) {
			var outStr = inStr;
			if (Regex.Match(inStr, ".*\\\\u.*").Success) {
				var regex = new Regex(@"\\[uU]([0-9A-Fa-f]{4})");
				outStr = regex.Replace(outStr,
					match => ((char) Int32.Parse(match.Value.Substring(2),
												   System.Globalization.NumberStyles.HexNumber)).
								ToString()
				);
			}
			return outStr;
		}

		/// <summary>
		/// Load the specified data and fromSave.
		/// </summary>
		/// <param name="data">Data.</param>
		/// <param name="fromSave">If set to <c>true</c> from save.</param>
		public static void Load (JsonArray data, bool fromSave) {
			// Takes the id from "id", "\"id" or "uid" and skips entries without one; a friend
			// already holding that id is re-parsed in place, otherwise a new entry is added.
			if (data == null) return;

			foreach (JsonObject one in data) {
				if (one == null) continue;

				string id;
				if (one.ContainsKey("id"))
					id = one["id"].ToString();
				else if (one.ContainsKey("\"id"))
					id = one["\"id"].ToString();
				else if (one.ContainsKey("uid"))
					id = one["uid"].ToString();
				else
					id = string.Empty;

				if (id == string.Empty) continue;
				
				var sd = friends.Find(sd_ => sd_.id.Equals(id));
				if (sd == null) {
					sd = new SocialData();
					sd.Parse(one);
					friends.Add(sd);
				} else {
					sd.Parse(one);
				}
			}
		}

		/// <summary>
		/// Unavailable profiles are queued by setting lastLoadTime to -1, which CheckLoad treats as
		/// pending; in every case CheckLoad then runs.
		/// </summary>
		public static void DownLoadProfile(SocialData pData) {
			switch (pData.Status) {
			case SocialData.SaveStatus.Available:
				Debug.LogError("Alredy loaded ");
				break;
			case SocialData.SaveStatus.Unavailable:
				pData.lastLoadTime = -1;
				break;
			case SocialData.SaveStatus.WaitingForResponse:
				break;
			default:
				Debug.LogError("unknown state: "+pData.Status);
				break;
			}

			instance.CheckLoad();
		}

		/// <summary>
		/// Waits if any friend has been loading for less than 15 by Clocks.time. Otherwise the last
		/// listed friend that is pending (lastLoadTime below 0) or still marked loading gets a
		/// fresh loader, e.g. with A and B both at -1, B loads first and A after B finishes.
		/// </summary>
		void CheckLoad() {
			SocialData actual = null;
			foreach (var f in friends) {
				if (f.profileLoading && Clocks.time - f.lastLoadTime < 15) {
					return;
				}

				if (f.lastLoadTime < 0 || f.profileLoading) {
					actual = f;
				}
			}

			if (actual != null) {
				if (_loader != null) StopCoroutine(_loader);
				_loader = StartCoroutine(ProfileLoader(actual));
			}

		}

		/// <summary>
		/// Clears the handle and calls CheckLoad again, so queued friends load one after another.
		/// </summary>
		IEnumerator ProfileLoader(SocialData pData) {
			yield return StartCoroutine(pData.ProfileLoader());
			_loader = null;
			CheckLoad();
		}

		/// <summary>
		/// Loads the icons of all friends.
		/// </summary>
		IEnumerator loadIcons () {
			// Friends load one at a time with a frame between them; OnFriendsLoaded gets the whole
			// list only after the last one.
			allIconsLoading = true;
			yield return null;
			foreach (SocialData socialData in friends) {
				yield return StartCoroutine (LoadIconRoutine(socialData));
				yield return null;
			}
			allIconsLoading = false;

			OnFriendsLoaded.Execute(friends);
		}

		/// <summary>
		/// With a cached file the callback immediately gets a texture read from disk; otherwise it
		/// comes from LoadIconRoutine, or not at all if the download fails.
		/// </summary>
		public void LoadIcon(SocialData socialData, PhotoEventHandler onLoaded) {
			if (System.IO.File.Exists(socialData.photo)) {
				if (onLoaded != null) onLoaded(socialData.texture);
			} else {
				StartCoroutine(LoadIconRoutine(socialData, onLoaded));
			}
		}

		IEnumerator LoadIconRoutine(SocialData socialData, PhotoEventHandler onLoaded = null) {
			yield return null;

			// Single requests wait until the bulk pass in loadIcons ends; that pass passes no
			// callback, so it never waits on itself.
			while (onLoaded != null && allIconsLoading) {
				yield return null;
			}

			// Downloads only missing pictures, adding the current token string when one exists.
			if (!System.IO.File.Exists(socialData.photo)) {
				yield return StartCoroutine(DownloadPicture(
					url: string.Format("https://graph.facebook.com/{0}/picture?access_token={1}", socialData.id, AccessToken.CurrentAccessToken != null? AccessToken.CurrentAccessToken.TokenString : null),
					sd: socialData
				));
			}

			// Still no file means the routine ends without calling back.
			if (!System.IO.File.Exists(socialData.photo)) yield break;

			if (onLoaded != null) onLoaded(socialData.texture);
		}

		/// <summary>
		/// On success the texture is encoded as PNG and written to the friend's photo path,
		/// creating the folder if needed; a request error writes nothing, and file errors are
		/// logged.
		/// </summary>
		static IEnumerator DownloadPicture(string url, SocialData sd) {
			yield return null;
			
			WWW www = new WWW(url);
			yield return www;

			if (www!= null && string.IsNullOrEmpty(www.error) && www.texture != null) {
				try {
					if (!System.IO.Directory.Exists(basePath))
						System.IO.Directory.CreateDirectory(SocialManager.basePath);

					var texture = www.texture;
					System.IO.File.WriteAllBytes(sd.photo, texture.EncodeToPNG());
				}
				catch (Exception ex) {
					Debug.LogError("<color=blue>FB:</color> " + ex.Message);
					yield break;
				}
			}
		}

		/// <summary>
		/// Profile entry for the player or a friend, parsed from SDK or saved JSON, serialized back
		/// into the save, and holding the state of its server profile download.
		/// </summary>
		public class SocialData {
			public enum SaveStatus : byte {Unavailable = 0, WaitingForResponse = 1, Available = 2}

			public string id;
			public string name;
			public int level;
			/// <summary>
			/// Clocks.time when a server profile load started; -1 marks it queued for CheckLoad, 0
			/// means no usable load time.
			/// </summary>
			public long lastLoadTime;
			public bool profileLoading;

			public event Action<SocialData, SaveStatus> OnServerResponse;

			/// <summary>
			/// Cached picture path built from the folder and id, e.g. "&lt;basePath&gt;/42.png".
			/// </summary>
			public string photo {
				get {
					return string.Format("{0}/{1}.png", basePath, id);
				}
			}

			/// <summary>
			/// Reads the file on every access and returns a new texture; LoadImage resizes it to
			/// the image, so 160x160 is only the starting size. The file must exist.
			/// </summary>
			public Texture2D texture {
				get {
					var t = new Texture2D(160, 160);
					t.LoadImage(System.IO.File.ReadAllBytes(photo));
					return t;
				}
			}

			/// <summary>
			/// Loading wins; a load time older than 86400 by Clocks.time, or no PlayerPrefs entry
			/// under the id, counts as Unavailable.
			/// </summary>
			public SaveStatus Status {
				get {
					if (profileLoading) return SaveStatus.WaitingForResponse;

					if (lastLoadTime > 0 && Clocks.time - lastLoadTime > 86400) {
						return SaveStatus.Unavailable;
					}

					if (!PlayerPrefs.HasKey(id)) {
						return SaveStatus.Unavailable;
					}

					return SaveStatus.Available;
				}
			}

			/// <summary>
			/// Fields missing from the data keep their current values.
			/// </summary>
			public void Parse(JsonObject data) {
				
				if (data.ContainsKey("id"))
					id = data["id"].ToString();
				else if (data.ContainsKey("\"id"))
					id = data["\"id"].ToString();
				
				if (data.ContainsKey ("name") || data.ContainsKey("first_name")) {
					if (data.ContainsKey("name"))
						name = data["name"].ToString().Trim ();
					else
						name = data["first_name"].ToString().Trim ();
					
					if (name.Contains ("u0")) {
						name = name.Replace("\\",string.Empty);
						name = name.Replace(" ", "u0020");
						name = name.Replace("u0", "\\u0");
						name = UnicodeToCharacter(name);
					}
				}

				if (data.ContainsKey("level") && data["level"]!=null) {
					// int.Parse throws on a non-numeric level.
					level = int.Parse(data["level"].ToString());
				}

				if (data.ContainsKey("lt")) {
					// A non-numeric "lt" leaves lastLoadTime at 0, as TryParse sets it on failure.
					long.TryParse(data["lt"].ToString(), out lastLoadTime);
				}
			}

			public JsonObject Serialize() {
				var o = new JsonObject(); 
				
				o.Add("id", id);
				o.Add("name", name);

				// Only a recent, finished load time is saved, so after a reload stale or in-flight
				// loads start from 0.
				if (lastLoadTime > 0 && Clocks.time - lastLoadTime < 86400 && !profileLoading)
					o.Add("lt", lastLoadTime.ToString());

				if (level > 0) 
					o.Add("level", level);
				
				return o;
			}

			/// <summary>
			/// Marks the entry loading and stamps the start time, waits for the server fetch, and
			/// keeps the result only if the last fetched uid matches this id, otherwise resetting
			/// the time to 0; then raises OnServerResponse with the new Status.
			/// </summary>
			public IEnumerator ProfileLoader() {
				profileLoading = true;
				lastLoadTime = Clocks.time;
				yield return instance.StartCoroutine(ServerDataTransfer.getDataFromServer(id));

				if(ServerDataTransfer.lastUID.Equals(id)) {
					ServerDataTransfer.SaveDataOnPref(id, ServerDataTransfer.lastLoadedData, id);
				} else {
					lastLoadTime = 0;
				}

				profileLoading = false;
				
				OnServerResponse.Execute(this, Status);
			}
		}

		public enum FriendSelectionType {ALL, PLAYERS, NON_PLAYERS}

		/// <summary>
		/// Indexes line up with FriendSelectionType; the first entry is never sent because ALL adds
		/// no filter.
		/// </summary>
		static string[] FriendFilterTypes = new string[] {"None (default)", "app_users", "app_non_users"};
	}
}
