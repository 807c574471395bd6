using UnityEngine;

/// <summary>
/// Whether sound effects and music are on. Both settings are kept in PlayerPrefs and reach the
/// AudioController as the volumes of its effects and music categories; ForceMute silences the
/// effects for a while without touching the setting.
/// </summary>
public static class SoundManager
{
	const string sfxKey = "sound_sfx";
	const string musicKey = "sound_music";

	static bool muted;

	/// <summary>
	/// Sound effects play: the setting is on and they are not force-muted.
	/// </summary>
	public static bool sfx
	{
		get { return !muted && PlayerPrefs.GetInt(sfxKey, 1) != 0; }
	}

	public static bool music
	{
		get { return PlayerPrefs.GetInt(musicKey, 1) != 0; }
	}

	public static void ToggleSound(bool _on)
	{
		PlayerPrefs.SetInt(sfxKey, _on ? 1 : 0);
		PlayerPrefs.Save();
		Apply();
	}

	public static void ToggleMusic(bool _on)
	{
		PlayerPrefs.SetInt(musicKey, _on ? 1 : 0);
		PlayerPrefs.Save();
		Apply();
	}

	/// <summary>
	/// While muted no sound effect plays, whatever the setting.
	/// </summary>
	public static void ForceMute(bool _mute)
	{
		muted = _mute;
		Apply();
	}

	/// <summary>
	/// Gives the audio categories the volumes the settings ask for; called once the AudioController
	/// exists, and on every change.
	/// </summary>
	public static void Apply()
	{
		AudioController.SetCategoryVolume(Hash.sfxCategory, sfx ? 1f : 0f);
		AudioController.SetCategoryVolume(Hash.musicCategory, music ? 1f : 0f);
	}
}
