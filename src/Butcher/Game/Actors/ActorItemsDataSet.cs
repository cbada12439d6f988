using System;

namespace Butcher.Game.Actors
{
	/// <summary>
	/// A snapshot of an actor's weapons and inventory, carried between levels and checkpoints and
	/// saved with the level stats.
	/// </summary>
	[Serializable]
	public class ActorItemsDataSet
	{
		public int[] inventoryItems;
		public WeaponName usedWeapon;
		public WeaponName[] weapons;
	}
}
