using System.Collections.Generic;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.AI;
using Butcher.Game.Cutscenes;
using Butcher.Game.Environment;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Sound;

using static Butcher.Start.SceneObjects;

namespace Butcher.Start
{
	/// <summary>
	/// The level side of the main scene: LevelManager with its tile map, layers, lights and
	/// parallax, ScriptEnvironment, WaypointManager, ObjectPool, PhysicsManager and PaintSystem.
	/// </summary>
	public static class LevelScene
	{
		/// <summary>
		/// The tile map size in tiles. Level files hold no size, so every .blv is of this size.
		/// </summary>
		public const int MapWidth = 128;
		public const int MapHeight = 128;

		public static void RegisterAssets()
		{
			LevelAssets.Register();
		}

		public static List<GameObject> Build()
		{
			GameObject level = Inactive("Level");
			GameObject managerObject = Child(level, "LevelManager");
			LevelManager manager = managerObject.AddComponent<LevelManager>();
			ProceduralGenerator generator = managerObject.AddComponent<ProceduralGenerator>();
			SceneFields.Set(generator, "playerSpawnPrefab", PlayerSpawn());

			SceneFields.Set(manager, "tileMap", TileMap(managerObject));
			SceneFields.Set(manager, "fgLayer", Layer(managerObject, "Foreground", 0, 0, Color.white));
			SceneFields.Set(manager, "bgLayer", Layer(managerObject, "Background", 2, -10, new Color(0.5f, 0.5f, 0.5f)));
			SceneFields.Set(manager, "lightsContainer", Child(managerObject, "Lights").transform);
			SceneFields.Set(manager, "lightPrefab", LightPrefab());
			manager.parallax1 = Parallax(managerObject, "Parallax1");
			manager.parallax2 = Parallax(managerObject, "Parallax2");

			GameObject scripts = Inactive("ScriptEnvironment");
			ScriptEnvironment environment = scripts.AddComponent<ScriptEnvironment>();
			SceneFields.Set(environment, "intermission", IntermissionPrefab());

			GameObject waypoints = Inactive("WaypointManager");
			waypoints.AddComponent<WaypointManager>();

			GameObject pool = Inactive("ObjectPool");
			SceneFields.Set(pool.AddComponent<ObjectPool>(), "types", PrefabAssets.PoolTypes);

			GameObject physics = Inactive("PhysicsManager");
			physics.AddComponent<PhysicsManager>().materials = new PhysicsManager.Materials { flesh = LevelAssets.Flesh, gib = LevelAssets.Gib };

			GameObject paint = Inactive("PaintSystem");
			paint.AddComponent<PaintSystem>();

			return new List<GameObject> { level, scripts, waypoints, pool, physics, paint };
		}

		/// <summary>
		/// The registered spawnable prefab of the player, or null while none is registered.
		/// </summary>
		private static Spawn PlayerSpawn()
		{
			foreach (Spawn spawn in Resources.LoadAll<Spawn>(string.Empty))
			{
				if (spawn.guid == LevelAssets.PlayerSpawnGuid)
				{
					return spawn;
				}
			}
			return null;
		}

		/// <summary>
		/// Layers 0 (solid) and 1 (one-way) are the foreground, layer 2 the background. Tile (0, 0)
		/// is the lower left corner of the level, which spans x 0..width and y -height..0 in pixels,
		/// as the level layers place their chunks.
		/// </summary>
		private static tk2dTileMap TileMap(GameObject parent)
		{
			tk2dTileMap tileMap = Child(parent, "TileMap").AddComponent<tk2dTileMap>();
			tileMap.width = MapWidth;
			tileMap.height = MapHeight;
			tk2dSpriteCollectionData tileSet;
			tileMap.data = LevelAssets.TileMapData(out tileSet);
			tileMap.data.tileOrigin = new Vector3(0f, -MapHeight * LevelAssets.TileSize, 0f);
			tileMap.SpriteCollectionInst = tileSet;
			return tileMap;
		}

		private static LevelLayer Layer(GameObject parent, string name, int tileMapLayer, int sortingOrder, Color tint)
		{
			LevelLayer layer = Child(parent, name).AddComponent<LevelLayer>();
			layer.tileMapMainLayer = tileMapLayer;
			SceneFields.Set(layer, "chunkMaterial", new Material(Shader.Find("Butcher/LevelChunk")));
			SceneFields.Set(layer, "sortingLayer", "Default");
			SceneFields.Set(layer, "sortingOrder", sortingOrder);
			SceneFields.Set(layer, "tint", tint);
			SceneFields.Set(layer, "materials", new LevelLayer.LayerMaterial[0]);
			return layer;
		}

		/// <summary>
		/// The light that LevelManager.CreateEmptyLight copies; level files save lights tagged
		/// LevelLight.
		/// </summary>
		private static Light2D LightPrefab()
		{
			GameObject prefab = new GameObject("Light");
			prefab.MarkAsPrefabStandIn();
			prefab.tag = "LevelLight";
			Light2D light = prefab.AddComponent<Light2D>();
			light.Width = light.Height = 128f;
			return light;
		}

		/// <summary>
		/// A background layer that follows the camera over the view (320 by 180 pixels); it turns
		/// itself off in Awake until a level turns it on.
		/// </summary>
		private static Parallax Parallax(GameObject parent, string name)
		{
			GameObject go = Child(parent, name);
			go.transform.localScale = new Vector3(320f, 180f, 1f);
			go.AddComponent<MeshRenderer>();
			Parallax parallax = go.AddComponent<Parallax>();
			SceneFields.Set(parallax, "repeatXMaterial", new Material(Shader.Find("Butcher/ParallaxRepeatX")));
			SceneFields.Set(parallax, "repeatXYMaterial", new Material(Shader.Find("Butcher/ParallaxRepeatXY")));
			SceneFields.Set(parallax, "rotateXMaterial", new Material(Shader.Find("Butcher/ParallaxRotateX")));
			SceneFields.Set(parallax, "rotateXYMaterial", new Material(Shader.Find("Butcher/ParallaxRotateXY")));
			return parallax;
		}

		/// <summary>
		/// The end-of-level screen: a snapshot background, the stat rows (kills, secrets, time, game
		/// time) and the speedrun time with its personal best mark.
		/// </summary>
		private static Intermission IntermissionPrefab()
		{
			GameObject prefab = new GameObject("Intermission");
			prefab.MarkAsPrefabStandIn();
			prefab.AddComponent<Canvas>();
			prefab.AddComponent<Cutscene>();
			Intermission intermission = prefab.AddComponent<Intermission>();

			RawImage background = Child(prefab, "Background").AddComponent<RawImage>();
			background.material = new Material(Shader.Find("Butcher/Grayscale"));
			SceneFields.Set(intermission, "background", background);
			SceneFields.Set(intermission, "statsSounds", Sound(prefab, "StatsSounds", "event:/menu/intermission_stat"));
			SceneFields.Set(intermission, "nextLevelSounds", Sound(prefab, "NextLevelSounds", "event:/menu/intermission_next"));

			GameObject normal = Child(prefab, "Normal");
			normal.SetActive(false);
			SceneFields.Set(intermission, "normalVariant", normal);
			intermission.levelCompleted = Label(normal, "LevelCompleted", "LEVEL COMPLETED").gameObject;
			intermission.kills = StatRow(normal, "Kills", "KILLS");
			intermission.secrets = StatRow(normal, "Secrets", "SECRETS");
			intermission.time = StatRow(normal, "Time", "TIME");
			intermission.gameTime = StatRow(normal, "GameTime", "GAME TIME");

			GameObject speedrun = Child(prefab, "Speedrun");
			speedrun.SetActive(false);
			SceneFields.Set(intermission, "speedrunVariant", speedrun);
			Label(speedrun, "Caption", "SPEEDRUN TIME");
			intermission.speedrunTime = Label(speedrun, "SpeedrunTime", string.Empty);
			GameObject personalBest = Label(speedrun, "PersonalBest", "PERSONAL BEST").gameObject;
			SceneFields.Set(intermission, "personalBest", personalBest);
			return intermission;
		}

		/// <summary>
		/// A row showing its caption, with the value text as its child: Intermission shows and
		/// hides the value's parent.
		/// </summary>
		private static Text StatRow(GameObject parent, string name, string caption)
		{
			Text row = Label(parent, name, caption);
			return Label(row.gameObject, "Value", string.Empty);
		}

		private static Text Label(GameObject parent, string name, string caption)
		{
			Text text = Child(parent, name).AddComponent<Text>();
			text.text = caption;
			return text;
		}
	}
}
