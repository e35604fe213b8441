// Stand-in for Unity's engine API: Debug, which writes to the console and raises Application's log event.
using System;
using System.Globalization;

namespace UnityEngine
{
	public static class Debug
	{
		private static readonly object s_consoleLock = new object();

		public static void Log(object message) { Write(LogType.Log, message, null); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }
		public static void LogError(object message) { Write(LogType.Error, message, null); }

		public static void LogException(Exception exception)
		{
			LogException(exception, null);
		}

		/// <summary>
		/// context is not used in this stub. In the Unity Editor, it links the console entry to
		/// that object.
		/// </summary>
		public static void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? string.Empty);
		}

		/// <summary>Prints "&lt;LogType&gt;: message" to standard output and raises the log event.</summary>
		private static void Write(LogType type, object message, string stackTrace)
		{
			string condition = message == null ? "Null" : (message is IFormattable ? ((IFormattable)message).ToString(null, CultureInfo.InvariantCulture) : message.ToString());
			if (stackTrace == null)
			{
				stackTrace = new System.Diagnostics.StackTrace(2, false).ToString();
			}
			lock (s_consoleLock)
			{
				Console.WriteLine(type + ": " + condition);
			}
			Player.RaiseLogOnPlayerThread(condition, stackTrace, type);
		}
	}
}
