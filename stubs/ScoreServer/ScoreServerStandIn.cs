// Stand-in for the game's online leaderboard server (its https address cannot be reached here): the
// WWW stand-in hands it the form POSTs; it keeps each player's best time per level in
// ScoreServer/records.json under the persistent data path and answers the four modes from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

namespace ScoreServer
{
	public static class ScoreServerStandIn
	{
		/// <summary>The histogram has as many buckets as the game's leaderboard draws bars.</summary>
		private const int histogramBuckets = 75;

		private class Record
		{
			public string level { get; set; }
			public uint steam_id { get; set; }
			public int time_milliseconds { get; set; }
		}

		private static string FilePath
		{
			get { return Path.Combine(UnityEngine.Application.persistentDataPath, "ScoreServer", "records.json"); }
		}

		/// <summary>Answers one application/x-www-form-urlencoded POST with the JSON text of the reply.</summary>
		public static string Post(string url, byte[] postData)
		{
			Dictionary<string, string> form = ParseForm(postData);
			string mode, level;
			form.TryGetValue("mode", out mode);
			if (!form.TryGetValue("level", out level) || level.Length == 0)
			{
				return Error("missing level");
			}
			List<Record> records = Load();
			List<Record> levelRecords = records.Where(r => r.level == level).ToList();
			switch (mode)
			{
				case "store_record":
					return StoreRecord(form, level, records);
				case "compare_score":
					return CompareScore(form, levelRecords);
				case "get_records":
					return GetRecords(levelRecords);
				case "get_friend_records":
					return GetFriendRecords(form, levelRecords);
				default:
					return Error("unknown mode");
			}
		}

		/// <summary>Keeps the player's time when it is their first or better (lower) than the one kept.</summary>
		private static string StoreRecord(Dictionary<string, string> form, string level, List<Record> records)
		{
			uint steamId;
			int milliseconds;
			if (!TryGetUInt(form, "steam_id", out steamId) || !TryGetMilliseconds(form, out milliseconds))
			{
				return Error("bad steam_id or milliseconds");
			}
			Record kept = records.Find(r => r.level == level && r.steam_id == steamId);
			if (kept == null)
			{
				records.Add(new Record { level = level, steam_id = steamId, time_milliseconds = milliseconds });
			}
			else
			{
				kept.time_milliseconds = Math.Min(kept.time_milliseconds, milliseconds);
			}
			Save(records);
			return Reply(w => w.WriteNumber("ok", 1));
		}

		/// <summary>The share (0 to 1) of the level's players whose time is the same or slower.</summary>
		private static string CompareScore(Dictionary<string, string> form, List<Record> records)
		{
			int milliseconds;
			if (!TryGetMilliseconds(form, out milliseconds))
			{
				return Error("bad milliseconds");
			}
			double percentile = records.Count == 0 ? 0.0 : (double)records.Count(r => r.time_milliseconds >= milliseconds) / records.Count;
			return Reply(w => w.WriteNumber("percentile", percentile));
		}

		/// <summary>
		/// Equal-width buckets from the fastest to the slowest time; each gives its lowest time and how
		/// many players fall in it (the slowest time goes into the last bucket).
		/// </summary>
		private static string GetRecords(List<Record> records)
		{
			int min = records.Count == 0 ? 0 : records.Min(r => r.time_milliseconds);
			int max = records.Count == 0 ? 0 : records.Max(r => r.time_milliseconds);
			var players = new int[histogramBuckets];
			foreach (Record r in records)
			{
				int bucket = max == min ? 0 : (int)((long)(r.time_milliseconds - min) * histogramBuckets / (max - min));
				players[Math.Min(bucket, histogramBuckets - 1)]++;
			}
			return Reply(w =>
			{
				w.WriteStartArray();
				for (int i = 0; i < histogramBuckets; i++)
				{
					w.WriteStartObject();
					w.WriteNumber("time_milliseconds", min + (long)(max - min) * i / histogramBuckets);
					w.WriteNumber("players", players[i]);
					w.WriteEndObject();
				}
				w.WriteEndArray();
			}, false);
		}

		/// <summary>The kept times of the listed players who have one, fastest first.</summary>
		private static string GetFriendRecords(Dictionary<string, string> form, List<Record> records)
		{
			string list;
			form.TryGetValue("steam_ids", out list);
			var ids = new HashSet<uint>();
			foreach (string part in (list ?? string.Empty).Split(','))
			{
				uint id;
				if (uint.TryParse(part.Trim(), out id))
				{
					ids.Add(id);
				}
			}
			return Reply(w =>
			{
				w.WriteStartArray();
				foreach (Record r in records.Where(r => ids.Contains(r.steam_id)).OrderBy(r => r.time_milliseconds).ThenBy(r => r.steam_id))
				{
					w.WriteStartObject();
					w.WriteString("steam_id", r.steam_id.ToString());
					w.WriteNumber("time_milliseconds", r.time_milliseconds);
					w.WriteEndObject();
				}
				w.WriteEndArray();
			}, false);
		}

		private static bool TryGetUInt(Dictionary<string, string> form, string key, out uint value)
		{
			string text;
			value = 0;
			return form.TryGetValue(key, out text) && uint.TryParse(text, out value);
		}

		private static bool TryGetMilliseconds(Dictionary<string, string> form, out int value)
		{
			string text;
			value = 0;
			return form.TryGetValue("milliseconds", out text) && int.TryParse(text, out value) && value >= 0;
		}

		private static Dictionary<string, string> ParseForm(byte[] postData)
		{
			var form = new Dictionary<string, string>();
			string body = postData == null ? string.Empty : Encoding.UTF8.GetString(postData);
			foreach (string pair in body.Split('&'))
			{
				if (pair.Length == 0)
				{
					continue;
				}
				int eq = pair.IndexOf('=');
				string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				form[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return form;
		}

		private static string Error(string message)
		{
			return Reply(w =>
			{
				w.WriteNumber("ok", 0);
				w.WriteString("error", message);
			});
		}

		/// <summary>Writes a JSON reply; with inObject the writer is inside one top-level object.</summary>
		private static string Reply(Action<Utf8JsonWriter> write, bool inObject = true)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream))
				{
					if (inObject)
					{
						writer.WriteStartObject();
					}
					write(writer);
					if (inObject)
					{
						writer.WriteEndObject();
					}
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private static List<Record> Load()
		{
			return File.Exists(FilePath) ? JsonSerializer.Deserialize<List<Record>>(File.ReadAllText(FilePath)) ?? new List<Record>() : new List<Record>();
		}

		private static void Save(List<Record> records)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonSerializer.Serialize(records, new JsonSerializerOptions { WriteIndented = true }));
		}
	}
}
