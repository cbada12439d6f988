namespace Butcher.Game
{
	/// <summary>
	/// Every weapon. NONE is the zero value; the value is also the HUD's weapon type index.
	/// </summary>
	public enum WeaponName
	{
		NONE,
		CHAINSAW,
		SHOTGUN,
		ASSAULT_RIFLE,
		FLAMETHROWER,
		GRENADE_LAUNCHER,
		RAILGUN,
		SPECIAL_MECH_FLAMER,
		SPECIAL_MECH_MISSILE,
	}
}
