using Butcher.Core;
using Butcher.Game.Actors;
using UnityEngine;

namespace Butcher.Game.Particles
{
	/// <summary>
	/// What projectiles and weapons share when they hit colliders: the actor behind a collider,
	/// the layers a shot of an owner can hit, and the destruction message.
	/// </summary>
	internal static class ProjectileHits
	{
		public static PlatformerActor GetActor(Collider c)
		{
			if (c.attachedRigidbody != null)
			{
				return c.attachedRigidbody.GetComponent<PlatformerActor>();
			}
			return c.GetComponentInParent<PlatformerActor>();
		}

		public static bool IsObstacle(Collider c)
		{
			return ((1 << c.gameObject.layer) & (int)GameManager.levelObstacleMask) != 0;
		}

		public static bool IsDestroyable(Collider c)
		{
			return ((1 << c.gameObject.layer) & (int)GameManager.destroyableMask) != 0;
		}

		/// <summary>
		/// The owner's hostile layers and the destroyable ones; everything without an owner.
		/// </summary>
		public static int TargetMask(PlatformerActor owner)
		{
			return (owner != null ? (int)owner.hostileLayer : ~0) | (int)GameManager.destroyableMask;
		}

		public static bool CanHurt(PlatformerActor owner, PlatformerActor target)
		{
			return target != null && target != owner && !target.IsDead && (owner == null || owner.IsHostile(target));
		}

		public static void Destroy(Collider c, float hurt, Vector2 force, Vector2 point, PlatformerActor attacker)
		{
			c.SendMessage("DestroyMessage", new DestructionData
			{
				hurt = hurt,
				force = force,
				point = point,
				attacker = attacker
			}, SendMessageOptions.DontRequireReceiver);
		}
	}
}
