using System.Collections.Generic;
using Butcher.Game.UI;
using Butcher.Game.Weapons;
using UnityEngine;

namespace Butcher.Game
{
	/// <summary>
	/// Makes weapons from their prefabs (Resources "Prefabs/Weapons/" + the WeaponName), and holds
	/// what the HUD needs about them: the slot of each weapon, the preference order for switching
	/// when out of ammo, and the pickup and switch messages. A weapon's name is shown on its first
	/// switch in a level unless its pickup message already named it.
	/// </summary>
	public static class WeaponManager
	{
		public const string prefabPath = "Prefabs/Weapons/";

		/// <summary>
		/// The highest HUD slot; the player's weapon keys 1 to 6 select slots 0 to 5, and the mech
		/// weapons take the two after them.
		/// </summary>
		public const int MaxHUDIndex = 7;

		private static readonly HashSet<WeaponName> knownWeapons = new HashSet<WeaponName>();

		public static Weapon CreateWeapon(WeaponName weaponName)
		{
			Weapon prefab = Resources.Load<Weapon>(prefabPath + weaponName);
			if (prefab == null)
			{
				throw new UnityException("No weapon prefab at " + prefabPath + weaponName + ".");
			}

			Weapon weapon = Object.Instantiate(prefab);
			weapon.name = weaponName.ToString();
			weapon.weaponName = weaponName;
			// A prefab kept inactive in the registry still gives an active weapon, as an asset would.
			weapon.gameObject.SetActive(true);
			return weapon;
		}

		/// <summary>
		/// -1 for NONE.
		/// </summary>
		public static int GetWeaponHUDIndex(WeaponName weaponName)
		{
			switch (weaponName)
			{
				case WeaponName.CHAINSAW: return 0;
				case WeaponName.SHOTGUN: return 1;
				case WeaponName.ASSAULT_RIFLE: return 2;
				case WeaponName.FLAMETHROWER: return 3;
				case WeaponName.GRENADE_LAUNCHER: return 4;
				case WeaponName.RAILGUN: return 5;
				case WeaponName.SPECIAL_MECH_FLAMER: return 6;
				case WeaponName.SPECIAL_MECH_MISSILE: return 7;
				default: return -1;
			}
		}

		/// <summary>
		/// Lower is preferred when switching to the best loaded weapon: guns first, explosives
		/// late, the chainsaw last.
		/// </summary>
		public static int GetWeaponRank(WeaponName weaponName)
		{
			switch (weaponName)
			{
				case WeaponName.ASSAULT_RIFLE: return 0;
				case WeaponName.SHOTGUN: return 1;
				case WeaponName.RAILGUN: return 2;
				case WeaponName.FLAMETHROWER: return 3;
				case WeaponName.SPECIAL_MECH_FLAMER: return 4;
				case WeaponName.GRENADE_LAUNCHER: return 5;
				case WeaponName.SPECIAL_MECH_MISSILE: return 6;
				case WeaponName.CHAINSAW: return 7;
				default: return int.MaxValue;
			}
		}

		private static string GetDisplayName(WeaponName weaponName)
		{
			switch (weaponName)
			{
				case WeaponName.CHAINSAW: return "Chainsaw";
				case WeaponName.SHOTGUN: return "Shotgun";
				case WeaponName.ASSAULT_RIFLE: return "Assault rifle";
				case WeaponName.FLAMETHROWER: return "Flamethrower";
				case WeaponName.GRENADE_LAUNCHER: return "Grenade launcher";
				case WeaponName.RAILGUN: return "Railgun";
				case WeaponName.SPECIAL_MECH_FLAMER: return "Mech flamer";
				case WeaponName.SPECIAL_MECH_MISSILE: return "Mech missiles";
				default: return string.Empty;
			}
		}

		public static void DisplaySwitchMessage(HUD hud, WeaponName weaponName)
		{
			if (hud == null || weaponName == WeaponName.NONE || !knownWeapons.Add(weaponName))
			{
				return;
			}
			hud.SetMessage(GetDisplayName(weaponName));
		}

		public static void DisplayPickUpMessage(HUD hud, WeaponName weaponName)
		{
			if (hud == null || weaponName == WeaponName.NONE)
			{
				return;
			}
			knownWeapons.Add(weaponName);
			hud.SetMessage("You got the " + GetDisplayName(weaponName).ToLowerInvariant() + "!");
		}

		/// <summary>
		/// Called at each level start, so every weapon is named again on its first switch.
		/// </summary>
		public static void ClearKnownWeapons()
		{
			knownWeapons.Clear();
		}
	}
}
