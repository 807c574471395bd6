// Stands in for ClockStone's Audio Toolkit (AudioController, AudioCategory, AudioObject): nothing is
// heard here. AudioController holds its audio categories, each with a volume and its audio items (an
// ID and a length in seconds); Play makes an AudioObject that "plays" for that length, then raises
// completelyPlayedDelegate and is destroyed. Stop ends it earlier (after an optional fade-out), also
// raising completelyPlayedDelegate. As in Audio Toolkit with PlayWithZeroVolume off, an item whose
// category's volume is 0 is not played at all.
using System;
using UnityEngine;

[Serializable]
public class AudioItem
{
	public string Name;
	/// <summary>Seconds the sound plays.</summary>
	public float length;
}

[Serializable]
public class AudioCategory
{
	public string Name;
	/// <summary>0 to 1; 0 silences the category's items.</summary>
	public float Volume = 1f;
	public AudioItem[] AudioItems = new AudioItem[0];
}

public class AudioController : MonoBehaviour
{
	public AudioCategory[] AudioCategories = new AudioCategory[0];

	/// <summary>When false (as by default), items whose category volume is 0 are not played.</summary>
	public bool PlayWithZeroVolume;

	static AudioController instance;

	public static AudioController Instance
	{
		get
		{
			if (instance == null)
				instance = FindObjectOfType<AudioController>();
			return instance;
		}
	}

	void Awake()
	{
		if (instance == null)
			instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>Plays the audio item at the controller; null (with a warning) when the ID is
	/// unknown or there is no AudioController, null when its category is silent.</summary>
	public static AudioObject Play(string audioID)
	{
		return Play(audioID, null);
	}

	/// <summary>Plays the audio item as a child of parentObj (which it then follows).</summary>
	public static AudioObject Play(string audioID, Transform parentObj)
	{
		AudioController controller = Instance;
		if (controller == null)
		{
			Debug.LogWarning("No AudioController: cannot play '" + audioID + "'");
			return null;
		}
		AudioCategory category = Array.Find(controller.AudioCategories, c => c != null && Array.Exists(c.AudioItems, i => i != null && i.Name == audioID));
		if (category == null)
		{
			Debug.LogWarning("Audio item with name '" + audioID + "' does not exist");
			return null;
		}
		if (category.Volume <= 0f && !controller.PlayWithZeroVolume)
			return null;
		AudioItem item = Array.Find(category.AudioItems, i => i != null && i.Name == audioID);

		var go = new GameObject("AudioObject:" + audioID);
		go.transform.SetParent(parentObj != null ? parentObj : controller.transform, false);
		AudioObject obj = go.AddComponent<AudioObject>();
		obj.audioID = audioID;
		obj.clipLength = item.length;
		return obj;
	}

	/// <summary>Sets the volume of the named category (a warning when there is none).</summary>
	public static void SetCategoryVolume(string name, float volume)
	{
		AudioCategory category = GetCategory(name);
		if (category == null)
		{
			Debug.LogWarning("No audio category '" + name + "'");
			return;
		}
		category.Volume = volume;
	}

	public static float GetCategoryVolume(string name)
	{
		AudioCategory category = GetCategory(name);
		return category != null ? category.Volume : 0f;
	}

	static AudioCategory GetCategory(string name)
	{
		AudioController controller = Instance;
		return controller != null ? Array.Find(controller.AudioCategories, c => c != null && c.Name == name) : null;
	}
}

public class AudioObject : MonoBehaviour
{
	public delegate void AudioEventDelegate(AudioObject audioObject);

	/// <summary>Raised once when the sound ends, played through or stopped.</summary>
	public AudioEventDelegate completelyPlayedDelegate;

	/// <summary>Whether a fade-out ends the sound (Stop with a fade always does).</summary>
	public bool stopAfterFadeOut = true;

	public string audioID { get; internal set; }
	public float clipLength { get; internal set; }

	float elapsed;
	float fadeLeft = -1f;
	bool finished;

	/// <summary>Ends the sound now.</summary>
	public void Stop()
	{
		Finish();
	}

	/// <summary>Fades the sound out over fadeOutLength seconds, then ends it (at once if 0 or
	/// less).</summary>
	public void Stop(float fadeOutLength)
	{
		if (fadeOutLength <= 0f)
			Finish();
		else if (!finished)
			fadeLeft = fadeOutLength;
	}

	void Update()
	{
		if (finished)
			return;
		float dt = Time.deltaTime;
		elapsed += dt;
		if (fadeLeft >= 0f)
		{
			fadeLeft -= dt;
			if (fadeLeft <= 0f)
			{
				Finish();
				return;
			}
		}
		if (elapsed >= clipLength)
			Finish();
	}

	void Finish()
	{
		if (finished)
			return;
		finished = true;
		AudioEventDelegate handler = completelyPlayedDelegate;
		if (handler != null)
			handler(this);
		Destroy(gameObject);
	}
}
