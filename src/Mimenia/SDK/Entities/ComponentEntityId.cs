/*
 * Entity ID component: the settings track the highest ID handed out, and the data holds one
 * entity's ID and writes it to JSON under "id".
 */
using Mimenia.SDK.Tools;
using Prime31;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public class ComponentEntityId : ComponentBase<ComponentEntityIdSettings, ComponentEntityIdData> {
		public override string NameShort() { return "ID"; }
		public override string NameFull() { return "ID"; }
	}
	
	public class ComponentEntityIdSettings : ComponentSettingsBase
	{
		public int maxId;
		public short START_ID = 10;

		/// <summary>
		/// Starts at START_ID and then counts up: with maxId 0 the first call returns 10, and the
		/// next returns 11.
		/// </summary>
		public int GetNextId()
		{
			if (maxId < START_ID)
			{
				maxId = START_ID;
			}
			else
			{
				maxId ++;
			}
			return maxId;
		}
	}

	public class ComponentEntityIdData : ComponentDataBase<ComponentEntityId, ComponentEntityIdSettings>
	{
		[SerializeField]
		[ReadOnlyInt32("Id")]
		private int m_id = 0;
		public int Id
		{
			get { return m_id; }
			// Assigning an ID above maxId raises maxId, so later GetNextId results come after it.
			set { m_id = value;
				if (value > Settings.maxId)
				{
					Settings.maxId = m_id;
				}
			}
		}

		public override JsonObject Serialize()
		{
			JsonObject _json = base.Serialize();

			_json.Add("id", Id);
			
			return _json;
		}
		
		public override void Deserialize(JsonObject _data)
		{
			object _id;
			_data.TryGetValue("id", out _id);
			// A missing "id" leaves the current Id unchanged.
			if (_id != null)
			{
				Id = (int) _id;
			}
		}
	}
}
