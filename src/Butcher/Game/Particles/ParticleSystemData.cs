using UnityEngine;

namespace Butcher.Game.Particles
{
	/// <summary>
	/// One named shared particle system: how its particles move and how long they live, and the
	/// particles alive now. Velocities are in units per second.
	/// </summary>
	public class ParticleSystemData
	{
		public struct Particle
		{
			public Vector2 position;
			public Vector2 velocity;
			public Color color;
			public float age;
			public float life;
		}

		public readonly string name;
		public readonly float lifetime;
		public readonly Vector2 gravity;
		public readonly float drag;
		public readonly float speed;
		public readonly Color color;

		private readonly Particle[] particles;
		private int count;
		private int oldest;

		public ParticleSystemData(string name, float lifetime, Vector2 gravity, float drag, float speed, Color color, int maxParticles)
		{
			this.name = name;
			this.lifetime = lifetime;
			this.gravity = gravity;
			this.drag = drag;
			this.speed = speed;
			this.color = color;
			particles = new Particle[maxParticles];
		}

		public int Count
		{
			get { return count; }
		}

		public Particle this[int index]
		{
			get { return particles[index]; }
		}

		/// <summary>
		/// When the system is full the oldest slot is reused.
		/// </summary>
		public void Add(Vector2 position, Vector2 velocity, float life, Color color)
		{
			int index;
			if (count < particles.Length)
			{
				index = count++;
			}
			else
			{
				index = oldest;
				oldest = (oldest + 1) % particles.Length;
			}

			particles[index] = new Particle { position = position, velocity = velocity, color = color, age = 0f, life = life };
		}

		public void Step(float deltaTime)
		{
			float damping = Mathf.Clamp01(1f - drag * deltaTime);
			int n = 0;
			while (n < count)
			{
				Particle p = particles[n];
				p.age += deltaTime;
				if (p.age >= p.life)
				{
					// The last particle takes the freed slot.
					count--;
					particles[n] = particles[count];
					if (oldest >= count)
					{
						oldest = 0;
					}
					continue;
				}

				p.velocity = (p.velocity + gravity * deltaTime) * damping;
				p.position += p.velocity * deltaTime;
				particles[n] = p;
				n++;
			}
		}

		public void Clear()
		{
			count = 0;
			oldest = 0;
		}
	}
}
