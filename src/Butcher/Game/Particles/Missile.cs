using Butcher.Game.Weapons;
using UnityEngine;

namespace Butcher.Game.Particles
{
	/// <summary>
	/// A homing grenade: after the weapon sends it a target it turns toward the target by up to
	/// turnRate degrees a frame, keeping its speed, and it faces where it flies.
	/// </summary>
	public class Missile : Grenade
	{
		[SerializeField]
		private float turnRate = 4f;

		private Transform target;

		private Vector2 targetOffset;

		protected override void OnRevive()
		{
			base.OnRevive();
			target = null;
		}

		private void OnSetHomingTarget(Weapon.HomingTarget homingTarget)
		{
			target = homingTarget.transform;
			targetOffset = homingTarget.offset;
		}

		protected override void FixedUpdate()
		{
			if (target != null)
			{
				Vector2 velocity = physical.velocity;
				Vector2 toTarget = (Vector2)target.position + targetOffset - physical.RealPosition;
				if (velocity.sqrMagnitude > 0f && toTarget.sqrMagnitude > 0f)
				{
					float angle = Vector2.SignedAngle(velocity, toTarget);
					float turn = Mathf.Clamp(angle, -turnRate, turnRate);
					physical.velocity = (Vector2)(Quaternion.Euler(0f, 0f, turn) * velocity);
				}
			}

			if (physical.velocity.sqrMagnitude > 0f)
			{
				transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(physical.velocity.y, physical.velocity.x) * Mathf.Rad2Deg);
			}

			base.FixedUpdate();
		}
	}
}
