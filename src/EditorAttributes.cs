using System;
using UnityEngine;

// Inspector-only markers: the editor draws the marked fields in its own way; the game itself only
// carries them.

/// <summary>
/// The field is not shown in the editor while it is not playing.
/// </summary>
public class HideInEditorAttribute : PropertyAttribute { }

/// <summary>
/// The field is not shown in the editor while it is playing.
/// </summary>
public class HideInPlayAttribute : PropertyAttribute { }

/// <summary>
/// The field is shown only while the field named Field holds Value (written as text).
/// </summary>
public class ConditionVisibleAttribute : PropertyAttribute
{
	public readonly string Field;
	public readonly string Value;

	public ConditionVisibleAttribute( string _field, string _value )
	{
		Field = _field;
		Value = _value;
	}
}

/// <summary>
/// The position can be picked on the map in the editor.
/// </summary>
public class VectorPositionerAttribute : PropertyAttribute { }

/// <summary>
/// The entity class is not offered in the editor's entity lists.
/// </summary>
[AttributeUsage( AttributeTargets.Class )]
public class HideEntitiesAttribute : Attribute { }

/// <summary>
/// The enum is edited as flags whose members are bit indexes (1 &lt;&lt; value), not bit values.
/// </summary>
public class EnumFlagsNon2Attribute : PropertyAttribute { }

/// <summary>
/// A TypeSerialized field offers only BaseType and the types derived from it.
/// </summary>
public class TypeSerialisedFilterAttribute : PropertyAttribute
{
	public readonly Type BaseType;
	public readonly bool IncludeBaseType;

	public TypeSerialisedFilterAttribute( Type _baseType, bool _includeBaseType = true )
	{
		BaseType        = _baseType;
		IncludeBaseType = _includeBaseType;
	}
}
