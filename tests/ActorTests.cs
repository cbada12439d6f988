using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The actors in play (jobs 6, 7, 10 and 11). Each test plays the user-content level
	/// acttest/arena from the level browser: the base level gate1 (a room with floor and walls,
	/// the player standing at (128, -128), walls from x 32 to 480), made readable with the
	/// start's level key, and a level script that places what the test needs.
	/// </summary>
	public class ActorTests
	{
		private const string Prelude =
			"lm = LevelManager.Instance\n" +
			"def place(name, x, y):\n" +
			"\ts = lm.AddNewSpawner()\n" +
			"\ts.transform.position = Vector3(x, y, 0)\n" +
			"\ts.Prefab = [p for p in Resources.LoadAll[Spawn](\"\") if p.name == name][0]\n" +
			"\ts.name = name\n" +
			"\treturn s.SpawnNow()\n";

		private static readonly string[] PlayArena =
		{
			"wait 30", "tap Return", "wait 60", "click LEVEL BROWSER", "wait 10", "tap RightArrow", "wait 5", "click arena", "wait 5", "click CASUAL",
		};

		private static string Play(string script, params string[] commands)
		{
			using (var folders = new TestFolders())
			{
				string levels = Path.Combine(folders.StreamingAssets, "Game", "UserContent", "acttest", "Levels");
				Directory.CreateDirectory(levels);
				byte[] key = Encoding.ASCII.GetBytes(Butcher.Start.CoreScene.LevelKey);
				using (DES des = DES.Create())
				using (Stream file = File.OpenRead(Path.Combine(folders.StreamingAssets, "Game", "Levels", "gate1.blv")))
				using (Stream plain = new CryptoStream(file, des.CreateDecryptor(key, key), CryptoStreamMode.Read))
				using (Stream level = File.Create(Path.Combine(levels, "arena.blv")))
				{
					plain.CopyTo(level);
				}
				File.WriteAllText(Path.Combine(levels, "arena.py"), Prelude + script);
				string output = GameProcess.Run(folders, PlayArena.Concat(commands).ToArray());
				Assert.DoesNotContain("[exception]", output);
				return output;
			}
		}

		/// <summary>The output of each dump command, in order.</summary>
		private static string[] Dumps(string output)
		{
			return Regex.Split(output, @"^(?=frame \d+, state )", RegexOptions.Multiline).Skip(1).ToArray();
		}

		/// <summary>Where the dump shows the named actor (x, y), or null when it is not on screen.</summary>
		private static float[] At(string dump, string actor)
		{
			Match m = Regex.Match(dump, "^actor " + actor + @" at \((-?[\d.]+), (-?[\d.]+)\)", RegexOptions.Multiline);
			return m.Success ? new[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) } : null;
		}

		/// <summary>The HUD numbers of the dump: the player's health first, then armour, then the ammo of its weapon.</summary>
		private static int[] Hud(string dump)
		{
			return Regex.Matches(dump, @"^text: (\d+)$", RegexOptions.Multiline).Select(m => int.Parse(m.Groups[1].Value)).ToArray();
		}

		private static int Health(string dump)
		{
			return Hud(dump)[0];
		}

		private static string[] Melee(int times)
		{
			List<string> commands = new List<string> { "mouse 1000 360" };
			for (int i = 0; i < times; i++)
			{
				commands.AddRange(new[] { "mouse 1000 360 1 down", "wait 5", "mouse 1000 360 1 up", "wait 30" });
			}
			return commands.ToArray();
		}

		/// <summary>
		/// The player, lifted into the air, falls and lands on the floor unhurt; melee aimed at a
		/// body next to it knocks the body away; holding D walks it to the right wall, where it
		/// stops; W jumps and it lands again. In gamepad mode, the pad's left stick walks it back and
		/// the right trigger fires, and the right stick aims at a guard also with no weapon held.
		/// </summary>
		[Fact]
		public void ThePlayerFallsWalksToTheWallJumpsAndHitsATarget()
		{
			System.Environment.SetEnvironmentVariable("GAME_JOYSTICKS", "Test Pad");
			string script = "place(\"Corpse\", 140, -128)\n" +
				"lifted = []\n" +
				"def lift():\n" +
				"\tp = GameObject.FindWithTag(\"Player\")\n" +
				"\tif p and not lifted:\n" +
				"\t\tlifted.append(p)\n" +
				"\t\tp.transform.position = Vector3(128, -60, 0)\n" +
				"args[1].update = lift\n";
			string[] dumps = Dumps(Play(script, new[] { "wait 10", "dump", "wait 60", "dump" }
				.Concat(Melee(2))
				.Concat(new[] { "dump", "press D", "wait 420", "release D", "wait 10", "dump", "press W", "wait 12", "dump", "release W", "wait 60", "dump" })
				.Concat(new[] { "tap Escape", "wait 2", "click OPTIONS", "wait 2", "click GAMEPLAY", "wait 2", "click GAMEPAD MODE", "wait 2", "tap Escape", "wait 2",
					"tap Escape", "wait 2", "tap Escape", "wait 2", "axis j1_x -1", "wait 60", "axis j1_x 0", "axis j1_10 1", "wait 3", "axis j1_10 0", "wait 30", "dump" })
				.ToArray()));

			Assert.Equal(7, dumps.Length);
			Assert.True(At(dumps[0], "player")[1] > -100f);
			Assert.Equal(new[] { 128f, -128f }, At(dumps[1], "player"));
			Assert.Equal(100, Health(dumps[1]));
			Assert.True(At(dumps[2], "Corpse")[0] > 142f);
			Assert.Equal(new[] { 476f, -128f }, At(dumps[3], "player"));
			Assert.True(At(dumps[4], "player")[1] > -120f);
			Assert.Equal(new[] { 476f, -128f }, At(dumps[5], "player"));
			Assert.True(At(dumps[6], "player")[0] < 440f);
			Assert.True(Hud(dumps[6])[2] < Hud(dumps[5])[2]);

			// In gamepad mode, a player left with no weapon aims the right stick at a guard.
			string unarmed = "place(\"Guard\", 200, -128)\n" +
				"frames = []\n" +
				"def unarm():\n" +
				"\tframes.append(1)\n" +
				"\tif len(frames) == 60:\n" +
				"\t\tGameObject.FindWithTag(\"Player\").GetComponent[PlatformerActor]().RestoreFromSave(None)\n" +
				"args[1].update = unarm\n";
			Assert.NotNull(At(Dumps(Play(unarmed, "wait 10", "tap Escape", "wait 2", "click OPTIONS", "wait 2", "click GAMEPLAY", "wait 2", "click GAMEPAD MODE", "wait 2",
				"tap Escape", "wait 2", "tap Escape", "wait 2", "tap Escape", "wait 40", "axis j1_4 1", "wait 30", "dump"))[0], "Guard"));
		}

		/// <summary>
		/// A guard walks between two waypoints behind a wall; a guard that sees the player turns
		/// to it and fires, and the player's health drops, and keeps it through a brief break in
		/// sight; a cougar runs at the player and bites
		/// it, also after water has washed over it; a mech walks up and fires, but not through a guard; a guard shot by the player is
		/// frightened and runs; a railgun guard fires again after a pause in its charge; an unarmed
		/// guard holds and then loses the player.
		/// </summary>
		[Fact]
		public void GuardsPatrolAndShootCougarsBiteMechsFireAndFrightenedGuardsFlee()
		{
			string guards = "tm = lm.TileMap\n" +
				"for y in range(112, 128):\n" +
				"\ttm.SetTile(29, y, 0, tm.GetTile(0, 110, 0))\n" +
				"tm.Build()\n" +
				"wm = WaypointManager.Current\n" +
				"w = wm.AddWaypoint(WaypointManager.GroupType.GROUND, Vector2(250, -124))\n" +
				"w.ConnectTo(wm.AddWaypoint(WaypointManager.GroupType.GROUND, Vector2(280, -124)))\n" +
				"place(\"Guard\", 265, -128).name = \"Patrol\"\n" +
				"s = place(\"Guard\", 200, -128).GetComponent[GuardController]()\n" +
				"seen = set()\n" +
				"def watch():\n" +
				"\tstate = \"shooter faces %s, shoots %s\" % (s.GetComponent[PlatformerActor]().Direction, s.feed.shoot)\n" +
				"\tif state not in seen:\n" +
				"\t\tseen.add(state)\n" +
				"\t\tDebug.Log(state)\n" +
				"args[1].update = watch\n";
			// On CASUAL the shooter's pause before its first burst is drawn up to 800 frames.
			string output = Play(guards, Enumerable.Repeat(new[] { "wait 60", "dump" }, 14).SelectMany(c => c).ToArray());
			string[] dumps = Dumps(output);
			float[] patrol = dumps.Select(d => At(d, "Patrol")[0]).ToArray();
			Assert.All(patrol, x => Assert.InRange(x, 245f, 285f));
			Assert.True(patrol.Min() < 258f && patrol.Max() > 272f);
			Assert.Contains("shooter faces LEFT, shoots True", output);
			Assert.True(Health(dumps.Last()) < 100);

			dumps = Dumps(Play("place(\"Cougar\", 190, -128)\n", "wait 40", "dump", "wait 100", "dump"));
			Assert.True(At(dumps[0], "Cougar")[0] < 180f);
			Assert.Equal(100, Health(dumps[0]));
			Assert.InRange(At(dumps[1], "Cougar")[0], 116f, 140f);
			Assert.True(Health(dumps[1]) <= 50);
			// Water washes over the chasing cougar and drains away again: it goes on after the player.
			string water = "place(\"Cougar\", 190, -128)\n" +
				"w = place(\"Water\", 400, -112)\n" +
				"frames = []\n" +
				"def flood():\n" +
				"\tframes.append(1)\n" +
				"\tif len(frames) == 10 or len(frames) == 40:\n" +
				"\t\tw.transform.position = Vector3(590 - w.transform.position.x, -112, 0)\n" +
				"args[1].update = flood\n";
			Assert.True(Health(Dumps(Play(water, "wait 200", "dump"))[0]) < 100);

			string mech = "m = place(\"MechWarrior\", 50, -128).GetComponent[MechWarriorController]()\n" +
				"def watch():\n" +
				"\tif m.feed.shoot:\n" +
				"\t\tDebug.Log(\"mech fires\")\n" +
				"args[1].update = watch\n";
			output = Play(mech, "wait 20", "dump", "wait 60", "dump");
			dumps = Dumps(output);
			Assert.True(At(dumps[1], "MechWarrior")[0] > At(dumps[0], "MechWarrior")[0]);
			Assert.Contains("mech fires", output);
			// With a guard between it and the player, the mech holds its fire.
			output = Play(mech + "place(\"Guard\", 90, -128)\n", "wait 20", "dump", "wait 60", "dump");
			Assert.DoesNotContain("mech fires", output);

			// A guard whose player leaps briefly out of its sight keeps it, with no new attack icon.
			string leap = "icons = place(\"Guard\", 200, -128).GetComponent[AIUtils]().Icons\n" +
				"frames = []\n" +
				"shown = [False]\n" +
				"def watch():\n" +
				"\tframes.append(1)\n" +
				"\tif len(frames) == 60:\n" +
				"\t\tGameObject.FindWithTag(\"Player\").transform.position = Vector3(128, -36, 0)\n" +
				"\tif icons.enabled and not shown[0]:\n" +
				"\t\tprint(\"attack icon\")\n" +
				"\tshown[0] = icons.enabled\n" +
				"args[1].update = watch\n";
			Assert.Single(Regex.Matches(Play(leap, "wait 200", "dump"), "attack icon"));

			// A railgun guard taken out of play while charging, as a portal does, fires again once back.
			string portal = "g = place(\"Guard\", 200, -128).gameObject\n" +
				"g.GetComponent[PlatformerActor]().DefaultWeapon = WeaponName.RAILGUN\n" +
				"frames = []\n" +
				"def move():\n" +
				"\tframes.append(1)\n" +
				"\tif len(frames) == 50 or len(frames) == 52:\n" +
				"\t\tg.SetActive(len(frames) == 52)\n" +
				"args[1].update = move\n";
			Assert.True(Health(Dumps(Play(portal, "wait 300", "dump"))[0]) < 100);

			string fear = "f = place(\"Guard\", 200, -128).GetComponent[Fear]()\n" +
				"def watch():\n" +
				"\tif f.isFear:\n" +
				"\t\tDebug.Log(\"guard is afraid\")\n" +
				"args[1].update = watch\n";
			output = Play(fear, "wait 30", "mouse 1000 360", "mouse 1000 360 0 down", "wait 45", "mouse 1000 360 0 up", "wait 60", "dump");
			Assert.Contains("guard is afraid", output);
			Assert.True(At(Dumps(output)[0], "Guard")[0] > 250f);

			// An unarmed guard sees the player, and loses it when the player kills itself.
			string unarmed = "place(\"Guard\", 200, -128).GetComponent[PlatformerActor]().DefaultWeapon = WeaponName.NONE\n";
			dumps = Dumps(Play(unarmed, "wait 30", "press LeftControl", "tap S", "release LeftControl", "wait 60", "dump"));
			Assert.Equal(new[] { 200f, -128f }, At(dumps[0], "Guard"));
			Assert.Null(At(dumps[0], "player"));
		}

		/// <summary>
		/// The player walks to a vehicle, whose health shows, and gets in with the interact key, fires
		/// its gun at a guard, which is knocked back, drives over the guard, which dies, and gets out
		/// again on the floor. A vehicle set to mount a checkpoint and a guard takes the guard in,
		/// which fires the vehicle's gun at the player on a ledge.
		/// </summary>
		[Fact]
		public void ThePlayerGetsIntoAVehicleFiresFromItCrushesAGuardAndGetsOut()
		{
			string script = "place(\"Vehicle\", 160, -128)\n" +
				"t = place(\"Guard\", 290, -128).GetComponent[PlatformerActor]()\n" +
				"t.name = \"Target\"\n" +
				"said = []\n" +
				"def watch():\n" +
				"\tif t.IsDead and not said:\n" +
				"\t\tsaid.append(t)\n" +
				"\t\tDebug.Log(\"target killed\")\n" +
				"args[1].update = watch\n";
			string output = Play(script, "wait 20", "press D", "wait 20", "release D", "tap Space", "wait 10", "dump",
				"mouse 1000 400", "mouse 1000 400 0 down", "wait 60", "mouse 1000 400 0 up", "dump",
				"press D", "wait 150", "release D", "dump", "tap Space", "wait 30", "dump");
			string[] dumps = Dumps(output);

			Assert.Equal(-120f, At(dumps[0], "player")[1]);
			Assert.Contains("text: vehicle:\ntext: 100\n", dumps[0]);
			Assert.True(At(dumps[1], "Target")[0] > 295f);
			Assert.True(At(dumps[2], "player")[0] > 350f);
			Assert.Null(At(dumps[2], "Target"));
			Assert.True(output.IndexOf("target killed") > output.IndexOf(dumps[1]));
			Assert.Equal(-128f, At(dumps[3], "player")[1]);

			// The player stands on a ledge above the vehicle's gun, in the clear.
			string mount = "tm = lm.TileMap\n" +
				"ok, tx, ty = tm.GetTileAtPosition(Vector3(128, -68, 0))\n" +
				"for x in range(tx - 2, tx + 1):\n" +
				"\ttm.SetTile(x, ty, 0, tm.GetTile(0, 110, 0))\n" +
				"tm.Build()\n" +
				"GameObject.FindWithTag(\"Player\").transform.position = Vector3(128, -54, 0)\n" +
				"d = lm.AddNewSpawner()\n" +
				"d.transform.position = Vector3(230, -128, 0)\n" +
				"d.Prefab = [p for p in Resources.LoadAll[Spawn](\"\") if p.name == \"Guard\"][0]\n" +
				"d.name = \"Driver\"\n" +
				"place(\"Checkpoint\", 420, -128)\n" +
				"place(\"Vehicle\", 230, -128).GetComponent[Vehicle]().autoMount = \"Checkpoint;Driver\"\n";
			dumps = Dumps(Play(mount, "wait 900", "dump"));
			Assert.Equal(-120f, At(dumps[0], "Driver")[1]);
			Assert.True(Health(dumps[0]) < 100);
		}

		/// <summary>
		/// The player kills itself (Ctrl+S) before reaching the checkpoint: after the restart time
		/// the level starts again. It then passes the checkpoint, spends some ammo and dies again:
		/// it comes back at the checkpoint with the ammo it had, and the level goes on.
		/// </summary>
		[Fact]
		public void ADeadPlayerRestartsTheLevelOrRespawnsAtTheActiveCheckpointWithItsItems()
		{
			string output = Play("place(\"Checkpoint\", 200, -128)\n", "wait 30", "press LeftControl", "tap S", "release LeftControl", "wait 200", "dump",
				"mouse 1000 360", "mouse 1000 360 0 down", "wait 20", "mouse 1000 360 0 up", "press D", "wait 120", "release D", "dump",
				"press LeftControl", "tap S", "release LeftControl", "wait 240", "dump");
			string[] dumps = Dumps(output);

			Assert.Equal(new[] { 128f, -128f }, At(dumps[0], "player"));
			Assert.Equal(100, Health(dumps[0]));
			Assert.True(At(dumps[1], "player")[0] > 200f);
			int ammo = Hud(dumps[1])[2];
			Assert.True(ammo < Hud(dumps[0])[2]);
			Assert.Equal(new[] { 200f, -128f }, At(dumps[2], "player"));
			Assert.Equal(ammo, Hud(dumps[2])[2]);
			Assert.Equal(100, Health(dumps[2]));
			Assert.Equal(2, Regex.Matches(output, "Running level: arena").Count);
			Assert.Contains("Is restarted: True", output);
		}

		/// <summary>
		/// A fall of 172 pixels (from above the open top of the room) hurts the player without
		/// killing it; one of 292 pixels, past the body's top fall speed, kills it and the level
		/// restarts.
		/// </summary>
		[Fact]
		public void HighFallsHurtAndTheHighestKill()
		{
			string script = "start = []\n" +
				"def lift():\n" +
				"\tp = GameObject.FindWithTag(\"Player\")\n" +
				"\tif p and not start:\n" +
				"\t\tstart.append(Time.frameCount)\n" +
				"\tk = Time.frameCount - start[0] if start else -1\n" +
				"\tif k == 1:\n" +
				"\t\tp.transform.position = Vector3(128, 44, 0)\n" +
				"\tif k == 130:\n" +
				"\t\tp.transform.position = Vector3(128, 164, 0)\n" +
				"args[1].update = lift\n";
			string output = Play(script, "wait 120", "dump", "wait 300");
			string[] dumps = Dumps(output);

			Assert.Equal(new[] { 128f, -128f }, At(dumps[0], "player"));
			Assert.InRange(Health(dumps[0]), 1, 99);
			Assert.Contains("Is restarted: True", output);
		}
	}
}
