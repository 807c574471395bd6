/*
 * Plays one configured sound through AudioController at this transform and tracks the playing
 * object, so a new play stops the previous one, and finishing or destroying drops the completion
 * subscription.
 */
using UnityEngine;

public class SoundEventHandler : MonoBehaviour {
	[SerializeField] string soundID;
	AudioObject player;

	public void playSound () {
		if (!SoundManager.sfx || !Mimenia.SDK.Player.Current.Loaded || string.IsNullOrEmpty(soundID)) return;
		
		if (player != null) stopSound(-1f);
		player = AudioController.Play(soundID, transform);

		if (player == null) return;

		player.completelyPlayedDelegate -= OnSoundEnded;
		player.completelyPlayedDelegate += OnSoundEnded;
	}

	public void stopPermanent (float fade = -1f) {
		stopSound(fade);
		soundID = string.Empty;
	}

	public void stopSound (float fade = -1f) {
		if (player != null) {
			player.completelyPlayedDelegate -= OnSoundEnded;

			// The flag records whether the stop fades; a non-positive fade stops at once.
			if (player.stopAfterFadeOut = fade > 0) {
				player.Stop(fade);
			} else {
				player.Stop();
			}

			player = null;
		}
	}

	void OnSoundEnded(AudioObject finished) {
		player.completelyPlayedDelegate -= OnSoundEnded;
		finished.completelyPlayedDelegate -= OnSoundEnded;

		player = null;
	}

	void OnDestroy () {
		stopSound();
	}
}
