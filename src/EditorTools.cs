using UnityEngine;

/// <summary>
/// Asset-editing helpers of the editor. The game is a player build: there are no asset files to
/// search or mark, so each one does nothing here.
/// </summary>
public static class EditorTools
{
	/// <summary>
	/// The asset of type T that holds _object; none in a player build.
	/// </summary>
	public static T FindOfType<T>( Object _object )
	{
		return default( T );
	}

	/// <summary>
	/// Every T stored beside _object in its asset file; none in a player build.
	/// </summary>
	public static T[] FindOfTypeAll<T>( Object _object )
	{
		return new T[0];
	}

	/// <summary>
	/// Marks _object as changed so the editor saves it.
	/// </summary>
	public static void SetDirtySafe( Object _object )
	{
	}

	/// <summary>
	/// Stores _object inside the asset file of _asset.
	/// </summary>
	public static void AddObjectToAsset( Object _object, Object _asset )
	{
	}
}
