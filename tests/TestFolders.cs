using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Points the game's streaming assets and persistent data at fresh temporary folders for one test.
	/// </summary>
	public sealed class TestFolders : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		public string StreamingAssets => Path.Combine(Root, "StreamingAssets");
		public string PersistentData => Path.Combine(Root, "PersistentData");

		public TestFolders()
		{
			Directory.CreateDirectory(StreamingAssets);
			Directory.CreateDirectory(PersistentData);
			Environment.SetEnvironmentVariable("GAME_STREAMING_ASSETS", StreamingAssets);
			Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", PersistentData);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("GAME_STREAMING_ASSETS", null);
			Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", null);
			Directory.Delete(Root, true);
		}
	}
}
