// Stand-in for 2D Toolkit's tile map (tk2d is not available here): the map's real data (size, layers,
// tiles by id, -1 for empty), and a Build that gives the solid tiles of each collider layer box
// colliders on that layer's object, so the physics stand-in sees the level. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using tk2dRuntime.TileMap;

public class tk2dTileMap : MonoBehaviour
{
	/// <summary>Depth (along z) of the generated colliders, centred on the map's plane.</summary>
	private const float colliderDepth = 64f;

	public int width = 128;
	public int height = 128;
	public tk2dTileMapData data;

	[SerializeField]
	private tk2dSpriteCollectionData spriteCollection;

	[NonSerialized]
	private Layer[] layers;

	public tk2dSpriteCollectionData SpriteCollectionInst
	{
		get { return spriteCollection; }
		set { spriteCollection = value; }
	}

	/// <summary>One runtime layer per entry of data.tileMapLayers, each with its own child object.</summary>
	public Layer[] Layers
	{
		get
		{
			if (layers == null)
			{
				LayerInfo[] infos = data != null && data.tileMapLayers != null ? data.tileMapLayers : new LayerInfo[0];
				layers = new Layer[infos.Length];
				for (int i = 0; i < infos.Length; i++)
				{
					var layerObject = new GameObject(infos[i].name);
					layerObject.transform.SetParent(transform, false);
					layerObject.layer = infos[i].unityLayer;
					layers[i] = new Layer(layerObject, width, height);
				}
			}
			return layers;
		}
	}

	public int GetTile(int x, int y, int layer)
	{
		return Layers[layer].GetTile(x, y);
	}

	public void SetTile(int x, int y, int layer, int tile)
	{
		Layers[layer].SetTile(x, y, tile);
	}

	public void ClearTile(int x, int y, int layer)
	{
		Layers[layer].SetTile(x, y, -1);
	}

	public TileInfo GetTileInfoForTileId(int tileId)
	{
		if (data == null || data.tileInfo == null || tileId < 0 || tileId >= data.tileInfo.Length)
		{
			return null;
		}
		return data.tileInfo[tileId];
	}

	/// <summary>Tile (x, y) covers [x, x+1) by [y, y+1) tile sizes from data.tileOrigin in the map's space.</summary>
	public bool GetTileAtPosition(Vector3 position, out int x, out int y)
	{
		Vector3 local = transform.InverseTransformPoint(position) - data.tileOrigin;
		x = Mathf.FloorToInt(local.x / data.tileSize.x);
		y = Mathf.FloorToInt(local.y / data.tileSize.y);
		return x >= 0 && y >= 0 && x < width && y < height;
	}

	/// <summary>The world position of the tile's lower left corner.</summary>
	public Vector3 GetTilePosition(int x, int y)
	{
		return transform.TransformPoint(data.tileOrigin + new Vector3(x * data.tileSize.x, y * data.tileSize.y, 0f));
	}

	/// <summary>
	/// Rebuilds the colliders of every layer whose info asks for them: each solid tile is covered by a
	/// box, neighbouring tiles sharing one box where they form a rectangle.
	/// </summary>
	public void Build()
	{
		Layer[] all = Layers;
		for (int i = 0; i < all.Length; i++)
		{
			var rects = data.tileMapLayers[i].generateCollider ? all[i].SolidRects() : new List<TileRect>();
			List<BoxCollider> colliders = all[i].colliders;
			for (int r = 0; r < rects.Count; r++)
			{
				if (r == colliders.Count)
				{
					colliders.Add(all[i].gameObject.AddComponent<BoxCollider>());
				}
				TileRect rect = rects[r];
				colliders[r].center = data.tileOrigin + new Vector3((rect.x + rect.width * 0.5f) * data.tileSize.x, (rect.y + rect.height * 0.5f) * data.tileSize.y, 0f);
				colliders[r].size = new Vector3(rect.width * data.tileSize.x, rect.height * data.tileSize.y, colliderDepth);
			}
			for (int r = colliders.Count - 1; r >= rects.Count; r--)
			{
				DestroyImmediate(colliders[r]);
				colliders.RemoveAt(r);
			}
		}
	}
}

/// <summary>The tile map's asset data: tile size and origin, its layers, and per-tile-id info.</summary>
public class tk2dTileMapData : UnityEngine.Object
{
	public Vector3 tileSize = new Vector3(8f, 8f, 0f);
	public Vector3 tileOrigin;
	public LayerInfo[] tileMapLayers = new LayerInfo[0];
	public TileInfo[] tileInfo = new TileInfo[0];
}

namespace tk2dRuntime.TileMap
{
	[Serializable]
	public class TileInfo
	{
		public int intVal;
	}

	[Serializable]
	public class LayerInfo
	{
		public string name = "Layer";
		public int unityLayer;
		public bool generateCollider;
	}

	/// <summary>One layer of tiles; tiles outside the map read as empty and cannot be set.</summary>
	public class Layer
	{
		public GameObject gameObject;

		private readonly int width;
		private readonly int height;
		private readonly int[] tiles;
		internal readonly List<BoxCollider> colliders = new List<BoxCollider>();

		internal Layer(GameObject gameObject, int width, int height)
		{
			this.gameObject = gameObject;
			this.width = width;
			this.height = height;
			tiles = new int[width * height];
			for (int i = 0; i < tiles.Length; i++)
			{
				tiles[i] = -1;
			}
		}

		public int GetTile(int x, int y)
		{
			return x >= 0 && y >= 0 && x < width && y < height ? tiles[x + y * width] : -1;
		}

		public void SetTile(int x, int y, int tile)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
			{
				tiles[x + y * width] = tile;
			}
		}

		/// <summary>Rectangles of tiles that cover every non-empty tile once: row runs merged upward while they repeat.</summary>
		internal List<TileRect> SolidRects()
		{
			var done = new List<TileRect>();
			var open = new Dictionary<(int, int), TileRect>();
			for (int y = 0; y <= height; y++)
			{
				var next = new Dictionary<(int, int), TileRect>();
				int x = 0;
				while (y < height && x < width)
				{
					if (tiles[x + y * width] < 0)
					{
						x++;
						continue;
					}
					int start = x;
					while (x < width && tiles[x + y * width] >= 0)
					{
						x++;
					}
					TileRect rect;
					if (open.TryGetValue((start, x), out rect))
					{
						open.Remove((start, x));
						rect.height++;
					}
					else
					{
						rect = new TileRect(start, y, x - start, 1);
					}
					next[(start, x)] = rect;
				}
				done.AddRange(open.Values);
				open = next;
			}
			return done;
		}
	}

	internal struct TileRect
	{
		public int x;
		public int y;
		public int width;
		public int height;

		public TileRect(int x, int y, int width, int height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}
}
