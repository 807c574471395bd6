namespace Mimenia.SDK
{
	/// <summary>
	/// The same contract as Mimenia.ISerializable, under the name the SDK's classes use.
	/// </summary>
	public interface ISerializable<T> : Mimenia.ISerializable<T>
	{
	}
}
