/*
 * Switches the active player between the local profile and a friend's profile. The static player
 * field holds whichever profile is active or loading. LoadFriend creates a new Player and loads it
 * by id, and ReturnHome reloads Player.Current. Both first save the current profile and queue the
 * outgoing one in playersToUnload. The queue is disabled and destroyed when Player.OnBeforeLoad
 * fires. WaitForLoad clears the loading flag, and on failure it shows an error dialog and goes
 * home.
 */
using UnityEngine;
using System.Collections.Generic;

using Mimenia.SDK;
using Mimenia.SDK.SocialPlatforms;
using System.Collections;

public class Players : MonoBehaviour {
	private static Players Instance;

	private static Player player;

	public static Player ActiveOrLoading {
		get { return player; }
	}

	/// <summary>
	/// Static methods start coroutines through Instance, so this Awake must have run before any
	/// switch.
	/// </summary>
	void Awake() {
		Instance = this;
		player = Player.Current;
	}

	static bool isLoading = false;

	public static void LoadFriend(string _id, string name = null) {		
		// While a switch or an entity load is in progress, new requests are dropped.
		if (isLoading || EntitiesController.Loading)
			return;

		Player.Current.Save();
    	playersToUnload.Add(player);

		// Removing before adding keeps a single subscription across repeated calls. The handler
		// also removes itself after it first fires.
		Player.OnBeforeLoad -= OnBeforeLoad;
		Player.OnBeforeLoad += OnBeforeLoad;		

		player = Player.Create();
		player.name = name ?? _id;
		isLoading = true;
		Instance.StartCoroutine(WaitForLoad(player.Load(_id)));
	}

	public static void LoadFriend(SocialManager.SocialData pFriend) {
		LoadFriend(pFriend.id, pFriend.name);
	}

	static void OnBeforeLoad(Player _player, bool _b) {
		Player.OnBeforeLoad -= OnBeforeLoad;
		Unload();
	}

	public static void ReturnHome() {
		// Nothing happens when the home profile is already the active one.
		if (isLoading || player != null && player.IsCurrent())
			return;

		Player.Current.Save();
		if (player != null)
			playersToUnload.Add(player);	

		Player.OnBeforeLoad -= OnBeforeLoad;
		Player.OnBeforeLoad += OnBeforeLoad;

		player = Player.Current;
		player.SetEnabled(true);
		isLoading = true;
		Instance.StartCoroutine(WaitForLoad(player.Load()));				
	}

	static IEnumerator WaitForLoad(Coroutine _loadingRoutine) {
		yield return _loadingRoutine;

		isLoading = false;
		if (!player.Loaded) {
			// The id is captured before player is cleared, so the report button can still name the
			// profile.
			var id = player.UserId;
			Debug.LogError(string.Format("Failed to load profile with ID {0}",
				                         player.UserId));

			UIDialog.ShowQueued(
				"Error".Localize(),
				"friendError".Localize(),
				new UIDialog.ButtonInfo("Home".Localize()),
				new UIDialog.ButtonInfo("make_report".Localize(),
					                   () => UISettingsInterface.MakeReport(string.Format(
						                                                        "FriendID: {0}",
						                                                        id)))
				);
			
			playersToUnload.Add(player);
			// Clearing player lets ReturnHome get past its IsCurrent check.
			player = null;
			ReturnHome();
		}
	}

	private static List<Player> playersToUnload = new List<Player>();
	
	static void Unload() {
		if (playersToUnload.Count == 0)
			return;

		foreach (var _player in playersToUnload) {
			if (_player == null)
				continue;
			
			_player.SetEnabled(false);
			// Player.Current is only disabled, never destroyed, because ReturnHome reuses it.
			if (!_player.IsCurrent()) {
				Destroy( _player.gameObject );
			}
		}
		playersToUnload.Clear();

		// Garbage collection is requested through Player.Current.CallTimeout after the old
		// profiles are destroyed.
		Player.Current.CallTimeout( System.GC.Collect );
	}
}
