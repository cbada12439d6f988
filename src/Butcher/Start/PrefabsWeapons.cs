using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Components;
using Butcher.Game.Weapons;
using UnityEngine;

namespace Butcher.Start
{
	/// <summary>
	/// One weapon prefab per WeaponName (but NONE) under WeaponManager.prefabPath: the Weapon with
	/// its muzzle and shot sound, and the sibling that supplies its shots.
	/// </summary>
	internal static class PrefabsWeapons
	{
		public static void Register()
		{
			// Gun's numbers are length, bulletHurt, bullets per shot, spread in degrees and frames
			// between shots: a 12-long weapon, 4 per bullet, one bullet, no spread, every 4
			// frames.
			Weapon chainsaw = Gun(WeaponName.CHAINSAW, InventoryItem.CHAINSAW, Weapon.FireMode.FULL_AUTO, 12, 4f, 1, 0f, 4);
			chainsaw.consumeAmmo = false;
			chainsaw.disableInWater = false;
			// SceneFields.Set takes the target's field names as strings, which the compiler does
			// not check, so renaming a field in Weapon or HitscanGun is not caught at build time.
			SceneFields.Set(chainsaw, "kickbackAmount", 0f);
			SceneFields.Set(chainsaw, "smokeParticles", 0);
			// GetComponent finds a HitscanGun only because Gun adds one; on a weapon built with
			// New alone it would return null here.
			SceneFields.Set(chainsaw.GetComponent<HitscanGun>(), "range", 16f);

			// Eight bullets per shot spread over 16 degrees, 40 frames apart.
			Weapon shotgun = Gun(WeaponName.SHOTGUN, InventoryItem.SHOTGUN_SHELL, Weapon.FireMode.SEMI_AUTO, 16, 6f, 8, 16f, 40);
			shotgun.defaultAmmoBonus = 10;
			// The casing type string and its ejection delay in frames: 20 here, 0 for the rifle.
			Cases(shotgun, "shotgun", 20);

			Weapon rifle = Gun(WeaponName.ASSAULT_RIFLE, InventoryItem.RIFLE_ROUND, Weapon.FireMode.FULL_AUTO, 14, 8f, 1, 2f, 6);
			rifle.defaultAmmoBonus = 30;
			Cases(rifle, "rifle", 0);

			// The fuel and grenade ammo (items 2 and 3 of the ammo range) have no name in InventoryItem.
			Flamer(WeaponName.FLAMETHROWER, InventoryItem.FUEL);
			// Flamer and Launcher return the Weapon, so the mech versions can turn off ammo use on
			// the same line.
			Flamer(WeaponName.SPECIAL_MECH_FLAMER, InventoryItem.FUEL).consumeAmmo = false;

			Launcher(WeaponName.GRENADE_LAUNCHER, InventoryItem.GRENADE, PrefabsParticles.Grenade);
			Launcher(WeaponName.SPECIAL_MECH_MISSILE, InventoryItem.GRENADE, PrefabsParticles.Missile).consumeAmmo = false;

			// Built with New rather than Gun, so the railgun has no HitscanGun and no
			// flameConeParticle; Railgun gets its own cone particles below.
			Weapon railgun = New(WeaponName.RAILGUN, 16, InventoryItem.RIFLE_ROUND);
			railgun.fireMode = Weapon.FireMode.SEMI_AUTO;
			railgun.bulletHurt = 60f;
			railgun.bulletLife = 40;
			Set(railgun, 1, 0f, 60);
			Railgun rail = railgun.gameObject.AddComponent<Railgun>();
			SceneFields.Set(rail, "bulletParticle", PrefabsParticles.RailgunBullet);
			SceneFields.Set(rail, "flameConeMax", PrefabsParticles.RailgunConeMax);
			SceneFields.Set(rail, "flameConeNormal", PrefabsParticles.RailgunConeNormal);
			SceneFields.Set(rail, "flameConeLow", PrefabsParticles.RailgunConeLow);
			SceneFields.Set(rail, "shot", PrefabAssets.Sound(railgun.gameObject, "Shot", "event:/weapons/railgun_shot"));
			SceneFields.Set(rail, "loading", PrefabAssets.Sound(railgun.gameObject, "Loading", "event:/weapons/railgun_loading"));
			// The sphere and both lights sit at the muzzle's origin, which New put at x = 16 for
			// this length.
			GameObject sphere = PrefabAssets.Child(railgun.muzzle.gameObject, "FlameSphere", Vector2.zero);
			PrefabAssets.Art(sphere, 6, 6);
			SceneFields.Set(rail, "flameSphere", sphere.transform);
			SceneFields.Set(rail, "flameLight", PrefabAssets.Art(PrefabAssets.Child(railgun.muzzle.gameObject, "FlameLight", Vector2.zero), 16, 16));
			SceneFields.Set(rail, "overloadFlameLight", PrefabAssets.Art(PrefabAssets.Child(railgun.muzzle.gameObject, "OverloadFlameLight", Vector2.zero), 24, 24));
		}

		/// <summary>
		/// The weapon object: its sprite (drawn in the actor's order through RelativeOrder), the shot
		/// sound that Weapon plays from its own object, the muzzle at the barrel's end, a dry sound
		/// and the pickup frames.
		/// </summary>
		private static Weapon New(WeaponName name, int length, InventoryItem ammo)
		{
			// The prefab takes the enum member's name, so renaming a WeaponName renames its prefab
			// too.
			GameObject go = PrefabAssets.NewPrefab(WeaponManager.prefabPath, name.ToString());
			PrefabAssets.Art(go, length, 4, 0f, 0.5f);
			go.AddComponent<RelativeOrder>().order = 4;
			// ToLowerInvariant keeps the path the same in every culture: ASSAULT_RIFLE gives
			// "event:/weapons/assault_rifle".
			FMODAudioSourceOn(go, "event:/weapons/" + name.ToString().ToLowerInvariant());
			Weapon weapon = go.AddComponent<Weapon>();
			// The muzzle is placed at x = length along the barrel: 16 for the shotgun.
			weapon.muzzle = PrefabAssets.Child(go, "Muzzle", new Vector2(length, 0f)).transform;
			weapon.ammoType = ammo;
			weapon.crosshair = new Texture2D(8, 8);
			weapon.pickUpFrames = PrefabAssets.Blanks(2, length, 4);
			SceneFields.Set(weapon, "noAmmoSounds", PrefabAssets.Sound(go, "NoAmmo", "event:/weapons/no_ammo"));
			return weapon;
		}

		private static void FMODAudioSourceOn(GameObject go, string eventPath)
		{
			UnityShared.Sound.FMODAudioSource source = go.AddComponent<UnityShared.Sound.FMODAudioSource>();
			SceneFields.Set(source, "path", eventPath);
		}

		private static void Set(Weapon weapon, int bullets, float spreadDegrees, int delayFrames)
		{
			SceneFields.Set(weapon, "bulletParticles", bullets);
			SceneFields.Set(weapon, "bulletDistribution", spreadDegrees);
			SceneFields.Set(weapon, "shotDelayFrames", delayFrames);
		}

		private static Weapon Gun(WeaponName name, InventoryItem ammo, Weapon.FireMode mode, int length, float hurt, int bullets, float spreadDegrees, int delayFrames)
		{
			Weapon weapon = New(name, length, ammo);
			weapon.fireMode = mode;
			weapon.bulletHurt = hurt;
			Set(weapon, bullets, spreadDegrees, delayFrames);
			SceneFields.Set(weapon, "flameConeParticle", PrefabsParticles.FlameCone);
			weapon.gameObject.AddComponent<HitscanGun>();
			return weapon;
		}

		private static void Cases(Weapon weapon, string type, int delayFrames)
		{
			weapon.roundCase = PrefabsParticles.RoundCase;
			weapon.roundCaseType = type;
			weapon.roundCaseEjectionDelay = delayFrames;
		}

		private static Weapon Flamer(WeaponName name, InventoryItem ammo)
		{
			Weapon weapon = New(name, 14, ammo);
			weapon.fireMode = Weapon.FireMode.FULL_AUTO;
			weapon.bulletHurt = 2f;
			weapon.bulletLife = 30;
			weapon.bulletLifeRange = 10;
			weapon.defaultAmmoBonus = 100;
			// Two bullets every 2 frames over 10 degrees of spread.
			Set(weapon, 2, 10f, 2);
			SceneFields.Set(weapon, "muzzleVelocity", 3f);
			SceneFields.Set(weapon, "muzzleVelocityRange", 1f);
			SceneFields.Set(weapon, "kickbackAmount", 0f);
			SceneFields.Set(weapon, "smokeParticles", 0);
			SceneFields.Set(weapon.gameObject.AddComponent<FlameThrower>(), "flamePrefab", PrefabsParticles.Flame);
			return weapon;
		}

		private static Weapon Launcher(WeaponName name, InventoryItem ammo, Game.Particles.Grenade projectile)
		{
			Weapon weapon = New(name, 14, ammo);
			weapon.fireMode = Weapon.FireMode.SEMI_AUTO;
			weapon.bulletHurt = 50f;
			weapon.bulletLife = 120;
			weapon.defaultAmmoBonus = 5;
			// One projectile every 30 frames, launched at muzzleVelocity 4.
			Set(weapon, 1, 0f, 30);
			SceneFields.Set(weapon, "muzzleVelocity", 4f);
			SceneFields.Set(weapon.gameObject.AddComponent<RocketLauncher>(), "grenadePrefab", projectile);
			return weapon;
		}
	}
}
