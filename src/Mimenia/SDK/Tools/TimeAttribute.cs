using UnityEngine;

namespace Mimenia.SDK.Tools
{
	/// <summary>
	/// Inspector marker: the number is a time in seconds.
	/// </summary>
	public class TimeAttribute : PropertyAttribute
	{
	}
}
