/*
 * Drives a level's leaderboard panel, which shows the player's percentile, a histogram of
 * completion times and friends' best times, all fetched from a score web service through the
 * nested LeaderboardCore. ShowForLevel creates the core, subscribes to its callbacks and starts
 * the histogram and friend requests; if a saved score was never uploaded it sends it first, and a
 * successful upload leads to a percentile comparison. Update pumps the core's request manager
 * every frame, and callbacks fill in the view. Drawing the histogram waits until histogram data
 * has arrived, and OnDisable cancels the core, so ShowForLevel must run again after the panel is
 * re-enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Butcher.Core;
using SimpleJSON;
using SteamworksWrapper;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Common;
using Utils = UnityShared.Common.Utils;
using CSteamID = SteamworksWrapper.Steam.CSteamID;
using Friends = SteamworksWrapper.Steam.Friends;
using Image = UnityEngine.UI.Image;

namespace Butcher.Game.UI.Menu {
	public class Leaderboard : MonoBehaviour {
		/// <summary>
		/// Text slots for one row of the friend high-score list, assigned in the inspector.
		/// </summary>
		[Serializable]
		public class FriendConfig {
			public Text steamId;
			public Text nickname;
			public Text timeMs;
		}

		#region Public interface

		/// <summary>
		/// Raised after SetError has switched the panel to its error state.
		/// </summary>
		public Action onError;

		#endregion

		#region Inspector

		[SerializeField] private string defaultNickname;
		[SerializeField] private string defaultTime;
		[SerializeField] private string defaultPlace;
		[SerializeField] private Text errorText;

		[SerializeField] private GameObject loading;

		[SerializeField] private GameObject normal;
		[SerializeField] private GameObject error;
		[SerializeField] private GameObject scorePresent;
		[SerializeField] private GameObject noScoreYet;
		[SerializeField] private Text percentile;
		[SerializeField] private Text ownScore;
		[SerializeField] private Text levelText;

		[SerializeField] private Text lowLabel;
		[SerializeField] private Text midLabel;
		[SerializeField] private Text highLabel;

		[SerializeField] private Transform youLine;
		[SerializeField] private Transform lowLine;
		[SerializeField] private Transform midLine;

		[SerializeField] private Transform highLine;
		[SerializeField] private RectTransform histogramContainer;
		/// <summary>
		/// Template image cloned once per histogram bar in Awake.
		/// </summary>
		[SerializeField] private Image histogramBar;
		/// <summary>
		/// Applied to every histogram bar while drawing.
		/// </summary>
		[SerializeField] private Color highColor;

		[SerializeField] private GameObject rank0;
		[SerializeField] private GameObject rank1;
		[SerializeField] private GameObject rank2;
		[SerializeField] private GameObject rank3;

		[SerializeField] private GameObject distribution;
		[SerializeField] private GameObject notEnoughData;
		[SerializeField] private GameObject distributionScreen;
		[SerializeField] private GameObject friendHighScoresScreen;

		/// <summary>
		/// One row per friend slot, and the array length caps how many friend scores are displayed.
		/// </summary>
		[SerializeField] private FriendConfig[] friends;

		#endregion

		private Game.Level.IGamePackage package;
		/// <summary>
		/// Holds 75 clones of histogramBar, created once; UpdateHistogramView reads one histogram
		/// entry per bar.
		/// </summary>
		private Image[] histogramBars;

		private void Awake() {
			// The null check keeps repeated Awake-like calls from cloning the bars twice.
			if (histogramBars == null) {
				var bars = 75;

				histogramBars = new Image[bars];

				for (var i = 0; i < histogramBars.Length; i++) {
					var bar = Utils.Create(histogramBar, histogramContainer);

					histogramBars[i] = bar;
				}
			}
		}

		public void ShowForLevel(LevelBrowser levelBrowser, Game.Level.IGamePackage package, string level) {
			this.package = package;

			// Both score panels are hidden and the loading view is shown until a callback or error
			// replaces it.
			LoadDefault();
			SetLoading();

			var levelDisplayParameters = levelBrowser.GetLevelDisplayParameters(package, level);

			levelText.text = levelDisplayParameters.hideoutName + " - " + levelDisplayParameters.levelCaption;

			// Create returns null when Steam isn't initialized; the method then returns early and
			// leaves the loading view on screen.
			leaderboard = LeaderboardCore.Create();

			if (leaderboard == null) {
				return;
			}

			distributionScreen.SetActive(false);
			friendHighScoresScreen.SetActive(false);

			// Handlers go onto the freshly created core, so every call to this method wires a new
			// instance.
			leaderboard.onError += SetError;
			leaderboard.onHistogramDownloaded += OnHistogramDownloaded;
			leaderboard.onScoreUpdated += OnScoreUpdated;
			leaderboard.onScoreUploaded += OnScoreUploaded;
			leaderboard.onFriendListDownloaded += OnFriendScoresDownloaded;

			ClearFriendScores();

			// Load must come before any request, because QueryScores sends the level name set
			// here.
			leaderboard.Load(package, level);
			leaderboard.DownloadHistogram();
			leaderboard.DownloadFriendScores(Friends.GetFriendList(Steam.FriendFlags.Regular));

			// -1 marks the percentile as unknown, which hides the "you" marker until
			// OnScoreUpdated sets it.
			accuratePercentile = -1;
			currentHistogram = null;

			var score = SaveGame.saveData.GetLevelScore(package, level);

			Debug.Log("User's saved score: " + score);

			// A negative saved score means the level has no time yet. An unstored score is
			// uploaded, and the comparison then follows from OnUpdateOwnScore; an already stored
			// score is compared at once.
			if (score >= 0) {
				if (!SaveGame.saveData.IsLevelScoreStored(package, level)) {
					Debug.Log("Uploading speedrun score: " + score);

					leaderboard.UpdateOwnScore(score);
				} else {
					leaderboard.CompareScores();
				}

				downloadHistogramOnStart = false;
			} else {
				scorePresent.SetActive(false);
				noScoreYet.SetActive(true);

				// Read by OnEnable, so it only takes effect if this method runs before the
				// component becomes enabled.
				downloadHistogramOnStart = true;
			}
		}

		private Coroutine screenCycle;

		private void StartScreenCycle() {
			// Friend scores can arrive twice (again after an upload), and this guard keeps a
			// second cycling coroutine from starting.
			if (screenCycle == null) {
				screenCycle = StartCoroutine(ScreenCycle());
			}
		}

		/// <summary>
		/// Alternates the friend list and the distribution view every 5 seconds, starting with
		/// friends, until OnDisable stops it.
		/// </summary>
		private IEnumerator ScreenCycle() {
			while (true) {
				distributionScreen.SetActive(false);
				friendHighScoresScreen.SetActive(true);

				yield return new WaitForSeconds(5);

				distributionScreen.SetActive(true);
				friendHighScoresScreen.SetActive(false);

				yield return new WaitForSeconds(5);
			}
		}

		#region Input event handlers

		private void OnEnable() {
			// With no own score there is no OnScoreUpdated to trigger drawing, so the histogram is
			// drawn from here instead.
			if (downloadHistogramOnStart) {
				StartCoroutine(UpdateHistogram());
			}
		}

		private void OnDisable() {
			if (leaderboard != null) {
				// Cancels pending requests and drops the core, which also stops Update from
				// pumping it.
				leaderboard.Cancel();
				leaderboard = null;
			}

			accuratePercentile = -1;
			currentHistogram = null;

			if (screenCycle != null) {
				StopCoroutine(screenCycle);
				screenCycle = null;
			}
		}

		/// <summary>
		/// Marks the score as stored and saves, so the next ShowForLevel compares instead of
		/// uploading again; friend scores are then reloaded to include the new time.
		/// </summary>
		private void OnScoreUploaded() {
			SaveGame.saveData.SetLevelScoreStored(package, leaderboard.Level);
			SaveGame.Save();

			leaderboard.DownloadFriendScores(Friends.GetFriendList(Steam.FriendFlags.Regular));
		}

		private void OnFriendScoresDownloaded(List<LeaderboardCore.FriendEntry> entries) {
			// Fills only min(entries, slots) rows, and any rows left over keep the blank values
			// from ClearFriendScores.
			for (int i = 0, c = Mathf.Min(entries.Count, friends.Length); i < c; ++i) {
				var config = friends[i];
				var entry = entries[i];

				var nickname = Friends.GetFriendPersonaName(CSteamID.FromIndividualID(entry.steamId));

				config.nickname.text = nickname.ToUpper();

				config.steamId.text = entry.steamId.ToString();
				config.timeMs.text = Utils.FormatTimeScore(entry.score);
			}

			StartScreenCycle();
		}

		private void ClearFriendScores() {
			for (var i = 0; i < friends.Length; ++i) {
				var config = friends[i];

				config.nickname.text = string.Empty;

				config.steamId.text = string.Empty;
				config.timeMs.text = defaultTime;
			}
		}

		private List<LeaderboardCore.Entry> currentHistogram;

		/// <summary>
		/// Only stores the data; drawing waits for UpdateHistogram, which polls this field.
		/// </summary>
		private void OnHistogramDownloaded(List<LeaderboardCore.Entry> entries) {
			currentHistogram = entries;
		}

		/// <summary>
		/// Entries below four players in total show "not enough data". Otherwise bars are laid out
		/// right to left while the player count is summed from the right, giving a running share in
		/// hundredths of a percent. Example: 100 of 200 players gives 10000*100/200 = 5000, which
		/// places the 50% line.
		/// </summary>
		private void UpdateHistogramView() {
			var totalPlayers = 0;

			for (var i = 0; i < currentHistogram.Count; ++i) {
				totalPlayers += currentHistogram[i].players;
			}

			if (totalPlayers < 4) {
				notEnoughData.SetActive(true);
				distribution.SetActive(false);

				SetNormal();

				return;
			}

			notEnoughData.SetActive(false);
			distribution.SetActive(true);

			var entriesCount = currentHistogram.Count;

			var maxEntryPeople = 0;
			var minTime = int.MaxValue;
			var maxTime = 0;

			// The last entry is left out of this max/min scan.
			for (var i = 0; i < entriesCount - 1; ++i) {
				var entry = currentHistogram[i];

				if (entry.players > maxEntryPeople) {
					maxEntryPeople = entry.players;
				}

				if (entry.score < minTime) {
					minTime = entry.score;
				}

				if (entry.score > maxTime) {
					maxTime = entry.score;
				}
			}

			var invTotalTime = 1.0 / (maxTime - minTime);

			// When every scanned time is equal, entriesCount becomes 0 and the starting left
			// offset stays at 0.
			if (maxTime == minTime) {
				entriesCount = 0;
			}

			var color = highColor;

			var left = 0f;

			if (entriesCount > 0) {
				// Starting offset: the last entry's time as a fraction of the min..max range,
				// capped at 1, scaled to the container width and floored.
				left = Mathf.Floor((float) (histogramContainer.sizeDelta.x * Math.Min(1.0, (currentHistogram[entriesCount - 1].score - minTime) * invTotalTime)));
			}

			var peopleLeft = 0;

			var lowSet = false;
			var midSet = false;
			var highSet = false;
			var setYou = false;

			// Width of one bar in whole units, for example a 750-wide container gives 750/75 = 10.
			// It also serves as the default inset of the "you" line from the right edge.
			var youX = (int)(histogramContainer.sizeDelta.x / histogramBars.Length);

			if (accuratePercentile >= 0) {
				youLine.gameObject.SetActive(true);
				youLine.transform.localPosition = new Vector2(histogramContainer.sizeDelta.x - youX, youLine.transform.localPosition.y);
			} else {
				youLine.gameObject.SetActive(false);
			}

			var prevPercentile = 0;

			for (var i = histogramBars.Length - 1; i >= 0; --i) {
				var bar = histogramBars[i];
				var entry = currentHistogram[i];

				bar.gameObject.SetActive(true);

				var rectTransform = bar.rectTransform;

				var entryLeft = Mathf.Floor(histogramContainer.sizeDelta.x * i / histogramBars.Length);
				// Height is the container height times the players missing from the busiest entry.
				// Example: height 100, max 20, players 5 gives 100/20*15 = 75.
				var entryHeight = Mathf.Round(histogramContainer.sizeDelta.y / maxEntryPeople * (maxEntryPeople - entry.players));

				var position = new Vector2(histogramContainer.sizeDelta.x - left, -entryHeight);

				rectTransform.localPosition = position + new Vector2(youX, 0);

				// Each bar's x comes from the previous iteration's offset, so bars step leftwards
				// by one slot.
				left = entryLeft;

				rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, youX);
				rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, entryHeight);

				peopleLeft += entry.players;

				var percentile = 10000*peopleLeft / totalPlayers;

				// Each marker line is placed once, at the first bar where the running share
				// reaches 50%, 70% or 90%.
				if (!lowSet && percentile >= 5000) {
					lowLine.transform.localPosition = new Vector2(position.x + 1, lowLine.transform.localPosition.y);
					lowSet = true;
				}

				if (!midSet && percentile >= 7000) {
					midLine.transform.localPosition = new Vector2(position.x + 1, midLine.transform.localPosition.y);
					midSet = true;
				}

				if (!highSet && percentile >= 9000) {
					highLine.transform.localPosition = new Vector2(position.x + 1, highLine.transform.localPosition.y);
					highSet = true;
				}

				// The "you" line moves to the bar whose share range (previous, current] contains
				// the player's percentile.
				if (!setYou && accuratePercentile > prevPercentile && accuratePercentile <= percentile) {
					youLine.transform.localPosition = new Vector2(position.x, youLine.transform.localPosition.y);
					setYou = true;
				}

				prevPercentile = percentile;

				bar.color = color;
			}

			SetNormal();
		}

		/// <summary>
		/// Polls every frame until OnHistogramDownloaded has stored data, so the comparison and
		/// histogram requests can finish in either order.
		/// </summary>
		private IEnumerator UpdateHistogram() {
			while (currentHistogram == null)
				yield return null;

			UpdateHistogramView();
		}

		private void OnScoreUpdated(float percentile) {
			var score = SaveGame.saveData.GetLevelScore(package, leaderboard.Level);

			if (score >= 0) {
				scorePresent.SetActive(true);
				noScoreYet.SetActive(false);

				rank0.SetActive(false);
				rank1.SetActive(false);
				rank2.SetActive(false);
				rank3.SetActive(false);

				// Converts the service's fraction to hundredths of a percent. For example 0.8734
				// becomes 8734, which selects rank2 (at least 7000, below 9000) and formats as
				// "87.34%".
				accuratePercentile = Mathf.RoundToInt(percentile * 10000);

				if (accuratePercentile >= 9000) {
					rank3.SetActive(true);
				} else if (accuratePercentile >= 7000) {
					rank2.SetActive(true);
				} else if (accuratePercentile >= 5000) {
					rank1.SetActive(true);
				} else {
					rank0.SetActive(true);
				}

				this.percentile.text = string.Format("{0:##\\.##}%", accuratePercentile);
				ownScore.text = Utils.FormatTimeScore(score);
			} else {
				scorePresent.SetActive(false);
				noScoreYet.SetActive(true);
			}

			StartCoroutine(UpdateHistogram());
		}

		#endregion

		#region UI updating

		private void SetLoading() {
			loading.SetActive(true);
			normal.SetActive(false);
			error.SetActive(false);
		}

		private void SetNormal() {
			loading.SetActive(false);
			normal.SetActive(true);
			error.SetActive(false);
		}

		private void SetError(string message) {
			errorText.text = message;

			loading.SetActive(false);
			normal.SetActive(false);
			error.SetActive(true);

			if (onError != null) {
				onError();
			}
		}

		private void LoadDefault() {
			scorePresent.SetActive(false);
			noScoreYet.SetActive(false);
		}

		#endregion

		#region Leaderboard core

		/// <summary>
		/// Wraps the score service. Each public call builds a form through QueryScores, and the
		/// parsed JSON reply is handed to a private handler that raises one of the public callbacks
		/// or onError.
		/// </summary>
		public class LeaderboardCore {
			public struct Entry {
				public int score;
				public int players;
			}

			public struct FriendEntry {
				public int score;
				public uint steamId;
			}

			public Action<string> onError;
			public Action onLeaderboardReady;
			public Action<float> onScoreUpdated;
			public Action onScoreUploaded;

			public Action<List<Entry>> onHistogramDownloaded;
			public Action<List<FriendEntry>> onFriendListDownloaded;

			private string level;
			private Game.Level.IGamePackage package;
			private bool isFailure;

			private JSONRequestManager requests = new JSONRequestManager();

			public string Level {
				get { return level; }
			}

			private LeaderboardCore() {
			}

			public void Load(Game.Level.IGamePackage package, string name) {
				this.package = package;
				level = name;
				isFailure = false;
			}

			public static LeaderboardCore Create() {
				if (!Steam.IsInitialized) {
					return null;
				}

				return new LeaderboardCore();
			}

			public bool IsError {
				get { return isFailure; }
			}

			/// <summary>
			/// Sends the account IDs of public individual friends plus the player's own,
			/// comma-joined (for example "123,456").
			/// </summary>
			public void DownloadFriendScores(CSteamID[] friends) {
				var friendIds = new List<string>();
				
				for (var i = 0; i < friends.Length; ++i) {
					var id = friends[i];

					if (id.IsIndividualAndPublic()) {
						friendIds.Add(id.accountID.ToString());
					}
				}

				var yourself = Steam.User.GetSteamID();

				if (yourself.IsIndividualAndPublic()) {
					friendIds.Add(yourself.accountID.ToString());
				}

				var mode = "get_friend_records";

				var parameters = new Dictionary<string, string> {
					{"steam_ids", string.Join(",", friendIds.ToArray())}
				};

				QueryScores(mode, parameters, OnFriendListDownload);
			}

			public void DownloadHistogram() {
				FetchScores("get_records", OnHistogramDownload);
			}

			/// <summary>
			/// Entries that aren't JSON objects are skipped. A bad steam_id or a failed cast lands
			/// in the catch and rejects the whole list.
			/// </summary>
			private void OnFriendListDownload(JSONNode node) {
				try {
					var root = (JSONArray) node;

					if (root != null) {
						var entries = new List<FriendEntry>();

						for (var i = 0; i < root.Count; ++i) {
							var obj = root[i] as JSONClass;

							if (obj == null) {
								continue;
							}

							entries.Add(new FriendEntry {
								score = obj["time_milliseconds"].AsInt,
								steamId = uint.Parse(obj["steam_id"].Value)
							});
						}

						onFriendListDownloaded(entries);
					} else {
						onError("Can't download the scores.");
					}
				} catch (Exception) {
					onError("Can't download the scores.");
				}
			}

			private void OnHistogramDownload(JSONNode node) {
				try {
					var root = (JSONArray) node;

					if (root != null) {
						var entries = new List<Entry>();

						for (var i = 0; i < root.Count; ++i) {
							var obj = root[i] as JSONClass;

							if (obj == null) {
								continue;
							}

							entries.Add(new Entry {
								score = obj["time_milliseconds"].AsInt,
								players = obj["players"].AsInt
							});
						}

						onHistogramDownloaded(entries);
					} else {
						onError("Can't download the scores.");
					}
				} catch (Exception) {
					onError("Can't download the scores.");
				}
			}

			public void UpdateOwnScore(int score) {
				var steamId = Steam.User.GetSteamID().accountID.ToString();

				var mode = "store_record";

				var parameters = new Dictionary<string, string> {
					{"steam_id", steamId},
					{"milliseconds", score.ToString()}
				};

				QueryScores(mode, parameters, OnUpdateOwnScore);
			}

			/// <summary>
			/// The upload counts as successful only when the reply's "ok" field equals 1. Success
			/// raises onScoreUploaded and then requests the percentile.
			/// </summary>
			private void OnUpdateOwnScore(JSONNode node) {
				try {
					var root = (JSONClass) node;

					if (root == null || root["ok"].AsInt != 1) {
						onError("Error sending score.");
						return;
					}
					
					if (onScoreUploaded != null) {
						onScoreUploaded();
					}

					CompareScores();
				} catch (Exception) {
					onError("Error loading score.");
				}
			}

			public void CompareScores() {
				// The score is read from the package passed to ShowForLevel.
				var score = SaveGame.saveData.GetLevelScore(package, level);

				if (score >= 0) {
					var mode = "compare_score";
					var data = new Dictionary<String, String>();

					data.Add("milliseconds", score.ToString());

					QueryScores(mode, data, OnCompareScores);
				}
			}

			/// <summary>
			/// The callback receives the service's "percentile" field as a float.
			/// </summary>
			private void OnCompareScores(JSONNode node) {
				var root = (JSONClass) node;

				if (root != null) {
					onScoreUpdated(root["percentile"].AsFloat);
				} else {
					onError("Error fetching percentile.");
				}
			}

			private void SetFailure(string message) {
				isFailure = true;

				if (onError != null) {
					onError(message);
				}
			}

			private void FetchScores(String mode, Action<JSONNode> onCompleted) {
				QueryScores(mode, new Dictionary<string, string>(), onCompleted);
			}

			/// <summary>
			/// Adds its keys to the caller's dictionary with Add, so callers must not already
			/// include "secret", "mode" or "level", or Add throws. The request manager also
			/// receives onError as its failure callback.
			/// </summary>
			private void QueryScores(string mode, Dictionary<string, string> data, Action<JSONNode> onCompleted) {
				data.Add("secret", "YOUR_LEADERBOARD_SECRET");
				data.Add("mode", mode);
				data.Add("level", level);

				requests.CreateRequest("https://api.scores.example/api/report.php", data, onCompleted, onError);
			}

			/// <summary>
			/// Called from the component's Update each frame while a core exists.
			/// </summary>
			public void UpdateAsync() {
				requests.Update();
			}

			public void Cancel() {
				requests.Cancel();
			}
		}

		#endregion

		private LeaderboardCore leaderboard;

		/// <summary>
		/// Player's percentile in hundredths of a percent, or -1 when unknown; OnDisable resets it.
		/// </summary>
		private int accuratePercentile = -1;
		private bool downloadHistogramOnStart;

		/// <summary>
		/// Nothing is pumped while leaderboard is null, which happens before ShowForLevel, after
		/// OnDisable, or when Steam isn't initialized.
		/// </summary>
		private void Update() {
			if (leaderboard != null) {
				leaderboard.UpdateAsync();
			}
		}
	}
}
