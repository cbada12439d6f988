using Butcher.Game.Actors;
using Butcher.Game.Particles;
using UnityEngine;

namespace Butcher.Game.Weapons
{
	/// <summary>
	/// Supplies the sibling Weapon's shots for guns and the chainsaw: each bullet is a ray from
	/// the sight position along the bullet velocity, up to range units. It stops at the first
	/// level obstacle, destroyable object or actor hostile to the owner, and hurts and kicks that
	/// actor by the weapon's bulletHurt.
	/// </summary>
	[RequireComponent(typeof(Weapon))]
	public class HitscanGun : MonoBehaviour
	{
		[SerializeField]
		private float range = 160f;

		[SerializeField]
		private float kickStrength = 0.5f;

		private Weapon weapon;

		private ParticleSystemData sparkParticles;

		private void Awake()
		{
			weapon = GetComponent<Weapon>();
			weapon.shootingCallback = Shoot;
			sparkParticles = SharedParticleSystem.GetParticleSystem("GunSpark");
		}

		private MonoBehaviour Shoot(Vector2 velocity, Vector3 sightPosition, int bulletIndex, float distribution)
		{
			if (velocity.sqrMagnitude <= 0f)
			{
				return null;
			}

			Vector2 direction = velocity.normalized;
			PlatformerActor owner = weapon.owner;
			RaycastHit[] hits = Physics.RaycastAll(sightPosition, direction, range, ProjectileHits.TargetMask(owner) | (int)GameManager.levelObstacleMask);
			System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

			for (int i = 0; i < hits.Length; i++)
			{
				RaycastHit hit = hits[i];
				Collider c = hit.collider;

				if (ProjectileHits.IsObstacle(c))
				{
					SharedParticleSystem.Emit(sparkParticles, 3, hit.point, -direction * 60f, 40f, 0.1f);
					return null;
				}

				if (ProjectileHits.IsDestroyable(c))
				{
					ProjectileHits.Destroy(c, weapon.bulletHurt, direction * kickStrength, hit.point, owner);
					return null;
				}

				PlatformerActor actor = ProjectileHits.GetActor(c);
				if (ProjectileHits.CanHurt(owner, actor))
				{
					actor.attacker = owner;
					actor.HurtMessage(weapon.bulletHurt, hit.point, direction);
					actor.KickMessage(direction * kickStrength);
					return null;
				}
			}

			return null;
		}
	}
}
