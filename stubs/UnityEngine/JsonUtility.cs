// Stand-in for UnityEngine.JsonUtility (Unity engine JSON of serialized fields), on System.Text.Json,
// and the engine's serialized-field rules that Object.Instantiate also clones by: public or
// [SerializeField] fields, not [NonSerialized]; [Serializable] nested classes; arrays and List<T>;
// enums as ints (names are read too); engine objects by reference (read as AssetReader.cs describes).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static T FromJson<T>(string json)
		{
			if (typeof(Object).IsAssignableFrom(typeof(T)))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + typeof(T).Name + ".'");
			if (string.IsNullOrEmpty(json)) return default;
			return (T)AssetReader.Overwrite(json, SerializedData.New(typeof(T)), typeof(T));
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (objectToOverwrite is null) throw new ArgumentNullException(nameof(objectToOverwrite));
			if (string.IsNullOrEmpty(json)) return;
			AssetReader.Overwrite(json, objectToOverwrite, objectToOverwrite.GetType());
		}
	}

	internal static class SerializedData
	{
		const int MaxDepth = 10;
		static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();

		static bool IsEngineBase(Type t) => t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
			|| t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

		static bool IsEngineStruct(Type t) => t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Namespace != null && t.Namespace.StartsWith("UnityEngine");

		internal static FieldInfo[] Fields(Type type) => s_Fields.GetOrAdd(type, t =>
		{
			var chain = new List<Type>();
			for (var x = t; x is not null && !IsEngineBase(x); x = x.BaseType) chain.Insert(0, x);
			bool all = IsEngineStruct(t);
			return chain.SelectMany(x => x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (all || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
				.ToArray();
		});

		internal static Type ElementType(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
			return null;
		}

		static bool IsPlain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);

		internal static bool IsSerializable(Type t)
		{
			if (IsPlain(t) || typeof(Object).IsAssignableFrom(t) || IsEngineStruct(t)) return true;
			var e = ElementType(t);
			if (e is not null) return ElementType(e) is null && IsSerializable(e);
			if (t.IsArray || t.IsAbstract || t.IsInterface || t.IsPointer || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.Namespace != null && (t.Namespace.StartsWith("System") || t.Namespace.StartsWith("Microsoft"))) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		internal static object New(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException)
			{
				// No parameterless constructor: the simplest one with default arguments, so the class's
				// field initializers still run as they do under the engine's serializer.
				var ctor = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length).FirstOrDefault();
				try { if (ctor != null) return ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray()); }
				catch (Exception) { }
				return RuntimeHelpers.GetUninitializedObject(t);
			}
		}

		// ---- cloning (Instantiate) ----
		internal static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
		{
			if (src is ISerializationCallbackReceiver r) Engine.Try(r.OnBeforeSerialize);
			if (src is Behaviour sb && dst is Behaviour db) db.m_Enabled = sb.m_Enabled;
			dst.hideFlags = src.hideFlags;
			foreach (var f in Fields(src.GetType())) f.SetValue(dst, Clone(f.GetValue(src), f.FieldType, map, 0));
			if (dst is ISerializationCallbackReceiver d) Engine.Try(d.OnAfterDeserialize);
		}

		static object Clone(object v, Type ft, Dictionary<Object, Object> map, int depth)
		{
			if (IsPlain(ft) || IsEngineStruct(ft)) return v;
			if (typeof(Object).IsAssignableFrom(ft))
				return v is Object o && map != null && map.TryGetValue(o, out var m) ? m : v;
			var et = ElementType(ft);
			if (et is not null)
			{
				var src = (IList)v;
				int n = src?.Count ?? 0;
				IList dst = ft.IsArray ? Array.CreateInstance(et, n) : (IList)Activator.CreateInstance(ft);
				for (int i = 0; i < n; i++)
				{
					var item = Clone(src[i], et, map, depth + 1);
					if (ft.IsArray) dst[i] = item; else dst.Add(item);
				}
				return dst;
			}
			if (depth > MaxDepth) return ft.IsValueType ? v : null;
			var from = v ?? New(ft);
			if (from is ISerializationCallbackReceiver r) Engine.Try(r.OnBeforeSerialize);
			var to = New(ft);
			foreach (var f in Fields(ft)) f.SetValue(to, Clone(f.GetValue(from), f.FieldType, map, depth + 1));
			if (to is ISerializationCallbackReceiver d) Engine.Try(d.OnAfterDeserialize);
			return to;
		}
	}
}
