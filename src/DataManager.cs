/*
 * Publishes the database assets assigned in the inspector through static properties, so other code
 * can reach them without a reference to this component. The statics are filled only in Awake, so
 * they stay null until an instance has woken. A later instance overwrites them with its own
 * fields, and unassigned fields become null statics.
 */
using UnityEngine;

using PlayerPrefs = UnityEngine.PlayerPrefs;
using Mimenia.SDK;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Items;
using SimpleJson = Prime31.SimpleJson;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Tools;

#region Class Declaration

[ExecuteInEditMode]
public class DataManager : MonoBehaviour {

	public static UnitDatabase units { get; private set; }

	public static ItemDatabase items { get; private set; }

	public static EntityDatabase entities { get; private set; }

	public static GeneratorDatabase generators { get; private set; }

	public static PlayerExperience levelData { get; private set; }
	
	public static QuestDatabase quests {get; private set;}

	public static TaskDatabase tasks { get; private set; }

	/// <summary>
	/// These serialized assets are copied one to one into the static properties above.
	/// </summary>
	[SerializeField]
	private
	UnitDatabase _units;
	[SerializeField]
	private
	ItemDatabase _items;
	[SerializeField]
	private
	EntityDatabase _entities;
	[SerializeField]
	private
	GeneratorDatabase _generators;
	[SerializeField]
	private
	TaskDatabase _tasks;
	[SerializeField]
	private
	PlayerExperience _levelData;
	[SerializeField]
	private
	QuestDatabase _quests;


	void Awake()
	{
		units = _units;
		items = _items;
		entities = _entities;
		generators = _generators;
		levelData = _levelData;
		quests = _quests;
		tasks = _tasks;
	}
}
#endregion // Class Declaration
