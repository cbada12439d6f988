using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Butcher.Game;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Playing levels: the story's level, its end with the outro and the intermission, level scripts and their
	/// circuits, the level browser with its leaderboard, the generated arena, music and DLC packages.
	/// </summary>
	public class LevelTests
	{
		private static readonly string[] boot = { "wait 30", "tap Return", "wait 30" };

		/// <summary>From the start through NEW GAME, CASUAL, the skipped game intro and the story's
		/// level browser into gate1.</summary>
		private static readonly string[] newGame =
		{
			"wait 30", "tap Return", "wait 30", "click NEW GAME", "wait 5", "click CASUAL", "wait 60", "tap Return", "wait 60", "tap Return", "wait 30",
		};

		private static string[] With(string[] start, params string[] commands)
		{
			return start.Concat(commands).ToArray();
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

		/// <summary>Replaces the level script of gate1 in the test's own copy of the data.</summary>
		private static void WriteGate1Script(TestFolders folders, string script)
		{
			File.WriteAllText(Path.Combine(folders.StreamingAssets, "Game", "Levels", "gate1.py"), script);
		}

		/// <summary>Level-script lines that place a static object of the named prefab through a new
		/// spawner, as a level file's spawner would, and give its circuit element (or the named kind).</summary>
		private const string ElementHelper =
			"from System import Action\n" +
			"level = args[0]\n" +
			"callbacks = args[1]\n" +
			"prefabs = dict((s.name, s) for s in Resources.LoadAll[Spawn](\"\"))\n" +
			"def element(name, x, kind=CircuitElement):\n" +
			"\tspawner = level.levelManager.AddNewSpawner()\n" +
			"\tspawner.name = name\n" +
			"\tspawner.transform.position = Vector3(x, -120, 0)\n" +
			"\tspawner.Prefab = prefabs[name]\n" +
			"\tspawner.Static = True\n" +
			"\treturn spawner.GetStatic[Spawn]().GetComponent[kind]()\n";

		/// <summary>The base level gate1 as plain GZip, as a user-content or workshop package holds it.</summary>
		private static byte[] PlainGate1(TestFolders folders)
		{
			byte[] key = Encoding.ASCII.GetBytes(Butcher.Start.CoreScene.LevelKey);
			using (DES des = DES.Create())
			using (ICryptoTransform decryptor = des.CreateDecryptor(key, key))
			{
				byte[] encrypted = File.ReadAllBytes(Path.Combine(folders.StreamingAssets, "Game", "Levels", "gate1.blv"));
				return decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
			}
		}

		[Fact]
		public void NewGameReadsGate1PlacesThePlayerRunsItsScriptAndShowsTheHud()
		{
			using (var folders = new TestFolders())
			{
				string output = GameProcess.Run(folders, With(newGame, "dump"));

				Assert.DoesNotContain("[exception]", output);
				Assert.Contains("Running level: gate1", output);
				Assert.DoesNotContain("Scripts for gate1 not found", output);
				string screen = Dumps(output).Last();
				Assert.Contains("state GAME", screen);
				Assert.Contains("actor player at (128, -128)", screen);
				Assert.Contains("text: 100\n", screen);
			}
		}

		[Fact]
		public void AParallaxLayerThatIsNotRotatedIsDrawnUnturned()
		{
			using (var folders = new TestFolders())
			{
				WriteGate1Script(folders, "m = LevelManager.Instance.parallax1.GetComponent[Renderer]().sharedMaterial\n" +
					"print(\"parallax sin %g cos %g\" % (m.GetFloat(\"_Sin\"), m.GetFloat(\"_Cos\")))\n");
				string output = GameProcess.Run(folders, newGame);
				Assert.Contains("parallax sin 0 cos 1\n", output);
			}
		}

		/// <summary>
		/// The starter's signal also runs the pump's job to its end; the player walked into the teleport
		/// is pulled in and, at its end, put back at the target by the level script; walked back through
		/// the used teleport, he is not pulled in again.
		/// </summary>
		[Fact]
		public void StarterDelayAndNotPassTheSignalAndThePumpAndTheTeleportRunToTheirEnd()
		{
			using (var folders = new TestFolders())
			{
				WriteGate1Script(folders, ElementHelper +
					"starter = element('Starter', 100)\n" +
					"delay = element('Delay', 150)\n" +
					"inverter = element('Not', 200)\n" +
					"starter.ConnectTo(delay)\n" +
					"delay.ConnectTo(inverter)\n" +
					"pump = element('SmelterPump', 300)\n" +
					"starter.ConnectTo(pump)\n" +
					"pump.GetComponent[EventObject]().On('finished_job', lambda s, d: Debug.Log('pump finished'))\n" +
					"def arrive(s, d):\n" +
					"\tlevel.player.gameObject.SetActive(True)\n" +
					"\tlevel.player.platformer.position = Vector2(400, -128)\n" +
					"teleport = element('Teleport', 200, EventObject)\n" +
					"teleport.On('teleport_end', arrive)\n" +
					"teleport.On('teleport_player_kill', lambda s, d: Debug.Log('teleport kill'))\n" +
					"def show(when):\n" +
					"\tDebug.Log('circuit %s: %s %s %s' % (when, starter.State, delay.State, inverter.State))\n" +
					"def run():\n" +
					"\tshow('at start')\n" +
					"\tyield level.WaitSec(0.5)\n" +
					"\tshow('after 0.5 s')\n" +
					"\tyield level.WaitSec(1)\n" +
					"\tshow('after 1.5 s')\n" +
					"callbacks.start = Action(lambda: level.RunWave('circuit', run()))\n");

				string output = GameProcess.Run(folders, With(newGame, "press D", "wait 100", "release D", "wait 260", "dump", "press A", "wait 250", "release A", "wait 200"));

				Assert.DoesNotContain("[exception]", output);
				Assert.Contains("circuit at start: 0.0 0.0 1.0", output);
				Assert.Contains("circuit after 0.5 s: 1.0 1.0 1.0", output);
				Assert.Contains("circuit after 1.5 s: 1.0 1.0 0.0", output);
				Assert.Contains("pump finished", output);
				Assert.Matches(@"actor player at \(40\d", Dumps(output).Last());
				Assert.Equal(1, Count(output, "teleport kill"));
			}
		}

		/// <summary>
		/// A delay that sends only ON keeps an ON that turned OFF within its wait; a mass spawner matching
		/// whole names spawns each alternative only; a death trigger turned on again counts only the kills
		/// of its new wait; a powered portal whose target is off lets the player walk through; a moving
		/// train car gives its rider its speed toward negative x.
		/// </summary>
		[Fact]
		public void CircuitsAndObjectsActOnlyOnWhatTheirSettingsName()
		{
			using (var folders = new TestFolders())
			{
				WriteGate1Script(folders, ElementHelper +
					"from System.Collections.Generic import Dictionary\n" +
					"def spawner(prefab, name, x, **settings):\n" +
					"\ts = level.levelManager.AddNewSpawner()\n" +
					"\ts.name = name\n" +
					"\ts.transform.position = Vector3(x, -128, 0)\n" +
					"\ts.Prefab = prefabs[prefab]\n" +
					"\td = Dictionary[str, object]()\n" +
					"\tfor k in settings: d[k] = settings[k]\n" +
					"\ts.SetSettings(d)\n" +
					"\treturn s\n" +
					"delay = element('Delay', 150)\n" +
					"inverter = element('Not', 200)\n" +
					"delay.ConnectTo(inverter)\n" +
					"for n in ['bat', 'cat', 'bat2', 'tomcat']:\n" +
					"\tspawner('Corpse', n, 360).onSpawn += (lambda n: lambda s: Debug.Log('spawned ' + n))(n)\n" +
					"mass = element('MassSpawner', 350)\n" +
					"mass.searchExpression = 'bat|cat'\n" +
					"mass.spawnMode = MassSpawner.SpawnMode.ALL_AT_ONCE\n" +
					"victims = [spawner('Guard', 'victim', x).SpawnNow().GetComponent[PlatformerActor]() for x in [300, 320, 340]]\n" +
					"death = element('DeathTrigger', 380)\n" +
					"death.searchExpression = 'victim'\n" +
					"deathOut = element('Not', 390)\n" +
					"death.ConnectTo(deathOut)\n" +
					"spawner('Portal', 'exit', 100, IsReceiver=True).Static = True\n" +
					"entry = spawner('Portal', 'entry', 250, targetPortalName='exit')\n" +
					"entry.Static = True\n" +
					"entry = entry.GetStatic[Spawn]().GetComponent[Portal]()\n" +
					"car = element('TrainCar', 440, TrainCar)\n" +
					"def show(when):\n" +
					"\tDebug.Log('circuit %s: %s %s' % (when, inverter.State, deathOut.State))\n" +
					"def run():\n" +
					"\tentry.UpdateSignal(1.0)\n" +
					"\tdelay.UpdateSignal(1.0)\n" +
					"\tmass.UpdateSignal(1.0)\n" +
					"\tdeath.UpdateSignal(1.0)\n" +
					"\tyield level.WaitSec(0.5)\n" +
					"\tdelay.UpdateSignal(0.0)\n" +
					"\tvictims[0].KillMessage(Vector2(0, 1))\n" +
					"\tvictims[1].KillMessage(Vector2(0, 1))\n" +
					"\tyield level.WaitSec(1)\n" +
					"\tshow('after 1.5 s')\n" +
					"\tdeath.UpdateSignal(0.0)\n" +
					"\tyield level.WaitSec(0.2)\n" +
					"\tdeath.UpdateSignal(1.0)\n" +
					"\tyield level.WaitSec(0.5)\n" +
					"\tshow('after 2.2 s')\n" +
					"\tvictims[2].KillMessage(Vector2(0, 1))\n" +
					"\tyield level.WaitSec(0.5)\n" +
					"\tshow('after 2.7 s')\n" +
					"\tyield level.WaitSec(2.3)\n" +
					"\tlevel.player.platformer.position = Vector2(440, -100)\n" +
					"\tcar.StartMoving()\n" +
					"\tyield level.WaitSec(1)\n" +
					"\tDebug.Log('train car at %.1f, rider speed %.3f' % (car.transform.position.x, level.player.platformer.PlatformVelocity.x))\n" +
					"callbacks.start = Action(lambda: level.RunWave('circuit', run()))\n");

				string output = GameProcess.Run(folders, With(newGame, "wait 10", "press D", "wait 150", "release D", "wait 60", "dump", "wait 240"));

				Assert.DoesNotContain("[exception]", output);
				Assert.Contains("circuit after 1.5 s: 0.0 1.0", output);
				Assert.Contains("spawned bat\n", output);
				Assert.Contains("spawned cat\n", output);
				Assert.DoesNotContain("spawned bat2", output);
				Assert.DoesNotContain("spawned tomcat", output);
				Assert.Contains("circuit after 2.2 s: 0.0 1.0", output);
				Assert.Contains("circuit after 2.7 s: 0.0 0.0", output);
				Assert.Matches(@"actor player at \(2[6-9]\d", Dumps(output)[0]);
				Assert.Matches(@"train car at 43\d\.\d, rider speed -0\.\d*[1-9]", output);
			}
		}

		/// <summary>
		/// gate1's own script ends the story at the exit: the outro rolls the credits and leads to the main
		/// menu, and the completion is saved, so that the save slot shows the game completed and the level
		/// browser offers gate1 at the next start; played from there, it ends with the intermission's stats.
		/// </summary>
		[Fact]
		public void ReachingTheExitEndsTheStoryWithTheOutroAndSavesTheCompletion()
		{
			using (var folders = new TestFolders())
			{
				string output = GameProcess.Run(folders, With(newGame,
					"press D", "wait 330", "release D", "dump", "tap Return", "wait 5", "dump", "wait 60", "dump", "tap Return", "wait 30", "dump"));

				Assert.DoesNotContain("[exception]", output);
				string[] dumps = Dumps(output);
				Assert.Contains("state OUTRO", dumps[0]);
				Assert.Contains("text: CREDITS", dumps[1]);
				string[] scroll = dumps.Skip(1).Take(2).Select(d => Regex.Match(d, @"scroll at y (-?\d+)").Groups[1].Value).ToArray();
				Assert.NotEqual(string.Empty, scroll[0]);
				Assert.NotEqual(scroll[0], scroll[1]);
				Assert.Contains("state MAIN_MENU", dumps[3]);
				Assert.Contains("text: CONTINUE", dumps[3]);

				string next = GameProcess.Run(folders, With(boot, "click SAVE SLOTS", "wait 2", "dump", "click BACK", "wait 2",
					"click LEVEL BROWSER", "wait 5", "click GATE 1", "wait 5", "dump",
					"click CASUAL", "wait 30", "press D", "wait 330", "release D", "dump", "wait 150", "dump"));
				string[] after = Dumps(next);
				Assert.Contains("text: SAVE 1\ntext: 100%\ntext: CASUAL\n", after[0]);
				Assert.DoesNotContain("text: LOCKED", after[1]);
				Assert.Contains("text: SPEEDRUN", after[1]);
				Assert.Contains("text: LEVEL COMPLETED", after[2]);
				Assert.Contains("text: KILLS\ntext: 0\n", after[3]);
				Assert.Contains("text: TIME\ntext: 00:00:0", after[3]);
			}
		}

		[Fact]
		public void ASecretFoundBeforeTheLevelEndIsSavedAsASkull()
		{
			using (var folders = new TestFolders())
			{
				WriteGate1Script(folders,
					"from System import Action, Guid\n" +
					"level = args[0]\n" +
					"callbacks = args[1]\n" +
					"skull = Guid('5a0e8f4c-0000-4000-8000-000000000001')\n" +
					"level.RegisterSecret(skull)\n" +
					"def start():\n" +
					"\tlevel.ResolveSecret(skull)\n" +
					"\tlevel.NextLevel('gate1')\n" +
					"if not SaveGame.saveData.GetLevelStats(LevelIO.Package, LevelIO.LevelName).completed:\n" +
					"\tcallbacks.start = Action(start)\n");

				GameProcess.Run(folders, With(newGame,
					"wait 30", "tap Return", "wait 5", "tap Return", "wait 5", "tap Return", "wait 5", "tap Return", "wait 30", "tap Return", "wait 30"));
				string output = GameProcess.Run(folders, With(boot, "click LEVEL BROWSER", "wait 5", "dump"));

				Assert.DoesNotContain("[exception]", output);
				Assert.Contains("text: SKULLS: 1/35", Dumps(output).Last());
			}
		}

		[Fact]
		public void TheLevelApiPlacesAWaveCountsSecretsAndAnnouncesTheArena()
		{
			using (var folders = new TestFolders())
			{
				WriteGate1Script(folders,
					"from System import Action, Array, Guid\n" +
					"level = args[0]\n" +
					"callbacks = args[1]\n" +
					"guard = level.levelManager.AddNewSpawner()\n" +
					"guard.name = 'guard'\n" +
					"guard.transform.position = Vector3(300, -112, 0)\n" +
					"guard.Prefab = [s for s in Resources.LoadAll[Spawn]('') if s.name == 'Guard'][0]\n" +
					"secret = Guid.NewGuid()\n" +
					"level.RegisterSecret(secret)\n" +
					"level.RegisterSecret(Guid.NewGuid())\n" +
					"def wave():\n" +
					"\tlevel.StartArena()\n" +
					"\tyield level.WaitSec(1)\n" +
					"\tyield level.SpawnAllTimed(Array[Spawner]([level.spawners.Find('guard')]), 0.5)\n" +
					"\tlevel.ResolveSecret(secret)\n" +
					"\tDebug.Log('secrets %d of %d' % (ScriptEnvironment.secretsResolved, level.TotalSecretsCount))\n" +
					"callbacks.start = Action(lambda: level.RunWave('first wave', wave()))\n");

				string output = GameProcess.Run(folders, With(newGame, "dump", "wait 120", "dump"));

				Assert.DoesNotContain("[exception]", output);
				string[] dumps = Dumps(output);
				Assert.Contains("EXTERMINATION", dumps[dumps.Length - 2]);
				Assert.Contains("first wave finished.", output);
				Assert.Contains("secrets 1 of 2", output);
				Assert.Contains("secret</color> (1/2)", dumps.Last());
				Assert.DoesNotContain("actor guard", dumps[dumps.Length - 2]);
				Assert.Contains("actor guard at (300, -128)", dumps.Last());
			}
		}

		/// <summary>
		/// A locked level is refused and a user-content level is played; a broken level file, clicked,
		/// ends only its own start: the exception is logged and the game goes on.
		/// </summary>
		[Fact]
		public void TheBrowserRefusesALockedLevelAndPlaysAUserContentLevel()
		{
			using (var folders = new TestFolders())
			{
				string levels = Path.Combine(folders.StreamingAssets, "Game", "UserContent", "mypkg", "Levels");
				Directory.CreateDirectory(levels);
				File.WriteAllBytes(Path.Combine(levels, "room.blv"), PlainGate1(folders));
				File.WriteAllBytes(Path.Combine(levels, "broken.blv"), new byte[] { 1, 2, 3 });

				string output = GameProcess.Run(folders, With(boot,
					"click LEVEL BROWSER", "wait 5", "click GATE 1", "wait 5", "dump",
					"tap RightArrow", "wait 5", "dump", "click room", "wait 5", "click CASUAL", "wait 30", "dump",
					"tap Escape", "wait 2", "click QUIT TO MENU", "wait 5", "click LEVEL BROWSER", "wait 5", "click broken", "wait 5", "click CASUAL", "wait 5",
					"tap Escape", "wait 2", "dump"));

				Assert.Equal(1, Count(output, "[exception]"));
				Assert.Contains("[exception] ICSharpCode.SharpZipLib.GZip.GZipException", output);
				string[] dumps = Dumps(output);
				Assert.Contains("text: LOCKED", dumps[0]);
				Assert.DoesNotContain("text: CASUAL", dumps[0]);
				Assert.Contains("text: UserContent/mypkg\ntext: broken\ntext: room\n", dumps[1]);
				Assert.Contains("Running level: room", output);
				Assert.Contains("Package: UserContent/mypkg", output);
				Assert.Contains("actor player at (128, -128)", dumps[2]);
				Assert.Contains("text: PAUSED", dumps[3]);
			}
		}

		/// <summary>
		/// A level played from the browser ends with the stats and goes back to the browser, at its
		/// package, instead of on to a next level; nothing is saved in the browser's save context.
		/// </summary>
		[Fact]
		public void ALevelEndedFromTheBrowserGoesBackToTheBrowser()
		{
			using (var folders = new TestFolders())
			{
				string levels = Path.Combine(folders.StreamingAssets, "Game", "UserContent", "mypkg", "Levels");
				Directory.CreateDirectory(levels);
				File.WriteAllBytes(Path.Combine(levels, "room.blv"), PlainGate1(folders));
				File.WriteAllText(Path.Combine(levels, "room.py"),
					"from System import Action\nlevel = args[0]\ncallbacks = args[1]\ncallbacks.start = Action(lambda: level.NextLevel('room'))\n");

				string output = GameProcess.Run(folders, With(boot,
					"click LEVEL BROWSER", "wait 5", "tap RightArrow", "wait 5", "click room", "wait 5", "click CASUAL", "wait 30", "dump",
					"tap Return", "wait 5", "tap Return", "wait 5", "tap Return", "wait 5", "tap Return", "wait 30", "dump"));

				Assert.DoesNotContain("[exception]", output);
				string[] dumps = Dumps(output);
				Assert.Contains("text: LEVEL COMPLETED", dumps[0]);
				Assert.Contains("Trying to save in LEVEL_BROWSER mode. Not saving.", output);
				Assert.Equal(1, Count(output, "Running level: room"));
				Assert.Contains("state MAIN_MENU", dumps[1]);
				Assert.Contains("selected: HideoutName \"UserContent/mypkg\"", dumps[1]);
			}
		}

		/// <summary>
		/// gate1 is completed in the story (its test script ends it at once), then run as a speedrun from
		/// the level browser: the time is the personal best, is posted to the score server, and the
		/// leaderboard shows its percentile and the player's own line.
		/// </summary>
		[Fact]
		public void ASpeedrunRecordIsPostedAndTheLeaderboardShowsIt()
		{
			using (var folders = new TestFolders())
			{
				WriteGate1Script(folders,
					"from System import Action\n" +
					"level = args[0]\n" +
					"callbacks = args[1]\n" +
					"completed = SaveGame.saveData.GetLevelStats(LevelIO.Package, LevelIO.LevelName).completed\n" +
					"if not completed or SaveGame.GetContextMode() == SaveContextMode.LEVEL_BROWSER:\n" +
					"\tcallbacks.start = Action(lambda: level.NextLevel('gate1'))\n");

				string output = GameProcess.Run(folders, With(newGame,
					"wait 30", "tap Return", "wait 5", "tap Return", "wait 5", "tap Return", "wait 5", "tap Return", "wait 30", "tap Return", "wait 30",
					"tap Escape", "wait 5", "click QUIT TO MENU", "wait 30",
					"click LEVEL BROWSER", "wait 5", "click GATE 1", "wait 30", "dump",
					"click SPEEDRUN", "wait 30", "dump", "tap Return", "wait 30", "click GATE 1", "wait 60", "dump"));

				Assert.DoesNotContain("[exception]", output);
				string[] dumps = Dumps(output);
				Assert.Contains("text: NO SCORE YET", dumps[0]);
				Assert.Contains("text: SPEEDRUN TIME", dumps[1]);
				Assert.Contains("text: PERSONAL BEST", dumps[1]);
				string time = Regex.Match(dumps[1], @"text: (\d\d:\d\d\.\d\d\d)").Groups[1].Value;
				Assert.NotEqual(string.Empty, time);
				Assert.Contains("Uploading speedrun score", output);
				Assert.Contains("text: GATE - GATE 1", dumps[2]);
				Assert.Contains("text: 100.00%", dumps[2]);
				Assert.Equal(2, Count(dumps[2], "text: " + time));
			}
		}

		/// <summary>
		/// When the score server fails, the leaderboard shows the failure that the request reports.
		/// </summary>
		[Fact]
		public void TheLeaderboardShowsAFailedRequestsError()
		{
			using (var folders = new TestFolders())
			{
				// The game completed, so that GATE 1 opens, in a save written by the game's own SaveGame.
				SaveGame.InitCrypto();
				SaveGame.SetSaveContext(SaveContextMode.LIVE);
				SaveGame.SetSlot(0);
				SaveGame.Load();
				SaveGame.saveData.isGameCompleted = true;
				SaveGame.Save();
				Directory.CreateDirectory(Path.Combine(folders.PersistentData, "ScoreServer"));
				File.WriteAllText(Path.Combine(folders.PersistentData, "ScoreServer", "records.json"), "broken");

				string output = GameProcess.Run(folders, With(boot, "click LEVEL BROWSER", "wait 5", "click GATE 1", "wait 30", "dump"));

				string dump = Dumps(output)[0];
				Assert.Contains("text: 'b' is an invalid start of a value.", dump);
			}
		}

		/// <summary>
		/// A DLC level with a saved time: its leaderboard posts that time and shows its percentile and the
		/// player's own line.
		/// </summary>
		[Fact]
		public void ADlcLevelsLeaderboardShowsItsSavedTime()
		{
			using (var folders = new TestFolders())
			{
				string levels = Path.Combine(folders.StreamingAssets, "Game", "DLC", "testdlc", "Levels");
				Directory.CreateDirectory(levels);
				File.Copy(Path.Combine(folders.StreamingAssets, "Game", "Levels", "gate1.blv"), Path.Combine(levels, "dlc1.blv"));
				File.WriteAllText(Path.Combine(levels, "menu.py"),
					"from System import Array\n" +
					"data = args[0]\n" +
					"package = [p for p in GamePackageCategory.dlcs.GetPackages() if p.ToString() == 'testdlc'][0]\n" +
					"SaveGame.saveData.SetLevelScore(package, 'dlc1', 61234)\n" +
					"config = LevelBrowser.HideoutConfig()\n" +
					"config.hideoutName = 'testdlc'\n" +
					"config.hideoutDisplayName = 'TEST DLC'\n" +
					"config.package = package\n" +
					"config.alwaysCompleted = True\n" +
					"config.levels = Array[LevelBrowser.LevelDisplayParameters]([LevelBrowser.LevelDisplayParameters(hideoutName='testdlc', levelName='dlc1', levelCaption='DLC ONE', canSpeedrun=True)])\n" +
					"data.levelBrowser.AddHideout(config)\n");

				string output = GameProcess.Run(folders, With(boot, "click LEVEL BROWSER", "wait 5", "tap RightArrow", "wait 5", "dump", "click DLC ONE", "wait 30", "dump"));

				Assert.DoesNotContain("[exception]", output);
				Assert.Contains("Uploading speedrun score: 61234", output);
				string[] dumps = Dumps(output);
				Assert.Contains("text: 100.00%", dumps[1]);
				Assert.Contains("text: 01:01.234", dumps[1]);
			}
		}

		/// <summary>
		/// The arena is 30 tiles wide around the player's spawner: walking right, the player stops at
		/// the wall, 15 tiles (less half the body) from the middle.
		/// </summary>
		[Fact]
		public void TheGeneratedArenaIsWalledAndThePlayerLandsInIt()
		{
			using (var folders = new TestFolders())
			{
				string output = GameProcess.Run(folders, With(boot, "click GENERATED ARENA", "wait 180", "dump", "press D", "wait 240", "dump", "wait 60", "dump"));

				Assert.DoesNotContain("[exception]", output);
				Assert.Contains("Save context mode: GENERATED", output);
				string[] dumps = Dumps(output);
				Assert.Contains("state GAME", dumps[0]);
				Assert.Contains("text: 100\n", dumps[0]);
				Match landed = Regex.Match(dumps[0], @"actor Player at \((\d+), (-\d+)\)\n");
				Match walked = Regex.Match(dumps[1], @"actor Player at \((\d+), (-\d+)\)\n");
				Assert.True(landed.Success && walked.Success, output);
				Assert.Equal(landed.Groups[2].Value, walked.Groups[2].Value);
				Assert.Equal(int.Parse(landed.Groups[1].Value) + 15 * 8 - 4, int.Parse(walked.Groups[1].Value));
				Assert.Contains(walked.Value, dumps[2]);
				Assert.DoesNotContain(" dead", dumps[2]);
			}
		}

		/// <summary>
		/// A Starter drives a music box that starts the level's music with a parameter, and through a
		/// 2 s delay a second box that stops it; the game's pause pauses the music's timeline.
		/// </summary>
		[Fact]
		public void MusicBoxesStartAndStopTheMusicAndPausingPausesIt()
		{
			using (var folders = new TestFolders())
			{
				WriteGate1Script(folders, ElementHelper +
					"import clr\n" +
					"from System.Reflection import BindingFlags\n" +
					"starter = element('Starter', 100)\n" +
					"play = element('MusicBox', 150)\n" +
					"play.music = 'levels/test'\n" +
					"play.parameter = 'intensity'\n" +
					"play.value = 0.5\n" +
					"delay = element('Delay', 200)\n" +
					"delay.delay = 2\n" +
					"stop = element('MusicBox', 250)\n" +
					"stop.stop = True\n" +
					"starter.ConnectTo(play)\n" +
					"starter.ConnectTo(delay)\n" +
					"delay.ConnectTo(stop)\n" +
					"field = clr.GetClrType(MusicSystem).GetField('eventInstance', BindingFlags.NonPublic | BindingFlags.Instance)\n" +
					"def show(when):\n" +
					"\tmusic = field.GetValue(MusicSystem.Instance)\n" +
					"\tpath = music.getDescription()[1].getPath()[1]\n" +
					"\tDebug.Log('music %s: %s %s %d parameters at %d ms, frame %d' % (when, path, music.getPlaybackState()[1], music.getParameterCount()[1], music.getTimelinePosition()[1], Time.frameCount))\n" +
					"def run():\n" +
					"\tyield level.WaitSec(0.5)\n" +
					"\tshow('after 0.5 s')\n" +
					"\tyield level.WaitSec(1)\n" +
					"\tshow('after 1.5 s')\n" +
					"\tyield level.WaitSec(1)\n" +
					"\tshow('after 2.5 s')\n" +
					"callbacks.start = Action(lambda: level.RunWave('music', run()))\n");

				string output = GameProcess.Run(folders, With(newGame,
					"wait 20", "tap Escape", "wait 120", "tap Escape", "wait 180"));

				Assert.DoesNotContain("[exception]", output);
				Match first = Regex.Match(output, @"music after 0\.5 s: event:/levels/test PLAYING 1 parameters at (\d+) ms, frame (\d+)");
				Match second = Regex.Match(output, @"music after 1\.5 s: event:/levels/test PLAYING 1 parameters at (\d+) ms, frame (\d+)");
				Assert.True(first.Success && second.Success, output);
				// 60 frames of play and the 120 paused frames between the two: the music ran for the 60.
				Assert.InRange(int.Parse(second.Groups[2].Value) - int.Parse(first.Groups[2].Value), 175, 185);
				Assert.InRange(int.Parse(second.Groups[1].Value) - int.Parse(first.Groups[1].Value), 950, 1050);
				Assert.Contains("music after 2.5 s: event:/levels/test STOPPED", output);
			}
		}

		/// <summary>
		/// A package under Game/DLC: its menu script adds its hideout to the level browser and a button
		/// that opens its difficulty page made by the menu's DLC API; its level (encrypted as base levels
		/// are) is played from there, and quitting it to the menu brings back the main menu's music.
		/// </summary>
		[Fact]
		public void ADlcPackageRunsItsMenuScriptAndItsLevelIsPlayed()
		{
			using (var folders = new TestFolders())
			{
				string levels = Path.Combine(folders.StreamingAssets, "Game", "DLC", "testdlc", "Levels");
				Directory.CreateDirectory(levels);
				File.Copy(Path.Combine(folders.StreamingAssets, "Game", "Levels", "gate1.blv"), Path.Combine(levels, "dlc1.blv"));
				File.Copy(Path.Combine(folders.StreamingAssets, "Game", "Levels", "gate1.py"), Path.Combine(levels, "dlc1.py"));
				File.WriteAllText(Path.Combine(levels, "menu.py"),
					"from System import Action, Array\n" +
					"data = args[0]\n" +
					"package = [p for p in GamePackageCategory.dlcs.GetPackages() if p.ToString() == 'testdlc'][0]\n" +
					"config = LevelBrowser.HideoutConfig()\n" +
					"config.hideoutName = 'testdlc'\n" +
					"config.hideoutDisplayName = 'TEST DLC'\n" +
					"config.package = package\n" +
					"config.alwaysCompleted = True\n" +
					"config.levels = Array[LevelBrowser.LevelDisplayParameters]([LevelBrowser.LevelDisplayParameters(hideoutName='testdlc', levelName='dlc1', levelCaption='DLC ONE', canSpeedrun=False)])\n" +
					"data.levelBrowser.AddHideout(config)\n" +
					"page = data.mainMenu.transform.Find('Inside/LevelBrowserPage').GetComponent[SubMenu]()\n" +
					"start = Action[Difficulty](lambda d: data.levelBrowser.StartLevel(d, package, 'testdlc', 'dlc1'))\n" +
					"page.AddButton('DLC campaign', MenuCallback(Action(lambda: data.api.CreateDifficultySelect('DLC one', page, start, None))))\n");

				string output = GameProcess.Run(folders, With(boot,
					"click LEVEL BROWSER", "wait 5", "tap RightArrow", "wait 5", "dump", "click DLC CAMPAIGN", "wait 5", "dump",
					"click HARD", "wait 30", "dump", "tap Escape", "wait 2", "click QUIT TO MENU", "wait 5", "dump"));

				Assert.DoesNotContain("[exception]", output);
				Assert.DoesNotContain("Scripts for menu_demo not found", output);
				Assert.Contains("Game package category: DLC, packages found:\ntestdlc", output);
				string[] dumps = Dumps(output);
				Assert.Contains("text: TEST DLC", dumps[0]);
				Assert.Contains("text: DLC ONE\ntext: CASUAL\ntext: HARD\ntext: HARDER\ntext: THE HARDEST\ntext: BACK\n", dumps[1]);
				Assert.Contains("Running level: dlc1", output);
				Assert.Contains("actor player at (128, -128)", dumps[2]);
				Assert.Contains("music event:/levels/gate1 PLAYING", dumps[2]);
				Assert.Contains("music event:/menu/main_menu PLAYING", dumps[3]);
			}
		}

		/// <summary>
		/// The level's layers as gate1's script paints them: a mask painted at a world position is read there,
		/// a background tile adds its own tile map layer's collision bit, and a chunk cleared while its texture
		/// waited for upload shows what is drawn on it once enabled again.
		/// </summary>
		[Fact]
		public void LayerMasksTilesAndRedrawnChunksShowWhereTheyArePainted()
		{
			using (var folders = new TestFolders())
			{
				WriteGate1Script(folders,
					"import clr\n" +
					"from System.Reflection import BindingFlags\n" +
					"level = args[0]\n" +
					"fg = level.levelManager.Foreground\n" +
					"bg = level.levelManager.Background\n" +
					"tm = level.levelManager.TileMap\n" +
					"obstacle = GameManager.levelObstacleMask\n" +
					"def field(layer, name):\n" +
					"\treturn clr.GetClrType(LevelLayer).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(layer)\n" +
					"p = Vector2(200, -90)\n" +
					"before = fg.CheckMask(p, obstacle)\n" +
					"fg.PaintLayer(p, obstacle)\n" +
					"Debug.Log('painted mask: %s %s' % (before, fg.CheckMask(p, obstacle)))\n" +
					"x, y = [(x, y) for x in range(tm.width) for y in range(tm.height) if tm.GetTile(x, y, 0) >= 0][0]\n" +
					"tm.SetTile(x, y, 2, tm.GetTile(x, y, 0))\n" +
					"bg.UpdateTile(x, y, True)\n" +
					"h = field(bg, 'totalHeight')\n" +
					"Debug.Log('background tile blocks: %s' % any(bg.CheckMask(Vector2(x * 8 + i, y * 8 + j - h), obstacle) for i in range(8) for j in range(8)))\n" +
					"def redraw():\n" +
					"\tbg.EnableChunk(p)\n" +
					"\tbg.PutPixel(p, 1, 1)\n" +
					"\tbg.Clear()\n" +
					"\tyield level.WaitSec(0.1)\n" +
					"\tbg.EnableChunk(p)\n" +
					"\tbg.PutPixel(p, 2, 3)\n" +
					"\tyield level.WaitSec(0.1)\n" +
					"\ti = list(field(bg, 'chunkEnabled')).index(True)\n" +
					"\tshown = field(bg, 'chunkAppearances')[i].GetPixels32()\n" +
					"\tDebug.Log('redrawn chunk shown: %s' % all(a.Equals(b) for a, b in zip(shown, field(bg, 'textureColors')[i])))\n" +
					"level.RunWave('redraw', redraw())\n");

				string output = GameProcess.Run(folders, With(newGame, "wait 30"));

				Assert.DoesNotContain("[exception]", output);
				Assert.Contains("painted mask: False True", output);
				Assert.Contains("background tile blocks: False", output);
				Assert.Contains("redrawn chunk shown: True", output);
			}
		}

		/// <summary>
		/// A level saved with an object tagged as a level light that has no light reads back whole: the
		/// lights, the waypoints and the spawners after them.
		/// </summary>
		[Fact]
		public void ALevelSavedWithATaggedObjectWithoutALightReadsBack()
		{
			using (var folders = new TestFolders())
			{
				WriteGate1Script(folders,
					"level = args[0]\n" +
					"level.levelManager.CreateEmptyLight().name = 'lamp'\n" +
					"GameObject('marker').tag = 'LevelLight'\n" +
					"count = len(level.levelManager.Spawners)\n" +
					"LevelIO.LoadTempLevel(LevelIO.SaveTempLevel())\n" +
					"Debug.Log('read back: %d of %d spawners, lamp %s' % (len(level.levelManager.Spawners), count, level.lights.Find('lamp') is not None))\n");

				string output = GameProcess.Run(folders, With(newGame, "wait 5"));

				Assert.DoesNotContain("[exception]", output);
				Assert.Matches(@"read back: (\d+) of \1 spawners, lamp True", output);
			}
		}

		/// <summary>
		/// An object carrying WimpContent (made by the menu demo's script) stays hidden until the
		/// Wimp file is in the test's own copy of the game data.
		/// </summary>
		[Fact]
		public void WimpContentShowsOnlyWhenItsFileIsThere()
		{
			using (var folders = new TestFolders())
			{
				File.WriteAllText(Path.Combine(folders.StreamingAssets, "Game", "Levels", "menu_demo.py"),
					"sign = GameObject('WimpSign')\n" +
					"sign.AddComponent[WimpContent]()\n" +
					"Debug.Log('wimp content shown: %s' % sign.activeSelf)\n");

				string without = GameProcess.Run(folders, "wait 5");
				File.WriteAllText(Path.Combine(folders.StreamingAssets, "Game", "wimp.txt"), string.Empty);
				string with = GameProcess.Run(folders, "wait 5");

				Assert.Contains("wimp content shown: False", without);
				Assert.Contains("wimp content shown: True", with);
			}
		}
	}
}
