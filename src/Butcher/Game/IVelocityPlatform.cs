using UnityEngine;

namespace Butcher.Game
{
	/// <summary>
	/// A moving platform that carries what stands on it.
	/// </summary>
	public interface IVelocityPlatform
	{
		void GetPlatformExactSpeed(ref Vector2 speed);
		void ApplyPlatformMovement(ref Vector2 pos);
	}
}
