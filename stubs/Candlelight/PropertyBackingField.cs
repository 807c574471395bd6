// Stands in for Candlelight's PropertyBackingField inspector add-on: marks a serialized field as
// the backing field of the named property. It only affects the editor's inspector, so here it is a
// plain marker.
using System;

namespace Candlelight
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public class PropertyBackingFieldAttribute : Attribute
	{
		public string PropertyName { get; private set; }

		public PropertyBackingFieldAttribute(string propertyName)
		{
			PropertyName = propertyName;
		}
	}

	/// <summary>An object whose inspector-drawn properties are compared through a hash of their
	/// serialized values.</summary>
	public interface IPropertyBackingFieldCompatible
	{
		int GetSerializedPropertiesHash();
	}
}
