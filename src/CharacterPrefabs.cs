using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The characters that speak in the GUI: for a character's map prefab (or its portrait), the prefab
/// shown in the GUI and whether it stands on a floor there. Loaded from Resources/CharacterPrefabs.
/// </summary>
public class CharacterPrefabs : ScriptableObject
{
	[System.Serializable]
	public class Character
	{
		public GameObject Prefab;
		public Sprite Icon;
		public GameObject GUIPrefab;
		public bool UseFloor = true;
	}

	public List<Character> Characters = new List<Character>();

	private static CharacterPrefabs instance;

	public static CharacterPrefabs Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.Load<CharacterPrefabs>("CharacterPrefabs");
				// Without the list no character has a GUI look of its own.
				if (instance == null)
					instance = CreateInstance<CharacterPrefabs>();
			}
			return instance;
		}
	}

	/// <summary>
	/// The character whose map prefab or portrait is _key; null when there is none.
	/// </summary>
	public Character GetData(Object _key)
	{
		if (_key == null)
			return null;
		return Characters.Find(c => c != null && ((c.Prefab != null && c.Prefab == _key) || (c.Icon != null && c.Icon == _key)));
	}
}
