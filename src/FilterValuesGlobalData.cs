/*
 * Global data for the values filter: an ordered list of named, typed value slots that local values
 * objects follow. Each slot maps its type to a default value and to the .NET type it represents.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FilterValuesGlobalData : FilterGlobalData {
	public List<ValueSetting> ValueNames = new List<ValueSetting>();

	[System.Serializable]
	public class ValueSetting {
		public string Name;
		[SerializeField]
		private ValueType type;
		/// <summary>
		/// A new slot starts as an Int slot with an empty name.
		/// </summary>
		public ValueSetting()
		{
			Name = string.Empty;
			Type = ValueType.Int;
		}
		public ValueType Type {
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// Item, Entity and String slots have a null default; Int and Float slots return boxed
		/// zeros.
		/// </summary>
		public object Default {
			get {
				switch (Type)
				{
					case ValueType.Int:
						return 0;
					case ValueType.String:
						return null;
					case ValueType.Bool:
						return false;
					case ValueType.Float:
						return 0f;
					default: 
						return null;
				}
			}
		}
		
		/// <summary>
		/// An enum value outside the six defined types yields null.
		/// </summary>
		public Type CastType {
			get {
				switch (Type)
				{
					case ValueType.Int:
						return typeof(int);
					case ValueType.String:
						return typeof(string);
					case ValueType.Item:
						return typeof(ItemData);
					case ValueType.Entity:
						return typeof(EntityData);
					case ValueType.Bool:
						return typeof(bool);
					case ValueType.Float:
						return typeof(float);
					default: 
						return null;
				}
			}
		}
	}

	/// <summary>
	/// Unity stores the field as this integer, so renumbering members would change what saved slots
	/// read back as.
	/// </summary>
	public enum ValueType : int {
		Int = 0, 
		String = 1, 
		Item = 2, 
		Entity = 3, 
		Bool = 4, 
		Float = 5,
	}
}
