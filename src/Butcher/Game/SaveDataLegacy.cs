using System.Collections.Generic;
using Butcher.Game.Level;

namespace Butcher.Game
{
	/// <summary>
	/// The old save format, read only to convert it into XMLSaveData.
	/// </summary>
	public class SaveData
	{
		public string currentHideout;
		public string currentLevel;
		public bool isGameCompleted;
		public Dictionary<string, bool> completedHideouts;
		public Dictionary<string, bool> enabledHideouts;
		public Dictionary<string, LevelStats> levelStats;
		public Dictionary<string, bool> skullsTaken;

		/// <summary>
		/// Fills the collections an old file left out, so the conversion copies no nulls.
		/// </summary>
		public void CleanUp()
		{
			completedHideouts = completedHideouts ?? new Dictionary<string, bool>();
			enabledHideouts = enabledHideouts ?? new Dictionary<string, bool>();
			levelStats = levelStats ?? new Dictionary<string, LevelStats>();
			skullsTaken = skullsTaken ?? new Dictionary<string, bool>();
		}
	}
}
