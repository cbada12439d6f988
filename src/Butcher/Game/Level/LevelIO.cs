/*
 * Reads and writes .blv level files and in-memory copies of the current level. All progress is
 * held in static fields: the current package and level name, one shared BinaryReader or
 * BinaryWriter, and the counts read from the header. A file holds a signature and header, raw tile
 * bytes, foreground and background chunks, lights, waypoint groups, spawners, two parallax layers
 * with sky colour, and then a few flags. Load and save walk these sections in the same order, so a
 * change on one side needs the same change on the other. Loading accepts versions 6 through
 * editorVersion and defaults fields added later. Packages outside the user content and external
 * categories are stored DES-encrypted under gzip, so InitCrypto must run before those are touched.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Butcher.Game.AI;
using Butcher.Game.Environment;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;
using UnityShared.Common;
using UnityShared.IO;

namespace Butcher.Game.Level
{
	public static class LevelIO
	{
		/// <summary>
		/// Combined with |. Only the GZIP_FAST and ENCRYPTED bits are ever tested, and on save
		/// ENCRYPTED takes effect only together with GZIP_FAST.
		/// </summary>
		public enum SaveMode
		{
			NO_COMPRESSION = 1,
			GZIP_FAST = 2,
			ENCRYPTED = 4

		}

		/// <summary>
		/// Set by LoadLevel and SaveLevel before any path or encryption decision, so
		/// IsGamePackageEncrypted follows the package being handled.
		/// </summary>
		private static IGamePackage package = GamePackage.baseGame;

		private static string levelName = string.Empty;

		/// <summary>
		/// Written into every saved header and the highest version LoadHeader accepts; raising it
		/// needs matching save code and version-gated load code.
		/// </summary>
		private static uint editorVersion = 15u;

		private static GameObject[] levelLights;

		/// <summary>
		/// Every Save* and Load* helper shares this writer and the reader below; each top-level
		/// save or load replaces them, so the helpers work only inside those calls.
		/// </summary>
		private static BinaryWriter writer;

		private static BinaryReader reader;

		private static Spawner[] savedSpawners;

		private static string signature = "BLV";

		/// <summary>
		/// Later Load* steps branch on this version: for example, version 7 and later use the
		/// manager's group count, while older files use 3 groups.
		/// </summary>
		private static uint readVersion = 0u;

		/// <summary>
		/// This count and the next two come from the header and decide how many records the later
		/// sections read.
		/// </summary>
		private static int readSpawnCount = 0;

		private static int readLightCount = 0;

		private static int readWaypointGroupCount = 0;

		private static DESCryptoServiceProvider encryptionProvider;

		public static string LevelName => levelName;

		public static IGamePackage Package => package;

		public static void InitCrypto()
		{
			// The ASCII bytes of GameManager.LevelKey serve as both key and IV; DES requires both
			// to be 8 bytes long.
			encryptionProvider = new DESCryptoServiceProvider();
			encryptionProvider.Key = Encoding.ASCII.GetBytes(GameManager.LevelKey);
			encryptionProvider.IV = Encoding.ASCII.GetBytes(GameManager.LevelKey);
		}

		public static void Reset()
		{
			levelName = string.Empty;
		}

		/// <summary>
		///   <para>Loads a level from a MemoryStream containing a level.</para>
		/// </summary>
		/// <param name="stream">The memory stream containing the level to be loaded.</param>
		public static void LoadTempLevel(MemoryStream stream)
		{
			// Rewinds so a stream left at its end after writing, as SaveTempLevel returns it, is
			// read from the signature; the data is read raw, with no gzip or decryption, matching
			// what SaveTempLevel writes.
			stream.Seek(0L, SeekOrigin.Begin);
			LevelManager.Instance.PrepareForLoad();
			LoadLevelFromStream(stream);
			FinalizeLoad();
			LevelManager.Instance.InitStaticSpawns();
		}

		/// <summary>
		///   <para>Returns a memory stream to the current level. Must be cleared to avoid memory leaks.</para>
		/// </summary>
		public static MemoryStream SaveTempLevel()
		{
			MemoryStream memoryStream = new MemoryStream();
			SaveLevelToStream(memoryStream);
			return memoryStream;
		}

		/// <summary>
		///   <para>Clears the current level - Resets name and reverts to base package.</para>
		/// </summary>
		public static void Clear()
		{
			levelName = string.Empty;
			package = GamePackage.baseGame;
			LevelManager.Instance.PrepareForLoad();
		}

		/// <summary>
		///   <para>Loads a level by its name.</para>
		/// </summary>
		/// <param name="name">Name of level, without extension.</param>
		public static void LoadLevel(string name)
		{
			LoadLevel(package, name);
		}

		/// <summary>
		///   <para>Loads a level from a specified package.</para>
		/// </summary>
		/// <param name="name">Name of level, without extension.</param>
		/// <param name="newPackage">Package to load from.</param>
		public static void LoadLevel(IGamePackage newPackage, string name)
		{
			package = newPackage;
			// The package was switched just above, so the encryption flag below comes from the new
			// package. If the load throws, the package stays switched while levelName keeps its
			// old value.
			LevelManager.Instance.PrepareForLoad();
			LoadLevelData(package.GetLevelPath(name), SaveMode.GZIP_FAST | ((!IsGamePackageEncrypted()) ? 0 : SaveMode.ENCRYPTED));
			levelName = name;
			// Static spawns are set up only after LoadLevelData has run FinalizeLoad and its
			// OnLoadLevel broadcast.
			LevelManager.Instance.InitStaticSpawns();
		}

		/// <summary>
		///   <para>Saves the current level to the specified name in the same package.</para>
		/// </summary>
		/// <param name="name">Name of level, without extension.</param>
		public static void SaveLevel(string name)
		{
			SaveLevel(package, name);
		}

		/// <summary>
		///   <para>Saves the current level to the specified name and package.</para>
		/// </summary>
		/// <param name="name">Name of level, without extension.</param>
		/// <param name="newPackage">Package to save to.</param>
		public static void SaveLevel(IGamePackage newPackage, string name)
		{
			package = newPackage;
			string levelPath = package.GetLevelPath(name);
			// Copies the existing file aside before the save truncates it with FileMode.Create.
			DoBackup(name, levelPath);
			levelName = name;
			SaveLevel(levelPath, SaveMode.GZIP_FAST | ((!IsGamePackageEncrypted()) ? 0 : SaveMode.ENCRYPTED));
		}

		private static bool IsGamePackageEncrypted()
		{
			// Base game and DLC packages count as encrypted, as does a package whose Parent is
			// null; user content and external packages are stored plain.
			return package.Parent != GamePackageCategory.userContent && package.Parent != GamePackageCategory.external;
		}

		/// <summary>
		///   <para>Reload the layers for the current level in memory. This can be used to redraw the game if the tilemap has been changed due to IO errors.</para>
		/// </summary>
		public static void ReloadLayers()
		{
			byte[] resource = ResourcesExt.LoadBin(package.GetLevelPath(levelName));
			// The mode here only decides decryption; the stream is unzipped below in every case.
			using (Stream output = CreateReadStream(resource, IsGamePackageEncrypted() ? SaveMode.ENCRYPTED : SaveMode.NO_COMPRESSION))
			{
				Stream stream = new GZipInputStream(output);
				LoadLayersFromStream(stream);
			}
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
		}

		private static void DoBackup(string name, string fullFilename)
		{
			if (File.Exists(fullFilename))
			{
				string path = Utils.GetConfigPath("LevelsBackup/");
				// Example: package "DLC/Pack1" and level "Intro" are backed up to
				// LevelsBackup/DLC_Pack1_Intro.bak, replacing any earlier backup of that level.
				string path2 = path + package.Name.Replace('/', '_') + '_' + name;
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				File.Copy(fullFilename, path2 + ".bak", overwrite: true);
			}
		}

		public static void LoadDefaultLevel()
		{
			// Through the base package this resolves to Levels/../empty_level.blv, a file beside
			// the Levels folder, and it is read with the base game's encryption. The name is
			// cleared afterwards, so LevelName reports no level.
			LoadLevel(GamePackage.baseGame, "../empty_level");
			levelName = string.Empty;
		}

		private static void LoadLevelData(string path, SaveMode mode = SaveMode.GZIP_FAST)
		{
			byte[] resource = ResourcesExt.LoadBin(path);
			using (Stream stream = CreateReadStream(resource, mode))
			{
				// Without the GZIP_FAST bit the bytes are parsed as they are, after decryption if
				// requested.
				if ((mode & SaveMode.GZIP_FAST) == 0)
				{
					LoadLevelFromStream(stream);
				} else
				{
					Stream stream2 = new GZipInputStream(stream);
					LoadLevelFromStream(stream2);
				}
			}
			FinalizeLoad();
		}

		/// <summary>
		/// Reads only as far as the chunk layers: the tile bytes are skipped, and lights, spawners
		/// and the rest of the level are left untouched.
		/// </summary>
		private static void LoadLayersFromStream(Stream stream)
		{
			reader = new BinaryReader(stream);
			LoadHeader();
			DummyLoadTileMapBytes();
			LevelManager.Instance.Foreground.LoadAllChunks(reader);
			LevelManager.Instance.Background.LoadAllChunks(reader);
			LevelManager.Instance.RefreshLayers();
		}

		private static void LoadLevelFromStream(Stream stream)
		{
			reader = new BinaryReader(stream);
			LoadHeader();
			LoadTileMapBytes();
			LevelManager.Instance.Foreground.LoadAllChunks(reader);
			LevelManager.Instance.Background.LoadAllChunks(reader);
			LevelManager.Instance.RefreshLayers();
			LoadLights();
			LoadWaypoints();
			LoadSpawners();
			LoadParallax();
			// Each field added in a later editor version is read only when the file's version is
			// high enough, and gets a default otherwise. For example, a version 9 file reads
			// isGate but sets isFirst to false and palette to 0.
			if (readVersion >= 8)
			{
				LevelManager.Instance.isGate = reader.ReadBoolean();
			} else
			{
				LevelManager.Instance.isGate = false;
			}
			if (readVersion >= 10)
			{
				LevelManager.Instance.isFirst = reader.ReadBoolean();
			} else
			{
				LevelManager.Instance.isFirst = false;
			}
			if (readVersion >= 12)
			{
				int palette = LevelManager.Instance.palette = reader.ReadInt32();
				GameManager.Instance.SetupPalette(palette);
			} else
			{
				LevelManager.Instance.palette = 0;
				GameManager.Instance.SetupPalette(0);
			}
			if (readVersion >= 15)
			{
				// Trailing flag that SaveLevelToStream writes as false; it is discarded here.
				reader.ReadBoolean();
			}
		}

		private static void FinalizeLoad()
		{
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
			// Both load paths call this once the stream has been fully read.
			Utils.SendMessageToAll("OnLoadLevel", null);
		}

		private static void SaveLevel(string path, SaveMode mode = SaveMode.GZIP_FAST)
		{
			// Disposing the returned stream also closes the gzip, crypto and file layers beneath
			// it.
			using (Stream stream = CreateFileWithCompression(path, mode))
			{
				SaveLevelToStream(stream);
			}
		}

		private static Stream CreateReadStream(byte[] bytes, SaveMode mode)
		{
			Stream stream = new MemoryStream(bytes);
			if ((mode & SaveMode.ENCRYPTED) > 0)
			{
				return new CryptoStream(stream, encryptionProvider.CreateDecryptor(), CryptoStreamMode.Read);
			}

			return stream;
		}

		private static void SaveLevelToStream(Stream stream)
		{
			// Lights are gathered by tag and kept only if they have a Light2D, so the header count
			// and the records SaveLights writes agree.
			levelLights = Array.FindAll(GameObject.FindGameObjectsWithTag("LevelLight"), light => light.GetComponent<Light2D>() != null);
			writer = new BinaryWriter(stream);
			// Spawners are captured once, so the count in the header matches the records
			// SaveSpawners writes.
			savedSpawners = LevelManager.Instance.Spawners;
			SaveHeader();
			SaveTileMapBytes();
			LevelManager.Instance.Foreground.SaveAllChunks(writer);
			LevelManager.Instance.Background.SaveAllChunks(writer);
			SaveLights();
			SaveWaypoints();
			SaveSpawners();
			SaveParallax();
			writer.Write(LevelManager.Instance.isGate);
			writer.Write(LevelManager.Instance.isFirst);
			writer.Write(LevelManager.Instance.palette);
			// Spare trailing flag, read and ignored on load for version 15 and later.
			writer.Write(false);
		}

		private static Stream CreateFileWithCompression(string path, SaveMode compressionMode)
		{
			FileStream baseStream = new FileStream(path, FileMode.Create);
			// Layers from the file outwards are FileStream, optional DES encryptor, then gzip at
			// level 1 (fast). Reading undoes them in reverse: decrypt first, then unzip.
			if ((compressionMode & SaveMode.GZIP_FAST) > 0)
			{
				Stream stream = baseStream;
				if ((compressionMode & SaveMode.ENCRYPTED) > 0)
				{
					stream = new CryptoStream(baseStream, encryptionProvider.CreateEncryptor(), CryptoStreamMode.Write);
				}
				GZipOutputStream gZipOutputStream = new GZipOutputStream(stream);
				gZipOutputStream.SetLevel(1);
				return gZipOutputStream;
			}
			// Without GZIP_FAST the raw file stream is returned, and ENCRYPTED is not applied.
			return baseStream;
		}

		private static void SaveHeader()
		{
			// The signature chars are written without a length prefix, unlike the BinaryWriter
			// strings that follow.
			writer.Write(signature.ToCharArray(), 0, signature.Length);
			writer.Write(editorVersion);
			// Empty strings fill fixed header slots, and LoadHeader reads and discards each one in
			// the same position.
			writer.Write(string.Empty);
			// Counts are written in the order spawners, waypoint groups, lights, matching the
			// ReadInt32 calls in LoadHeader.
			writer.Write(savedSpawners.Length);
			writer.Write(AI.WaypointManager.Current.GroupCount);
			writer.Write(levelLights.Length);
			writer.Write(string.Empty);
			writer.Write(string.Empty);
			writer.Write(string.Empty);
		}

		private static void LoadHeader()
		{
			char[] array = new char[signature.Length];
			// Reads as many chars as the signature has and compares them with it.
			reader.Read(array, 0, signature.Length);
			if (new string(array).CompareTo(signature) != 0)
			{
				throw new UnityEngine.UnityException("Wrong signature!");
			}
			readVersion = reader.ReadUInt32();
			// Files older than 6 or newer than editorVersion throw before any tile data is read.
			if (readVersion < 6 || readVersion > editorVersion)
			{
				throw new UnityEngine.UnityException("Unsupported editor version!");
			}
			reader.ReadString();
			readSpawnCount = reader.ReadInt32();
			readWaypointGroupCount = reader.ReadInt32();
			readLightCount = reader.ReadInt32();
			reader.ReadString();
			reader.ReadString();
			reader.ReadString();
		}

		private static void SaveTileMapBytes()
		{
			tk2dTileMap tileMap = LevelManager.Instance.TileMap;
			int width = tileMap.width;
			int height = tileMap.height;
			int num = tileMap.Layers.Length;
			// Layers are stored one after another, each row by row. For example, with width 4 and
			// height 3, tile (2,1) on layer 1 sits at 2 + 1*4 + 1*12 = 18.
			int num2 = width * height;
			byte[] buffer = new byte[num2 * num];
			for (int i = 0; i < num; i++)
			{
				for (int j = 0; j < height; j++)
				{
					for (int k = 0; k < width; k++)
					{
						// Each tile id is cut to one byte. LoadTileMapBytes reads it back as
						// sbyte, so -1 round-trips through 255 while ids above 127 come back
						// negative.
						buffer[k + j * width + i * num2] = (byte)tileMap.GetTile(k, j, i);
					}
				}
			}
			writer.Write(buffer);
		}

		private static void DummyLoadTileMapBytes()
		{
			tk2dTileMap tileMap = LevelManager.Instance.TileMap;
			SetupVersionDimensions(tileMap, out var w, out var h, out var _);
			// Skips the same byte count that LoadTileMapBytes reads, which leaves the reader at
			// the chunk data.
			int count = w * h * tileMap.Layers.Length;
			reader.ReadBytes(count);
		}

		private static void LoadTileMapBytes()
		{
			tk2dTileMap tileMap = LevelManager.Instance.TileMap;
			// The file stores no dimensions: the byte count and layout come from the current
			// tilemap, so it must have the same width, height and layer count as the one that was
			// saved.
			SetupVersionDimensions(tileMap, out var w, out var h, out var yOffset);
			int num = tileMap.Layers.Length;
			int num2 = w * h;
			byte[] array = reader.ReadBytes(num2 * num);
			for (int i = 0; i < num; i++)
			{
				for (int j = 0; j < h; j++)
				{
					for (int k = 0; k < w; k++)
					{
						int num3 = (sbyte)array[k + j * w + i * num2];
						// Only changed tiles are set, and Build then runs once for the whole map.
						if (tileMap.GetTile(k, j + yOffset, i) != num3)
						{
							tileMap.SetTile(k, j + yOffset, i, num3);
						}
					}
				}
			}
			tileMap.Build();
		}

		private static void SetupVersionDimensions(tk2dTileMap tileMap, out int w, out int h, out int yOffset)
		{
			// Always the tilemap's own size with no vertical offset, whatever the file version.
			w = tileMap.width;
			h = tileMap.height;
			yOffset = 0;
		}

		private static void SaveLights()
		{
			LevelManager instance = LevelManager.Instance;
			// Only RGB is stored for the ambient light; alpha is not saved.
			writer.Write(instance.ambientLight.r);
			writer.Write(instance.ambientLight.g);
			writer.Write(instance.ambientLight.b);
			for (int i = 0; i < levelLights.Length; i++)
			{
				Light2D component = levelLights[i].GetComponent<Light2D>();
				if (component != null)
				{
					writer.Write(component.name);
					writer.Write(component.Intensity);
					writer.Write(component.transform.position.x);
					writer.Write(component.transform.position.y);
					writer.Write(component.CastShadows);
					writer.Write(component.Width);
					writer.Write(component.Color.r);
					writer.Write(component.Color.g);
					writer.Write(component.Color.b);
					// Spare per-light flag, read and discarded by LoadLights.
					writer.Write(false);
				}
			}
		}

		private static void LoadLights()
		{
			LevelManager instance = LevelManager.Instance;
			// Existing lights are removed first; readLightCount from the header decides how many
			// records follow.
			instance.RemoveAllLights();
			instance.ambientLight.r = reader.ReadSingle();
			instance.ambientLight.g = reader.ReadSingle();
			instance.ambientLight.b = reader.ReadSingle();
			instance.UpdateAmbient();
			for (int i = 0; i < readLightCount; i++)
			{
				Light2D light2D = instance.CreateEmptyLight();
				light2D.name = reader.ReadString();
				light2D.Intensity = reader.ReadSingle();
				light2D.transform.position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), 0f);
				light2D.CastShadows = reader.ReadBoolean();
				// The one stored size sets both width and height.
				light2D.Width = (light2D.Height = reader.ReadSingle());
				light2D.Color = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				reader.ReadBoolean();
			}
		}

		private static void SaveWaypoints()
		{
			WaypointManager current = WaypointManager.Current;
			// The index is cast to GroupType, so groups are written in enum order, and GroupCount
			// matches the count in the header.
			for (int i = 0; i < current.GroupCount; i++)
			{
				WaypointGroup group = current.GetGroup((WaypointManager.GroupType)i);
				group.Save(writer);
			}
		}

		private static void LoadWaypoints()
		{
			WaypointManager current = WaypointManager.Current;
			// Files before version 7 hold 3 groups. Any group past the header count is emptied
			// rather than kept from the previous level.
			int maxGroups = GetMaxGroups(current);
			for (int i = 0; i < maxGroups; i++)
			{
				WaypointGroup group = current.GetGroup((WaypointManager.GroupType)i);
				if (i < readWaypointGroupCount)
				{
					group.Load(reader);
				} else
				{
					group.RemoveAllWaypoints();
				}
			}
		}

		/// <summary>
		/// Empties the same range of groups that LoadWaypoints visits, which depends on readVersion
		/// from the last header read.
		/// </summary>
		private static void RemoveWaypoints()
		{
			WaypointManager current = WaypointManager.Current;
			int maxGroups = GetMaxGroups(current);
			for (int i = 0; i < maxGroups; i++)
			{
				WaypointGroup group = current.GetGroup((WaypointManager.GroupType)i);
				group.RemoveAllWaypoints();
			}
		}

		private static int GetMaxGroups(WaypointManager current)
		{
			return (readVersion >= 7) ? current.GroupCount : 3;
		}

		private static void SaveSpawners()
		{
			for (int i = 0; i < savedSpawners.Length; i++)
			{
				Spawner spawner = savedSpawners[i];
				// Each spawner record starts with its 16-byte Guid, followed by the spawner's own
				// data.
				writer.Write((spawner.spawnerGuid).ToByteArray());
				spawner.Save(writer);
			}
		}

		private static void LoadSpawners()
		{
			LevelManager instance = LevelManager.Instance;
			instance.RemoveAllSpawners();
			for (int i = 0; i < readSpawnCount; i++)
			{
				Spawner spawner;
				// Version 14 and later store spawner Guids; for older files, spawners are created
				// with AddNewSpawner() and no Guid is read.
				if (readVersion >= 14)
				{
					var guid = new Guid(reader.ReadBytes(16));
					spawner = instance.AddNewSpawner(guid);
				} else
				{
					spawner = instance.AddNewSpawner();
				}
				spawner.Load(reader);
			}
		}

		private static void LoadParallax()
		{
			LevelManager instance = LevelManager.Instance;
			LoadSingleParallax(instance.parallax1);
			LoadSingleParallax(instance.parallax2);
			instance.SkyColor = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			reader.ReadBoolean();
		}

		private static void LoadSingleParallax(Parallax p)
		{
			((Component)p).gameObject.SetActive(reader.ReadBoolean());
			p.ClearTextures();
			p.DisableRotation();
			// Up to version 10 a layer held a single texture and no delay, so the delay defaults
			// to 0.1.
			if (readVersion <= 10)
			{
				p.AddTexture(reader.ReadString());
				p.AnimationDelay = 0.1f;
			} else
			{
				int num = reader.ReadInt32();
				for (int i = 0; i < num; i++)
				{
					p.AddTexture(reader.ReadString());
				}
				p.AnimationDelay = reader.ReadSingle();
			}
			// Applied once, after all textures have been added.
			p.ApplyTextureChanges();
			p.Offset = new Vector2(reader.ReadSingle(), reader.ReadSingle());
			p.MovementMultiplier = reader.ReadSingle();
			p.RepeatY = reader.ReadBoolean();
			// Spare flag that SaveSingleParallax writes as false.
			reader.ReadBoolean();
		}

		private static void SaveParallax()
		{
			LevelManager instance = LevelManager.Instance;
			SaveSingleParallax(instance.parallax1);
			SaveSingleParallax(instance.parallax2);
			writer.Write(instance.SkyColor.r);
			writer.Write(instance.SkyColor.g);
			writer.Write(instance.SkyColor.b);
			writer.Write(false);
		}

		private static void SaveSingleParallax(Parallax p)
		{
			// Field order must mirror LoadSingleParallax, which reads this newer layout, with its
			// texture count, for version 11 and later.
			writer.Write(((Component)p).gameObject.activeSelf);
			int texturesCount = p.TexturesCount;
			writer.Write(texturesCount);
			for (int i = 0; i < texturesCount; i++)
			{
				writer.Write(p.GetTextureName(i));
			}
			writer.Write(p.AnimationDelay);
			writer.Write(p.Offset.x);
			writer.Write(p.Offset.y);
			writer.Write(p.MovementMultiplier);
			writer.Write(p.RepeatY);
			writer.Write(false);
		}
	}
}
