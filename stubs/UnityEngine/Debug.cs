// Stand-in for UnityEngine.Debug (Unity engine log): every message goes to standard output and raises
// Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message is null ? "Null" : message.ToString();
			string prefix = type == LogType.Log ? "" : type + ": ";
			lock (typeof(Debug)) Console.Out.WriteLine(prefix + text);
			Application.RaiseLog(text, stackTrace ?? "", type);
		}

		/// <summary>
		/// Unity also has overloads that take an Object context, and LogWarningFormat; this stub
		/// lacks them.
		/// </summary>
		public static void Log(object message) => Write(LogType.Log, message, null);
		public static void LogWarning(object message) => Write(LogType.Warning, message, null);
		public static void LogError(object message) => Write(LogType.Error, message, null);
		public static void LogException(Exception exception) => LogException(exception, null);
		public static void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, exception is null ? "null" : exception.GetType().Name + ": " + exception.Message, exception?.StackTrace);
			if (exception?.StackTrace != null) lock (typeof(Debug)) Console.Out.WriteLine(exception.StackTrace);
		}
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
	}
}
