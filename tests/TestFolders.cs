using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Points the game's streaming assets and persistent data at fresh temporary folders for one test;
	/// the pads a test plugs in (GAME_JOYSTICKS) are unplugged with them.
	/// </summary>
	public sealed class TestFolders : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		public string StreamingAssets => Path.Combine(Root, "StreamingAssets");
		public string PersistentData => Path.Combine(Root, "PersistentData");

		public TestFolders()
		{
			CopyFolder(Path.Combine(RepositoryRoot(), "StreamingAssets"), StreamingAssets);
			Directory.CreateDirectory(PersistentData);
			Environment.SetEnvironmentVariable("GAME_STREAMING_ASSETS", StreamingAssets);
			Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", PersistentData);
		}

		/// <summary>
		/// The game's data as the repository holds it, so a test may change its copy.
		/// </summary>
		private static void CopyFolder(string from, string to)
		{
			Directory.CreateDirectory(to);
			if (!Directory.Exists(from))
			{
				return;
			}
			foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
			{
				Directory.CreateDirectory(dir.Replace(from, to));
			}
			foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				File.Copy(file, file.Replace(from, to));
			}
		}

		private static string RepositoryRoot()
		{
			string dir = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "README.md")))
			{
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			}
			return dir;
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("GAME_STREAMING_ASSETS", null);
			Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", null);
			Environment.SetEnvironmentVariable("GAME_JOYSTICKS", null);
			Directory.Delete(Root, true);
		}
	}
}
