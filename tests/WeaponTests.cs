using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using Butcher.Start;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class WeaponTests
	{
		private static bool sceneLoaded;

		/// <summary>
		/// A flat room of the user-content package "weapons", made in this process with the game's
		/// own scene and LevelIO: a floor and two walls, the player standing at x 0 with the shotgun,
		/// and the given spawners (prefab name, x from the player in tiles, settings); connections
		/// link spawners by index (the player is 0). The scene is loaded once and no frame is run,
		/// so a test may then start it as the start does.
		/// </summary>
		private static void WriteLevel(TestFolders folders, string name, (int from, int to)[] connections, params (string prefab, int x, Dictionary<string, object> settings)[] spawns)
		{
			string levels = Path.Combine(folders.StreamingAssets, "Game", "UserContent", "weapons", "Levels");
			Directory.CreateDirectory(levels);
			if (!sceneLoaded)
			{
				MainScene.Load();
				LevelManager.Instance.InitializeLayers();
				sceneLoaded = true;
			}
			LevelIO.LoadDefaultLevel();
			LevelManager level = LevelManager.Instance;
			tk2dTileMap map = level.TileMap;
			map.GetTileAtPosition(new Vector2(level.Foreground.TotalWidth / 2, -level.Foreground.TotalHeight / 2), out int tx, out int ty);
			// As the editor's tile brush does: the tile, and the foreground layer's pixels over it.
			Action<int, int> wall = (x, y) => { map.SetTile(x, y, 0, 0); level.Foreground.UpdateTile(x, y, true); };
			for (int x = tx - 10; x <= tx + 20; x++)
			{
				wall(x, ty - 1);
			}
			for (int y = ty; y < ty + 12; y++)
			{
				wall(tx - 10, y);
				wall(tx + 20, y);
			}
			Vector2 floor = map.GetTilePosition(tx, ty);
			Dictionary<string, Spawn> prefabs = Resources.LoadAll<Spawn>("").ToDictionary(s => s.name);
			List<Spawner> placed = new List<Spawner>();
			foreach (var (prefab, x, settings) in new[] { ("Player", 0, new Dictionary<string, object> { { "DefaultWeapon", WeaponName.SHOTGUN } }) }.Concat(spawns))
			{
				Spawner spawner = level.AddNewSpawner();
				placed.Add(spawner);
				spawner.name = prefab;
				spawner.Prefab = prefabs[prefab];
				spawner.transform.position = floor + new Vector2(x * LevelAssets.TileSize + 4, 1f);
				// Everything but the player is spawned with the level, as the editor's "static" toggle does.
				typeof(Spawner).GetField("isStatic", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(spawner, prefab != "Player");
				spawner.SetSettings(settings ?? new Dictionary<string, object>());
			}
			foreach (var (from, to) in connections ?? new (int, int)[0])
			{
				var links = (List<Spawner.Connection>)typeof(Spawner).GetField("connections", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(placed[from]);
				links.Add(new Spawner.Connection { targetGuid = placed[to].spawnerGuid,
					sourceComponent = placed[from].Prefab.GetComponent<CircuitElement>().GetType().Name,
					targetComponent = placed[to].Prefab.GetComponent<CircuitElement>().GetType().Name });
			}
			using (MemoryStream plain = LevelIO.SaveTempLevel())
			using (GZipOutputStream file = new GZipOutputStream(File.Create(Path.Combine(levels, name + ".blv"))))
			{
				plain.WriteTo(file);
			}
		}

		/// <summary>From the start to the level of the package "weapons" through the menu's level browser.</summary>
		private static readonly string[] ToLevel = { "wait 30", "tap Return", "wait 60", "click LEVEL BROWSER", "wait 10", "tap RightArrow", "wait 5" };

		private static string Play(TestFolders folders, string level, params string[] commands)
		{
			return GameProcess.Run(folders, ToLevel.Concat(new[] { "click " + level, "wait 5", "click CASUAL", "wait 20" }).Concat(commands).ToArray());
		}

		/// <summary>The output of each dump command, in order.</summary>
		private static string[] Dumps(string output)
		{
			return Regex.Split(output, @"^(?=frame \d+, state )", RegexOptions.Multiline).Skip(1).ToArray();
		}

		/// <summary>The number a dump shows after the HUD label, e.g. "ammo:".</summary>
		private static int Hud(string dump, string label)
		{
			return int.Parse(Regex.Match(dump, "^text: " + Regex.Escape(label) + "\ntext: (\\d+)$", RegexOptions.Multiline).Groups[1].Value);
		}

		private static readonly string[] Fire = { "press Mouse0", "wait 2", "release Mouse0", "wait 60", "dump" };

		/// <summary>
		/// One run of the game in this process (the game's statics allow one per process), through
		/// typed commands as the start reads them, that both the fight and the camera tests read:
		/// the contrast is raised and the CRT effect turned on in the options; then, on HARDER (where
		/// a grenade overkills a guard), the player holds every weapon (the shotgun from the start,
		/// the others picked up where he stands), selects and fires each with its key, and a grenade
		/// kills the guard ahead; last he walks right. The game's objects are read between commands.
		/// </summary>
		private sealed class Session
		{
			public string Output;
			public float Contrast, LookupContrast;
			public bool Crt, DoomAtStart, DoomLater, Palette;
			public int Gibs, Paint;
			public float Shake = -1f;
			public bool FollowsAfterShake, FollowsWalking;

			public static readonly Lazy<Session> Run = new Lazy<Session>(() => new Session());

			private Session()
			{
				using (var folders = new TestFolders())
				{
					WriteLevel(folders, "fight", null, ("Guard", 12, null), ("PickUpCHAINSAW", 0, null), ("PickUpASSAULT_RIFLE", 0, null),
						("PickUpFLAMETHROWER", 0, null), ("PickUpRAILGUN", 0, null), ("PickUpGRENADE_LAUNCHER", 0, null));
					StringWriter output = new StringWriter();
					TextWriter console = Console.Out;
					Console.SetOut(output);
					try
					{
						TypedCommands commands = new TypedCommands(output);
						Action<IEnumerable<string>> run = lines => { foreach (string line in lines) commands.Execute(line); };
						run(new[] { "wait 30", "tap Return", "wait 60", "click Options", "wait 2", "click Video", "wait 2", "click Contrast", "wait 2",
							"tap RightArrow", "wait 2", "click CRT effect", "wait 2", "tap Escape", "wait 2", "tap Escape", "wait 2" });
						Butcher.CameraUtils.Pixelation pixelation = Butcher.CameraUtils.Pixelation.Instance;
						Contrast = Config.contrast.Value;
						LookupContrast = pixelation.LutMaterial.GetFloat("_Contrast");
						Crt = Config.crtEffect.Value;

						run(ToLevel.Skip(3).Concat(new[] { "click fight", "wait 5", "click HARDER", "wait 1" }));
						var doom = (Butcher.CameraUtils.DoomEffect)typeof(Butcher.CameraUtils.Pixelation).GetField("doomEffect", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pixelation);
						DoomAtStart = doom.enabled;
						run(new[] { "wait 19", "mouse 400 100", "dump" });
						Palette = pixelation.LutMaterial.GetTexture("_LookupTex") == GameManager.Instance.palettes[0];

						Transform camera = Butcher.CameraUtils.SideScroller.Instance.transform;
						Transform player = UnityEngine.Object.FindObjectsOfType<PlatformerActor>().Single(a => a.name == "Player").transform;
						Vector2 offset = camera.position - player.position;
						run(new[] { "Alpha1", "Alpha2", "Alpha3", "Alpha4", "Alpha6" }.SelectMany(key => new[] { "tap " + key, "wait 30", "dump" }.Concat(Fire))
							.Concat(new[] { "tap Alpha5", "wait 30", "mouse 1000 380", "dump", "press Mouse0", "wait 2", "release Mouse0" }));
						DoomLater = doom.enabled;
						for (int frame = 0; frame < 150; frame++)
						{
							commands.Execute("wait 1");
							Shake = Mathf.Max(Shake, ((Vector2)(camera.position - player.position) - offset).magnitude);
						}
						commands.Execute("dump");
						Gibs = UnityEngine.Object.FindObjectsOfType<Butcher.Game.Particles.PersistentShit>().Length;
						Paint = Butcher.Game.Particles.PaintSystem.Current.PaintedPixelCount;
						// The camera stands on whole pixels.
						FollowsAfterShake = ((Vector2)(camera.position - player.position) - offset).magnitude < 1f;

						Vector2 start = player.position;
						run(new[] { "press D", "wait 40", "release D", "wait 10" });
						FollowsWalking = player.position.x > start.x + 16f && ((Vector2)(camera.position - player.position) - offset).magnitude < 1f;
					}
					finally
					{
						Console.SetOut(console);
						Output = output.ToString();
						Config.contrast.Value = 0.7f;
						Config.crtEffect.Value = false;
						EngineLoop.Reset();
						sceneLoaded = false;
					}
				}
			}
		}

		/// <summary>
		/// Each weapon key selects its weapon and a shot spends its ammo from the inventory (the
		/// chainsaw uses none); the grenade kills the guard, whose body bursts into gibs, and the
		/// blood paints the level.
		/// </summary>
		[Fact]
		public void EachWeaponFiresSpendsItsAmmoAndAGrenadeGibsAnEnemy()
		{
			Session session = Session.Run.Value;
			Assert.DoesNotContain("[exception]", session.Output);
			string[] dumps = Dumps(session.Output);
			string[] names = { "CHAINSAW", "SHOTGUN", "ASSAULT_RIFLE", "FLAMETHROWER", "RAILGUN", "GRENADE_LAUNCHER" };
			string[] ammo = { "CHAINSAW:", "SHOTGUN_SHELL:", "RIFLE_ROUND:", "FUEL:", "RIFLE_ROUND:", "GRENADE:" };
			Assert.Contains("actor Guard", dumps[0]);
			for (int i = 0; i < names.Length; i++)
			{
				Assert.Contains("text: weapon: " + names[i] + "\n", dumps[2 * i + 1]);
				int before = Hud(dumps[2 * i + 1], "ammo:"), after = Hud(dumps[2 * i + 2], "ammo:");
				Assert.True(i == 0 ? after == before : after < before, names[i] + ": " + before + " then " + after);
				Assert.Equal(after, Hud(dumps[2 * i + 2], ammo[i]));
			}
			Assert.Contains("actor Guard", dumps[11]);
			Assert.DoesNotContain("actor Guard", dumps[12]);
			Assert.DoesNotContain("actor Corpse", dumps[12]);
			Assert.True(session.Gibs > 0);
			Assert.True(session.Paint > 0);
		}

		/// <summary>
		/// The player stands at a switch that needs the red key, which refuses; he walks over the
		/// assault rifle and the key, which the HUD then shows, back to the switch, which now opens
		/// the door behind him, and through it; the weapon keys switch back to the shotgun; the mouse
		/// wheel changes the weapon until its option is turned off in the pause menu.
		/// </summary>
		[Fact]
		public void PickupsGiveWeaponsAndKeysAKeySwitchNeedsItsKeyAndWeaponKeysSwitch()
		{
			using (var folders = new TestFolders())
			{
				WriteLevel(folders, "items", new[] { (1, 4) }, ("KeySwitch", 0, null), ("PickUpASSAULT_RIFLE", 3, null), ("REDKEY", 5, null), ("Door", -4, null));
				string output = Play(folders, "items", "tap Space", "wait 5", "dump", "press D", "wait 30", "dump", "wait 30", "release D", "wait 10", "dump",
					"press A", "wait 56", "release A", "wait 10", "tap Space", "wait 60", "press A", "wait 60", "release A", "dump", "tap Alpha2", "wait 5", "dump",
					"tap Alpha3", "wait 5", "dump", "wheel 1", "wait 5", "dump",
					"tap Escape", "wait 2", "click OPTIONS", "wait 2", "click GAMEPLAY", "wait 2", "click MOUSE WHEEL CHANGES WEAPON", "wait 2",
					"tap Escape", "wait 2", "tap Escape", "wait 2", "tap Escape", "wait 2", "wheel -1", "wait 5", "dump");

				Assert.DoesNotContain("[exception]", output);
				string[] dumps = Dumps(output);
				Assert.Contains("text: Red key is required", dumps[0]);
				Assert.DoesNotContain("text: RED KEY", dumps[0]);
				Assert.Contains("text: You got the assault rifle!", dumps[1]);
				Assert.Contains("text: weapon: ASSAULT_RIFLE", dumps[1]);
				Assert.Contains("text: Red key\n", dumps[2]);
				Assert.Contains("text: RED KEY", dumps[2]);
				Assert.DoesNotContain("is required", dumps[3]);
				float x = float.Parse(Regex.Match(dumps[3], @"actor Player at \(([\d.]+),").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
				Assert.True(x < 480f, "the player passed the door at 484: " + x);
				Assert.Contains("text: weapon: SHOTGUN", dumps[4]);
				Assert.Contains("text: [2]", dumps[4]);
				Assert.DoesNotContain("text: [3]", dumps[4]);
				Assert.Contains("text: weapon: ASSAULT_RIFLE", dumps[5]);
				Assert.Contains("text: weapon: SHOTGUN", dumps[6]);
				Assert.Contains("text: weapon: SHOTGUN", dumps[7]);
			}
		}

		/// <summary>
		/// The shotgun's key bound with a modifier: after the modifier was let go before the key,
		/// pressing both again selects the shotgun again.
		/// </summary>
		[Fact]
		public void AWeaponKeyWithAModifierLetGoFirstSelectsItsWeaponAgain()
		{
			using (var folders = new TestFolders())
			{
				File.WriteAllText(Path.Combine(folders.PersistentData, "settings.json"),
					"{\"playerShotgun\": \"LeftShift+Alpha2\"}");
				WriteLevel(folders, "modifier", null, ("PickUpASSAULT_RIFLE", 0, null));
				string output = Play(folders, "modifier", "wait 10",
					"press LeftShift", "press Alpha2", "wait 5", "release LeftShift", "wait 5", "release Alpha2", "wait 5", "dump",
					"tap Alpha3", "wait 5", "dump",
					"press LeftShift", "press Alpha2", "wait 5", "release Alpha2", "release LeftShift", "wait 5", "dump");

				string[] dumps = Dumps(output);
				Assert.Contains("text: weapon: SHOTGUN", dumps[0]);
				Assert.Contains("text: weapon: ASSAULT_RIFLE", dumps[1]);
				Assert.Contains("text: weapon: SHOTGUN", dumps[2]);
			}
		}

		/// <summary>
		/// A cougar bites the player twice: the face is shocked at each lower health level and the
		/// hurt noise shows, then, with the cougar knocked back and shot, the face idles at half
		/// health under the low-health warning. The player then walks over armour, shotgun shells,
		/// the blue key, a big health and the grenade launcher: the HUD player1 shows each value as
		/// it changes, the full face without the warning, the new weapon's slot and the selection
		/// moving to it, the key, and the latest pickup message.
		/// </summary>
		[Fact]
		public void HudFollowsHealthArmourAmmoWeaponSlotsItemsAndMessages()
		{
			using (var folders = new TestFolders())
			{
				WriteLevel(folders, "hud", null, ("Armor", 2, null), ("ShotgunShells", 3, null), ("BLUEKEY", 4, null), ("BigHealth", 5, null), ("PickUpGRENADE_LAUNCHER", 7, null), ("Cougar", -4, null));
				string output = Play(folders, "hud", "dump", "wait 60", "dump", "mouse 200 360", "mouse 200 360 1 down", "wait 5", "mouse 200 360 1 up", "wait 10",
					"mouse 200 360 1 down", "wait 5", "mouse 200 360 1 up", "wait 10", "dump", "wait 10", "mouse 200 360 0 down", "wait 2", "mouse 200 360 0 up", "wait 50",
					"mouse 200 360 0 down", "wait 2", "mouse 200 360 0 up", "wait 50", "dump", "press D", "wait 36", "dump", "wait 30", "release D", "wait 5", "dump");

				Assert.DoesNotContain("[exception]", output);
				string[] dumps = Dumps(output);
				Assert.Equal(new[] { 100, 0, 20, 20 }, new[] { Hud(dumps[0], "health:"), Hud(dumps[0], "armor:"), Hud(dumps[0], "ammo:"), Hud(dumps[0], "SHOTGUN_SHELL:") });
				Assert.Contains("text: [2]", dumps[0]);
				Assert.DoesNotContain("text: 5\n", dumps[0]);
				Assert.DoesNotContain("text: BLUE KEY", dumps[0]);
				Assert.Contains("text: You got the shotgun!", dumps[0]);
				Assert.Contains("image: face 100 front", dumps[0]);
				Assert.DoesNotContain("LOW HEALTH", dumps[0]);

				Assert.Equal(75, Hud(dumps[1], "health:"));
				Assert.Contains("image: face 75 shocked\nimage: hurt noise", dumps[1]);
				Assert.DoesNotContain("LOW HEALTH", dumps[1]);
				Assert.Equal(50, Hud(dumps[2], "health:"));
				Assert.Contains("text: LOW HEALTH", dumps[2]);
				Assert.Contains("image: face 50 shocked", dumps[2]);
				Assert.Contains("text: LOW HEALTH", dumps[3]);
				Assert.Contains("image: face 50 front", dumps[3]);
				Assert.DoesNotContain("hurt noise", dumps[3]);

				Assert.True(Hud(dumps[4], "health:") > 100);
				Assert.True(Hud(dumps[4], "armor:") > 0);
				Assert.True(Hud(dumps[4], "ammo:") > 20);
				Assert.Equal(Hud(dumps[4], "ammo:"), Hud(dumps[4], "SHOTGUN_SHELL:"));
				Assert.Contains("text: BLUE KEY", dumps[4]);
				Assert.Contains("image: face 100 front", dumps[4]);
				Assert.DoesNotContain("LOW HEALTH", dumps[4]);

				Assert.Contains("text: weapon: GRENADE_LAUNCHER", dumps[5]);
				Assert.Contains("text: 5\ntext: [5]", dumps[5]);
				Assert.DoesNotContain("text: [2]", dumps[5]);
				Assert.Equal(Hud(dumps[5], "GRENADE:"), Hud(dumps[5], "ammo:"));
				Assert.Contains("text: You got the grenade launcher!", dumps[5]);
			}
		}

		/// <summary>
		/// The contrast set in the options reaches the palette lookup and the CRT setting is on;
		/// the level start runs the doom effect once and sets the level's palette; the camera
		/// follows the player, and the grenade's explosion shakes it.
		/// </summary>
		[Fact]
		public void CameraFollowsAndShakesAndScreenEffectsTakeTheirSettings()
		{
			Session session = Session.Run.Value;
			Assert.DoesNotContain("[exception]", session.Output);
			Assert.True(session.Contrast > 0.7f);
			Assert.Equal(session.Contrast + 0.5f, session.LookupContrast, 3);
			Assert.True(session.Crt);
			Assert.True(session.DoomAtStart);
			Assert.False(session.DoomLater);
			Assert.True(session.Palette);
			Assert.True(session.Shake >= 1f, "shake " + session.Shake);
			Assert.True(session.FollowsAfterShake);
			Assert.True(session.FollowsWalking);
		}
	}
}
