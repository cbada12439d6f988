/*
 * Keeps a destructible pixel layer for a tile level as a grid of square chunks, each backed by a
 * CPU-side Color32 array and a texture drawn on a shared unit quad. Each pixel holds an encoded
 * palette position in RGB and visibility in alpha, and a parallel per-pixel LayerMask array
 * records which collision layers occupy it. PrepareForMap must run after Awake to size the grid
 * and create renderers. Pixel writes then queue their chunk as dirty, and Update uploads dirty
 * chunks to their textures. Chunks are created on demand by EnableChunk and freed by DisableChunk,
 * and SaveAllChunks and LoadAllChunks stream the chunks that have content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Butcher.Core;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.Game.Level
{
	public class LevelLayer : MonoBehaviour
	{
		/// <summary>
		/// Sounds for one surface material; Awake indexes the materials array by type into
		/// materialMap, so a later entry with the same type replaces an earlier one.
		/// </summary>
		[Serializable]
		public class LayerMaterial
		{
			public LayerMaterialType type;

			public FMODAsset bounceSound;

			public FMODAsset ceilingSound;

			public FMODAsset stepSound;
		}

		public enum PixelMask
		{
			DRAW_ON_ALPHA = 0,
			IGNORE_ALPHA = 1
		}

		[SerializeField]
		public int tileMapMainLayer;

		[SerializeField]
		private Color tint = Color.white;

		[SerializeField]
		private Material chunkMaterial;

		/// <summary>
		/// Side length of a chunk in pixels; PrepareForMap throws unless it is a multiple of the
		/// 8-pixel tile size. Loading reads 1 &lt;&lt; (2 * chunkBitShift + 2) bytes per chunk,
		/// which matches what saving writes only when this is a power of two.
		/// </summary>
		[SerializeField]
		private int chunkSize = 128;

		[SerializeField]
		private int sortingOrder;

		[SerializeField]
		private string sortingLayer = string.Empty;

		/// <summary>
		/// Palette position encoded into defaultColor in Awake.
		/// </summary>
		[SerializeField]
		private Vector2 defaultUV = Vector2.zero;

		public LayerMask levelCullingMask;

		/// <summary>
		/// Each pixel's RGB, packed as r &lt;&lt; 16 | g &lt;&lt; 8 | b, gives the
		/// LayerMaterialType of one 8x8 palette tile; it is read only when hasMaterials is set.
		/// </summary>
		[SerializeField]
		private Texture2D levelMaterialTexture;

		[SerializeField]
		private bool hasMaterials;

		/// <summary>
		/// Flattened material lookup built in Awake and indexed tx + ty *
		/// levelMaterialTexture.width in palette tiles.
		/// </summary>
		private LayerMaterialType[] textureToMaterial;

		[SerializeField]
		private LayerMaterial[] materials;

		private Dictionary<LayerMaterialType, LayerMaterial> materialMap;

		/// <summary>
		/// One unit quad shared by the chunk renderers of every layer; it is built by the first
		/// Awake that finds it null.
		/// </summary>
		private static Mesh chunkMesh = null;

		private int chunksX;

		private int chunksY;

		private int totalChunks;

		private int totalWidth;

		private int totalHeight;

		private int tilesInChunk;

		/// <summary>
		/// These per-chunk arrays are indexed chunkX + chunkY * chunksX and sized in PrepareForMap.
		/// </summary>
		private Renderer[] chunkRenderers;

		private Texture2D[] chunkAppearances;

		/// <summary>
		/// CPU copy of each chunk's pixels, row-major with stride chunkSize; null while the chunk
		/// is disabled.
		/// </summary>
		private Color32[][] textureColors;

		/// <summary>
		/// Chunks waiting for upload; isTextureDirty keeps each index in the stack at most once.
		/// </summary>
		private Stack<int> dirtyTextures;

		private bool[] isTextureDirty;

		private bool[] chunkEnabled;

		public const int tileSize = 8;

		private int tilesX;

		private int tilesY;

		/// <summary>
		/// One LayerMask per pixel over the whole layer, indexed x + y * totalWidth, with y counted
		/// up from the bottom.
		/// </summary>
		[HideInInspector]
		public LayerMask[] layerMask;

		private tk2dTileMap tileMap;

		private TileSprite[] tileSprites;

		/// <summary>
		/// Palette texture filled by LoadLevelTextures; sprites drawn into the layer must come from
		/// it.
		/// </summary>
		private static Texture mainTex;

		/// <summary>
		/// 64 transparent colors used as the tile image when no layer has a valid sprite, so those
		/// tile pixels get alpha zero.
		/// </summary>
		private Color[] clearColors;

		private Color32[] clearTexture;

		/// <summary>
		/// Encoded defaultUV with alpha 0; it fills fresh chunk pixels and is returned for reads
		/// outside enabled chunks.
		/// </summary>
		private Color32 defaultColor;

		[HideInInspector]
		public int[] layers;

		/// <summary>
		/// Base-2 logarithm of chunkSize (7 for 128), used for the shifts in save and load.
		/// </summary>
		private int chunkBitShift;

		public int TotalHeight
		{
			get
			{
				return totalHeight;
			}
		}

		public int TotalWidth
		{
			get
			{
				return totalWidth;
			}
		}

		public Color32 DefaultColor
		{
			get
			{
				return defaultColor;
			}
		}

		private void Awake()
		{
			if (chunkMesh == null)
			{
				chunkMesh = GenerateGrid(1);
			}
			if (hasMaterials)
			{
				// Each material texture pixel becomes one LayerMaterialType by packing its RGB
				// into 24 bits; for example, (0, 1, 2) gives 258.
				Color32[] pixels = levelMaterialTexture.GetPixels32();
				textureToMaterial = new LayerMaterialType[pixels.Length];
				for (int i = 0; i < pixels.Length; i++)
				{
					Color32 color = pixels[i];
					int materialCode = (color.r << 16) + (color.g << 8) + (int)color.b;
					LayerMaterialType layerMaterialType = (LayerMaterialType)materialCode;
					textureToMaterial[i] = layerMaterialType;
				}
				materialMap = new Dictionary<LayerMaterialType, LayerMaterial>();
				for (int j = 0; j < materials.Length; j++)
				{
					materialMap[materials[j].type] = materials[j];
				}
			}
			// Rounded so that a power-of-two chunkSize gives an exact shift.
			chunkBitShift = Mathf.RoundToInt(Mathf.Log(chunkSize, 2f));
			UnityShared.Common.Utils.LoadLevelTextures(ref mainTex);
			clearColors = new Color[64];
			for (int k = 0; k < clearColors.Length; k++)
			{
				clearColors[k] = new Color(0f, 0f, 0f, 0f);
			}
			// defaultUV.y is subtracted from the palette height before encoding, so the two use
			// opposite vertical origins.
			defaultColor = UnityShared.Common.Utils.EncodePosition((int)defaultUV.x, mainTex.height - (int)defaultUV.y);
			defaultColor.a = 0;
			clearTexture = new Color32[chunkSize * chunkSize];
			for (int l = 0; l < clearTexture.Length; l++)
			{
				clearTexture[l] = defaultColor;
			}
		}

		/// <summary>
		/// Builds a sub x sub grid of quads spanning -0.5 to 0.5 in x and y, with UVs from 0 to 1
		/// and normals toward -Z. With sub = 1 the result is one quad of 4 vertices and 6 indices.
		/// </summary>
		private static Mesh GenerateGrid(int sub)
		{
			int quadCount = sub * sub;
			int vertexCount = (sub + 1) * (sub + 1);
			int vertexIndex = 0;
			int rowLength = sub + 1;
			Vector3[] vertices = new Vector3[vertexCount];
			Vector2[] uvs = new Vector2[vertexCount];
			Vector3[] normals = new Vector3[vertexCount];
			Vector4[] tangents = new Vector4[vertexCount];
			Color32[] colors = new Color32[vertexCount];
			int[] indices = new int[6 * quadCount];
			for (int i = 0; i <= sub; i++)
			{
				for (int j = 0; j <= sub; j++)
				{
					float x = (float)j / (float)sub;
					float y = (float)i / (float)sub;
					vertexIndex = j + i * rowLength;
					vertices[vertexIndex] = new Vector3(x - 0.5f, y - 0.5f, 0f);
					uvs[vertexIndex] = new Vector2(x, y);
				}
			}
			for (int k = 0; k < vertexCount; k++)
			{
				normals[k] = Vector3.back;
				tangents[k] = new Vector4(1f, 0f, 0f, 1f);
				colors[k] = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
			}
			int column = 0;
			int row = 0;
			// Fills quads column by column: row advances first and wraps into the next column
			// after sub rows. Each quad is two triangles sharing the diagonal from (row, column)
			// to (row + 1, column + 1).
			for (int l = 0; l < indices.Length; l += 6)
			{
				indices[l] = row * rowLength + column;
				indices[l + 1] = (row + 1) * rowLength + column;
				indices[l + 2] = (row + 1) * rowLength + column + 1;
				indices[l + 3] = row * rowLength + column;
				indices[l + 4] = (row + 1) * rowLength + column + 1;
				indices[l + 5] = row * rowLength + column + 1;
				row++;
				if (row == sub)
				{
					row = 0;
					column++;
				}
			}
			Mesh mesh = new Mesh();
			mesh.vertices = vertices;
			mesh.colors32 = colors;
			mesh.uv = uvs;
			mesh.normals = normals;
			mesh.tangents = tangents;
			mesh.SetIndices(indices, MeshTopology.Triangles, 0);
			mesh.RecalculateBounds();
			return mesh;
		}

		/// <summary>
		/// Sizes the chunk grid from the tilemap, rounding up to whole chunks. For example, 100x40
		/// tiles are 800x320 pixels; with chunkSize 128 that gives 7x3 chunks and an 896x384 layer.
		/// </summary>
		public void PrepareForMap(tk2dTileMap tileMap, int[] layers)
		{
			tilesX = tileMap.width;
			tilesY = tileMap.height;
			int pixelWidth = tilesX * 8;
			int pixelHeight = tilesY * 8;
			chunksX = Mathf.CeilToInt((float)pixelWidth / (float)chunkSize);
			chunksY = Mathf.CeilToInt((float)pixelHeight / (float)chunkSize);
			totalChunks = chunksX * chunksY;
			totalWidth = chunksX * chunkSize;
			totalHeight = chunksY * chunkSize;
			// The value returned by InitializeAutoResize is passed on as the first chunk index
			// that PrepareRenderers and PrepareTextures set up.
			UnityShared.Common.Utils.InitializeAutoResize(ref layerMask, totalWidth * totalHeight);
			UnityShared.Common.Utils.InitializeAutoResize(ref textureColors, totalChunks);
			chunkEnabled = new bool[totalChunks];
			isTextureDirty = new bool[totalChunks];
			dirtyTextures = new Stack<int>();
			this.tileMap = tileMap;
			this.layers = layers;
			tileSprites = LevelManager.Instance.TileSprites;
			// tilesInChunk below needs an exact division.
			if (chunkSize % 8 != 0)
			{
				throw new UnityException("Chunk size is not divisible by tile size!");
			}
			tilesInChunk = chunkSize / 8;
			PrepareRenderers(UnityShared.Common.Utils.InitializeAutoResize(ref chunkRenderers, totalChunks));
			PrepareTextures(UnityShared.Common.Utils.InitializeAutoResize(ref chunkAppearances, totalChunks));
			// Every chunk is disabled by now, and UpdateTile skips disabled chunks when resetMask
			// is false, so this call leaves layerMask cleared.
			RefreshTiles();
		}

		/// <summary>
		/// Sets the RGB of a tile's 8x8 pixels to palette position (0, 0) and keeps their alpha; x
		/// and y are tile coordinates.
		/// </summary>
		public void ResetTileColor(int x, int y)
		{
			for (int i = 0; i < 8; i++)
			{
				for (int j = 0; j < 8; j++)
				{
					PutPixel(j + x * 8, i + y * 8, 0, 0);
				}
			}
		}

		/// <summary>
		/// ORs layer into the pixel's existing mask, so no bits are removed; out-of-range
		/// coordinates are ignored.
		/// </summary>
		public void PaintLayer(int x, int y, LayerMask layer)
		{
			if (x >= 0 && y >= 0 && x < totalWidth && y < totalHeight)
			{
				ref LayerMask reference = ref layerMask[x + y * totalWidth];
				reference = (LayerMask)((int)reference | (int)layer);
			}
		}

		public void PaintLayer(Vector2 pos, LayerMask layer)
		{
			// Here y lies in [-totalHeight, 0); adding totalHeight gives the bottom-up row, so
			// with totalHeight 384, y = -1 is row 383.
			if (pos.x >= 0f && pos.y >= (float)(-totalHeight) && pos.x < (float)totalWidth && pos.y < 0f)
			{
				ref LayerMask reference = ref layerMask[(int)pos.x + (int)(pos.y + (float)totalHeight) * totalWidth];
				reference = (LayerMask)((int)reference | (int)layer);
			}
		}

		/// <summary>
		/// True when the pixel shares any bit with layer; any point outside the layer gives false.
		/// </summary>
		public bool CheckMask(Vector2 point, LayerMask layer)
		{
			point.y += totalHeight;
			if (point.x >= 0f && point.y >= 0f && point.x < (float)totalWidth && point.y < (float)totalHeight)
			{
				return (layerMask[(int)point.x + (int)point.y * totalWidth].value & layer.value) > 0;
			}
			return false;
		}

		/// <summary>
		/// Replaces only RGB with the encoded palette position (tx, ty) and keeps alpha, so
		/// visibility is unchanged. Writes into disabled chunks are dropped; the chunk is not
		/// enabled.
		/// </summary>
		public void PutPixel(int x, int y, int tx, int ty)
		{
			int chunkX = x / chunkSize;
			int chunkY = y / chunkSize;
			int chunkIndex = chunkX + chunksX * chunkY;
			if (chunkIndex < 0 || chunkIndex >= totalChunks || !chunkEnabled[chunkIndex])
			{
				return;
			}
			Color32 encoded = UnityShared.Common.Utils.EncodePosition(tx, ty);
			if (x >= 0 && y >= 0)
			{
				Color32[] chunkColors = textureColors[chunkIndex];
				// With chunkSize 128, pixel (300, 10) lies in chunk column 2 at local (44, 10),
				// giving index 44 + 10 * 128 = 1324.
				int pixelIndex = x % chunkSize + y % chunkSize * chunkSize;
				Color32 pixel = chunkColors[pixelIndex];
				pixel.r = encoded.r;
				pixel.g = encoded.g;
				pixel.b = encoded.b;
				chunkColors[pixelIndex] = pixel;
				Invalidate(chunkIndex);
			}
		}

		public void PutPixel(Vector2 pos, int tx, int ty)
		{
			PutPixel((int)pos.x, (int)(pos.y + (float)totalHeight), tx, ty);
		}

		/// <summary>
		/// Like PutPixel, but stores the whole encoded color, including its alpha.
		/// </summary>
		public void PutPixelOnAlpha(int x, int y, int tx, int ty)
		{
			int chunkX = x / chunkSize;
			int chunkY = y / chunkSize;
			int chunkIndex = chunkX + chunksX * chunkY;
			if (chunkIndex < 0 || chunkIndex >= totalChunks || !chunkEnabled[chunkIndex])
			{
				return;
			}
			Color32 encoded = UnityShared.Common.Utils.EncodePosition(tx, ty);
			if (x >= 0 && y >= 0)
			{
				Color32[] chunkColors = textureColors[chunkIndex];
				int pixelIndex = x % chunkSize + y % chunkSize * chunkSize;
				chunkColors[pixelIndex] = encoded;
				Invalidate(chunkIndex);
			}
		}

		public void PutPaintablePixel(int x, int y, int tx, int ty)
		{
			PutPixelOnAlpha(x, y, tx, ty);
			PaintLayer(x, y, layerMask[0]);
		}

		/// <summary>
		/// Decodes the palette position stored in a pixel; gives (0, 0) for disabled chunks or
		/// negative coordinates.
		/// </summary>
		public void GetPixelCoords(int x, int y, out int tx, out int ty)
		{
			int chunkX = x / chunkSize;
			int chunkY = y / chunkSize;
			int chunkIndex = chunkX + chunksX * chunkY;
			tx = 0;
			ty = 0;
			if (chunkIndex < 0 || chunkIndex >= totalChunks || !chunkEnabled[chunkIndex])
			{
				return;
			}
			if (x >= 0 && y >= 0)
			{
				Color32[] chunkColors = textureColors[chunkIndex];
				int pixelIndex = x % chunkSize + y % chunkSize * chunkSize;
				UnityShared.Common.Utils.DecodePosition(chunkColors[pixelIndex], out tx, out ty);
			}
		}

		/// <summary>
		/// Falls back to STONE when materials are off, the point has no defaultMask bit, or the
		/// index falls outside the table.
		/// </summary>
		public LayerMaterialType GetMaterialType(Vector2 point)
		{
			if (!hasMaterials)
			{
				return LayerMaterialType.STONE;
			}
			if (!CheckMask(point, GameManager.defaultMask))
			{
				return LayerMaterialType.STONE;
			}
			int tx;
			int ty;
			GetPixelCoords((int)point.x, (int)point.y + totalHeight, out tx, out ty);
			// Shifting by 3 divides by the tile size, turning a palette pixel into a palette tile;
			// for example, (37, 18) becomes (4, 2).
			tx >>= 3;
			ty >>= 3;
			int materialIndex = tx + ty * levelMaterialTexture.width;
			if (materialIndex < 0 || materialIndex >= textureToMaterial.Length)
			{
				return LayerMaterialType.STONE;
			}
			return textureToMaterial[materialIndex];
		}

		/// <summary>
		/// Null when materials are off or when no entry of materials has the resolved type.
		/// </summary>
		public LayerMaterial GetMaterial(Vector2 point)
		{
			if (!hasMaterials)
			{
				return null;
			}
			LayerMaterialType materialType = GetMaterialType(point);
			LayerMaterial value = null;
			materialMap.TryGetValue(materialType, out value);
			return value;
		}

		/// <summary>
		/// Stores the color exactly, alpha included, with no encoding.
		/// </summary>
		public void PutPixelLiterally(int x, int y, Color32 color)
		{
			int chunkX = x / chunkSize;
			int chunkY = y / chunkSize;
			int chunkIndex = chunkX + chunksX * chunkY;
			if (chunkIndex < 0 || chunkIndex >= totalChunks || !chunkEnabled[chunkIndex])
			{
				return;
			}
			if (x >= 0 && y >= 0)
			{
				Color32[] chunkColors = textureColors[chunkIndex];
				int pixelIndex = x % chunkSize + y % chunkSize * chunkSize;
				chunkColors[pixelIndex] = color;
				Invalidate(chunkIndex);
			}
		}

		/// <summary>
		/// Returns the raw stored color, or defaultColor for disabled chunks and negative
		/// coordinates.
		/// </summary>
		public Color32 GetPixelLierally(int x, int y)
		{
			int chunkX = x / chunkSize;
			int chunkY = y / chunkSize;
			int chunkIndex = chunkX + chunksX * chunkY;
			if (chunkIndex < 0 || chunkIndex >= totalChunks || !chunkEnabled[chunkIndex])
			{
				return defaultColor;
			}
			if (x >= 0 && y >= 0)
			{
				Color32[] chunkColors = textureColors[chunkIndex];
				int pixelIndex = x % chunkSize + y % chunkSize * chunkSize;
				return chunkColors[pixelIndex];
			}
			return defaultColor;
		}

		/// <summary>
		/// For each chunk with at least one pixel of nonzero alpha, writes true, the chunk x and y
		/// as one byte each, then chunkSize * chunkSize RGBA bytes in row order. A final false ends
		/// the list. Disabled chunks and fully transparent chunks are not written.
		/// </summary>
		public void SaveAllChunks(BinaryWriter writer)
		{
			byte[] buffer = new byte[chunkSize * chunkSize * 4];
			int offset = 0;
			int chunkMask = chunkSize - 1;
			for (int i = 0; i < chunksY; i++)
			{
				for (int j = 0; j < chunksX; j++)
				{
					bool hasContent = false;
					offset = 0;
					int chunkIndex = j + chunksX * i;
					Color32[] chunkColors = textureColors[chunkIndex];
					if (chunkColors != null)
					{
						for (int k = 0; k < chunkSize; k++)
						{
							for (int l = 0; l < chunkSize; l++)
							{
								// For a power-of-two size, the mask and shift reproduce l + k *
								// chunkSize.
								Color32 color = chunkColors[(l & chunkMask) + ((k & chunkMask) << chunkBitShift)];
								hasContent = color.a > 0 || hasContent;
								buffer[offset++] = color.r;
								buffer[offset++] = color.g;
								buffer[offset++] = color.b;
								buffer[offset++] = color.a;
							}
						}
					}
					if (hasContent)
					{
						writer.Write(true);
						writer.Write((byte)j);
						writer.Write((byte)i);
						writer.Write(buffer);
					}
				}
			}
			writer.Write(false);
		}

		/// <summary>
		/// Disables all chunks, which frees their textures and pixel arrays, then clears every tile
		/// on the managed tilemap layers and rebuilds the tilemap; layerMask is not changed.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < totalChunks; i++)
			{
				DisableChunk(i);
			}
			for (int j = 0; j < layers.Length; j++)
			{
				for (int k = 0; k < tilesY; k++)
				{
					for (int l = 0; l < tilesX; l++)
					{
						tileMap.ClearTile(l, k, layers[j]);
					}
				}
			}
			tileMap.Build();
		}

		/// <summary>
		/// Reads the stream written by SaveAllChunks. PrepareTextures(0) first disables every
		/// chunk, so only the listed chunks come back, each re-created by EnableChunk before its
		/// pixels are overwritten.
		/// </summary>
		public void LoadAllChunks(BinaryReader reader)
		{
			PrepareTextures(0);
			byte[] buffer = null;
			int offset = 0;
			int chunkMask = chunkSize - 1;
			while (reader.ReadBoolean())
			{
				int chunkX = reader.ReadByte();
				int chunkY = reader.ReadByte();
				int chunkIndex = chunkX + chunksX * chunkY;
				EnableChunk(chunkIndex);
				Color32[] chunkColors = textureColors[chunkIndex];
				// Because addition binds before the shift, this is 1 << (2 * chunkBitShift + 2),
				// that is chunkSize * chunkSize * 4 bytes, or 65536 for 128.
				buffer = reader.ReadBytes(1 << chunkBitShift + chunkBitShift + 2);
				offset = 0;
				for (int i = 0; i < chunkSize; i++)
				{
					for (int j = 0; j < chunkSize; j++)
					{
						int pixelIndex = (j & chunkMask) + ((i & chunkMask) << chunkBitShift);
						Color32 color = chunkColors[pixelIndex];
						color.r = buffer[offset++];
						color.g = buffer[offset++];
						color.b = buffer[offset++];
						color.a = buffer[offset++];
						chunkColors[pixelIndex] = color;
					}
				}
			}
			// Loading does not queue dirty chunks, so every enabled chunk is uploaded here
			// directly.
			ForceUpdateTextures();
		}

		/// <summary>
		/// Uploads dirty chunks only when GameManager.LevelFrames is even.
		/// </summary>
		private void Update()
		{
			if (GameManager.LevelFrames % 2 == 0)
			{
				UpdateTexture();
			}
		}

		/// <summary>
		/// Drains the dirty stack; a chunk disabled since it was queued has no texture, so only its
		/// flag is cleared.
		/// </summary>
		private void UpdateTexture()
		{
			while (dirtyTextures.Count > 0)
			{
				int index = dirtyTextures.Pop();
				if (!chunkEnabled[index])
				{
					isTextureDirty[index] = false;
					continue;
				}
				Texture2D texture2D = chunkAppearances[index];
				texture2D.SetPixels32(textureColors[index]);
				texture2D.Apply(updateMipmaps: false);
				isTextureDirty[index] = false;
			}
		}

		/// <summary>
		/// Creates one renderer object for each chunk from index from onward, scaled to chunkSize
		/// and placed so the grid extends down from the layer's origin. With chunkSize 128, chunksX
		/// 7 and chunksY 3, chunk 8 is column 1, row 1, centred at (192, -192) relative to the
		/// transform.
		/// </summary>
		private void PrepareRenderers(int from)
		{
			for (int i = from; i < totalChunks; i++)
			{
				GameObject gameObject = new GameObject("RendererChunk_" + i);
				gameObject.isStatic = true;
				gameObject.transform.parent = base.transform;
				gameObject.transform.position = new Vector3((float)(i % chunksX) + 0.5f, (float)(i / chunksX) + 0.5f - (float)chunksY) * chunkSize + base.transform.position;
				gameObject.transform.localScale = new Vector3(chunkSize, chunkSize, 1f);
				MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
				meshFilter.mesh = chunkMesh;
				Renderer renderer = gameObject.AddComponent<MeshRenderer>();
				renderer.sharedMaterial = chunkMaterial;
				renderer.sortingLayerName = sortingLayer;
				renderer.sortingOrder = sortingOrder;
				chunkRenderers[i] = renderer;
			}
			// Renderers at indices of totalChunks or above are hidden.
			for (int j = 0; j < chunkRenderers.Length; j++)
			{
				chunkRenderers[j].gameObject.SetActive(j < totalChunks);
			}
		}

		/// <summary>
		/// Setting the flag first makes DisableChunk run its teardown, so each chunk from from
		/// onward ends disabled with no texture and no pixel array.
		/// </summary>
		private void PrepareTextures(int from)
		{
			for (int i = from; i < totalChunks; i++)
			{
				chunkEnabled[i] = true;
				DisableChunk(i);
			}
		}

		/// <summary>
		/// Returns true only for a disabled chunk: it activates the renderer and creates a
		/// point-filtered texture and a pixel array filled with defaultColor. The palette, the
		/// texture and the tint are bound through a property block. An enabled chunk is left as is
		/// and returns false.
		/// </summary>
		private bool EnableChunk(int i)
		{
			Renderer renderer = chunkRenderers[i];
			if (!chunkEnabled[i])
			{
				renderer.gameObject.SetActive(value: true);
				chunkEnabled[i] = true;
				Texture2D texture2D = new Texture2D(chunkSize, chunkSize, TextureFormat.RGBA32, mipmap: false);
				texture2D.filterMode = FilterMode.Point;
				MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
				materialPropertyBlock.SetTexture("_MainTex", mainTex);
				materialPropertyBlock.SetTexture("_AppearanceTex", texture2D);
				materialPropertyBlock.SetColor("_Tint", tint);
				renderer.SetPropertyBlock(materialPropertyBlock);
				Color32[] colors = new Color32[chunkSize * chunkSize];
				for (int j = 0; j < colors.Length; j++)
				{
					colors[j] = defaultColor;
				}
				texture2D.SetPixels32(colors);
				textureColors[i] = colors;
				if (chunkAppearances[i] != null)
				{
					UnityEngine.Object.Destroy(chunkAppearances[i]);
				}
				chunkAppearances[i] = texture2D;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Maps the negative y of the position to its bottom-up pixel row before finding the chunk.
		/// </summary>
		public bool EnableChunk(Vector2 pos)
		{
			return EnableChunk((int)pos.x, (int)pos.y + totalHeight);
		}

		public bool EnableChunk(int x, int y)
		{
			int chunkX = x / chunkSize;
			int chunkY = y / chunkSize;
			int chunkIndex = chunkX + chunksX * chunkY;
			if (chunkIndex < 0 || chunkIndex >= totalChunks)
			{
				return false;
			}
			return EnableChunk(chunkIndex);
		}

		/// <summary>
		/// Only corner a is converted; d.x and d.y are passed on unchanged as width and height.
		/// </summary>
		public void EnableChunks(Vector2 a, Vector2 d)
		{
			EnableChunks((int)a.x, (int)a.y + totalHeight, (int)d.x, (int)d.y);
		}

		/// <summary>
		/// Enables each chunk overlapping the pixel rectangle, clamped to the grid, and uploads
		/// each newly created texture. For example, x 100 and w 200 with chunkSize 128 cover
		/// columns 0 to 2.
		/// </summary>
		public void EnableChunks(int x, int y, int w, int h)
		{
			int firstRow = Mathf.Max(0, y / chunkSize);
			int lastRow = Mathf.Min(chunksY - 1, (y + h) / chunkSize);
			int firstColumn = Mathf.Max(0, x / chunkSize);
			int lastColumn = Mathf.Min(chunksX - 1, (x + w) / chunkSize);
			int rowStart = firstRow * chunksX + firstColumn;
			int chunkIndex = rowStart;
			for (int i = firstRow; i <= lastRow; i++)
			{
				chunkIndex = rowStart;
				for (int j = firstColumn; j <= lastColumn; j++)
				{
					if (EnableChunk(chunkIndex))
					{
						chunkAppearances[chunkIndex].Apply(updateMipmaps: false);
					}
					chunkIndex++;
				}
				rowStart += chunksX;
			}
		}

		/// <summary>
		/// Hides the renderer, drops the pixel array, clears the property block and destroys the
		/// texture; writes to the chunk are ignored until it is enabled again.
		/// </summary>
		private void DisableChunk(int i)
		{
			Renderer renderer = chunkRenderers[i];
			if (chunkEnabled[i])
			{
				renderer.gameObject.SetActive(value: false);
				chunkEnabled[i] = false;
				textureColors[i] = null;
				MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
				renderer.SetPropertyBlock(materialPropertyBlock);
				if (chunkAppearances[i] != null)
				{
					UnityEngine.Object.Destroy(chunkAppearances[i]);
					chunkAppearances[i] = null;
				}
			}
		}

		/// <summary>
		/// Uses the sprite's own pixel colors.
		/// </summary>
		public void DrawSprite(Sprite sprite, Vector2 position, float rotation)
		{
			DrawSprite(sprite, sprite.GetColors32(), position, rotation);
		}

		/// <summary>
		/// Rasterizes a palette sprite through PutPixelOnAlpha, so RGB and alpha are overwritten;
		/// throws when the sprite's texture is not mainTex.
		/// </summary>
		public void DrawSprite(Sprite sprite, Color32[] colors, Vector2 position, float rotation)
		{
			if (sprite.texture != mainTex)
			{
				throw new UnityException("Sprite " + sprite?.ToString() + " must be on level palette texture!");
			}
			UnityShared.Common.Utils.DrawSpriteAlgorithm(totalHeight, sprite, colors, position, rotation, PutPixelOnAlpha);
		}

		/// <summary>
		/// Like DrawSprite, but each pixel goes through PutPaintablePixel, which also ORs a mask
		/// into layerMask.
		/// </summary>
		public void DrawPaintableSprite(Sprite sprite, Color32[] colors, Vector2 position, float rotation)
		{
			if (sprite.texture != mainTex)
			{
				throw new UnityException("Sprite " + sprite?.ToString() + " must be on level palette texture!");
			}
			UnityShared.Common.Utils.DrawSpriteAlgorithm(totalHeight, sprite, colors, position, rotation, PutPaintablePixel);
		}

		/// <summary>
		/// Zeroes every mask and rebuilds masks for tiles in enabled chunks without changing pixel
		/// colors. It then discards pending dirty entries and uploads all enabled chunks directly.
		/// </summary>
		public void RefreshTiles()
		{
			for (int i = 0; i < layerMask.Length; i++)
			{
				layerMask[i] = (LayerMask)0;
			}
			for (int j = 0; j < tilesY; j++)
			{
				for (int k = 0; k < tilesX; k++)
				{
					UpdateTile(k, j, resetMask: false);
				}
			}
			dirtyTextures.Clear();
			for (int l = 0; l < totalChunks; l++)
			{
				isTextureDirty[l] = false;
			}
			ForceUpdateTextures();
		}

		private void ForceUpdateTextures()
		{
			for (int i = 0; i < totalChunks; i++)
			{
				if (chunkEnabled[i])
				{
					Texture2D texture2D = chunkAppearances[i];
					texture2D.SetPixels32(textureColors[i]);
					texture2D.Apply(updateMipmaps: false);
				}
			}
		}

		/// <summary>
		/// Converts a pixel position to tile coordinates; with totalHeight 384, (20, -3) becomes
		/// tile (2, 47).
		/// </summary>
		public void UpdateTile(Vector2 pos, bool resetMask)
		{
			UpdateTile((int)pos.x / 8, (int)(pos.y + (float)totalHeight) / 8, resetMask);
		}

		/// <summary>
		/// With resetMask false, only the masks of tiles in enabled chunks are rebuilt. With
		/// resetMask true, a disabled chunk is enabled first, the tile's pixel alphas are rewritten
		/// from its sprite, and the chunk is queued for upload.
		/// </summary>
		public void UpdateTile(int x, int y, bool resetMask)
		{
			if (x < 0 || y < 0 || x >= tilesX || y >= tilesY)
			{
				return;
			}
			int chunkX = x / tilesInChunk;
			int chunkY = y / tilesInChunk;
			int chunkIndex = chunkX + chunkY * chunksX;
			if (!chunkEnabled[chunkIndex])
			{
				if (!resetMask)
				{
					return;
				}
				EnableChunk(chunkIndex);
			}
			Color32[] chunkColors = textureColors[chunkIndex];
			int texX = x % tilesInChunk * 8;
			int texY = y % tilesInChunk * 8;
			Color[] tileColors = clearColors;
			LayerMask tileMask = (LayerMask)0;
			// Each layer holding a tile adds the Unity layer bit of its GameObject to the mask;
			// the last layer in order with a valid sprite supplies the image.
			for (int i = 0; i < layers.Length; i++)
			{
				int tile = tileMap.GetTile(x, y, layers[i]);
				if (tile >= 0)
				{
					TileSprite tileSprite = tileSprites[tile];
					tileMask = (LayerMask)((int)tileMask | (1 << tileMap.Layers[layers[i]].gameObject.layer));
					if (tileSprite.isValid)
					{
						tileColors = tileSprite.tileColors;
					}
				}
			}
			PaintNewTile(x, y, tileColors, texX, texY, chunkColors, tileMask, resetMask);
			if (resetMask)
			{
				Invalidate(chunkIndex);
			}
		}

		public override string ToString()
		{
			return base.gameObject.name;
		}

		/// <summary>
		/// c holds 64 colors row-major for one 8x8 tile. Alpha is truncated to a byte, so only
		/// alpha 1 counts as solid, and masks are multiplied by that 0 or 1.
		/// </summary>
		private void PaintNewTile(int x, int y, Color[] c, int texX, int texY, Color32[] texColors, LayerMask mask, bool resetMask)
		{
			int baseX = x * 8;
			int baseY = y * 8;
			LayerMask pixelMask = (LayerMask)0;
			for (int i = 0; i < 8; i++)
			{
				for (int j = 0; j < 8; j++)
				{
					Color color = c[j + i * 8];
					byte alpha = (byte)color.a;
					int pixelIndex = j + texX + (i + texY) * chunkSize;
					Color32 pixel = texColors[pixelIndex];
					byte visible = 0;
					// Empty pixels take defaultColor first; alpha becomes 255 or 0 from the tile,
					// and a solid pixel gets the tile mask plus defaultMask.
					if (resetMask)
					{
						if (pixel.a == 0)
						{
							pixel = defaultColor;
						}
						pixel.a = (byte)(alpha * 255);
						texColors[pixelIndex] = pixel;
						pixelMask = (LayerMask)(((int)mask | (int)GameManager.defaultMask) * alpha);
					}
					else
					{
						// The tile mask applies where the tile is solid, and defaultMask applies
						// where the existing pixel is visible, so drawn pixels keep their
						// collision.
						visible = (byte)((pixel.a > 0) ? 1 : 0);
						pixelMask = (LayerMask)((int)mask * alpha | (int)GameManager.defaultMask * visible);
					}
					layerMask[j + baseX + (i + baseY) * totalWidth] = pixelMask;
				}
			}
		}

		/// <summary>
		/// Queues the chunk for the next UpdateTexture, at most once until that upload clears its
		/// flag.
		/// </summary>
		private void Invalidate(int index)
		{
			if (!isTextureDirty[index])
			{
				dirtyTextures.Push(index);
				isTextureDirty[index] = true;
			}
		}
	}
}
