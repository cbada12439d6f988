/*
 * Builds the pooled particle prefabs in Register and keeps each in a static field for other
 * registration code, such as the teleport's Gib. Debris, Fire, Projectile and Cone each create a
 * prefab under ParticlesPath, add art and a physics component, and return it. Register, or Cone
 * itself, then sets the pool size, from 10 for railgun bullets and cones to 200 for flames. The
 * fields stay null until Register has run.
 */
using Butcher.Game.Particles;
using Butcher.Game.Particles.CommonComponents;
using UnityEngine;

namespace Butcher.Start
{
	/// <summary>
	/// The pooled projectiles and debris that actors and weapons reference: gibs, round cases,
	/// flames, grenades, missiles, railgun bullets and muzzle flame cones.
	/// </summary>
	internal static class PrefabsParticles
	{
		public static PersistentShit Gib;
		public static RoundCase RoundCase;
		public static ExplosionPart BurningPart;
		public static ExplosionPart Flame;
		public static Grenade Grenade;
		public static Missile Missile;
		public static RailgunBullet RailgunBullet;
		public static GameObject FlameCone;
		public static GameObject RailgunConeMax;
		public static GameObject RailgunConeNormal;
		public static GameObject RailgunConeLow;

		public static void Register()
		{
			Gib = Debris("Gib", 3, 3, true);
			PrefabAssets.Pool(Gib.gameObject, 120);

			// Round cases reuse Debris with bleeds false, so the root gets no art or gib material;
			// their looks come from three 2x1 children named rifle, shotgun and railgun.
			PersistentShit caseBody = Debris("RoundCase", 2, 1, false);
			GameObject caseObject = caseBody.gameObject;
			RoundCase = caseObject.AddComponent<RoundCase>();
			RoundCase.persistentShit = caseBody;
			GameObject[] variants = new GameObject[3];
			string[] names = { "rifle", "shotgun", "railgun" };
			for (int i = 0; i < names.Length; i++)
			{
				variants[i] = PrefabAssets.Child(caseObject, names[i], Vector2.zero);
				PrefabAssets.Art(variants[i], 2, 1);
			}
			SceneFields.Set(RoundCase, "variants", variants);
			PrefabAssets.Pool(caseObject, 60);

			// Fire takes gravity as a positive strength: burning parts fall at 0.3 and flames at
			// 0.02, with 60 burning parts and 200 flames pooled.
			BurningPart = Fire("BurningPart", 0.3f);
			PrefabAssets.Pool(BurningPart.gameObject, 60);
			Flame = Fire("Flame", 0.02f);
			PrefabAssets.Pool(Flame.gameObject, 200);

			// Grenades fall at 0.05 and bounce 0.4; missiles fly without gravity or bounce and
			// explode on collision.
			Grenade = Projectile<Grenade>("Grenade", 2, 2, new Vector2(0f, -0.05f), 0.4f);
			PrefabAssets.Pool(Grenade.gameObject, 30);
			Missile = Projectile<Missile>("Missile", 6, 2, Vector2.zero, 0f);
			SceneFields.Set(Missile, "explodeOnCollision", true);
			PrefabAssets.Pool(Missile.gameObject, 30);

			// The railgun bullet is built directly: 8x1 art and a RailgunBullet, with no physics
			// values set here.
			GameObject bullet = PrefabAssets.NewPrefab(PrefabAssets.ParticlesPath, "RailgunBullet");
			PrefabAssets.Art(bullet, 8, 1);
			RailgunBullet = bullet.AddComponent<RailgunBullet>();
			PrefabAssets.Pool(bullet, 10);

			FlameCone = Cone("FlameCone", 4);
			RailgunConeMax = Cone("RailgunConeMax", 10);
			RailgunConeNormal = Cone("RailgunConeNormal", 8);
			RailgunConeLow = Cone("RailgunConeLow", 6);
		}

		/// <summary>
		/// A piece of debris that the physics moves and the level stops (a small solid box); a gib
		/// is of the gib material, which saws react to.
		/// </summary>
		private static PersistentShit Debris(string name, int w, int h, bool bleeds)
		{
			GameObject go = PrefabAssets.NewPrefab(PrefabAssets.ParticlesPath, name);
			go.layer = PrefabAssets.Layer("PhysicalNoOneWay");
			PrefabAssets.Body(go, false);
			BoxCollider box = PrefabAssets.Box(go, new Vector2(w, h), Vector2.zero, false);
			if (bleeds)
			{
				// Only bleeding debris gets the gib material and root art; other debris must add
				// its own looks, as round cases do.
				box.sharedMaterial = LevelAssets.Gib;
				PrefabAssets.Art(go, w, h);
			}
			PersistentShit shit = go.AddComponent<PersistentShit>();
			// The UnityPhysicalComponent is looked up, not added, so it has to be on the object by
			// this point.
			shit.unityPhysical = go.GetComponent<UnityPhysicalComponent>();
			SceneFields.Set(shit, "bleeds", bleeds);
			return shit;
		}

		private static ExplosionPart Fire(string name, float gravity)
		{
			GameObject go = PrefabAssets.NewPrefab(PrefabAssets.ParticlesPath, name);
			PrefabAssets.Art(go, 3, 3);
			ExplosionPart part = go.AddComponent<ExplosionPart>();
			part.physical = go.GetComponent<PhysicalComponent>();
			// The value is stored negated: 0.3 becomes a gravity of (0, -0.3).
			part.physical.gravity = new Vector2(0f, -gravity);
			return part;
		}

		/// <summary>
		/// T must be a Grenade, so Missile is one too and shares this physical setup.
		/// </summary>
		private static T Projectile<T>(string name, int w, int h, Vector2 gravity, float bounciness) where T : Grenade
		{
			GameObject go = PrefabAssets.NewPrefab(PrefabAssets.ParticlesPath, name);
			PrefabAssets.Art(go, w, h);
			T projectile = go.AddComponent<T>();
			projectile.physical = go.GetComponent<PhysicalComponent>();
			projectile.physical.gravity = gravity;
			SceneFields.Set(projectile.physical, "bounciness", bounciness);
			return projectile;
		}

		/// <summary>
		/// A muzzle flame that shows for a few frames where it is put.
		/// </summary>
		private static GameObject Cone(string name, int size)
		{
			GameObject go = PrefabAssets.NewPrefab(PrefabAssets.ParticlesPath, name);
			// The pivot is at left middle (0, 0.5), so the cone extends to the right of where it
			// is placed; it lives 3 frames, ignores gravity and the level, and 10 copies are
			// pooled.
			PrefabAssets.Art(go, size, size, 0f, 0.5f);
			PhysicalComponent physical = go.AddComponent<PhysicalComponent>();
			physical.gravity = Vector2.zero;
			SceneFields.Set(physical, "collideWithLevel", false);
			SceneFields.Set(physical, "lifeFrames", 3);
			PrefabAssets.Pool(go, 10);
			return go;
		}
	}
}
