// Stand-in for the game's Steamworks wrapper (namespace SteamworksWrapper; Steam is not available
// here): a local Steam client with one signed-in user and no friends. Stats and achievements are kept
// in Steam/stats.json under the persistent data path; Workshop items live under Steam/Workshop/ there
// (see Workshop.cs). Results that Steam delivers later arrive on the next frame, through a component
// on the object given to Init.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace SteamworksWrapper
{
	public static partial class Steam
	{
		private const uint localAccountID = 1;

		private static bool initialized;
		private static readonly Queue<Action> pendingCallbacks = new Queue<Action>();

		public static bool IsInitialized
		{
			get { return initialized; }
		}

		public static void Init(uint appId, GameObject callbackObject)
		{
			initialized = true;
			if (callbackObject == null)
			{
				callbackObject = new GameObject("Steam");
			}
			if (callbackObject.GetComponent<CallbackPump>() == null)
			{
				callbackObject.AddComponent<CallbackPump>();
			}
			UserStats.RequestCurrentStats();
		}

		public static void Shutdown()
		{
			initialized = false;
			pendingCallbacks.Clear();
		}

		internal static string DataFolder
		{
			get { return Path.Combine(Application.persistentDataPath, "Steam"); }
		}

		internal static void QueueCallback(Action callback)
		{
			pendingCallbacks.Enqueue(callback);
		}

		/// <summary>Delivers, once a frame, the results queued before this frame.</summary>
		internal class CallbackPump : MonoBehaviour
		{
			private void Update()
			{
				for (int count = pendingCallbacks.Count; count > 0 && initialized; count--)
				{
					pendingCallbacks.Dequeue()();
				}
			}
		}

		[Flags]
		public enum FriendFlags
		{
			Regular = 0x04,
		}

		public struct CSteamID
		{
			private const uint individualPublic = 1;

			public uint accountID;
			private uint accountType;

			public static CSteamID FromIndividualID(uint accountID)
			{
				return new CSteamID { accountID = accountID, accountType = individualPublic };
			}

			public bool IsIndividualAndPublic()
			{
				return accountType == individualPublic && accountID != 0;
			}
		}

		public static class User
		{
			public static CSteamID GetSteamID()
			{
				return CSteamID.FromIndividualID(localAccountID);
			}
		}

		public static class Friends
		{
			/// <summary>The local user has no friends here.</summary>
			public static CSteamID[] GetFriendList(FriendFlags flags)
			{
				return new CSteamID[0];
			}

			/// <summary>The local user's name is the account name of this machine; other users are unknown.</summary>
			public static string GetFriendPersonaName(CSteamID id)
			{
				return id.accountID == localAccountID ? Environment.UserName : "[unknown]";
			}

			/// <summary>There is no Steam overlay here to open the page in.</summary>
			public static void NavigateToURL(string url)
			{
			}
		}

		public static class UserStats
		{
			private class StatsFile
			{
				public Dictionary<string, int> stats { get; set; } = new Dictionary<string, int>();
				public List<string> achievements { get; set; } = new List<string>();
			}

			private static StatsFile current = new StatsFile();

			private static string FilePath
			{
				get { return Path.Combine(DataFolder, "stats.json"); }
			}

			public static void RequestCurrentStats()
			{
				current = File.Exists(FilePath)
					? JsonSerializer.Deserialize<StatsFile>(File.ReadAllText(FilePath)) ?? new StatsFile()
					: new StatsFile();
			}

			public static void UnlockAchievement(string name)
			{
				if (initialized && !current.achievements.Contains(name))
				{
					current.achievements.Add(name);
					Store();
				}
			}

			public static void GrowIntStatBy(string name, int amount)
			{
				if (!initialized)
				{
					return;
				}
				int value;
				current.stats.TryGetValue(name, out value);
				current.stats[name] = value + amount;
				Store();
			}

			private static void Store()
			{
				Directory.CreateDirectory(DataFolder);
				File.WriteAllText(FilePath, JsonSerializer.Serialize(current, new JsonSerializerOptions { WriteIndented = true }));
			}
		}
	}
}
