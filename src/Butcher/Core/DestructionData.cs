using Butcher.Game.Actors;
using UnityEngine;

namespace Butcher.Core
{
	/// <summary>
	/// The payload of the "DestroyMessage" sent to destructible objects.
	/// </summary>
	public class DestructionData
	{
		public float hurt;
		public Vector2 force;
		public Vector2 point;
		public PlatformerActor attacker;
	}
}
