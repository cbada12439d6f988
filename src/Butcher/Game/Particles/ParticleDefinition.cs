using UnityEngine;

namespace Butcher.Game.Particles
{
	/// <summary>
	/// One particle of a SharedParticleSystem.EmitBulk batch. lifeMul scales the system's
	/// lifetime.
	/// </summary>
	public class ParticleDefinition
	{
		public Vector2 position;
		public Vector2 generalVelocity;
		public float lifeMul = 1f;
		public Color color = Color.white;
	}
}
