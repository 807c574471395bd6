// Stand-in for UnityEngine.Assertions (Unity engine assertions): a failed check throws AssertionException.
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
		public static void IsFalse(bool condition, string message = null) { if (condition) throw new AssertionException("Value was True", message); }
		public static void IsNull(object value, string message = null) { if (!IsNullLike(value)) throw new AssertionException("Value was not Null", message); }
		public static void IsNotNull(object value, string message = null) { if (IsNullLike(value)) throw new AssertionException("Value was Null", message); }
		public static void AreEqual<T>(T expected, T actual, string message = null)
		{
			if (!Equals(expected, actual)) throw new AssertionException("Values are not equal.\nExpected: " + expected + " == " + actual, message);
		}
		public static void AreNotEqual<T>(T expected, T actual, string message = null)
		{
			if (Equals(expected, actual)) throw new AssertionException("Values are equal.\nExpected: " + expected + " != " + actual, message);
		}

		// a destroyed engine object counts as null
		static bool IsNullLike(object value) => value is Object o ? o == null : value == null;
	}
}
