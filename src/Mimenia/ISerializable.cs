namespace Mimenia
{
	/// <summary>
	/// An object that writes itself to T and reads itself back from it.
	/// </summary>
	public interface ISerializable<T>
	{
		T Serialize();
		void Deserialize( T _data );
	}
}
