// Stand-in for UnityEngine.Assertions (Unity engine assertions). The game only imports the
// namespace; a failed check throws AssertionException.
using System;

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
	}

	public static class Assert
	{
		public static void IsTrue(bool condition, string message = null) { if (!condition) throw new AssertionException("Value was False", message); }
	}
}
