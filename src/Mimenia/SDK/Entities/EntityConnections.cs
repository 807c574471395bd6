using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Looks up which ScriptableObject components are configured for an entity category in the
	/// EntityDatabase.
	/// </summary>
	public static class EntityConnections
	{
		public static List<ScriptableObject> CategoryComponentList(EntityCategory category)
		{
			// Returns a new empty list, logging an error, when no database instance exists, and
			// also returns one when the category has no settings entry.
			if (EntityDatabase.instance == null)
			{
				Debug.LogError("EntityDatabase not found!");
				return new List<ScriptableObject>();
			}
			EntityDatabase.CategorySettings __cs = EntityDatabase.instance.categorySettings.Find(e => e.category == category);
			if (__cs == null)
				return new List<ScriptableObject>();
			return __cs.Components;
		}
	}
}
