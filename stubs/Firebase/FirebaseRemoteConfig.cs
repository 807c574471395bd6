// Stands in for Firebase Remote Config (Firebase.RemoteConfig.FirebaseRemoteConfig): a local
// key/value store, no server. SetDefaults puts values in; FetchAsync returns an already completed
// Task holding what the store has; ActivateFetched makes the fetched values the ones Keys and
// GetValue answer with. The fetch task runs a ContinueWith continuation at once, on the calling
// thread (the game's continuation touches PlayerPrefs and game data, which belong to the main
// thread; a thread-pool continuation would race the frame loop).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
	public struct ConfigValue
	{
		readonly string value;

		internal ConfigValue(string value)
		{
			this.value = value;
		}

		public string StringValue
		{
			get { return value ?? string.Empty; }
		}
	}

	/// <summary>A completed fetch.</summary>
	public sealed class FetchTask : Task
	{
		internal FetchTask() : base(() => { })
		{
			RunSynchronously();
		}

		/// <summary>Runs the continuation now, on this thread; its exception (logged) faults the
		/// returned task.</summary>
		public new Task ContinueWith(Action<Task> continuationAction)
		{
			try
			{
				continuationAction(this);
				return Task.CompletedTask;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
				return Task.FromException(e);
			}
		}
	}

	public static class FirebaseRemoteConfig
	{
		static readonly object gate = new object();
		static readonly Dictionary<string, string> held = new Dictionary<string, string>();
		static Dictionary<string, string> fetched;
		static readonly Dictionary<string, string> active = new Dictionary<string, string>();

		/// <summary>Puts values in the store (numbers and bools are kept as invariant text); they
		/// answer at once, and a later fetch carries them too.</summary>
		public static void SetDefaults(IDictionary<string, object> defaults)
		{
			lock (gate)
			{
				foreach (var pair in defaults)
				{
					string text = System.Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
					held[pair.Key] = text;
					active[pair.Key] = text;
				}
			}
		}

		/// <summary>"Fetches" what the store holds; the returned Task is already complete.</summary>
		public static FetchTask FetchAsync()
		{
			lock (gate)
				fetched = new Dictionary<string, string>(held);
			return new FetchTask();
		}

		/// <summary>Makes the last fetched values active; false when nothing was fetched since the
		/// last activation.</summary>
		public static bool ActivateFetched()
		{
			lock (gate)
			{
				if (fetched == null)
					return false;
				foreach (var pair in fetched)
					active[pair.Key] = pair.Value;
				fetched = null;
				return true;
			}
		}

		public static IEnumerable<string> Keys
		{
			get
			{
				lock (gate)
					return new List<string>(active.Keys);
			}
		}

		public static ConfigValue GetValue(string key)
		{
			lock (gate)
			{
				string value;
				active.TryGetValue(key, out value);
				return new ConfigValue(value);
			}
		}
	}
}
