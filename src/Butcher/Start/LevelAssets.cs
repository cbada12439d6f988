using Butcher.Game.AI;
using Butcher.Game.Components;
using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Start
{
	/// <summary>
	/// The assets the level side loads by path (Resources) and the shared assets its scene objects
	/// and other prefabs point at. Art is blank, at its pixel size.
	/// </summary>
	public static class LevelAssets
	{
		/// <summary>
		/// Spawn.guid of the player prefab, which the "player" spawner of the base level gate1 names.
		/// </summary>
		public static readonly string PlayerSpawnGuid = PrefabAssets.GuidFor("Player");

		public const int TileSize = 8;

		/// <summary>
		/// The physic materials of actors' bodies and of gibs (PhysicsManager.materials); colliders of
		/// prefabs point at these.
		/// </summary>
		public static readonly PhysicMaterial Flesh = new PhysicMaterial { name = "Flesh" };
		public static readonly PhysicMaterial Gib = new PhysicMaterial { name = "Gib" };

		public static void Register()
		{
			RegisterLevelTextures();

			Texture2D parallax = Blank("Default", 320, 180);
			Resources.RegisterStandIn("Textures/Parallax/" + parallax.name, parallax);

			RegisterSpawner();
			RegisterAIIcons();
		}

		/// <summary>
		/// The atlas with one sprite of each group the texture brush lists (LevelTextureProcessor
		/// filters, by name prefix); the "outline" sprite is the first of its 9 edge-lighting strips,
		/// which follow it to the right.
		/// </summary>
		private static void RegisterLevelTextures()
		{
			Texture2D atlas = Blank("LevelTextures", 256, 256);
			atlas.filterMode = FilterMode.Point;
			Resources.RegisterStandIn("Textures/LevelTextures", atlas);
			AtlasSprite(atlas, "textures_plain", 0, 0, 32, 32, 96, 1);
			AtlasSprite(atlas, "outline_plain", 0, 32, TileSize, TileSize, 160, 9);
			AtlasSprite(atlas, "stairs_plain", 32, 0, 32, 32, 112, 1);
			AtlasSprite(atlas, "city_plain", 64, 0, 32, 32, 128, 1);
			AtlasSprite(atlas, "decals_plain", 96, 0, 16, 16, 64, 1);
			AtlasSprite(atlas, "outdoor_plain", 128, 0, 32, 32, 80, 1);
			AtlasSprite(atlas, "lamps_plain", 160, 0, 8, 16, 200, 1);
			AtlasSprite(atlas, "door_and_windows_plain", 176, 0, 16, 24, 48, 1);
			AtlasSprite(atlas, "key_area_plain", 200, 0, 16, 16, 176, 1);
			atlas.Apply();
		}

		/// <summary>
		/// A sprite of the atlas, its area (times repeat to the right) filled with an opaque grey.
		/// </summary>
		private static void AtlasSprite(Texture2D atlas, string name, int x, int y, int width, int height, byte grey, int repeat)
		{
			Fill(atlas, x, y, width * repeat, height, new Color32(grey, grey, grey, 255));
			Sprite sprite = Sprite.Create(atlas, new Rect(x, y, width, height), new Vector2(0.5f, 0.5f), 1f);
			sprite.name = name;
			Resources.RegisterStandIn("Textures/LevelTextures", sprite);
		}

		/// <summary>
		/// Prefabs/Levels/Spawner: the Spawner with its editor marker, shown in edit mode.
		/// </summary>
		private static void RegisterSpawner()
		{
			GameObject prefab = new GameObject("Spawner");
			Resources.RegisterStandIn("Prefabs/Levels/Spawner", prefab);
			Spawner spawner = prefab.AddComponent<Spawner>();
			GameObject editorInfo = new GameObject("EditorInfo");
			editorInfo.transform.SetParent(prefab.transform, false);
			editorInfo.AddComponent<SpawnerEditorInfo>();
			// SpawnPanel.ProbeSpawnPoint picks a spawner by a ray (default layers) hitting its marker
			// and takes it within the square root of 8 units: the marker's box covers that circle.
			editorInfo.AddComponent<BoxCollider>().size = new Vector3(6f, 6f, 1f);
			editorInfo.SetActive(false);
			SceneFields.Set(spawner, "editorInfo", editorInfo);
		}

		/// <summary>
		/// Prefabs/AIIcons: the icon over an enemy, with its attack and confusion frames.
		/// </summary>
		private static void RegisterAIIcons()
		{
			GameObject prefab = new GameObject("AIIcons");
			Resources.RegisterStandIn("Prefabs/AIIcons", prefab);
			prefab.AddComponent<SpriteRenderer>();
			prefab.AddComponent<SpriteAnimation>();
			AIIcons icons = prefab.AddComponent<AIIcons>();
			icons.attack = Frames("attack", 2);
			icons.confusion = Frames("confusion", 2);
		}

		private static Sprite[] Frames(string name, int count)
		{
			Texture2D sheet = Blank("AIIcons_" + name, 8 * count, 8);
			Sprite[] frames = new Sprite[count];
			for (int i = 0; i < count; i++)
			{
				frames[i] = Sprite.Create(sheet, new Rect(8 * i, 0, 8, 8), new Vector2(0.5f, 0.5f), 1f);
				frames[i].name = name + "_" + i;
			}
			return frames;
		}

		/// <summary>
		/// The tile set of the tile map: tile 0 solid (tile map layer 0), tile 1 one-way (layer 1),
		/// as the tile info's intVal says.
		/// </summary>
		internal static tk2dTileMapData TileMapData(out tk2dSpriteCollectionData tileSet)
		{
			Texture2D tiles = Blank("Tiles", 2 * TileSize, TileSize);
			Fill(tiles, 0, 0, 2 * TileSize, TileSize, new Color32(255, 255, 255, 255));
			tiles.Apply();
			Material material = new Material(Shader.Find("Sprites/Default"));
			material.mainTexture = tiles;
			tileSet = tk2dSpriteCollectionData.CreateTileSetStandIn(2, TileSize, material);

			tk2dTileMapData data = new tk2dTileMapData();
			data.tileSize = new Vector3(TileSize, TileSize, 0f);
			data.tileMapLayers = new[]
			{
				new tk2dRuntime.TileMap.LayerInfo { name = "Obstacles", unityLayer = LayerMask.NameToLayer("LevelObstacle"), generateCollider = true },
				new tk2dRuntime.TileMap.LayerInfo { name = "OneWay", unityLayer = LayerMask.NameToLayer("LevelOneWay"), generateCollider = true },
				new tk2dRuntime.TileMap.LayerInfo { name = "Background", unityLayer = 0, generateCollider = false },
			};
			data.tileInfo = new[]
			{
				new tk2dRuntime.TileMap.TileInfo { intVal = 0 },
				new tk2dRuntime.TileMap.TileInfo { intVal = 1 },
			};
			return data;
		}

		private static Texture2D Blank(string name, int width, int height)
		{
			Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
			texture.name = name;
			return texture;
		}

		private static void Fill(Texture2D texture, int left, int bottom, int width, int height, Color32 color)
		{
			for (int y = bottom; y < bottom + height; y++)
			{
				for (int x = left; x < left + width; x++)
				{
					texture.SetPixel(x, y, color);
				}
			}
		}
	}
}
