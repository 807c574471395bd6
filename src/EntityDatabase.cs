/*
 * Database of entity types with lookups over them: by id, name, category or resolved behaviour
 * type. Other lookups find which entities produce or consume an item through their job-queue and
 * level-bonus settings. GetNews compares each entity's unlocked tier at one level against the
 * level below to report new entities, cap changes and recipes at that level. Per-category settings
 * supply custom behaviours and components. CheckRequiredComponents adds the components named by a
 * script's RequireComponent attributes.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;

public class EntityDatabase : Database
{
	public TypeSerialized DefaultBehaviour;

    [SerializeField]
    private ProducerInfo[] producers = new ProducerInfo[0];

    public List<CategorySettings> categorySettings = new List<CategorySettings>();
	public int storeId = 1;

	public CategorySettings GetSettings(EntityCategory _category)
	{
		return categorySettings.Find(t => t.category == _category);
	}

    public int maxRecepies;

    public class NewsReport
    {
        public List<EntityData> NewEntities = new List<EntityData>();
        public List<ItemData> NewReceipes = new List<ItemData>();
        public List<EntityCapacity> IncreasedCapacity = new List<EntityCapacity>();

        public struct EntityCapacity
        {
            public EntityData Entity;
            public int Count;

            public EntityCapacity(EntityData _entity, int _count)
            {
                Entity = _entity;
                Count = _count;
            }
        }
    }
	public static NewsReport GetNews(int _level)
	{
		NewsReport output = new NewsReport();
		foreach (EntityData building in instance.entries)
		{
			EntityBuildData newPack = building.GetPackLast(_level);
			if (newPack == null) continue;
			EntityBuildData oldPack = building.GetPackLast(_level - 1);
			// Reference comparison tells whether the level unlocked a different tier. No previous
			// tier means a new entity, otherwise the cap difference is reported, for example a cap
			// of 2 raised to 4 reports 2.
			if (!ReferenceEquals(newPack, oldPack))
			{
				if (oldPack == null)
					output.NewEntities.Add(building);
				else
					output.IncreasedCapacity.Add(new NewsReport.EntityCapacity(building, newPack.maxSelfCount - oldPack.maxSelfCount));
			}
			// Runs for every entity with an unlocked tier, whether or not its tier changed.
			ComponentJobQueueSettings _box = building.GetSettings<ComponentJobQueueSettings>();
			if (_box != null)
				foreach (var craftData0 in _box.RecipeList)
				{
					ItemData itemData = craftData0.Item.Data;
					// Only recipes whose item level equals exactly _level are listed.
					if (itemData.Level == _level) output.NewReceipes.Add(itemData);
				}
		}
		return output;
	}

	public new EntityData this[int id] { get { return (EntityData)base[id]; } }
	public EntityData this[string _name] { get {return (EntityData) entries.Find(e => ((DatabaseEntry) e).name == _name); } }

	[CanBeNull]
	public EntityData GetProducer(int _itemId)
	{
		// Converts the ProducerInfo to its first entity, or null when it is null or empty.
		if (producers.IsInRange(_itemId)) return producers[_itemId];
		return FindProducer(_itemId);
	}

	[CanBeNull]
	public List<EntityData> GetProducers(int _itemId)
	{
		// Converts the ProducerInfo to its list, or null when none was found.
		if (producers.IsInRange(_itemId)) return producers[_itemId];
		return FindProducer(_itemId);
	}

	ProducerInfo FindProducer(int _itemId)
	{
		// Stays null when no entity matches, so callers get null rather than an empty list.
		if (_itemId < 0) return null;
		ProducerInfo output = null;
		foreach (EntityData entityData in entries)
		{
			ComponentJobQueueSettings settings = entityData.GetSettings<ComponentJobQueueSettings>();
			if (settings != null)
			{
				if (settings.GotRecipe(_itemId))
				{
					if (output == null)
						output = new ProducerInfo();
					output.List.Add(entityData);
				}
			}
			ComponentLevelBonusSettings bonus = entityData.GetSettings<ComponentLevelBonusSettings>();
			if (bonus != null)
				if (bonus.rewards.Find(ei => ei.id.Equals(_itemId)) != null)
				{
					if (output == null)
						output = new ProducerInfo();
					output.List.Add(entityData);
				}
		}
		return output;
	}

	public List<EntityData> GetUsers(int _itemId)
	{
		List<int> levels = new List<int>();
		List<EntityData> output = new List<EntityData>();
		foreach (EntityData entity in entries)
		{
			ComponentJobQueueSettings settings = entity.GetSettings<ComponentJobQueueSettings>();
			if (settings == null) continue;
			// Only the first recipe that uses the item counts, and its level sets the entity's
			// position.
			ItemCraftData item = settings.RecipeList.Find(_t => _t.Components.Contains(_i => _i.id == _itemId));
			if (item == null) continue;

			bool inserted = false;
			// Keeps output sorted by recipe level, highest first. An entity goes after others of
			// equal level, so levels 2, 5 and 3 give the order 5, 3, 2.
			for (int i = 0; i < output.Count; i++)
			{
				if (levels[i] < item.Level)
				{
					output.Insert(i, entity);
					levels.Insert(i, item.Level);
					inserted = true;
					break;
				}
				
			}
			if (!inserted)
			{
				output.Add(entity);
				levels.Add(item.Level);
			}
		}
		return output;
	}

	public EntityData GetUser(int _itemId)
	{
		List<EntityData> list = GetUsers(_itemId);
		// Gives the entity whose consuming recipe has the highest level, or null.
		return list.Count > 0 ? list[0] : null;
	}

	public DatabaseEntry GetByName(string pName)
	{
		return entries.Find(e => ((EntityData)e).name.Equals(pName));
	}

	public List<DatabaseEntry> GetByCategory(EntityCategory cat)
	{
		return entries.FindAll(e => ((EntityData)e).Category == cat);
	}

	public List<DatabaseEntry> GetByCategory(params EntityCategory[] cat)
	{
		return entries.FindAll(e => cat.Contains(((EntityData)e).Category));
	}
	public List<DatabaseEntry> GetByBehaviour<TBehaviour>() where TBehaviour : EntityBase
	{
		Type baseType = typeof(TBehaviour);
		// Matches entities whose resolved behaviour is TBehaviour or a subclass of it.
		return entries.FindAll(e => baseType.IsAssignableFrom(((EntityData)e).GetBehaviour()));
	}

	public static EntityDatabase instance { get { return DataManager.entities; } }

	[Serializable]
	class ProducerInfo
	{
		public List<EntityData> List = new List<EntityData>();
		/// <summary>
		/// Allows a cached list to be stored straight into the producers array.
		/// </summary>
		public static implicit operator ProducerInfo(List<EntityData> _list)
		{
			return new ProducerInfo{List = _list};
		}

		public static implicit operator EntityData(ProducerInfo _info)
		{
			return _info != null && _info.List.Count > 0 ? _info.List[0] : null;
		}

		public static implicit operator List<EntityData>(ProducerInfo _info)
		{
			return _info != null ? _info.List : null;
		}

	}

	public override string GetCategory(byte _index)
	{
		return ((EntityCategory)_index).ToString();
	}

	[Serializable]
	public class CategorySettings
	{
		public EntityCategory category;
		public List<ScriptableObject> Components = new List<ScriptableObject>();
		public Sprite Icon;
		public TypeSerialized CustomBehaviour;

		public static void CheckRequiredComponents(Type _script, List<ScriptableObject> _components)
		{
			if (_script == null) return;
			// Inherited attributes count too. With no attribute present, the list is left
			// unchanged.
			if (!_script.IsDefined(typeof(RequireComponent), true)) return;
			
				object[] attributes = _script.GetCustomAttributes(typeof(RequireComponent), true);

			foreach (RequireComponent attribute in attributes)
			{
				// Each attribute names up to three types, and unset ones are null and skipped.
				Type[] numerator = { attribute.m_Type0, attribute.m_Type1, attribute.m_Type2 };
				foreach (Type type in numerator)
				{
					if (type == null) continue;
					iComponent component = EntityDatabase.instance.Components.RequestComponent(type);
					// Adds each required component at most once, changing the caller's list in
					// place.
					if (_components.IndexOf((ScriptableObject) component) < 0)
						_components.Add((ScriptableObject) component);
				}
			}
		}
	}
}
