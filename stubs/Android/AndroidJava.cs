// Stands in for Unity's Android bridge (UnityEngine.AndroidJavaClass / AndroidJavaObject). There is
// no Android VM here: making one fails, as it does in Unity off an Android device.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args)
		{
			throw new PlatformNotSupportedException("AndroidJavaObject " + className + ": Java classes are only reachable on Android");
		}

		protected AndroidJavaObject() { }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
			throw new PlatformNotSupportedException("AndroidJavaClass " + className + ": Java classes are only reachable on Android");
		}
	}
}
