/*
 * Serializable per-level progress: player items, completion, secrets found and maximum, and kills.
 */
using System;
using Butcher.Game.Actors;

namespace Butcher.Game.Level
{
	[Serializable]
	public class LevelStats
	{
		public ActorItemsDataSet playerItems;

		public bool completed;

		public int secrets;

		public int maxSecrets;

		public int kills;
	}
}
