// Stands in for the Facebook SDK for Unity (Facebook.Unity): no Facebook here. Sign-in and the
// Graph calls the game makes (/me, /me/friends, /{token}/consume) answer from a small local
// settings file, so the social features can run without a network:
//   path: the FB_SETTINGS environment variable, else <Application.persistentDataPath>/facebook.json
//   {
//     "user":      { "id": "100", "name": "Ann" },   what /me answers; no "user" (or no file):
//                                                   there is no account, and log-in is cancelled
//     "token":     "local-token",                   the access token's text (this default if absent)
//     "logged_in": false,                           true: a session is already open when FB.Init runs
//     "friends":   [ { "id": "101", "name": "Bob", "installed": true } ]   what /me/friends answers
//   }
// The file is read at FB.Init and at each log-in. Requests, shares and feed posts answer with
// made-up ids; payments (Canvas.PayWithProductId) always answer unpaid. Every call answers at once.
using System;
using System.Collections.Generic;
using System.IO;
using Prime31;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE,
	}

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface IGraphResult : IResult
	{
		IList<object> ResultList { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }
		IEnumerable<string> To { get; }
	}

	public interface IShareResult : IResult
	{
		string PostId { get; }
	}

	public interface IPayResult : IResult
	{
		long ErrorCode { get; }
	}

	class LocalResult : IGraphResult, ILoginResult, IAppRequestResult, IShareResult, IPayResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
		public string RequestID { get; set; }
		public IEnumerable<string> To { get; set; }
		public string PostId { get; set; }
		public long ErrorCode { get; set; }

		public IDictionary<string, object> ResultDictionary
		{
			get { return Json.decode(RawResult) as JsonObject ?? new JsonObject(); }
		}

		public IList<object> ResultList
		{
			get { return Json.decode(RawResult) as JsonArray; }
		}

		public static LocalResult Ok(JsonObject body)
		{
			return new LocalResult { RawResult = body.ToString() };
		}

		public static LocalResult Failed(string error)
		{
			return new LocalResult { Error = error, RawResult = new JsonObject { { "error", new JsonObject { { "message", error } } } }.ToString() };
		}
	}

	public class AccessToken
	{
		/// <summary>The token of the open session, or null when logged out.</summary>
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
		public string UserId { get; private set; }
		public DateTime? LastRefresh { get; private set; }

		public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions, DateTime? lastRefresh)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
			Permissions = permissions;
			LastRefresh = lastRefresh;
		}
	}

	/// <summary>The SDK implementation in use.</summary>
	public interface IFacebook
	{
		bool Initialized { get; }
		bool LoggedIn { get; }
	}

	class LocalFacebook : IFacebook
	{
		public bool Initialized { get; set; }

		public bool LoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}
	}

	public static class FB
	{
		static readonly LocalFacebook impl = new LocalFacebook();
		static JsonObject settings = new JsonObject();
		static int nextId = 1;

		public static IFacebook FacebookImpl
		{
			get { return impl; }
		}

		public static bool IsLoggedIn
		{
			get { return impl.LoggedIn; }
		}

		/// <summary>Where the local settings file is read from.</summary>
		public static string SettingsPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("FB_SETTINGS");
				return string.IsNullOrEmpty(path) ? Path.Combine(Application.persistentDataPath, "facebook.json") : path;
			}
		}

		static void ReadSettings()
		{
			string path = SettingsPath;
			JsonObject read = File.Exists(path) ? Json.decode(File.ReadAllText(path)) as JsonObject : null;
			settings = read ?? new JsonObject();
		}

		static JsonObject User
		{
			get
			{
				object u;
				return settings.TryGetValue("user", out u) ? u as JsonObject : null;
			}
		}

		static string UserId
		{
			get
			{
				object id;
				JsonObject user = User;
				return user != null && user.TryGetValue("id", out id) && id != null ? id.ToString() : null;
			}
		}

		static void OpenSession(IEnumerable<string> permissions)
		{
			object token;
			string text = settings.TryGetValue("token", out token) && token != null ? token.ToString() : "local-token";
			AccessToken.CurrentAccessToken = new AccessToken(text, UserId, DateTime.UtcNow.AddDays(60), permissions ?? new string[0], DateTime.UtcNow);
		}

		/// <summary>Reads the settings file, reopens a session the file says is open, then calls
		/// onInitComplete.</summary>
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			ReadSettings();
			impl.Initialized = true;
			object open;
			if (UserId != null && settings.TryGetValue("logged_in", out open) && open is bool && (bool)open)
				OpenSession(new[] { "public_profile" });
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		/// <summary>Logs in to the account of the settings file; without one the log-in is
		/// cancelled.</summary>
		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LocalResult result;
			if (!impl.Initialized)
				result = LocalResult.Failed("FB.Init() has not been called");
			else
			{
				ReadSettings();
				if (UserId == null)
					result = new LocalResult { Cancelled = true, RawResult = new JsonObject { { "cancelled", true } }.ToString() };
				else
				{
					OpenSession(permissions);
					AccessToken t = AccessToken.CurrentAccessToken;
					var granted = new JsonArray();
					foreach (string p in t.Permissions)
						granted.Add(p);
					result = LocalResult.Ok(new JsonObject { { "access_token", t.TokenString }, { "user_id", t.UserId }, { "granted_permissions", granted } });
					result.AccessToken = t;
				}
			}
			if (callback != null)
				callback(result);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		/// <summary>Answers the Graph paths the game uses from the settings file: me, me/friends,
		/// and &lt;token&gt;/consume (POST).</summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			LocalResult result;
			string path = query ?? string.Empty;
			int q = path.IndexOf('?');
			if (q >= 0)
				path = path.Substring(0, q);
			path = path.Trim('/');

			if (!IsLoggedIn)
				result = LocalResult.Failed("An active access token must be used to query information about the current user.");
			else if (path == "me" || path == UserId)
				result = LocalResult.Ok(User);
			else if (path == "me/friends" || path == UserId + "/friends")
			{
				object friends;
				var list = settings.TryGetValue("friends", out friends) ? friends as JsonArray : null;
				result = LocalResult.Ok(new JsonObject { { "data", list ?? new JsonArray() } });
			}
			else if (method == HttpMethod.POST && path.EndsWith("/consume"))
				result = LocalResult.Ok(new JsonObject { { "success", true } });
			else
				result = LocalResult.Failed("Graph path not available here: /" + path);

			if (callback != null)
				callback(result);
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			LocalResult result;
			if (!IsLoggedIn)
				result = LocalResult.Failed("Not logged in");
			else
			{
				string id = (nextId++).ToString();
				var recipients = new JsonArray();
				var toList = new List<string>();
				if (to != null)
					foreach (string r in to)
					{
						recipients.Add(r);
						toList.Add(r);
					}
				result = LocalResult.Ok(new JsonObject { { "request", id }, { "to", recipients } });
				result.RequestID = id;
				result.To = toList;
			}
			if (callback != null)
				callback(result);
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			Post(callback);
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			Post(callback);
		}

		static void Post(FacebookDelegate<IShareResult> callback)
		{
			LocalResult result;
			if (!IsLoggedIn)
				result = LocalResult.Failed("Not logged in");
			else
			{
				string id = AccessToken.CurrentAccessToken.UserId + "_" + (nextId++);
				result = LocalResult.Ok(new JsonObject { { "postId", id } });
				result.PostId = id;
			}
			if (callback != null)
				callback(result);
		}

		public static class Canvas
		{
			/// <summary>No payments here: always answers unpaid (an error result).</summary>
			public static void PayWithProductId(string productId, string action = "purchaseiap", string developerPayload = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null)
			{
				LocalResult result = LocalResult.Failed("Payments are not available here: " + productId + " was not paid");
				if (callback != null)
					callback(result);
			}
		}
	}

	public static class Utilities
	{
		/// <summary>The dictionary as JSON text.</summary>
		public static string ToJson(IDictionary<string, object> dictionary)
		{
			return Json.encode(dictionary);
		}
	}
}

namespace Facebook.Unity.Mobile.Android
{
	/// <summary>The SDK's Android implementation; never the one in use here.</summary>
	public class AndroidFacebook : Facebook.Unity.IFacebook
	{
		internal AndroidFacebook() { }

		public string KeyHash { get; private set; }
		public bool Initialized { get; private set; }
		public bool LoggedIn { get; private set; }
	}
}
