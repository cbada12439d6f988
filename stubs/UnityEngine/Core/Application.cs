// Stand-in for UnityEngine's Application (Unity is not available here): data paths, platform, frame rate, quit and the log event.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		LinuxPlayer = 13
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		/// <summary>GAME_STREAMING_ASSETS, else StreamingAssets under the working directory.</summary>
		public static string streamingAssetsPath
		{
			get { return FromEnvironment("GAME_STREAMING_ASSETS", "StreamingAssets"); }
		}

		/// <summary>GAME_PERSISTENT_DATA, else PersistentData under the working directory (created when missing).</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = FromEnvironment("GAME_PERSISTENT_DATA", "PersistentData");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		private static string FromEnvironment(string variable, string folder)
		{
			string path = Environment.GetEnvironmentVariable(variable);
			if (string.IsNullOrEmpty(path))
			{
				path = Path.Combine(Directory.GetCurrentDirectory(), folder);
			}
			return Path.GetFullPath(path).TrimEnd('/', '\\');
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>Asks the loop to end: EngineLoop.QuitRequested becomes true.</summary>
		public static void Quit()
		{
			EngineLoop.QuitRequested = true;
		}

		internal static void ResetLogListeners()
		{
			logMessageReceived = null;
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler != null)
			{
				handler(condition, stackTrace, type);
			}
		}
	}
}
