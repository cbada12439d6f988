/*
 * Moves a 2D value toward a target, either as a damped spring that keeps speed between calls or at
 * a constant rate. Callers set target, or assign Value to jump, and then call one Process variant
 * each frame or fixed step. The static helpers write the fields back by ref, so the struct must be
 * stored in a field or variable: calling Process on a copy returned by a property updates only the
 * copy.
 */
using UnityEngine;

namespace Butcher.Core.GameMath
{
	public struct LazyVector2
	{
		private static float compatibilityFactor = 10;
		private static float amountToSpeedFadeFactor = 1/900.0f;
		/// <summary>
		/// Reference frame length. Damping is raised to deltaTime over this value, so a 60 fps
		/// frame applies fp once and a 30 fps frame applies fp squared.
		/// </summary>
		private static float perfectDeltaTime = 1/60.0f;
		/// <summary>
		/// Snap threshold, in world units, applied to both the remaining distance and the speed.
		/// </summary>
		private static float toleranceDelta = 1;


		public Vector2 speed;
		private Vector2 currentValue;
		public Vector2 target;
		public float laziness;

		public LazyVector2(Vector2 val, float laziness)
		{
			this.laziness = laziness;
			speed = Vector2.zero;
			currentValue = val;
			target = val;
		}

		public Vector2 Value
		{
			get
			{ 
				return currentValue;
			}
			set 
			{
				// Setting target as well keeps the value from being pulled back to the old target.
				currentValue = value;
				target = value;
			}
		}

		public void Process()
		{
			Compute(Time.deltaTime, target, laziness, ref currentValue, ref speed);
		}

		public void ProcessFixed()
		{
			Compute(Time.fixedDeltaTime, target, laziness, ref currentValue, ref speed);
		}

		public void ProcessLinear()
		{
			ComputeLinear(Time.deltaTime, target, laziness, ref currentValue);
		}

		public void ProcessLinearFixed()
		{
			ComputeLinear(Time.fixedDeltaTime, target, laziness, ref currentValue);
		}

		private static void Compute(float deltaTime, Vector2 target, float laziness, ref Vector2 currentValue, ref Vector2 speed)
		{
			Vector2 diff = target-currentValue;
			// The value is already at rest on the target, so there is nothing to do.
			if (diff.x == 0 && diff.y == 0 && speed.x == 0 && speed.y == 0) 
				return;
			
			float distance = diff.magnitude;
			Vector2 direction = diff.normalized;
			if (distance < toleranceDelta && speed.magnitude < toleranceDelta)
			{
				currentValue = target;
				speed.x = 0;
				speed.y = 0;
				return;
			}

			// Example: laziness 3 gives kp 30. At distance 30, fp = 1 - 1/(30*30/900 + 1) = 0.5,
			// so speed halves every 1/60 s. Nearer the target fp falls toward 0 and damping grows
			// stronger.
			float kp = (laziness * compatibilityFactor);
			float fp = 1 - (1 / (kp * amountToSpeedFadeFactor * distance + 1));

			speed = speed + (direction * kp * deltaTime);
			speed = speed * Mathf.Pow(fp, deltaTime/perfectDeltaTime);

			currentValue = currentValue + speed * deltaTime;
		}

		private static void ComputeLinear(float deltaTime, Vector2 target, float laziness, ref Vector2 currentValue)
		{
			if (currentValue == target) return;

			float step = laziness * deltaTime;
			Vector2 diff = target - currentValue;
			Vector2 direction = diff.normalized;
			// Snap when this step would overshoot the target. For example, laziness 5 at 60 fps
			// gives a step of about 0.083 units.
			if (step > (diff).magnitude) 
			{
				currentValue = target;
				return;
			}
			currentValue = currentValue + direction * step;
		}
	}
}
