/*
 * A train car that moves left along x. A root car (no parent) ramps up to maxSpeed after
 * StartMoving. A coupled car coasts until it leaves a 6-unit window around its parent's position,
 * then takes the parent's speed and is clamped back. The exact position lives in pos. LateUpdate
 * draws the car at rounded coordinates, and FixedUpdate restores the unrounded transform before
 * moving. As a velocity platform it gives riders its speed and its rounded per-frame displacement.
 */
using UnityEngine;

namespace Butcher.Game.Objects
{
	public class TrainCar : MonoBehaviour, IVelocityPlatform
	{
		private new Rigidbody rigidbody;
		private Vector2 pos;
		private Vector2 oldPos;

		[SerializeField]
		private Animator engineAnimator;

		[SerializeField]
		private GameObject[] variants;

		private TrainCar parent;

		private float acceleration = 0;

		private float speed = 0;

		public float maxSpeed = 0.5f;

		private float parentOffsetMin;
		private float parentOffsetMax;

		private int variant = 0;
		
		[Level.Spawner(0)]
		public int Variant
		{
			get { return variant; }
			set
			{
				// The old variant is hidden, then the value is clamped to a valid index: 7 with 3
				// variants shows variant 2.
				variants[variant].SetActive(false);
				variant = Mathf.Clamp(value, 0, variants.Length - 1);
				variants[variant].SetActive(true);
			}
		}

		void Awake()
		{
			rigidbody = GetComponent<Rigidbody>();

			for (int i = 0; i < variants.Length; i++)
			{
				variants[i].SetActive(false);
			}
			
			variants[variant].SetActive(true);
		}

		void UpdateAfterMove()
		{
			// Syncs both stored positions to the transform, dropping any movement still pending.
			pos = transform.position;
			oldPos = transform.position;
		}

		void Start()
		{
			pos    = transform.position;
			oldPos = transform.position;
		}

		public void StartMoving()
		{
			acceleration = 0.001f;
		}

		public void CoupleWith(TrainCar car)
		{
			// Gives the other car a window of its current x gap ±3. With this car at 100 and the
			// other at 130, it is kept between parent + 27 and parent + 33. Uses pos, so call
			// after Start.
			car.parent = this;

			car.parentOffsetMin = (car.pos.x - pos.x) - 3.0f;
			car.parentOffsetMax = car.parentOffsetMin + 6.0f;
		}

		void FixedUpdate()
		{
			bool root = parent == null;

			// Undoes the LateUpdate rounding, since oldPos holds the transform before it was
			// rounded.
			transform.position = oldPos;
			// Subtracting means positive speed moves left; GetPlatformExactSpeed negates it for
			// the same reason.
			pos.x -= speed;
			
			if (root)
			{
				if (acceleration != 0)
				{
					// 0.001 per fixed step reaches 0.5 after 500 steps, and then acceleration is
					// cleared.
					speed += acceleration;
					if (speed > maxSpeed)
					{
						speed        = maxSpeed;
						acceleration = 0;
					}
				}
			}
			else
			{
				// Child cars never accelerate themselves. They keep their speed until they cross
				// the window's edge.
				float offsetMinimum = parent.pos.x + parentOffsetMin;
				float offsetMaximum = parent.pos.x + parentOffsetMax;

				if (pos.x < offsetMinimum)
				{
					speed = parent.speed;
					pos.x = offsetMinimum;
					MatchWithParent();
				}

				if (pos.x > offsetMaximum)
				{
					speed = parent.speed;
					pos.x = offsetMaximum;
					MatchWithParent();
				}
			}

			if (engineAnimator != null)
			{
				// Animator speed eases 10% of the way toward the car speed each step.
				engineAnimator.speed += (speed - engineAnimator.speed) * 0.1f;
			}
			
			rigidbody.MovePosition(new Vector3(pos.x, pos.y, transform.position.z));
		}

		private void MatchWithParent()
		{
			//Should only happen sometimes...
			if (GameManager.LevelFrames % 10 == 0)
			{
				// Snaps x to a whole unit, then does the same up the parent chain.
				pos.x = Mathf.Round(pos.x);

				if (parent != null)
				{
					parent.MatchWithParent();
				}
			}
		}
		
		void LateUpdate()
		{
			// Correct position with rounded position
			oldPos = transform.position;
			// The car is drawn on whole units, while pos keeps the fractional position.
			transform.position = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), transform.position.z);
		}

		public void GetPlatformExactSpeed(ref Vector2 speed)
		{
			speed.x = -this.speed;
			speed.y = 0;
		}

		public void ApplyPlatformMovement(ref Vector2 pos)
		{
			// Riders move by the change in rounded position, matching what LateUpdate draws.
			pos.x += (Mathf.Round(this.pos.x) - Mathf.Round(this.oldPos.x));
			pos.y += (Mathf.Round(this.pos.y) - Mathf.Round(this.oldPos.y));
		}
	}
}
