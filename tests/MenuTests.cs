/*
 * Runs the game with TestFolders giving each test fresh data folders, feeds it typed commands
 * through GameProcess.Run, and checks the text it returns. Each "dump" command writes a frame
 * report with the state, texts, images and actors, so several tests split the output on "\nframe
 * ": index 0 holds what came before the first dump and index n holds the nth dump. Pads and
 * displays are chosen through environment variables set before a run. The save test also drives
 * the game's SaveGame statics in this process, writing a save before the run and reading it back
 * afterwards.
 */
using System;
using System.IO;
using Butcher.Game;
using Butcher.Game.Level;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Start, menus, settings, controls, save game, pause and the debug overlay, driven through the
	/// game's menu with typed commands.
	/// </summary>
	public class MenuTests
	{
		/// <summary>
		/// The prefix waits out the intro, taps Return, then waits again, so the commands that
		/// follow start at the main menu.
		/// </summary>
		private static readonly string[] boot = { "wait 30", "tap Return", "wait 30" };

		/// <summary>
		/// Returns a new array with the boot prefix first and the given commands after it, leaving
		/// boot unchanged. For example, Boot("dump") gives four commands, with dump last.
		/// </summary>
		private static string[] Boot(params string[] commands)
		{
			string[] all = new string[boot.Length + commands.Length];
			boot.CopyTo(all, 0);
			commands.CopyTo(all, boot.Length);
			return all;
		}

		[Fact]
		public void StartRunsTheIntroThenShowsTheMainMenu()
		{
			using (var folders = new TestFolders())
			{
				// The first dump comes before Return and the second after it, so INIT must appear
				// before MAIN_MENU in the output.
				string screen = GameProcess.Run(folders, "wait 30", "dump", "tap Return", "wait 30", "dump");
				int menu = screen.IndexOf("state MAIN_MENU", StringComparison.Ordinal);
				Assert.InRange(screen.IndexOf("state INIT", StringComparison.Ordinal), 0, menu);
				Assert.Contains("Running level: menu_demo", screen);
				// Substring(menu) limits the search to the dump after the menu appears; it throws
				// if MAIN_MENU never shows up (index -1).
				Assert.Contains("text: NEW GAME", screen.Substring(menu));
				Assert.Contains("text: QUIT", screen.Substring(menu));
				Assert.DoesNotContain("[exception]", screen);
			}
		}

		[Fact]
		public void KeysAndAPadMoveTheSelectionSubmitOpensAPageAndCancelGoesBack()
		{
			using (var folders = new TestFolders())
			{
				// A single name puts the pad in slot one, which "axis j1_y" and Joystick1Button0
				// address; TestFolders.Dispose clears the variable.
				Environment.SetEnvironmentVariable("GAME_JOYSTICKS", "Test Pad");
				string screen = GameProcess.Run(folders, Boot(
					"tap DownArrow", "tap DownArrow", "tap DownArrow", "tap DownArrow", "dump",
					"tap Return", "wait 2", "dump",
					"tap Escape", "wait 2", "dump",
					"axis j1_y 1", "wait 2", "axis j1_y 0", "tap Joystick1Button0", "wait 2", "dump"));
				// frames[1]: four DownArrows land on OPTIONS; frames[2]: Return opened the options
				// page with VIDEO selected; frames[3]: Escape went back with OPTIONS still
				// selected; frames[4]: the pad's axis moved the selection and its button 0
				// submitted.
				string[] frames = screen.Split("\nframe ");
				Assert.Contains("selected: Options \"OPTIONS\"", frames[1]);
				Assert.Contains("text: AUDIO", frames[2]);
				Assert.Contains("selected: Video \"VIDEO\"", frames[2]);
				Assert.Contains("text: NEW GAME", frames[3]);
				Assert.Contains("selected: Options \"OPTIONS\"", frames[3]);
				Assert.Contains("text: GAMEPAD ACTIONS", frames[4]);
			}
		}

		[Fact]
		public void APadPluggedInTheSecondSlotGoesBackInTheMenu()
		{
			using (var folders = new TestFolders())
			{
				// The leading ";" leaves slot one empty, so the pad sits in slot two and
				// Joystick2Button1 is its cancel button.
				Environment.SetEnvironmentVariable("GAME_JOYSTICKS", ";Test Pad");
				string screen = GameProcess.Run(folders, Boot("click OPTIONS", "wait 2", "tap Joystick2Button1", "wait 2", "dump"));
				Assert.Contains("text: NEW GAME", screen);
				Assert.Contains("selected: Options \"OPTIONS\"", screen);
			}
		}

		[Fact]
		public void AnOptionChangedInTheMenuIsSavedAndShownAtTheNextStart()
		{
			using (var folders = new TestFolders())
			{
				// Two displays let the DISPLAY option switch to the second one; Dispose does not
				// clear this variable, so the finally does.
				Environment.SetEnvironmentVariable("GAME_DISPLAYS", "2");
				string video;
				try
				{
					// DownArrow on the audio page moves to music volume and LeftArrow lowers it;
					// the two RESOLUTION clicks step the resolution before WINDOWED and DISPLAY.
					video = GameProcess.Run(folders, Boot("click OPTIONS", "wait 2", "click AUDIO", "wait 2", "tap DownArrow", "tap LeftArrow", "wait 2",
						"tap Escape", "wait 2", "click VIDEO", "wait 2", "click RESOLUTION", "click RESOLUTION", "click WINDOWED", "click DISPLAY", "wait 2", "dump"));
				}
				finally
				{
					Environment.SetEnvironmentVariable("GAME_DISPLAYS", null);
				}
				// The settings file is read after the game process has ended, so this checks what
				// was written to disk.
				Assert.Contains("\"musicVolume\": \"0.65\"", File.ReadAllText(Path.Combine(folders.PersistentData, "settings.json")));
				// Windowed keeps the resolution chosen before it; the second display is activated.
				Assert.Contains("screen 1600x900 windowed, active displays 0 1\n", video);
				// A dump lists each label followed by its value, so the label and value must sit
				// on adjacent lines.
				Assert.Contains("text: RESOLUTION\ntext: 1600X900@60\ntext: DISPLAY\ntext: 1\n", video);

				// The same folders are reused, so the second start reads the settings.json written
				// by the first.
				string screen = GameProcess.Run(folders, Boot("click OPTIONS", "wait 2", "click AUDIO", "wait 2", "dump"));
				Assert.Contains("text: MUSIC VOLUME\ntext: 65\n", screen);
			}
		}

		[Fact]
		public void ProbedKeysAreStoredAndGamepadMappingsAreReadAndWritten()
		{
			using (var folders = new TestFolders())
			{
				// The game finds the mapping by pad name and platform; the test later expects it
				// to keep the "a" entry and add the calibration result.
				string mapping = Path.Combine(folders.StreamingAssets, "Game", "Joysticks", "Test Pad-LinuxPlayer.json");
				File.WriteAllText(mapping, "{\"a\": \"JoystickButton10\"}");
				Environment.SetEnvironmentVariable("GAME_JOYSTICKS", "Test Pad");
				string screen;
				try
				{
					// The JUMP probe takes LeftShift held with K as one binding. FIRE pressed with
					// button 10 shows A through the mapping. Button 6, held during calibration, is
					// stored as ignored input.
					screen = GameProcess.Run(folders, Boot(
						"click CONTROLS", "wait 2", "click KEYBOARD MOVEMENT", "wait 2", "click JUMP", "wait 2",
						"press LeftShift", "wait 2", "press K", "wait 2", "release K", "release LeftShift", "wait 2", "dump",
						"tap Escape", "wait 2", "click GAMEPAD ACTIONS", "wait 2", "click FIRE", "wait 2",
						"press Joystick1Button10", "wait 2", "release Joystick1Button10", "wait 2", "dump",
						"tap Escape", "wait 2", "click CALIBRATE GAMEPAD", "wait 2",
						"press Joystick1Button6", "tap Return", "wait 2", "release Joystick1Button6", "wait 2", "tap Return", "wait 2"));
				}
				finally
				{
					Environment.SetEnvironmentVariable("GAME_JOYSTICKS", null);
				}
				Assert.Contains("Custom gamepad mapping loaded: Joysticks/Test Pad-LinuxPlayer", screen);
				Assert.Contains("text: JUMP\ntext: LEFTSHIFT+K\n", screen);
				Assert.Contains("text: FIRE\ntext: A\n", screen);

				string settings = File.ReadAllText(Path.Combine(folders.PersistentData, "settings.json"));
				Assert.Contains("\"playerJump\": \"LeftShift+K\"", settings);
				Assert.Contains("\"player1Fire\": \"BtnA\"", settings);
				string saved = File.ReadAllText(mapping);
				Assert.Contains("\"a\": \"JoystickButton10\"", saved);
				Assert.Contains("\"ignoredInput\": \"JoystickButton6\"", saved);
			}
		}

		[Fact]
		public void EscapeDuringAKeyProbeKeepsTheOldBinding()
		{
			using (var folders = new TestFolders())
			{
				// Escape here only cancels the JUMP probe, so the K pressed afterwards must not be
				// bound.
				string screen = GameProcess.Run(folders, Boot(
					"click CONTROLS", "wait 2", "click KEYBOARD MOVEMENT", "wait 2", "click JUMP", "wait 2",
					"tap Escape", "wait 2", "press K", "wait 2", "release K", "wait 2", "dump"));
				// The first Escape ends only the probe: the page stays and K is not taken.
				Assert.Contains("text: JUMP\ntext: W\n", screen);
				Assert.Contains("selected: Jump \"JUMP\"", screen);
				// No settings.json means that neither the cancelled probe nor anything else wrote
				// settings.
				Assert.False(File.Exists(Path.Combine(folders.PersistentData, "settings.json")));
			}
		}

		[Fact]
		public void TheSaveFileKeepsProgressSkullsStatsAndRecordsAndSlotsSwitch()
		{
			using (var folders = new TestFolders())
			{
				// A save written by the game's own SaveGame, as a finished gate1 leaves it.
				// Only the LIVE context writes; a game run earlier in this test process may have left another.
				Guid skull = Guid.NewGuid();
				// InitCrypto comes before Load and Save; the LIVE context and slot 0 make this
				// save the one that the game run reads.
				SaveGame.InitCrypto();
				SaveGame.SetSaveContext(SaveContextMode.LIVE);
				SaveGame.SetSlot(0);
				SaveGame.Load();
				SaveGame.saveData.currentLevel = "gate1";
				SaveGame.saveData.CompleteHideout("gate");
				SaveGame.saveData.TakeSkull(skull);
				SaveGame.saveData.GetLevelStats(GamePackage.baseGame, "gate1").kills = 12;
				SaveGame.saveData.SetLevelScore(GamePackage.baseGame, "gate1", 61234);
				SaveGame.Save();
				// The current slot's marker gets a sprite, so that the dump shows it.
				File.AppendAllText(Path.Combine(folders.StreamingAssets, "Game", "Levels", "menu.py"),
					"\nmark = Sprite.Create(Texture2D(1, 1), Rect(0, 0, 1, 1), Vector2.zero)\nmark.name = 'current slot'\n" +
					"for slot in saves_page.GetComponentsInChildren[SaveButton](True):\n\tslot.transform.Find('Selected').GetComponent[Image]().sprite = mark\n");

				// The sequence checks five screens in turn: the menu with CONTINUE, the slot list,
				// a switch to the second slot (an empty one, so CONTINUE disappears), a switch
				// back to the first slot, and then CONTINUE into the level.
				string screen = GameProcess.Run(folders, Boot(
					"dump",
					"click SAVE SLOTS", "wait 2", "dump", "tap DownArrow", "tap Return", "wait 2", "dump",
					"click SAVE SLOTS", "wait 2", "tap Return", "wait 2", "dump",
					"click CONTINUE", "wait 30", "tap Return", "wait 30", "dump"));
				string[] frames = screen.Split("\nframe ");
				Assert.DoesNotContain("can't be loaded: Value cannot be null", screen);
				Assert.Contains("text: CONTINUE", frames[1]);
				// Splitting gives exactly two parts only when the marker occurs once, so only one
				// slot is shown as current.
				Assert.Equal(2, frames[2].Split("image: current slot\n").Length);
				Assert.DoesNotContain("text: CONTINUE", frames[3]);
				Assert.Contains("text: CONTINUE", frames[4]);
				Assert.Contains("state GAME", frames[5]);

				// The game has read the save and written it again at the level start.
				XMLSaveData back = SaveGame.Load(0);
				Assert.Equal("gate1", back.currentLevel);
				Assert.True(back.IsHideoutCompleted("gate"));
				Assert.True(back.IsSkullTaken(skull));
				Assert.Equal(1, back.GetSkullsAmount());
				Assert.Equal(12, back.GetLevelStats(GamePackage.baseGame, "gate1").kills);
				Assert.Equal(61234, back.GetLevelScore(GamePackage.baseGame, "gate1"));
				Assert.True(File.Exists(Path.Combine(folders.PersistentData, "slot1-save.bin")));
			}
		}

		[Fact]
		public void AnUnreadableSaveIsKeptAsBackupAndTheGameStartsAfresh()
		{
			using (var folders = new TestFolders())
			{
				string save = Path.Combine(folders.PersistentData, "default-save.bin");
				// These bytes are not a save the game can read, which forces the load error path.
				File.WriteAllBytes(save, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 });

				string screen = GameProcess.Run(folders, Boot("dump"));
				Assert.Contains("[error] Game can't be loaded", screen);
				Assert.Contains("Made a backup", screen);
				// The backup keeps the save's name, adds a suffix and ends in .bak, so a wildcard
				// matches it.
				Assert.NotEmpty(Directory.GetFiles(folders.PersistentData, "default-save.bin_*.bak"));
				Assert.Contains("text: NEW GAME", screen);
				Assert.DoesNotContain("text: CONTINUE", screen);
			}
		}

		[Fact]
		public void EscapeInALevelPausesTheGameUntilResumeAndQuitGoesToTheMenu()
		{
			using (var folders = new TestFolders())
			{
				// The first two dumps come 30 frames apart while paused; Return activates the
				// selected RESUME; the last dump follows QUIT TO MENU.
				string screen = GameProcess.Run(folders, Boot(
					"click GENERATED ARENA", "wait 30",
					"tap Escape", "wait 2", "dump", "wait 30", "dump",
					"tap Return", "wait 30", "dump",
					"tap Escape", "wait 2", "click QUIT TO MENU", "wait 5", "dump"));
				string[] frames = screen.Split("\nframe ");
				Assert.Contains("text: PAUSED", frames[1]);
				Assert.Contains("selected: Resume \"RESUME\"", frames[1]);
				Assert.Contains("actor Player", frames[1]);
				// Equal actor reports while paused show that nothing moved; the differing report
				// after Resume shows that the game runs again.
				Assert.Equal(Actors(frames[1]), Actors(frames[2]));
				Assert.DoesNotContain("text: PAUSED", frames[3]);
				Assert.NotEqual(Actors(frames[2]), Actors(frames[3]));
				Assert.Contains("state MAIN_MENU", frames[4]);
			}
		}

		/// <summary>
		/// Returns everything from the first "actor " to the end of the frame. It throws if the
		/// frame has no actor, because IndexOf then returns -1.
		/// </summary>
		private static string Actors(string frame)
		{
			return frame.Substring(frame.IndexOf("actor ", StringComparison.Ordinal));
		}

		[Fact]
		public void TheDebugSettingShowsTheOverlay()
		{
			using (var folders = new TestFolders())
			{
				string screen = GameProcess.Run(folders, Boot(
					"click OPTIONS", "wait 2", "click GAMEPLAY", "wait 2", "dump",
					"click DEBUG INFO", "wait 30", "dump"));
				string[] frames = screen.Split("\nframe ");
				// LIVE is the overlay's save-context field, so its absence before DEBUG INFO is
				// clicked means the overlay is hidden.
				Assert.DoesNotContain("text: LIVE", frames[1]);
				// Frames per second, memory in MB, cursor, save context, level and game time, circuit calls.
				Assert.Matches(@"text: BACK\ntext: \d+\.\d\d\ntext: \d+\ntext: \d+\ntext: False\ntext: LIVE\ntext: 00:00:\d\d\ntext: 00:00:\d\d\ntext: 0/0\n", frames[2]);
			}
		}
	}
}
