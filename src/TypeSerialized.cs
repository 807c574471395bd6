using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A System.Type kept as its full name, so it can be saved with the data. An empty one compares
/// equal to null.
/// </summary>
[Serializable]
public class TypeSerialized
{
	[SerializeField]
	private string typeName;

	[NonSerialized]
	private Type type;
	[NonSerialized]
	private string resolvedName;

	public TypeSerialized() { }

	public TypeSerialized( Type _type )
	{
		Type = _type;
	}

	/// <summary>
	/// The type named by the stored name, or null when it names none.
	/// </summary>
	public Type Type
	{
		get
		{
			if( resolvedName != typeName )
			{
				resolvedName = typeName;
				type = Find( typeName );
			}
			return type;
		}
		set
		{
			type         = value;
			typeName     = value != null ? value.FullName : null;
			resolvedName = typeName;
		}
	}

	private static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();

	private static Type Find( string _name )
	{
		if( string.IsNullOrEmpty( _name ) ) return null;
		Type found;
		if( cache.TryGetValue( _name, out found ) ) return found;
		found = Type.GetType( _name );
		if( found == null )
		{
			foreach( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
			{
				found = assembly.GetType( _name );
				if( found != null ) break;
			}
		}
		cache[_name] = found;
		return found;
	}

	public static implicit operator Type( TypeSerialized _value )
	{
		return ReferenceEquals( _value, null ) ? null : _value.Type;
	}

	public static implicit operator TypeSerialized( Type _type )
	{
		return new TypeSerialized( _type );
	}

	public static bool operator ==( TypeSerialized _left, TypeSerialized _right )
	{
		return (Type)_left == (Type)_right;
	}

	public static bool operator !=( TypeSerialized _left, TypeSerialized _right )
	{
		return !( _left == _right );
	}

	public override string ToString()
	{
		return typeName ?? string.Empty;
	}
}
