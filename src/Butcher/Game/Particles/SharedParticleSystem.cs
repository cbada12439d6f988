using System.Collections.Generic;
using UnityEngine;

namespace Butcher.Game.Particles
{
	/// <summary>
	/// The game's shared particle systems, looked up by name. Emitting adds particles to a
	/// system; a hidden runner object moves them every frame until their life ends. Velocities
	/// and speeds are in units per second, lifetimes in seconds.
	/// </summary>
	public static class SharedParticleSystem
	{
		private static Dictionary<string, ParticleSystemData> systems;
		private static Runner runner;

		private class Runner : MonoBehaviour
		{
			private void Update()
			{
				if (systems == null)
				{
					return;
				}

				float deltaTime = Time.deltaTime;
				foreach (ParticleSystemData data in systems.Values)
				{
					data.Step(deltaTime);
				}
			}
		}

		public static void Initialize()
		{
			if (systems == null)
			{
				systems = new Dictionary<string, ParticleSystemData>();
				Add(new ParticleSystemData("Spark", 0.3f, new Vector2(0f, -200f), 1f, 100f, new Color(1f, 0.8f, 0.3f), 1000));
				Add(new ParticleSystemData("GunSpark", 0.15f, Vector2.zero, 4f, 60f, new Color(1f, 0.9f, 0.6f), 500));
				Add(new ParticleSystemData("ExplosionSpark", 1f, new Vector2(0f, -300f), 0.5f, 200f, new Color(1f, 0.6f, 0.1f), 3000));
				Add(new ParticleSystemData("Flames", 0.5f, new Vector2(0f, 60f), 2f, 10f, new Color(1f, 0.5f, 0.1f), 3000));
				Add(new ParticleSystemData("ChildFlames", 0.4f, new Vector2(0f, 40f), 2f, 10f, new Color(1f, 0.7f, 0.2f), 3000));
				Add(new ParticleSystemData("PersistentSmoke", 5f, new Vector2(0f, 10f), 0.5f, 10f, new Color(0.3f, 0.3f, 0.3f), 500));
				Add(new ParticleSystemData("Smoke", 1f, new Vector2(0f, 20f), 1f, 10f, new Color(0.6f, 0.6f, 0.6f), 1000));
				Add(new ParticleSystemData("Small", 0.3f, new Vector2(0f, -100f), 1f, 50f, Color.white, 500));
				Add(new ParticleSystemData("Ripples", 0.5f, Vector2.zero, 0f, 0f, Color.white, 100));
			}

			if (runner == null)
			{
				GameObject go = new GameObject("SharedParticleSystem");
				Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
		}

		private static void Add(ParticleSystemData data)
		{
			systems[data.name] = data;
		}

		/// <summary>
		/// Null, with an error, for a name no system has.
		/// </summary>
		public static ParticleSystemData GetParticleSystem(string name)
		{
			Initialize();

			ParticleSystemData data;
			if (!systems.TryGetValue(name, out data))
			{
				Debug.LogError("No shared particle system named " + name + ".");
				return null;
			}
			return data;
		}

		public static void Emit(string systemName, int count, Vector2 position)
		{
			Emit(GetParticleSystem(systemName), count, position);
		}

		/// <summary>
		/// Particles fly in random directions at up to the system's speed.
		/// </summary>
		public static void Emit(ParticleSystemData data, int count, Vector2 position)
		{
			if (data == null)
			{
				return;
			}
			Emit(data, count, position, data.speed, data.lifetime, data.color);
		}

		public static void Emit(ParticleSystemData data, int count, Vector2 position, Vector2 velocity)
		{
			if (data == null)
			{
				return;
			}
			for (int i = 0; i < count; i++)
			{
				data.Add(position, velocity, data.lifetime, data.color);
			}
		}

		/// <summary>
		/// Each particle gets the velocity plus a random part of up to spread, and lives for
		/// lifetime seconds.
		/// </summary>
		public static void Emit(ParticleSystemData data, int count, Vector2 position, Vector2 velocity, float spread, float lifetime)
		{
			if (data == null)
			{
				return;
			}
			for (int i = 0; i < count; i++)
			{
				data.Add(position, velocity + Random.insideUnitCircle * spread, lifetime, data.color);
			}
		}

		/// <summary>
		/// Particles fly in random directions at up to speed and live for lifetime seconds.
		/// </summary>
		public static void Emit(ParticleSystemData data, int count, Vector2 position, float speed, float lifetime)
		{
			if (data == null)
			{
				return;
			}
			Emit(data, count, position, speed, lifetime, data.color);
		}

		public static void Emit(ParticleSystemData data, int count, Vector2 position, float speed, float lifetime, Color color)
		{
			if (data == null)
			{
				return;
			}
			for (int i = 0; i < count; i++)
			{
				data.Add(position, Random.insideUnitCircle.normalized * speed * Random.value, lifetime, color);
			}
		}

		public static void EmitBulk(string systemName, ParticleDefinition[] particles)
		{
			ParticleSystemData data = GetParticleSystem(systemName);
			if (data == null)
			{
				return;
			}
			for (int i = 0; i < particles.Length; i++)
			{
				ParticleDefinition p = particles[i];
				data.Add(p.position, p.generalVelocity, data.lifetime * p.lifeMul, p.color);
			}
		}

		public static void ClearAll()
		{
			if (systems == null)
			{
				return;
			}
			foreach (ParticleSystemData data in systems.Values)
			{
				data.Clear();
			}
		}
	}
}
