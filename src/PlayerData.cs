/*
 * Keeps a per-player key/value store in a JsonObject that is saved and loaded as a PlayerStored
 * component. Other code registers typed serializer/deserializer pairs per key in a static table
 * shared by every player. Serialize writes each serializer's output into the store before
 * returning it. Deserialize replaces the store with the loaded object and passes each registered
 * key's value, or null, to its deserializer. Static Get, Set and ClearData find the PlayerData
 * component on a Player, using Player.Current when none is given.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using JetBrains.Annotations;
using Prime31;
using UnityEngine;

public class PlayerData : PlayerStored {

	#region Custom Serializers

	public delegate void DeserializatorDelegate<in T> ( Player _player, T _data );

	public delegate T SerializatorDelegate<out T> ( Player _player );

	/// <summary>
	/// Holds the delegates as object-typed, so pairs with different T can share one dictionary.
	/// </summary>
	private class Serializator {
		public SerializatorDelegate<object>    Serialize;
		public DeserializatorDelegate<object>  Deserialize;

		public Serializator ( SerializatorDelegate<object>    _serialize,
			                  DeserializatorDelegate<object>  _deserialize ) {
			this.Serialize   = _serialize;
			this.Deserialize = _deserialize;
		}
	}

	/// <summary>
	/// Static, so a registration applies to the PlayerData of every player.
	/// </summary>
	private static readonly Dictionary<string, Serializator> CustomSerializers = new Dictionary<string, Serializator>();

	public static bool SerializationSubscribe<T> ( string                       _key,
	                                               SerializatorDelegate<T>      _onSerialize,
	                                               DeserializatorDelegate<T>    _onDeserialize ) {
		// A duplicate key returns false and keeps the existing pair. Either delegate may be null,
		// and a null side is skipped during Serialize and Deserialize.
		if ( CustomSerializers.ContainsKey( _key ) ) {
			return false;
		}

		SerializatorDelegate<object> serializator = _onSerialize != null
			                                            ? new SerializatorDelegate<object>( _player => _onSerialize( _player ) )
			                                            : null;

		DeserializatorDelegate<object> deserializator
			= _onDeserialize != null
				  ? new DeserializatorDelegate<object>( ( _player, _data ) => _onDeserialize( _player, _data.Cast<T>() ) )
				  : null;

		CustomSerializers.Add( _key, new Serializator( serializator, deserializator ) );
		return true;
	}

	public static void SerializationUnsubscribe ( string _key ) {
		CustomSerializers.Remove( _key );
	}

	#endregion
	#region Static Data Methods

	/// <summary>
	/// GetComponent returns null when the player has no PlayerData, so every caller checks for
	/// null.
	/// </summary>
	protected static PlayerData Get ( Player _player = null ) {
		if ( _player == null ) {
			_player = Player.Current;
		}
		return _player.GetComponent<PlayerData>();
	}

	/// <summary>
	/// Clears all data saved. It has to be loaded from server again by Deserialize method
	/// </summary>
	/// <param name="_key">Clear only part of data by giving its key</param>
	/// <param name="_player">Clear only player data (will use Player.Current if null)</param>
	public static void ClearData ( [CanBeNull] string _key = null,
	                               [CanBeNull] Player _player = null ) {
		var pd = Get( _player );
		if ( pd != null ) {
			if ( _key != null ) {
				pd.currentData.Remove( _key );
			} else {
				pd.currentData.Clear();
			}
		}
	}

	[CanBeNull]
	public static T Get<T> ( string  _key,
	                         bool    _refresh = false,
	                         [CanBeNull] Player _player = null ) {
		if ( _player == null ) {
			_player = Player.Current;
		}
		var pd = Get( _player );
		if ( pd != null ) {
			if ( !_refresh ) {
				// Without refresh, this returns the stored value: the last loaded one, the last
				// Set one, or what the last Serialize wrote.
				return pd.currentData.Get( _key, default( T ) );
			}
			var serializator = CustomSerializers.ContainsKey( _key ) ? CustomSerializers[ _key ] : null;
			// With refresh and a registered serializer, a fresh value is computed for this player
			// but not written back to the store.
			return serializator != null && serializator.Serialize != null ? serializator.Serialize( _player ).Cast<T>() : pd.currentData.Get( _key, default( T ) );
		}
		return default( T );
	}

	public static void Set ( string _key, object _object, [CanBeNull] Player _player = null ) {
		var pd = Get( _player );
		if ( pd == null ) {
			return;
		}
		// A key that also has a registered serializer gets overwritten by that serializer on the
		// next Serialize.
		pd.currentData[ _key ] = _object;
	}

	#endregion
	#region Instance Data Methods

	public override JsonObject Serialize () {
		//-- Writing custom serialized data
		foreach ( var pair in CustomSerializers ) {
			if ( pair.Value.Serialize != null ) {
				currentData.Replace( pair.Key, pair.Value.Serialize( Player ) );
			}
		}

		return currentData;
	}

	/// <summary>
	/// The store is assigned before the deserializers run. Each deserializer has its own try, so
	/// one failure does not stop the rest. All failures are then thrown as one exception after the
	/// store is already in place. Null data gives every deserializer null and leaves an empty
	/// store.
	/// </summary>
	public override void Deserialize ( JsonObject _data ) {
		var errors = string.Empty;
		currentData = _data;

		foreach ( var pair in CustomSerializers ) {
			try {
				if ( pair.Value.Deserialize != null ) {
					pair.Value.Deserialize( Player, _data != null && _data.ContainsKey( pair.Key ) ? _data[ pair.Key ] : null );
				}
			} catch ( Exception ex ) {
				errors += "Error deserializing " + pair.Key + ": " + ex.Message + "\n" + ex.StackTrace + "\n";
			}
		}


		if ( currentData == null ) {
			currentData = new JsonObject();
		}

		if ( errors != string.Empty ) {
			throw new Exception( errors );
		}
	}

	#endregion
	#region Helpers

	public const string NameShort = "cdt";
	public const string NameFull  = "Custom Data";

	JsonObject currentData = new JsonObject();

	#endregion
}
