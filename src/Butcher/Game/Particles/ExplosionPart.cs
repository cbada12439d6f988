using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Particles.CommonComponents;
using UnityEngine;

namespace Butcher.Game.Particles
{
	/// <summary>
	/// A pooled burning piece (explosion debris, flamethrower fire). It flies on its
	/// PhysicalComponent for life frames, trails flames and child flames at their intervals, and
	/// burns the actors hostile to its owner that it touches. With deathOnCollision it goes out
	/// on meeting a level obstacle.
	/// </summary>
	[RequireComponent(typeof(PhysicalComponent))]
	public class ExplosionPart : PausableMonoBehaviour
	{
		[HideInInspector]
		public PhysicalComponent physical;

		[HideInInspector]
		public int life = 30;

		[HideInInspector]
		public PlatformerActor owner;

		[HideInInspector]
		public bool deathOnCollision;

		public float flameParticleLifeMul = 1f;

		public float childFlameParticleLifeMul = 1f;

		public int flameInterval = 2;

		public int childFlameInterval = 4;

		public float burnAmount = 10f;

		[SerializeField]
		private float burnRadius = 3f;

		private int age;

		private float[] prefabLifeMuls;

		private int[] prefabIntervals;

		private float prefabBurnAmount;

		private ParticleSystemData flameParticles;

		private ParticleSystemData childFlameParticles;

		private void Awake()
		{
			physical = GetComponent<PhysicalComponent>();
			physical.onCollision = OnPhysicalCollision;
			flameParticles = SharedParticleSystem.GetParticleSystem("Flames");
			childFlameParticles = SharedParticleSystem.GetParticleSystem("ChildFlames");
			prefabLifeMuls = new float[] { flameParticleLifeMul, childFlameParticleLifeMul };
			prefabIntervals = new int[] { flameInterval, childFlameInterval };
			prefabBurnAmount = burnAmount;
		}

		/// <summary>
		/// A reused part starts from the prefab's settings, whoever set them last.
		/// </summary>
		private void OnRevive()
		{
			age = 0;
			deathOnCollision = false;
			flameParticleLifeMul = prefabLifeMuls[0];
			childFlameParticleLifeMul = prefabLifeMuls[1];
			flameInterval = prefabIntervals[0];
			childFlameInterval = prefabIntervals[1];
			burnAmount = prefabBurnAmount;
		}

		private void OnPhysicalCollision(RaycastHit hit)
		{
			if (deathOnCollision)
			{
				gameObject.SetActive(false);
			}
		}

		private void FixedUpdate()
		{
			if (!gameObject.activeSelf)
			{
				return;
			}

			age++;
			if (age > life)
			{
				gameObject.SetActive(false);
				return;
			}

			Vector2 position = physical.RealPosition;
			if (flameInterval > 0 && age % flameInterval == 0)
			{
				SharedParticleSystem.Emit(flameParticles, 1, position, physical.velocity * 0.5f / Time.fixedDeltaTime, 5f, flameParticles.lifetime * flameParticleLifeMul);
			}
			if (childFlameInterval > 0 && age % childFlameInterval == 0)
			{
				SharedParticleSystem.Emit(childFlameParticles, 1, position, Vector2.zero, 10f, childFlameParticles.lifetime * childFlameParticleLifeMul);
			}

			Collider[] touched = Physics.OverlapSphere(position, burnRadius, ProjectileHits.TargetMask(owner));
			for (int i = 0; i < touched.Length; i++)
			{
				PlatformerActor actor = ProjectileHits.GetActor(touched[i]);
				if (ProjectileHits.CanHurt(owner, actor))
				{
					actor.attacker = owner;
					actor.BurnMessage(burnAmount);
				}
			}
		}
	}
}
