/*
 * Each frame a railgun slug casts one ray of speed units from where it stands, handles the hits
 * nearest first, then steps forward the full speed. hitColliders and hitActors last for the whole
 * flight and are emptied on revive, so one slug strikes nothing twice, even when the next frame's
 * ray meets it again.
 */
using System.Collections.Generic;
using Butcher.Core;
using Butcher.Game.Actors;
using UnityEngine;

namespace Butcher.Game.Particles
{
	/// <summary>
	/// A pooled railgun slug. It travels speed units a frame along direction, pierces every actor
	/// hostile to its owner on its way (each is hurt once), hits destroyable objects and stops at
	/// the first level obstacle or after maxLife frames.
	/// </summary>
	public class RailgunBullet : PausableMonoBehaviour
	{
		[HideInInspector]
		public Vector2 direction = Vector2.right;

		[HideInInspector]
		public int maxLife = 60;

		[HideInInspector]
		public float energy = 1f;

		[HideInInspector]
		public PlatformerActor owner;

		[HideInInspector]
		public float hurtAmount = 6f;

		[SerializeField]
		private float speed = 12f;

		[SerializeField]
		private float kickStrength = 2f;

		private int life;

		private readonly List<Collider> hitColliders = new List<Collider>();

		private readonly List<PlatformerActor> hitActors = new List<PlatformerActor>();

		private ParticleSystemData sparkParticles;

		private void Awake()
		{
			sparkParticles = SharedParticleSystem.GetParticleSystem("Spark");
		}

		private void OnRevive()
		{
			life = 0;
			hitColliders.Clear();
			hitActors.Clear();
		}

		private void FixedUpdate()
		{
			if (!gameObject.activeSelf)
			{
				return;
			}

			// With maxLife 60 the slug moves on frames one to sixty and deactivates on the
			// sixty-first, so at the default speed it covers at most 60 × 12 = 720 units.
			if (++life > maxLife)
			{
				gameObject.SetActive(false);
				return;
			}

			Vector2 position = transform.position;
			float distance = speed;
			RaycastHit[] hits = Physics.RaycastAll(position, direction, distance, ProjectileHits.TargetMask(owner) | (int)GameManager.levelObstacleMask);
			// RaycastAll gives hits in no set order. Sorting them nearest first lets an obstacle
			// stop the slug before anything behind it is hurt.
			System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

			for (int i = 0; i < hits.Length; i++)
			{
				Collider c = hits[i].collider;
				if (hitColliders.Contains(c))
				{
					continue;
				}

				if (ProjectileHits.IsObstacle(c))
				{
					SharedParticleSystem.Emit(sparkParticles, 10, hits[i].point, 200f * energy, 0.2f, new Color(1f, 0.9f, 0.6f));
					distance = hits[i].distance;
					transform.position = new Vector3(hits[i].point.x, hits[i].point.y, transform.position.z);
					gameObject.SetActive(false);
					return;
				}

				// The collider is recorded before the destroyable check, so a destroyable object
				// gets one DestroyMessage per flight.
				hitColliders.Add(c);

				if (ProjectileHits.IsDestroyable(c))
				{
					ProjectileHits.Destroy(c, hurtAmount, direction * kickStrength * energy, hits[i].point, owner);
					continue;
				}

				PlatformerActor actor = ProjectileHits.GetActor(c);
				// hitActors catches an actor whose several colliders all lie on the ray.
				if (ProjectileHits.CanHurt(owner, actor) && !hitActors.Contains(actor))
				{
					hitActors.Add(actor);
					actor.attacker = owner;
					actor.HurtMessage(hurtAmount, hits[i].point, direction);
					actor.KickMessage(direction * kickStrength * energy);
				}
			}

			SharedParticleSystem.Emit(sparkParticles, 2, position, direction * 30f, 20f, 0.1f);
			transform.position += (Vector3)(direction * distance);
		}
	}
}
