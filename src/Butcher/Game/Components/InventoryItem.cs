namespace Butcher.Game.Components
{
	/// <summary>
	/// Item kinds. The value is the HUD's item index: ammo from RIFLE_ROUND to CHAINSAW_BLOOD, then
	/// the keys at the fixed HUD slots 6 to 10.
	/// </summary>
	public enum InventoryItem
	{
		RIFLE_ROUND = 0,
		SHOTGUN_SHELL = 1,
		FUEL = 2,
		GRENADE = 3,
		CHAINSAW = 4,
		CHAINSAW_BLOOD = 5,
		RED_KEY = 6,
		BLUE_KEY = 7,
		GREEN_KEY = 8,
		YELLOW_KEY = 9,
		VIOLET_KEY = 10,
		DOUBLE_JUMP_UPGRADE = 11,
	}
}
