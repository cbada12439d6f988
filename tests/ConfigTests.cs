/*
 * Sets two Config values, checks that settings.json in the test's persistent-data folder holds
 * only changed settings, and that Config.Load reads them back.
 */
using System.IO;
using Butcher.Game;
using Xunit;

namespace Game.Tests
{
	public class ConfigTests
	{
		[Fact]
		public void ChangedSettingsAreSavedAndReadBack()
		{
			using (var folders = new TestFolders())
			{
				string file = Path.Combine(folders.PersistentData, "settings.json");
				Config.musicVolume.Value = 0.25f;
				Config.crtEffect.Value = true;

				string saved = File.ReadAllText(file);
				Assert.Contains("musicVolume", saved);
				Assert.Contains("crtEffect", saved);
				// A setting left at its default is expected not to be written.
				Assert.DoesNotContain("audioVolume", saved);

				// Back to the defaults in memory only, as at the next start, then loaded from the file.
				File.Copy(file, file + ".keep");
				Config.musicVolume.Value = 0.7f;
				Config.crtEffect.Value = false;
				// With every changed value back at its default, the file is expected to be gone.
				Assert.False(File.Exists(file));
				File.Move(file + ".keep", file);

				Config.Load();
				Assert.Equal(0.25f, Config.musicVolume.Value);
				Assert.True(Config.crtEffect.Value);

				// Config is static, so later tests start from these defaults.
				Config.musicVolume.Value = 0.7f;
				Config.crtEffect.Value = false;
			}
		}
	}
}
