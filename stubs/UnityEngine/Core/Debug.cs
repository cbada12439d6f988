// Stand-in for UnityEngine's Debug and LogType (Unity is not available here): the log, written to standard output.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Write(message, LogType.Log, "");
		}

		public static void LogWarning(object message)
		{
			Write(message, LogType.Warning, "");
		}

		public static void LogError(object message)
		{
			Write(message, LogType.Error, "");
		}

		public static void LogException(Exception exception)
		{
			Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.ToString());
		}

		/// <summary>
		/// Writes to standard output, not to the Unity Console or player log.
		/// </summary>
		private static void Write(object message, LogType type, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			switch (type)
			{
				case LogType.Warning:
					Console.Out.WriteLine("[warning] " + text);
					break;
				case LogType.Error:
					Console.Out.WriteLine("[error] " + text);
					break;
				case LogType.Exception:
					Console.Out.WriteLine("[exception] " + stackTrace);
					break;
				default:
					Console.Out.WriteLine(text);
					break;
			}
			Application.RaiseLog(text, stackTrace, type);
		}
	}
}
