using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	public class EditorTests
	{
		/// <summary>From the start to the editor through the main menu's LEVEL EDITOR entry.</summary>
		private static readonly string[] OpenEditor = { "wait 30", "tap Return", "wait 60", "click Level editor", "wait 10" };

		/// <summary>In the file panel: makes the user-content package mypkg and saves the open level in it as name.</summary>
		private static string[] CreatePackageAndSave(string name)
		{
			return new[] { "click File", "wait 2", "set 2 mypkg", "click Create", "wait 2", "set 3 " + name, "click Save", "wait 2" };
		}

		private static string Run(TestFolders folders, params IEnumerable<string>[] parts)
		{
			return GameProcess.Run(folders, parts.SelectMany(p => p).ToArray());
		}

		/// <summary>The output of each dump command, in order (each starts with its "frame" line).</summary>
		private static string[] Dumps(string output)
		{
			return Regex.Split(output, @"^(?=frame \d+, state )", RegexOptions.Multiline).Skip(1).ToArray();
		}

		private static int Count(string text, string part)
		{
			return Regex.Matches(text, Regex.Escape(part)).Count;
		}

		private static string Levels(TestFolders folders)
		{
			return Path.Combine(folders.StreamingAssets, "Game", "UserContent", "mypkg", "Levels");
		}

		[Fact]
		public void FilePanelSavesWithBackupExportsPngAndPlaysFromTheEditor()
		{
			using (var folders = new TestFolders())
			{
				string output = Run(folders, OpenEditor, CreatePackageAndSave("lvl1"),
					new[] { "click Save", "wait 2", "click PNG", "wait 2", "tap F2", "wait 30", "dump", "tap F2", "wait 30", "dump",
						"click File", "wait 2", "set 4 Levels", "wait 70", "dump", "set 4 lvl", "wait 70", "dump" });

				Assert.DoesNotContain("[exception]", output);
				Assert.True(File.Exists(Path.Combine(Levels(folders), "lvl1.blv")));
				Assert.True(File.Exists(Path.Combine(folders.PersistentData, "LevelsBackup", "UserContent_mypkg_lvl1.bak")));
				byte[] png = File.ReadAllBytes(Path.Combine(Levels(folders), "lvl1.png"));
				Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());

				string[] dumps = Dumps(output);
				Assert.Contains("Save context mode: EDITOR", output);
				Assert.DoesNotContain("gui Button \"Waypoints\"", dumps[0]);
				Assert.Contains("gui Button \"Waypoints\"", dumps[1]);
				Assert.Contains("gui Button \"Return from play.\"", dumps[1]);
				// The filter narrows the list by level name, not by the folder the levels are in.
				Assert.Equal(new[] { 0, 1 }, dumps.Skip(2).Select(d => Count(d, "\"lvl1\"")).ToArray());
			}
		}

		[Fact]
		public void F2InAUserContentLevelOpensTheEditorWhosePanelsDrawAndTakeInput()
		{
			using (var folders = new TestFolders())
			{
				string output = Run(folders, OpenEditor, CreatePackageAndSave("lvl1"),
					new[] { "click Exit", "wait 2", "click Yes", "wait 30", "click LEVEL BROWSER", "wait 10", "tap RightArrow", "wait 5",
						"click lvl1", "wait 5", "click CASUAL", "wait 30", "dump", "tap F2", "wait 10",
						"click General", "wait 2", "dump", "click Tile Maps", "wait 2", "dump", "click Textures", "wait 2", "dump",
						"click Waypoints", "wait 2", "click GROUND", "wait 2", "click FLYING", "wait 2", "dump",
						"click Lighting", "wait 2", "set 2 lamp", "dump", "set 7 64", "wait 2", "click General", "wait 2", "dump" });

				Assert.DoesNotContain("[exception]", output);
				string[] dumps = Dumps(output);
				Assert.Equal(7, dumps.Length);
				Assert.Contains("Running level: lvl1", output);
				Assert.DoesNotContain("gui Button \"File\"", dumps[0]);
				Assert.Contains("gui Toggle #2 \"is gate\"", dumps[1]);
				Assert.Contains("gui Button \"Debug tilemap\"", dumps[2]);
				Assert.Contains("gui Toggle #15 \"Foreground\" = True", dumps[3]);
				Assert.Contains("gui Button \"FLYING\"", dumps[4]);
				Assert.DoesNotContain("gui Button \"GROUND\"", dumps[4]);
				Assert.Contains("gui TextField #2 \"\" = lamp", dumps[5]);
				// A new light's intensity of 2 is within the intensity field's range, so the field keeps it.
				Assert.Contains("gui TextField #4 \"\" = 2", dumps[5]);
				// The radius typed in Lighting stays there: the sky colour's G (same number field index) keeps its value.
				Assert.Contains("gui TextField #5 \"\" = 0.1", dumps[6]);
			}
		}

		/// <summary>
		/// Two FLYING waypoints are placed (Ctrl) and connected (Shift) in the waypoint panel and saved;
		/// a third is added, then the level is loaded back and saved again. The saved groups (GROUND, FLYING, SPECIAL_ENEMY)
		/// hold 0, the two linked to each other, and 0 nodes, and the file LevelIO read gives the same.
		/// </summary>
		[Fact]
		public void WaypointsPlacedInTheEditorAreSavedAndReadBackByLevelIO()
		{
			using (var folders = new TestFolders())
			{
				string output = Run(folders, OpenEditor,
					new[] { "click Waypoints", "wait 2", "click GROUND", "wait 2", "click FLYING", "wait 2",
						"press LeftControl", "mouse 700 400 0 down", "mouse 700 400 0 up", "mouse 800 400 0 down", "mouse 800 400 0 up", "release LeftControl",
						"wait 2", "press LeftShift", "mouse 700 400 0 down", "mouse 700 400 0 up", "mouse 800 400 0 down", "mouse 800 400 0 up", "release LeftShift", "wait 2" },
					CreatePackageAndSave("wp"),
					new[] { "click Waypoints", "wait 2", "press LeftControl", "mouse 900 400 0 down", "mouse 900 400 0 up", "release LeftControl", "wait 2",
						"click File", "wait 2", "click wp", "wait 2", "click Load", "wait 2", "click Yes", "wait 3", "set 3 wp2", "click Save", "wait 3" });

				Assert.DoesNotContain("[exception]", output);
				byte[] saved = Unzip(Path.Combine(Levels(folders), "wp.blv"));
				byte[] readBack = Unzip(Path.Combine(Levels(folders), "wp2.blv"));
				Assert.Equal(saved, readBack);

				// GROUND: 0 nodes; FLYING: 2 nodes, each linked to the other; SPECIAL_ENEMY: 0 nodes.
				int at = FindTwoNodeGroups(saved, 0, 1, 1, 1, 0, 0);
				Assert.Equal(25f, BitConverter.ToSingle(saved, at + 16) - BitConverter.ToSingle(saved, at + 8));
				Assert.Equal(BitConverter.ToSingle(saved, at + 12), BitConverter.ToSingle(saved, at + 20));
			}
		}

		/// <summary>
		/// Where the only run of ints "before (if given), 2, (4 floats), after..." starts in the level data: a group
		/// of two nodes (WaypointGroup.Save: count, positions, then each node's link count and targets).
		/// </summary>
		private static int FindTwoNodeGroups(byte[] data, int? before, params int[] after)
		{
			List<int> found = new List<int>();
			for (int i = 0; i + 24 + after.Length * 4 <= data.Length; i++)
			{
				if ((before == null || Int(data, i) == before) && Int(data, i + 4) == 2
					&& after.Select((value, n) => Int(data, i + 24 + n * 4) == value).All(match => match))
				{
					found.Add(i);
				}
			}
			Assert.Single(found);
			return found[0];
		}

		private static int Int(byte[] bytes, int at)
		{
			return BitConverter.ToInt32(bytes, at);
		}

		/// <summary>
		/// Three GROUND nodes: A to B one way, B and C both ways, then C deleted. A keeps its link to B,
		/// B has none left.
		/// </summary>
		[Fact]
		public void WaypointLinksAreOneWayOrBothWaysAndDeletingANodeUnlinksIt()
		{
			using (var folders = new TestFolders())
			{
				string output = Run(folders, OpenEditor,
					new[] { "click Waypoints", "wait 2", "press LeftControl", "mouse 700 400 0 down", "mouse 700 400 0 up",
						"mouse 800 400 0 down", "mouse 800 400 0 up", "mouse 900 400 0 down", "mouse 900 400 0 up", "release LeftControl", "wait 2",
						"click One-way connect", "wait 2", "press LeftShift", "mouse 700 400 0 down", "mouse 700 400 0 up",
						"mouse 800 400 0 down", "mouse 800 400 0 up", "release LeftShift", "wait 2",
						"click One-way connect", "wait 2", "press LeftShift", "mouse 800 400 0 down", "mouse 800 400 0 up",
						"mouse 900 400 0 down", "mouse 900 400 0 up", "release LeftShift", "wait 2",
						"press LeftAlt", "mouse 900 400 0 down", "mouse 900 400 0 up", "release LeftAlt", "wait 2" },
					CreatePackageAndSave("wp"));

				Assert.DoesNotContain("[exception]", output);
				byte[] saved = Unzip(Path.Combine(Levels(folders), "wp.blv"));
				// GROUND (after the lights): 2 nodes, A -> [B], B -> []; FLYING and SPECIAL_ENEMY: 0 nodes.
				FindTwoNodeGroups(saved, null, 1, 1, 0, 0, 0);
			}
		}

		private static byte[] Unzip(string path)
		{
			using (var file = File.OpenRead(path))
			using (var gzip = new GZipStream(file, CompressionMode.Decompress))
			using (var memory = new MemoryStream())
			{
				gzip.CopyTo(memory);
				return memory.ToArray();
			}
		}

		[Fact]
		public void ScriptPanelPlacesDeletesUndoesAndClonesNotes()
		{
			using (var folders = new TestFolders())
			{
				// Ctrl and a left click on the workspace open the creation menu; the note lands up and left of the click.
				string output = Run(folders, OpenEditor,
					new[] { "click Script", "wait 2", "press LeftControl", "mouse 700 360 0 down", "mouse 700 360 0 up", "release LeftControl", "wait 2",
						"click Note", "wait 2", "mouse 650 420 0 down", "mouse 650 420 0 up", "wait 2", "set 2 hello", "wait 20", "dump",
						"click Delete node", "wait 20", "dump", "click Undo", "wait 2", "dump", "click Clone", "wait 20", "dump" });

				Assert.DoesNotContain("[exception]", output);
				string[] dumps = Dumps(output);
				Assert.Equal(new[] { 1, 0, 1, 2 }, dumps.Select(d => Count(d, "gui Label \"hello\"")).ToArray());
			}
		}

		/// <summary>The undo history is shared with the level: a script step is undone from another panel too.</summary>
		[Fact]
		public void AScriptStepIsUndoneAfterLeavingTheScriptPanel()
		{
			using (var folders = new TestFolders())
			{
				string output = Run(folders, OpenEditor,
					new[] { "click Script", "wait 2", "press LeftControl", "mouse 700 360 0 down", "mouse 700 360 0 up", "release LeftControl", "wait 2",
						"click Note", "wait 2", "dump", "click File", "wait 2", "click Undo", "wait 2", "click Script", "wait 2", "dump" });

				Assert.DoesNotContain("[exception]", output);
				string[] dumps = Dumps(output);
				Assert.Equal(new[] { 1, 0 }, dumps.Select(d => Count(d, "gui Label \"Note:\"")).ToArray());
			}
		}

		[Fact]
		public void UploadedPackageIsInTheWorkshopAndInTheLevelBrowser()
		{
			using (var folders = new TestFolders())
			{
				string output = Run(folders, OpenEditor, CreatePackageAndSave("lvl1"),
					new[] { "click Submit selected package", "wait 3", "set 6 My package", "click Upload as new item", "wait 5", "dump",
						"click OK", "wait 2", "click Exit", "wait 2", "click Yes", "wait 30",
						"click LEVEL BROWSER", "wait 10", "tap RightArrow", "wait 5", "tap RightArrow", "wait 5", "dump" });

				Assert.DoesNotContain("[exception]", output);
				string[] dumps = Dumps(output);
				Assert.Contains("gui Label \"Level package updated!\"", dumps[0]);
				string item = Path.Combine(folders.PersistentData, "Steam", "Workshop", "1");
				Assert.True(File.Exists(Path.Combine(item, "Levels", "lvl1.blv")));
				Assert.Contains("<title>My package</title>", File.ReadAllText(Path.Combine(item, "item.xml")));
				Assert.Contains("text: My package", dumps[1]);
			}
		}

		[Fact]
		public void PlayingANamelessLevelAndSavingABadNameAreRefused()
		{
			using (var folders = new TestFolders())
			{
				string output = Run(folders, OpenEditor, new[] { "tap F2", "wait 3", "dump", "click OK", "wait 2" },
					new[] { "click File", "wait 2", "set 2 mypkg", "click Create", "wait 2", "set 3 bad name", "click Save", "wait 3", "dump" });

				string[] dumps = Dumps(output);
				Assert.Contains("gui Label \"Error: Please save the level before playing it.\"", dumps[0]);
				Assert.Contains("gui Label \"Error: Invalid level name\"", dumps[1]);
				Assert.Empty(Directory.GetFiles(Levels(folders)));
			}
		}

		/// <summary>
		/// A spawner placed at (12, 8), undone and redone, is picked again (within the square root of 8 units),
		/// made a Starter and cloned at (40, 8) as a Not; the Starter is connected to the Not and saved, then dragged
		/// 20 units right, and the Not Alt-clicked away and saved again.
		/// </summary>
		[Fact]
		public void PlacedSpawnersAreUndoneRedonePickedConnectedMovedAndDeleted()
		{
			using (var folders = new TestFolders())
			{
				string[] pickFirst = { "mouse 690 395 0 down", "mouse 690 395 0 up", "wait 3" };
				string output = Run(folders, OpenEditor,
					new[] { "click Spawn", "wait 2", "press LeftControl", "mouse 700 400 0 down", "mouse 700 400 0 up", "release LeftControl", "wait 3", "dump",
						"click Undo", "wait 3", "dump", "click Redo", "wait 3" }, pickFirst,
					new[] { "dump", "click objects", "wait 2", "click circuit", "wait 2", "click (none)", "wait 2", "click Starter", "wait 2",
						"press LeftControl", "mouse 800 400 0 down", "mouse 800 400 0 up", "release LeftControl", "wait 3", "set 10 second",
						"click Starter", "wait 2", "click Not", "wait 2" }, pickFirst,
					new[] { "click Edit connections", "wait 2", "press LeftControl", "mouse 800 393 0 down", "mouse 800 393 0 up", "release LeftControl", "wait 2",
						"click Edit connections", "wait 2" }, CreatePackageAndSave("sp1"),
					new[] { "click Spawn", "wait 2", "mouse 690 395 0 down", "mouse 770 395", "mouse 770 395 0 up", "wait 2",
						"press LeftAlt", "mouse 800 393 0 down", "mouse 800 393 0 up", "release LeftAlt", "wait 3",
						"click File", "wait 2", "set 3 sp2", "click Save", "wait 3",
						"click Spawn", "wait 2", "set 9 spawner[", "wait 70", "dump" });

				Assert.DoesNotContain("[exception]", output);
				string[] dumps = Dumps(output);
				// An unfinished pattern in the filter is matched as plain text: no spawner is called "spawner[".
				Assert.Equal(new[] { 1, 0, 1, 0 }, dumps.Select(d => Count(d, "gui Label \"New spawner\"")).ToArray());
				Assert.Contains("gui Button \"Init stage.\"", dumps[1]);
				Assert.Contains("gui TextField #10 \"\" = New spawner", dumps[2]);
				string first = Spawner("New spawner", 12f, 8f), moved = Spawner("New spawner", 32f, 8f);
				string sp1 = Text(Path.Combine(Levels(folders), "sp1.blv")), sp2 = Text(Path.Combine(Levels(folders), "sp2.blv"));
				Assert.Contains(first, sp1);
				Assert.Contains("\u0007Starter\u0003Not", sp1);
				Assert.Contains(Spawner("second", 40f, 8f), sp1);
				Assert.Contains(moved, sp2);
				Assert.DoesNotContain(first, sp2);
				Assert.DoesNotContain("second", sp2);
			}
		}

		/// <summary>
		/// A Starter connected to a Not, then made not static, is picked again after the Not: its panel opens.
		/// </summary>
		[Fact]
		public void ASpawnerWithConnectionsMadeNotStaticIsPickedAgain()
		{
			using (var folders = new TestFolders())
			{
				string[] pickFirst = { "mouse 690 395 0 down", "mouse 690 395 0 up", "wait 3" };
				string output = Run(folders, OpenEditor,
					new[] { "click Spawn", "wait 2", "press LeftControl", "mouse 700 400 0 down", "mouse 700 400 0 up", "release LeftControl", "wait 3",
						"click objects", "wait 2", "click circuit", "wait 2", "click (none)", "wait 2", "click Starter", "wait 2",
						"press LeftControl", "mouse 800 400 0 down", "mouse 800 400 0 up", "release LeftControl", "wait 3", "set 10 second",
						"click Starter", "wait 2", "click Not", "wait 2" }, pickFirst,
					new[] { "click Edit connections", "wait 2", "press LeftControl", "mouse 800 393 0 down", "mouse 800 393 0 up", "release LeftControl", "wait 2",
						"click Edit connections", "wait 2" }, pickFirst,
					new[] { "click static", "wait 2", "mouse 800 393 0 down", "mouse 800 393 0 up", "wait 3" }, pickFirst, new[] { "dump" });

				Assert.DoesNotContain("[exception]", output);
				Assert.Contains("gui TextField #10 \"\" = New spawner", Dumps(output)[0]);
				Assert.Contains("gui Toggle #11 \"static\" = False", Dumps(output)[0]);
			}
		}

		/// <summary>
		/// A static Guard renamed just before another is picked is spawned again under its new name a second
		/// later; the other, renamed twice half a second apart, only a second after the second name.
		/// </summary>
		[Fact]
		public void ARenamedStaticSpawnerIsSpawnedAgainOnceASecondAfterItsLastChange()
		{
			using (var folders = new TestFolders())
			{
				string output = Run(folders, OpenEditor,
					new[] { "click Spawn", "wait 2", "press LeftControl", "mouse 700 400 0 down", "mouse 700 400 0 up", "release LeftControl", "wait 3",
						"click objects", "wait 2", "click actors", "wait 2", "click (none)", "wait 2", "click Guard", "wait 2", "click static", "wait 3",
						"press LeftControl", "mouse 800 400 0 down", "mouse 800 400 0 up", "release LeftControl", "wait 3",
						"mouse 690 395 0 down", "mouse 690 395 0 up", "wait 3", "set 10 alpha", "wait 2", "mouse 800 393 0 down", "mouse 800 393 0 up", "wait 90", "dump",
						"set 10 b1", "wait 30", "set 10 b2", "wait 42", "dump", "wait 60", "dump" });

				Assert.DoesNotContain("[exception]", output);
				string[] dumps = Dumps(output);
				Assert.Contains("actor alpha at (12, ", dumps[0]);
				Assert.DoesNotContain("actor b2", dumps[1]);
				Assert.Contains("actor b2 at (40, ", dumps[2]);
			}
		}

		/// <summary>A spawner's name and position as Spawner.Save writes them, read as Latin-1.</summary>
		private static string Spawner(string name, float x, float y)
		{
			return (char)name.Length + name + Encoding.Latin1.GetString(BitConverter.GetBytes(x).Concat(BitConverter.GetBytes(y)).ToArray());
		}

		private static string Text(string level)
		{
			return Encoding.Latin1.GetString(Unzip(level));
		}

		[Fact]
		public void ASecondUploadUpdatesTheSameWorkshopItem()
		{
			using (var folders = new TestFolders())
			{
				string output = Run(folders, OpenEditor, CreatePackageAndSave("lvl1"),
					new[] { "click Submit selected package", "wait 3", "set 6 First", "click Upload as new item", "wait 5", "click OK", "wait 2",
						"click Submit selected package", "wait 3", "dump", "set 6 Second", "click Update existing item", "wait 5" });

				Assert.DoesNotContain("[exception]", output);
				Assert.Contains("gui Button \"Update existing item\"", Dumps(output)[0]);
				string workshop = Path.Combine(folders.PersistentData, "Steam", "Workshop");
				Assert.Equal(new[] { "1" }, Directory.GetDirectories(workshop).Select(Path.GetFileName).ToArray());
				Assert.Contains("<title>Second</title>", File.ReadAllText(Path.Combine(workshop, "1", "item.xml")));
			}
		}
	}
}
