using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// What reflection tells about a script type: the types derived from it in the loaded assemblies.
/// </summary>
public class ScriptInfo
{
	public readonly Type BaseType;
	public readonly List<Type> Subtypes = new List<Type>();

	private static readonly Dictionary<KeyValuePair<Type, bool>, ScriptInfo> cache = new Dictionary<KeyValuePair<Type, bool>, ScriptInfo>();

	private ScriptInfo( Type _baseType, bool _includeAbstract )
	{
		BaseType = _baseType;
		foreach( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
		{
			Type[] types;
			try { types = assembly.GetTypes(); }
			catch( ReflectionTypeLoadException ex ) { types = ex.Types; }
			foreach( Type t in types )
			{
				if( t == null || t == _baseType || !_baseType.IsAssignableFrom( t ) ) continue;
				if( t.IsAbstract && !_includeAbstract ) continue;
				Subtypes.Add( t );
			}
		}
	}

	/// <summary>
	/// The types derived from _baseType (itself not included); abstract ones only with
	/// _includeAbstract. Found once per base type and kept.
	/// </summary>
	public static ScriptInfo Get( Type _baseType, bool _includeAbstract )
	{
		var key = new KeyValuePair<Type, bool>( _baseType, _includeAbstract );
		ScriptInfo info;
		if( !cache.TryGetValue( key, out info ) )
		{
			info = new ScriptInfo( _baseType, _includeAbstract );
			cache.Add( key, info );
		}
		return info;
	}
}
