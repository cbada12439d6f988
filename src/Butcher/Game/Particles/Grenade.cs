/*
 * Each FixedUpdate counts frames from the pooled revive, puffs smoke, checks a sphere around the
 * grenade for hostile actors and may call Explode. Explode asks GameManager for the blast and then
 * deactivates the object. Awake wires the PhysicalComponent collision callback to
 * OnPhysicalCollision, and Missile extends OnRevive and FixedUpdate.
 */
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Particles.CommonComponents;
using UnityEngine;

namespace Butcher.Game.Particles
{
	/// <summary>
	/// A pooled grenade: it flies on its PhysicalComponent, and explodes when its life of maxLife
	/// frames ends, when it touches an actor hostile to its owner or, if so set, when it meets a
	/// level obstacle.
	/// </summary>
	[RequireComponent(typeof(PhysicalComponent))]
	public class Grenade : PausableMonoBehaviour
	{
		[HideInInspector]
		public PhysicalComponent physical;

		[HideInInspector]
		public int maxLife = 60;

		[HideInInspector]
		public PlatformerActor owner;

		[SerializeField]
		protected float explosionStrength = 1f;

		[SerializeField]
		protected float explosionRadius = 12f;

		[SerializeField]
		protected float touchRadius = 3f;

		[SerializeField]
		protected bool explodeOnCollision;

		[SerializeField]
		protected int smokeInterval = 3;

		protected int life;

		private ParticleSystemData smokeParticles;

		protected virtual void Awake()
		{
			physical = GetComponent<PhysicalComponent>();
			physical.onCollision = OnPhysicalCollision;
			smokeParticles = SharedParticleSystem.GetParticleSystem("Smoke");
		}

		protected virtual void OnRevive()
		{
			life = 0;
		}

		private void OnPhysicalCollision(RaycastHit hit)
		{
			if (explodeOnCollision)
			{
				Explode();
			}
		}

		protected virtual void FixedUpdate()
		{
			if (!gameObject.activeSelf)
			{
				return;
			}

			life++;
			// With maxLife 60 the counter reaches 60 on the sixtieth frame after revive, so the
			// grenade explodes then, without smoking or checking for touches that frame.
			if (life >= maxLife)
			{
				Explode();
				return;
			}

			if (smokeInterval > 0 && life % smokeInterval == 0)
			{
				SharedParticleSystem.Emit(smokeParticles, 1, physical.RealPosition, -physical.velocity, 5f, 0.5f);
			}

			Collider[] touched = Physics.OverlapSphere(physical.RealPosition, touchRadius, ProjectileHits.TargetMask(owner));
			for (int i = 0; i < touched.Length; i++)
			{
				// The mask lets destroyable layers through, but CanHurt needs a PlatformerActor,
				// so only a live hostile actor sets the grenade off. The return keeps Explode to
				// one call.
				if (ProjectileHits.CanHurt(owner, ProjectileHits.GetActor(touched[i])))
				{
					Explode();
					return;
				}
			}
		}

		private void Explode()
		{
			GameManager.Instance.Explosion(physical.RealPosition, explosionStrength, explosionRadius, owner, false);
			gameObject.SetActive(false);
		}
	}
}
