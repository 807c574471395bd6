// The helpers below, and JSONHelper's Get, are called as extension methods from many files that do
// not import Mimenia.SDK (GameVersion.cs imports only UnityEngine; so do clicker, tutorial and
// quest scripts), so both classes are brought into every file of the game here.
global using static Mimenia.SDK.Extensions;
global using static Mimenia.SDK.JSONHelper;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Prime31;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Mimenia.SDK
{
	/// <summary>
	/// General helpers used all over the game: null-safe event raising, delayed calls and
	/// coroutines, conversions, list and dictionary access, vectors and colliders, localised text.
	/// Other areas add their own helpers in partial files beside this one.
	/// </summary>
	public static partial class Extensions
	{
		#region Events

		/// <summary>
		/// How the answers of several handlers of a Func event are combined.
		/// </summary>
		public enum FuncMode
		{
			/// <summary>True only if every handler answers true.</summary>
			All,
			/// <summary>True if any handler answers true.</summary>
			Any
		}

		public static void Execute( this Action _action )
		{
			if( _action != null ) _action();
		}

		public static void Execute<T1>( this Action<T1> _action, T1 _a1 )
		{
			if( _action != null ) _action( _a1 );
		}

		public static void Execute<T1, T2>( this Action<T1, T2> _action, T1 _a1, T2 _a2 )
		{
			if( _action != null ) _action( _a1, _a2 );
		}

		public static void Execute<T1, T2, T3>( this Action<T1, T2, T3> _action, T1 _a1, T2 _a2, T3 _a3 )
		{
			if( _action != null ) _action( _a1, _a2, _a3 );
		}

		public static void Execute<T1, T2, T3, T4>( this Action<T1, T2, T3, T4> _action, T1 _a1, T2 _a2, T3 _a3, T4 _a4 )
		{
			if( _action != null ) _action( _a1, _a2, _a3, _a4 );
		}

		/// <summary>
		/// Asks every handler in turn and combines the answers by _mode, stopping as soon as the
		/// result is known. With no handlers the answer is _default.
		/// </summary>
		public static bool Execute( this Func<bool> _func, FuncMode _mode = FuncMode.All, bool _default = true )
		{
			return Ask( _func, _d => ( (Func<bool>)_d )(), _mode, _default );
		}

		public static bool Execute<T1>( this Func<T1, bool> _func, T1 _a1, FuncMode _mode = FuncMode.All, bool _default = true )
		{
			return Ask( _func, _d => ( (Func<T1, bool>)_d )( _a1 ), _mode, _default );
		}

		public static bool Execute<T1, T2>( this Func<T1, T2, bool> _func, T1 _a1, T2 _a2, FuncMode _mode = FuncMode.All, bool _default = true )
		{
			return Ask( _func, _d => ( (Func<T1, T2, bool>)_d )( _a1, _a2 ), _mode, _default );
		}

		public static bool Execute<T1, T2, T3>( this Func<T1, T2, T3, bool> _func, T1 _a1, T2 _a2, T3 _a3, FuncMode _mode = FuncMode.All, bool _default = true )
		{
			return Ask( _func, _d => ( (Func<T1, T2, T3, bool>)_d )( _a1, _a2, _a3 ), _mode, _default );
		}

		private static bool Ask( Delegate _func, Func<Delegate, bool> _call, FuncMode _mode, bool _default )
		{
			if( _func == null ) return _default;
			bool stopOn = _mode == FuncMode.Any;
			foreach( Delegate handler in _func.GetInvocationList() )
			{
				if( _call( handler ) == stopOn ) return stopOn;
			}
			return !stopOn;
		}

		/// <summary>
		/// Calls every handler even when some of them throw. Returns the errors, one per line, or
		/// null when all went well.
		/// </summary>
		public static string TryExecute<T1, T2>( this Action<T1, T2> _action, T1 _a1, T2 _a2 )
		{
			if( _action == null ) return null;
			string errors = null;
			foreach( Action<T1, T2> handler in _action.GetInvocationList() )
			{
				try
				{
					handler( _a1, _a2 );
				}
				catch( Exception ex )
				{
					errors += handler.Method.DeclaringType + "." + handler.Method.Name + ": " + ex + "\n";
				}
			}
			return errors;
		}

		#endregion

		#region Coroutines

		/// <summary>
		/// Calls _action after _time seconds, or on the next frame when _time is 0, on _owner's
		/// coroutines.
		/// </summary>
		public static Coroutine CallTimeout( this MonoBehaviour _owner, Action _action, float _time = 0f )
		{
			return _owner.StartCoroutine( Timeout( _action, _time ) );
		}

		private static IEnumerator Timeout( Action _action, float _time )
		{
			if( _time > 0f ) yield return new WaitForSeconds( _time );
			else yield return null;
			_action.Execute();
		}

		/// <summary>
		/// Starts the routine only when _owner can run it (it exists and is active); null otherwise.
		/// </summary>
		public static Coroutine StartCoroutineSafe( this MonoBehaviour _owner, IEnumerator _routine )
		{
			if( _owner == null || _routine == null || !_owner.isActiveAndEnabled ) return null;
			return _owner.StartCoroutine( _routine );
		}

		/// <summary>
		/// Stops the routine kept in _handle, if any, starts _routine and keeps it there.
		/// </summary>
		public static Coroutine StartCoroutine( this MonoBehaviour _owner, IEnumerator _routine, ref Coroutine _handle )
		{
			StopCoroutine( _owner, ref _handle );
			_handle = _owner.StartCoroutine( _routine );
			return _handle;
		}

		/// <summary>
		/// Stops the routine kept in _handle, if any, and clears the handle.
		/// </summary>
		public static void StopCoroutine( this MonoBehaviour _owner, ref Coroutine _handle )
		{
			if( _handle != null && _owner != null ) _owner.StopCoroutine( _handle );
			_handle = null;
		}

		#endregion

		#region Conversion and reflection

		/// <summary>
		/// _value as T: itself if it is one, else converted (numbers of any kind, text parsed,
		/// enums from names or numbers); _default when that fails or _value is null.
		/// </summary>
		public static T Cast<T>( this object _value, T _default = default( T ) )
		{
			if( _value is T ) return (T)_value;
			if( _value == null ) return _default;
			Type type = Nullable.GetUnderlyingType( typeof( T ) ) ?? typeof( T );
			try
			{
				if( type == typeof( string ) ) return (T)(object)Convert.ToString( _value, CultureInfo.InvariantCulture );
				if( type.IsEnum )
				{
					var text = _value as string;
					if( text != null )
					{
						object parsed;
						return Enum.TryParse( type, text, true, out parsed ) ? (T)parsed : _default;
					}
					return (T)Enum.ToObject( type, Convert.ChangeType( _value, Enum.GetUnderlyingType( type ), CultureInfo.InvariantCulture ) );
				}
				if( _value is IConvertible ) return (T)Convert.ChangeType( _value, type, CultureInfo.InvariantCulture );
			}
			catch( Exception )
			{
			}
			return _default;
		}

		/// <summary>
		/// Cast, with a new T when _value is null or not convertible.
		/// </summary>
		public static T CastNew<T>( this object _value ) where T : new()
		{
			T result = Cast( _value, default( T ) );
			return result != null ? result : new T();
		}

		/// <summary>
		/// The value of the static field (constants too) named _name; default when there is none.
		/// </summary>
		public static T GetStaticFieldValue<T>( this Type _type, string _name,
			BindingFlags _flags = BindingFlags.Static | BindingFlags.Public )
		{
			if( _type == null ) return default( T );
			FieldInfo field = _type.GetField( _name, _flags | BindingFlags.Static );
			return field != null ? field.GetValue( null ).Cast<T>() : default( T );
		}

		/// <summary>
		/// The value of the instance field named _name, public or not, declared on the object's
		/// type or a base type; default when there is none.
		/// </summary>
		public static T GetFieldValue<T>( this object _object, string _name )
		{
			if( _object == null ) return default( T );
			for( Type type = _object.GetType(); type != null; type = type.BaseType )
			{
				FieldInfo field = type.GetField( _name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly );
				if( field != null ) return field.GetValue( _object ).Cast<T>();
			}
			return default( T );
		}

		/// <summary>
		/// The attributes of type T on the type.
		/// </summary>
		public static T[] GetCustomAttributes<T>( this Type _type, bool _inherit ) where T : Attribute
		{
			return (T[])_type.GetCustomAttributes( typeof( T ), _inherit );
		}

		/// <summary>
		/// True when every bit of _flag is set in _value.
		/// </summary>
		public static bool CheckFlag<T>( this T _value, T _flag ) where T : struct, Enum
		{
			long flag = Convert.ToInt64( _flag, CultureInfo.InvariantCulture );
			return ( Convert.ToInt64( _value, CultureInfo.InvariantCulture ) & flag ) == flag;
		}

		#endregion

		#region Lists

		/// <summary>
		/// True when _index is a valid index of the list (false for a null list).
		/// </summary>
		public static bool IsInRange<T>( this IList<T> _list, int _index )
		{
			return _list != null && _index >= 0 && _index < _list.Count;
		}

		/// <summary>
		/// The element at _index, or _default when the index is out of range.
		/// </summary>
		public static T Get<T>( this IList<T> _list, int _index, T _default = default( T ) )
		{
			return _list.IsInRange( _index ) ? _list[_index] : _default;
		}

		/// <summary>
		/// The element at _index moved into range (below 0 gives the first, past the end the last);
		/// _default for an empty list.
		/// </summary>
		public static T GetClamped<T>( this IList<T> _list, int _index, T _default = default( T ) )
		{
			if( _list == null || _list.Count == 0 ) return _default;
			return _list[Mathf.Clamp( _index, 0, _list.Count - 1 )];
		}

		public static T First<T>( this IList<T> _list, T _default = default( T ) )
		{
			return _list != null && _list.Count > 0 ? _list[0] : _default;
		}

		public static T Last<T>( this IList<T> _list, T _default = default( T ) )
		{
			return _list != null && _list.Count > 0 ? _list[_list.Count - 1] : _default;
		}

		/// <summary>
		/// A random element, or _default for an empty list.
		/// </summary>
		public static T GetRandom<T>( this IList<T> _list, T _default = default( T ) )
		{
			return _list != null && _list.Count > 0 ? _list[Random.Range( 0, _list.Count )] : _default;
		}

		/// <summary>
		/// Puts the elements in random order, in place, and returns the list.
		/// </summary>
		public static IList<T> Shuffle<T>( this IList<T> _list )
		{
			for( int i = _list.Count - 1; i > 0; i-- )
			{
				int j = Random.Range( 0, i + 1 );
				T swap = _list[i];
				_list[i] = _list[j];
				_list[j] = swap;
			}
			return _list;
		}

		public static bool Contains<T>( this IList<T> _list, T _item )
		{
			return _list.IndexOf( _item ) >= 0;
		}

		/// <summary>
		/// True when an element matches.
		/// </summary>
		public static bool Contains<T>( this IList<T> _list, Predicate<T> _match )
		{
			if( _list == null ) return false;
			foreach( T item in _list )
				if( _match( item ) ) return true;
			return false;
		}

		/// <summary>
		/// True when the list holds any of _items.
		/// </summary>
		public static bool Contains<T>( this IList<T> _list, IList<T> _items )
		{
			if( _list == null || _items == null ) return false;
			foreach( T item in _items )
				if( _list.Contains( item ) ) return true;
			return false;
		}

		public static int IndexOf<T>( this T[] _array, T _item )
		{
			return Array.IndexOf( _array, _item );
		}

		/// <summary>
		/// Adds _item unless the list holds it already; true when it was added.
		/// </summary>
		public static bool AddOnce<T>( this IList<T> _list, T _item )
		{
			if( _list.Contains( _item ) ) return false;
			_list.Add( _item );
			return true;
		}

		/// <summary>
		/// The number of elements, 0 for null.
		/// </summary>
		public static int CountSafe<T>( this ICollection<T> _collection )
		{
			return _collection != null ? _collection.Count : 0;
		}

		/// <summary>
		/// A copy of the list.
		/// </summary>
		public static List<T> ToList<T>( this List<T> _list )
		{
			return new List<T>( _list );
		}

		public static List<TValue> ToList<TKey, TValue>( this Dictionary<TKey, TValue>.ValueCollection _values )
		{
			return new List<TValue>( _values );
		}

		/// <summary>
		/// A copy of the array.
		/// </summary>
		public static T[] ToArray<T>( this T[] _array )
		{
			return (T[])_array.Clone();
		}

		public static TValue[] ToArray<TKey, TValue>( this Dictionary<TKey, TValue>.ValueCollection _values )
		{
			var result = new TValue[_values.Count];
			_values.CopyTo( result, 0 );
			return result;
		}

		/// <summary>
		/// The pairs of the dictionary, as a copy that stays valid while the dictionary changes.
		/// </summary>
		public static KeyValuePair<TKey, TValue>[] ToArray<TKey, TValue>( this Dictionary<TKey, TValue> _dictionary )
		{
			var result = new KeyValuePair<TKey, TValue>[_dictionary.Count];
			( (ICollection<KeyValuePair<TKey, TValue>>)_dictionary ).CopyTo( result, 0 );
			return result;
		}

		/// <summary>
		/// The point at _t (0 to 1) along the polyline through the points.
		/// </summary>
		public static Vector3 Lerp( this Vector3[] _points, float _t )
		{
			if( _points == null || _points.Length == 0 ) return Vector3.zero;
			if( _points.Length == 1 ) return _points[0];
			float position = Mathf.Clamp01( _t ) * ( _points.Length - 1 );
			int i = Mathf.Min( (int)position, _points.Length - 2 );
			return Vector3.Lerp( _points[i], _points[i + 1], position - i );
		}

		#endregion

		#region Dictionaries

		public static TValue GetOrDefault<TKey, TValue>( this IDictionary<TKey, TValue> _dictionary, TKey _key, TValue _default = default( TValue ) )
		{
			TValue value;
			return _key != null && _dictionary.TryGetValue( _key, out value ) ? value : _default;
		}

		/// <summary>
		/// The value of _key, made and added first when there is none.
		/// </summary>
		public static TValue GetOrNew<TKey, TValue>( this IDictionary<TKey, TValue> _dictionary, TKey _key ) where TValue : new()
		{
			TValue value;
			if( !_dictionary.TryGetValue( _key, out value ) )
			{
				value = new TValue();
				_dictionary.Add( _key, value );
			}
			return value;
		}

		/// <summary>
		/// Sets the value of _key, adding the key when it is new.
		/// </summary>
		public static void Replace<TKey, TValue>( this IDictionary<TKey, TValue> _dictionary, TKey _key, TValue _value )
		{
			_dictionary[_key] = _value;
		}

		#endregion

		#region Localisation

		public static string Localize( this string _tag )
		{
			return Language.Get( _tag );
		}

		/// <summary>
		/// The text of _tag with its first letter in upper case.
		/// </summary>
		public static string CapitalLocalize( this string _tag )
		{
			string text = Language.Get( _tag );
			return string.IsNullOrEmpty( text ) ? text : char.ToUpper( text[0] ) + text.Substring( 1 );
		}

		/// <summary>
		/// Makes the Text show _tag in the current language from now on, through its UILocale.
		/// </summary>
		public static void Localize( this Text _text, string _tag )
		{
			UILocale locale = _text.GetComponent<UILocale>();
			if( locale == null ) locale = _text.gameObject.AddComponent<UILocale>();
			locale.Localize( _tag );
		}

		/// <summary>
		/// For right-to-left languages: puts the lines of the text in reverse order, so that text
		/// stored reversed reads from the first line down.
		/// </summary>
		public static void ReWrap( this Text _text )
		{
			if( _text == null || string.IsNullOrEmpty( _text.text ) ) return;
			string[] lines = _text.text.Split( '\n' );
			Array.Reverse( lines );
			_text.text = string.Join( "\n", lines );
		}

		#endregion

		#region Vectors

		public static Vector3 SetY( this Vector3 _vector, float _y )
		{
			return new Vector3( _vector.x, _y, _vector.z );
		}

		public static Vector2 xz( this Vector3 _vector )
		{
			return new Vector2( _vector.x, _vector.z );
		}

		/// <summary>
		/// x and z rounded up, y kept.
		/// </summary>
		public static Vector3 CeilXZ( this Vector3 _vector )
		{
			return new Vector3( Mathf.Ceil( _vector.x ), _vector.y, Mathf.Ceil( _vector.z ) );
		}

		/// <summary>
		/// Every component rounded up.
		/// </summary>
		public static Vector3 Ceil( Vector3 _vector )
		{
			return new Vector3( Mathf.Ceil( _vector.x ), Mathf.Ceil( _vector.y ), Mathf.Ceil( _vector.z ) );
		}

		public static Vector3 Abs( this Vector3 _vector )
		{
			return new Vector3( Mathf.Abs( _vector.x ), Mathf.Abs( _vector.y ), Mathf.Abs( _vector.z ) );
		}

		/// <summary>
		/// The sign of each component, 1 or -1 (0 counts as positive).
		/// </summary>
		public static Vector3 Sign( this Vector3 _vector )
		{
			return new Vector3( Mathf.Sign( _vector.x ), Mathf.Sign( _vector.y ), Mathf.Sign( _vector.z ) );
		}

		/// <summary>
		/// x and z each scaled by a random factor from _min to _max, y kept: with the defaults, a
		/// random point between zero and the vector.
		/// </summary>
		public static Vector3 RandomXZ( this Vector3 _vector, float _min = 0f, float _max = 1f )
		{
			return new Vector3( _vector.x * Random.Range( _min, _max ), _vector.y, _vector.z * Random.Range( _min, _max ) );
		}

		/// <summary>
		/// The 2D vector as x and z, each scaled by a random factor from _min to _max; y is 0.
		/// </summary>
		public static Vector3 RandomXZ( this Vector2 _vector, float _min = 0f, float _max = 1f )
		{
			return new Vector3( _vector.x * Random.Range( _min, _max ), 0f, _vector.y * Random.Range( _min, _max ) );
		}

		public static Vector2 RandomXY( this Vector2 _vector, float _min = 0f, float _max = 1f )
		{
			return new Vector2( _vector.x * Random.Range( _min, _max ), _vector.y * Random.Range( _min, _max ) );
		}

		/// <summary>
		/// Every component scaled by a random factor from _min to _max: with the defaults, a
		/// random offset within plus or minus the vector.
		/// </summary>
		public static Vector3 RandomXYZ( this Vector3 _vector, float _min = -1f, float _max = 1f )
		{
			return new Vector3( _vector.x * Random.Range( _min, _max ), _vector.y * Random.Range( _min, _max ), _vector.z * Random.Range( _min, _max ) );
		}

		/// <summary>
		/// True when the point lies within the bounds' x and z extent; height is not checked.
		/// </summary>
		public static bool IsInside( this Vector3 _point, Bounds _bounds )
		{
			return _point.x >= _bounds.min.x && _point.x <= _bounds.max.x
				&& _point.z >= _bounds.min.z && _point.z <= _bounds.max.z;
		}

		public static Vector3 SnapToNavGrid( this Vector3 _position, Vector3 _size )
		{
			return Map.SnapToNavGrid( _position, _size );
		}

		/// <summary>
		/// {"x": x, "z": z}; DeserializeAsVector3 reads it back.
		/// </summary>
		public static JsonObject SerializeXZ( this Vector3 _vector )
		{
			return new JsonObject { { "x", _vector.x }, { "z", _vector.z } };
		}

		/// <summary>
		/// The vector in {"x", "y", "z"}; a missing part, or a null object, gives 0.
		/// </summary>
		public static Vector3 DeserializeAsVector3( this JsonObject _data )
		{
			return new Vector3( JSONHelper.Get( _data, "x", 0f ), JSONHelper.Get( _data, "y", 0f ), JSONHelper.Get( _data, "z", 0f ) );
		}

		#endregion

		#region Colliders, cameras, objects

		/// <summary>
		/// The centre of the box in world space.
		/// </summary>
		public static Vector3 GetPoint( this BoxCollider _box )
		{
			return _box.transform.TransformPoint( _box.center );
		}

		/// <summary>
		/// A random point in the box. _flat keeps it on the box's middle plane (else at a random
		/// height in the box); _transformed takes the box's rotation and scale into account (else
		/// only its position); _space, when given, gets the point in that transform's local space.
		/// </summary>
		public static Vector3 GetRandomPoint( this BoxCollider _box, bool _flat = true, bool _transformed = true, Transform _space = null )
		{
			Vector3 half = _box.size * 0.5f;
			Vector3 local = _box.center + new Vector3(
				Random.Range( -half.x, half.x ),
				_flat ? 0f : Random.Range( -half.y, half.y ),
				Random.Range( -half.z, half.z ) );
			Vector3 world = _transformed ? _box.transform.TransformPoint( local ) : _box.transform.position + local;
			return _space != null ? _space.InverseTransformPoint( world ) : world;
		}

		public static Ray MouseRay( this Camera _camera )
		{
			return _camera.ScreenPointToRay( Input.mousePosition );
		}

		public static Vector3 MouseViewport( this Camera _camera )
		{
			return _camera.ScreenToViewportPoint( Input.mousePosition );
		}

		/// <summary>
		/// The first descendant (at any depth, inactive ones too) named _name; null if none.
		/// </summary>
		public static GameObject FindChildGameObject( this GameObject _object, string _name )
		{
			foreach( Transform child in _object.transform )
			{
				if( child.name == _name ) return child.gameObject;
				GameObject found = child.gameObject.FindChildGameObject( _name );
				if( found != null ) return found;
			}
			return null;
		}

		/// <summary>
		/// Turns the object to face the main camera.
		/// </summary>
		public static void ApplyBillboardRotation( this Transform _transform )
		{
			Billboard.ApplyBillboardRotation( _transform, Camera.main );
		}

		/// <summary>
		/// The sprite's region of its texture, in texture coordinates (0 to 1).
		/// </summary>
		public static Rect UVs( this Sprite _sprite )
		{
			Rect r = _sprite.textureRect;
			Texture2D texture = _sprite.texture;
			float width = texture != null && texture.width > 0 ? texture.width : 1f;
			float height = texture != null && texture.height > 0 ? texture.height : 1f;
			return new Rect( r.x / width, r.y / height, r.width / width, r.height / height );
		}

		/// <summary>
		/// The sprite's size in world units.
		/// </summary>
		public static Vector2 Size( this Sprite _sprite )
		{
			return _sprite.bounds.size;
		}

		#endregion

		#region Entity data

		/// <summary>
		/// The entity kind's value of that name (FilterValues), or _default.
		/// </summary>
		public static T GetValue<T>( this EntityData _data, string _key, T _default )
		{
			return FilterValues.GetValue( _data, _key, _default );
		}

		#endregion

		#region Producers

		/// <summary>
		/// Where an item comes from: the buildings that make it, the clickers and clicker zones
		/// that drop it.
		/// </summary>
		[Flags]
		public enum ProducerType
		{
			None = 0,
			Entity = 1,
			Clicker = 2,
			SpawnZone = 4,
			Everything = Entity | Clicker | SpawnZone
		}

		/// <summary>
		/// One place on the map an item comes from.
		/// </summary>
		public class Producer
		{
			public ProducerType Type;
			public GameObject Object;

			public Producer( ProducerType _type, GameObject _object )
			{
				Type   = _type;
				Object = _object;
			}
		}

		/// <summary>
		/// The places on the current player's map where _item comes from, of the kinds in _types.
		/// </summary>
		public static List<Producer> GetProducers( this ItemData _item, ProducerType _types )
		{
			var result = new List<Producer>();
			Player player = Player.Current;
			if( _item == null || player == null ) return result;

			if( ( _types & ProducerType.Entity ) != 0 )
			{
				List<EntityData> kinds = EntityDatabase.instance.GetProducers( _item.id );
				if( kinds != null )
					foreach( EntityData kind in kinds )
						foreach( EntityBase entity in player.Entities.GetEntities( kind ) )
							if( entity.ViewGameObject != null )
								result.Add( new Producer( ProducerType.Entity, entity.ViewGameObject ) );
			}

			ClickerManager clickers = ClickerManager.Instance;
			if( clickers == null || ( _types & ( ProducerType.Clicker | ProducerType.SpawnZone ) ) == 0 ) return result;
			int[] groups = clickers.GetProducer( _item.id );
			if( groups == null ) return result;
			foreach( int index in groups )
			{
				if( ( _types & ProducerType.Clicker ) != 0 )
				{
					var group = clickers.FindGroup<ClickerManager.EntityGroup>( index );
					if( group != null )
						foreach( EntityClicker clicker in clickers.GetGroupEntities( group ) )
							if( clicker.ViewGameObject != null )
								result.Add( new Producer( ProducerType.Clicker, clicker.ViewGameObject ) );
				}
				if( ( _types & ProducerType.SpawnZone ) != 0 )
				{
					foreach( ClickerArea area in clickers.Areas )
						if( area != null && area.Groups.Contains( g => g.GroupIndex == index ) )
							result.Add( new Producer( ProducerType.SpawnZone, area.gameObject ) );
				}
			}
			return result;
		}

		/// <summary>
		/// Shows the player where _item comes from: the camera goes to the nearest producer of the
		/// kinds in _types; with none on the map the shop opens at a building that makes it; with
		/// no such building a message says so.
		/// </summary>
		public static void ShowProducerDefault( this ItemData _item, ProducerType _types )
		{
			var objects = new List<GameObject>();
			foreach( Producer producer in _item.GetProducers( _types ) )
				objects.Add( producer.Object );
			if( objects.Count > 0 )
			{
				GameCamera.instance.ShowObject( GameCamera.instance.FindNearest( objects ).transform, null );
				return;
			}
			EntityData kind = EntityDatabase.instance.GetProducer( _item.id );
			if( kind != null ) ShopWindow.Show( kind );
			else SoaringText.instance.Init( Language.Get( "QuestProducerNotFound" ) );
		}

		/// <summary>
		/// Shows the player where _item is used: the camera goes to the nearest building on the map
		/// that uses it; with none the shop opens at such a building.
		/// </summary>
		public static void ShowUserDefault( this ItemData _item )
		{
			List<EntityData> kinds = EntityDatabase.instance.GetUsers( _item.id );
			var objects = new List<GameObject>();
			foreach( EntityData kind in kinds )
				foreach( EntityBase entity in Player.Current.Entities.GetEntities( kind ) )
					if( entity.ViewGameObject != null )
						objects.Add( entity.ViewGameObject );
			if( objects.Count > 0 )
				GameCamera.instance.ShowObject( GameCamera.instance.FindNearest( objects ).transform, null );
			else if( kinds.Count > 0 )
				ShopWindow.Show( kinds[0] );
		}

		#endregion
	}
}
