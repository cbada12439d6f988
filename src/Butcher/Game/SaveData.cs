/*
 * This file contains implementation of a smart save system. This includes
 * objects designed to store game progress of various types and describing
 * game progress in abstract objects.
 *
 * Additionally, SaveGame class is public and has to top server-like functions for
 * saving and loading game state.
 */

using UnityEngine;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using Butcher.Game.Level;
using UnityShared.Common;
using Butcher.Game.Actors;

namespace Butcher.Game {

	/// <summary>
	/// This is the serializable save data, that is written and read from the file, usually.
	/// </summary>
	[Serializable]
	public class XMLSaveData {

		/// hold many types of things that need to be remembered
		private Dictionary<string,bool> completedHideouts = new Dictionary<string,bool>();
		/// <summary>
		/// Membership alone marks a hideout as completed or enabled; the stored bool value is never
		/// read.
		/// </summary>
		private Dictionary<string,bool> enabledHideouts   = new Dictionary<string,bool>();
		/// <summary>
		/// Membership alone marks a skull as taken, and the count of keys is the skull total.
		/// </summary>
		private Dictionary<Guid,bool>   skullsTaken       = new Dictionary<Guid,bool>();

		/// serialized data
		public List<Utils.SerializablePair<string,bool>>           savedCompletedHideouts = new List<Utils.SerializablePair<string,bool>>();
		public List<Utils.SerializablePair<string,bool>>           savedEnabledHideouts   = new List<Utils.SerializablePair<string,bool>>();
		public List<Utils.SerializablePair<Guid,bool>>             savedSkullsTaken       = new List<Utils.SerializablePair<Guid,bool>>();
		/// <summary>
		/// These lists mirror the private dictionaries because XmlSerializer cannot write a
		/// Dictionary (nor KeyValuePair's read-only Key and Value on .NET); they are filled only by
		/// BeforeSerialize and emptied after AfterDeserialize.
		/// </summary>
		public List<Utils.SerializablePair<string, LevelStats>> savedLevelStats           = new List<Utils.SerializablePair<string, LevelStats>>();
		public List<Utils.SerializablePair<string,SpeedrunRecord>> savedLevelScores		= new List<Utils.SerializablePair<string, SpeedrunRecord>>();

		private Dictionary<string, LevelStats>     levelStats     = new Dictionary<string, LevelStats>();
		private Dictionary<string, SpeedrunRecord> levelScores    = new Dictionary<string, SpeedrunRecord>();

		/// pretty self-describing strings
		public string currentPackage = string.Empty; // used to get current Level by name
		public string currentLevel   = string.Empty;
		public string currentHideout = string.Empty;
		public string browserHideout = string.Empty;
		public Difficulty storyDifficulty = Difficulty.HARDER;

		public bool isGameCompleted = false;
		public bool isSecretDifficultyActivated = false;

		// Game time for speedrun counter
		public long gameTime = 0;
		// Total game time for statistics, does not reset when starting a new game
		public long totalGameTime = 0;

		[Serializable]
		public class SpeedrunRecord {
			public int milliseconds;
			public bool storedInDb;
		}

		/// Constructors, including conversion from the old-style save data
		public XMLSaveData() {}

		/// <summary>
		/// The old-style dictionaries are shared with the old object, not copied; skull keys must
		/// be valid Guid strings or the Guid constructor throws.
		/// </summary>
		public	XMLSaveData(SaveData oldStyle) {
			oldStyle.CleanUp();

			currentHideout = oldStyle.currentHideout;
			currentLevel   = oldStyle.currentLevel;
			isGameCompleted          = oldStyle.isGameCompleted;
			completedHideouts = oldStyle.completedHideouts;
			enabledHideouts   = oldStyle.enabledHideouts;
			levelStats 		  = oldStyle.levelStats;

			skullsTaken = new Dictionary<Guid,bool>();
			foreach (KeyValuePair<string,bool> pair in oldStyle.skullsTaken) {
				skullsTaken.Add(new Guid(pair.Key), pair.Value);
			}
		}

		/// reset save data for a new game
		public void Reset() {
			completedHideouts.Clear();
			enabledHideouts.Clear();

			// Only the player items of gate1 are dropped; other level stats, skulls and speedrun
			// records survive a new game.
			if(levelStats.ContainsKey("gate1")) {
				levelStats["gate1"].playerItems = null;
			}

			currentHideout = String.Empty;
			currentLevel   = String.Empty;
			gameTime = 0;
		}

		/// Methods used explicitly for storing hash-maps in .XML format.
		public void BeforeSerialize() {
			savedCompletedHideouts = Utils.DictionaryToList(completedHideouts);
			savedEnabledHideouts   = Utils.DictionaryToList(enabledHideouts);
			savedLevelStats  	   = Utils.DictionaryToList(levelStats);
			savedSkullsTaken 	   = Utils.DictionaryToList(skullsTaken);
			savedLevelScores 	   = Utils.DictionaryToList(levelScores);
		}

		/// Methods used explicitly for storing hash-maps in .XML format.
		public void AfterDeserialize() {
			completedHideouts = Utils.ListToDictionary(savedCompletedHideouts);
			enabledHideouts   = Utils.ListToDictionary(savedEnabledHideouts);
			levelStats        = Utils.ListToDictionary(savedLevelStats);
			skullsTaken       = Utils.ListToDictionary(savedSkullsTaken);
			levelScores       = Utils.ListToDictionary(savedLevelScores);

			// Saved vars are not needed anymore, free up the memory.
			savedCompletedHideouts.Clear();
			savedEnabledHideouts.Clear();
			savedLevelStats.Clear();
			savedSkullsTaken.Clear();
			savedLevelScores.Clear();
		}

		/// <summary>
		/// Takes the other object's skull dictionary by reference, and copies secret counts only
		/// for levels already present in this object's stats.
		/// </summary>
		public void RestoreSkulls(XMLSaveData data) {
			skullsTaken = data.skullsTaken;
			// Have to sync the number of found secrets with the restored skulls.
			foreach (KeyValuePair<string, LevelStats> x in data.levelStats) {
				LevelStats packageLevel;
				if (levelStats.TryGetValue(x.Key, out packageLevel)) {
					packageLevel.secrets = x.Value.secrets;
					packageLevel.maxSecrets = x.Value.maxSecrets;
				}
			}
		}

		public void RestoreSpeedrunRecords(XMLSaveData data) {
			levelScores = data.levelScores;
		}

		public void ResetSkulls() {
			skullsTaken.Clear();
			foreach (KeyValuePair<string, LevelStats> x in levelStats) {
				x.Value.secrets = 0;
			}
		}

		/// Stores the speedrun time of the level
		public void SetLevelScore(IGamePackage package, string level, int score) {
			// Overwrites any earlier time, even a better one, and marks it as not yet stored in
			// the database.
			levelScores[GetName(package, level)] = new SpeedrunRecord{ milliseconds = score, storedInDb = false };
		}

		/// Will return just any score: high or not
		public int GetLevelScore(IGamePackage package, string level) {
			SpeedrunRecord speedrunRecord;
			if(levelScores.TryGetValue(GetName(package,level), out speedrunRecord)) {
				return speedrunRecord.milliseconds;
			}
			// -1 means no time has been recorded for the level.
			return -1;
		}

		/// <summary>
		/// Database names are unique: gate1, shotgun1, demo1, but due to the update
		/// the package should be accounted for.
		/// </summary>
		private string GetName(IGamePackage package, string level) {
			// Base game levels keep their bare name so keys from older saves still match; other
			// packages use "Name/level", e.g. "pack/gate1".
			if(package == GamePackage.baseGame)
				return level;
			return package.Name + "/" + level;
		}

		/// Returns the number of completed levels. There seem to be no other way
		/// to get this number, because levelStats contains information of every
		/// level, that was scanned for secrets, even if the level wasn't completed.
		public int CountCompletedLevels() {
			int result = 0;
			foreach (LevelStats stat in levelStats.Values) {
				if(stat.completed)
					result++;
			}
			return result;
		}

		public bool IsLevelScoreStored(IGamePackage package, string level) {
			SpeedrunRecord speedrunRecord;
			if(levelScores.TryGetValue(GetName(package,level), out speedrunRecord)) {
				return speedrunRecord.storedInDb;
			}
			return false;
		}

		public void SetLevelScoreStored(IGamePackage package, string level) {
			SpeedrunRecord speedrunRecord;
			// Has no effect when no time exists yet for the level.
			if(levelScores.TryGetValue(GetName(package,level), out speedrunRecord)) {
				speedrunRecord.storedInDb = true;
			}
		}

		public void CompleteHideout(string h) {
			completedHideouts[h] = true;
		}

		public bool IsHideoutCompleted(string h) {
			return completedHideouts.ContainsKey(h);
		}

		public void EnableHideout(string h) {
			enabledHideouts[h] = true;
		}

		public bool IsHideoutEnabled(string h) {
			return enabledHideouts.ContainsKey(h);
		}

		/// Mark a new skull taken. Unique identifier is needed, which will be pregenerated.
		public void TakeSkull(Guid skullID) {
			skullsTaken[skullID] = true;
		}

		public bool IsSkullTaken(Guid skullID) {
			return skullsTaken.ContainsKey(skullID);
		}

		/// Retrieve number of skulls taken.
		public int GetSkullsAmount() {
			return skullsTaken.Count;
		}

		/// <summary>
		/// Never returns null: a missing entry is created and added, so merely querying a level
		/// adds it to the stats.
		/// </summary>
		public LevelStats GetLevelStats(IGamePackage package, string levelName) {
			LevelStats result;
			if(levelStats.TryGetValue(GetName(package,levelName), out result)) {
				return result;
			}
			result = new LevelStats();
			levelStats[GetName(package,levelName)] = result;
			return result;
		}
	}

	/// <summary>
	/// Public system-like class, that provides save/load/reset functionality. It has
	/// following static members: Save() and Load().
	///
	/// Load() has to be called before the save data is used. Save() need to be called
	/// to store the SaveGame fields on the hard drive.
	/// </summary>
	public static class SaveGame {

		#region Public fields

		/// holds latest save data
		public static XMLSaveData saveData = null;

		#endregion

		#region Private fields

		/// <summary>
		/// Index 0 is the default slot; Load(int) clamps out-of-range slots, while Save indexes
		/// with currentSlot directly.
		/// </summary>
		private static string[] fileNames = {
			"default-save.bin",
			"slot1-save.bin",
			"slot2-save.bin",
			"slot3-save.bin"
		};
		private static int currentSlot = 0;

		/// opened for Encryption and Decryption
		private static DESCryptoServiceProvider encryptionProvider = null;
		/// 8-byte key
		private const string key = "KEY_HERE";
		/// flag for game startup. Data isn't loaded until this flag is raised.
		private static bool isLoaded = false;

		private static SaveContextMode mode = SaveContextMode.LIVE;


		#endregion

		#region Public methods, server-like functionality

		/// Resets all values back to default.
		public static void Reset() {
			saveData.Reset();
			Save();
		}

		/// Clears savedata from existance. Is here for backwards compability with some packages.
		public static void Clear () {
			saveData = new XMLSaveData();
			Save();
		}

		public static SaveContextMode GetContextMode() {
			return mode;
		}

		/// <summary>
		/// Switching mode reloads the slot from disk, discarding in-memory changes; when leaving
		/// LEVEL_BROWSER, skulls, secret counts and speedrun times from the browser session are
		/// carried over and saved. The mode is set before Save because Save refuses to write
		/// outside LIVE.
		/// </summary>
		public static void SetSaveContext(SaveContextMode newMode) {
			if(newMode != mode) {
				// Store progress until modifications
				XMLSaveData data = saveData;
				// clear saveData to get new values
				bool hasModification = false;
				saveData = new XMLSaveData();
				// Modification of progress
				Load();
				// When we quit browser we have to restore several records back:
				// 1) Skulls taken and the number of found secrets
				// 2) Speedrun records
				if(mode == SaveContextMode.LEVEL_BROWSER) {
					saveData.RestoreSkulls(data);
					saveData.RestoreSpeedrunRecords(data);
					hasModification = true;
				}
				mode = newMode;
				if(hasModification)
					Save();
			}
		}

		public static int MaxSaves { get { return fileNames.Length; } }

		/// Select a current file for saving or loading. Will be marked as not loaded.
		public static void SetSlot(int newSlot) {
			// Clearing isLoaded blocks Save until Load runs for the new slot, so the old slot's
			// data is never written into it.
			currentSlot = newSlot;
			isLoaded    = false;
		}

		/// Initializes encryption protocol, based on a default key.
		public static void InitCrypto() {
			// Must run before any Load or Save, since both use the provider. DES needs an 8-byte
			// key, and the same bytes serve as the IV.
			encryptionProvider = new DESCryptoServiceProvider();
			encryptionProvider.Key = ASCIIEncoding.ASCII.GetBytes(key);
			encryptionProvider.IV  = ASCIIEncoding.ASCII.GetBytes(key);
		}

		/// This method loads all saved data to the memory. There are multiple save files to handle
		/// amount of lost progress on failed save.
		public static void Load() {
			saveData = Load(currentSlot);

			// A completed gate1 unlocks the demo levels with preset weapons and items and
			// completes the mother hideout.
			if(saveData.GetLevelStats(GamePackage.baseGame, "gate1").completed) {
				CompleteDemoLevel("demo1", new WeaponName[]{ WeaponName.CHAINSAW}, new Components.Inventory.AmountConfig[]{});
				CompleteDemoLevel("demo2", new WeaponName[]{ WeaponName.CHAINSAW, WeaponName.SHOTGUN},
					new Components.Inventory.AmountConfig[] {
						new Components.Inventory.AmountConfig(Components.InventoryItem.CHAINSAW, 1),
						new Components.Inventory.AmountConfig(Components.InventoryItem.SHOTGUN_SHELL, 10)
						}
				);
				CompleteDemoLevel("demo3", new WeaponName[]{ WeaponName.CHAINSAW,    WeaponName.SHOTGUN,          WeaponName.ASSAULT_RIFLE},
					new Components.Inventory.AmountConfig[] {
						new Components.Inventory.AmountConfig(Components.InventoryItem.CHAINSAW, 1),
						new Components.Inventory.AmountConfig(Components.InventoryItem.SHOTGUN_SHELL, 10),
						new Components.Inventory.AmountConfig(Components.InventoryItem.RIFLE_ROUND, 20)}
				);

				saveData.CompleteHideout("mother");
			}

			// and then raise the flag allowing to saveData again
			isLoaded = true;
		}

		/// <summary>
		/// The last weapon in defaultWeapons becomes the used weapon, so the array must not be
		/// empty. Existing player items are kept.
		/// </summary>
		private static void CompleteDemoLevel(string level, WeaponName[] defaultWeapons, Game.Components.Inventory.AmountConfig[] items) {
			LevelStats stats = saveData.GetLevelStats(GamePackage.baseGame, level);
			if(!stats.completed) {
				if(stats.playerItems == null) {
					stats.playerItems = new ActorItemsDataSet()
					{
						inventoryItems = Components.Inventory.GenerateDefaultItems(items),
						usedWeapon = defaultWeapons[defaultWeapons.Length - 1],
						weapons = defaultWeapons
					};
				}
				stats.completed = true;
			}
		}

		public static XMLSaveData Load(int slot) {
			// Out-of-range slots clamp, e.g. slot 9 loads slot3-save.bin.
			return Load(fileNames[Mathf.Clamp(slot, 0, fileNames.Length - 1)]);
		}

		public static bool Exists(int slot) {
			if(slot >= 0 && slot < fileNames.Length)
				return File.Exists(Utils.GetConfigPath(fileNames[slot]));
			return false;
		}

		public static XMLSaveData Load(string fileName) {
			XMLSaveData result;
			try {
				Debug.Log("LOADING");
				using (FileStream fs = new FileStream(Utils.GetConfigPath(fileName), FileMode.Open, FileAccess.ReadWrite))
				using (CryptoStream cs = new CryptoStream(fs, encryptionProvider.CreateDecryptor(), CryptoStreamMode.Read))
				using (StreamReader sd = new StreamReader(cs, Encoding.UTF8))
				using (XmlReader xr = XmlReader.Create(sd, new XmlReaderSettings { XmlResolver = null })) {
					var serializer = new XmlSerializer(typeof(XMLSaveData));
					result = (XMLSaveData) serializer.Deserialize(xr);
					result.AfterDeserialize();
				}
			}
			catch(Exception e) {
				Debug.LogError("Game can't be loaded: " + ExceptionToString(e));

				// Backup corrupted data, in case we'll find how to un-corrupt it.
				string fileNameBak = Utils.GetConfigPath(fileName) + "_" + Convert.ToString(System.DateTime.Now.Ticks) + ".bak";
				try {
					File.Copy(Utils.GetConfigPath(fileName), fileNameBak);
					Debug.LogError("Made a backup: " + fileNameBak);
				} catch (Exception e2) {
					Debug.LogError("Can't make a backup: " + e2.Message);
				}
				result = new XMLSaveData();
			}
			return result;
		}

		/// Saves all modified savedata to disk. This have to be done after every significant
		/// game progress changed to prevent made progress from loss.
		public static void Save() {
			var fileName = fileNames[currentSlot];

			// if isLoaded is false, that means that the saveData is initialized to empty.
			// Not saving!
			if(!isLoaded) {
				Debug.Log("The game wasn't loaded, not saving.");
				return;
			}

			if(mode != SaveContextMode.LIVE) {
				Debug.Log("Trying to save in " + mode + " mode. Not saving.");
 				return;
			}

			try {
				Debug.Log("SAVING");
				// FileMode.Create truncates the old file before encryption starts, so a failed
				// write loses the previous contents of this slot.
				using (FileStream fs = new FileStream(Utils.GetConfigPath(fileName), FileMode.Create, FileAccess.ReadWrite))
				using (CryptoStream cs = new CryptoStream(fs, encryptionProvider.CreateEncryptor(), CryptoStreamMode.Write))
				using (StreamWriter sd = new StreamWriter(cs, Encoding.UTF8)) {
					var serializer = new XmlSerializer(typeof(XMLSaveData));
					// The lists must be refreshed from the dictionaries right before serializing.
					saveData.BeforeSerialize();
					serializer.Serialize(sd, saveData);
				}
			}
			catch(Exception e) {
				Debug.LogError("Game can't be saved: " + ExceptionToString(e));
			}
		}

		#endregion

		#region Helpers

		/// Converts difficulty ID to a string, which is suitable for a player.
		public static string DifficultyToString(Game.Difficulty difficulty) {
			switch(difficulty) {
				case Game.Difficulty.CASUAL:			return "CASUAL";
				case Game.Difficulty.HARD:				return "HARD";
				case Game.Difficulty.HARDER: 			return "HARDER";
				case Game.Difficulty.THE_HARDEST:		return "THE HARDEST";
				case Game.Difficulty.IMPOSSIBLE:		return "IMPOSSIBLE";
			}
			// Unknown difficulties fall back to "HARD".
			return "HARD";
		}

		private static string ExceptionToString(Exception e) {
			return e.Message + " " + (e.InnerException != null ? " " + e.InnerException.Message : string.Empty);
		}

		#endregion
	}
}
