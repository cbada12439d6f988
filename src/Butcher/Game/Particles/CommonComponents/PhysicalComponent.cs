using Butcher.Core;
using UnityEngine;

namespace Butcher.Game.Particles.CommonComponents
{
	/// <summary>
	/// Simple particle physics for pooled effects and projectiles, stepped once a frame: velocity
	/// and gravity are in units per frame, and the body bounces off or slides along level
	/// obstacles. A revived object gets back the prefab's gravity.
	/// </summary>
	public class PhysicalComponent : PausableMonoBehaviour
	{
		[HideInInspector]
		public Vector2 velocity;

		public Vector2 gravity = new Vector2(0f, -0.1f);

		[SerializeField]
		private float drag;

		[SerializeField]
		private bool collideWithLevel = true;

		[SerializeField]
		private float bounciness = 0.3f;

		[SerializeField]
		private float radius = 1f;

		/// <summary>
		/// Frames after revival until the object is deactivated; 0 leaves that to its owner.
		/// </summary>
		[SerializeField]
		private int lifeFrames;

		/// <summary>
		/// Called with the hit when the body meets a level obstacle.
		/// </summary>
		[System.NonSerialized]
		public System.Action<RaycastHit> onCollision;

		private Vector2 prefabGravity;
		private Vector2 position;
		private int age;

		public Vector2 RealPosition
		{
			get { return position; }
			set
			{
				position = value;
				transform.position = new Vector3(value.x, value.y, transform.position.z);
			}
		}

		private void Awake()
		{
			prefabGravity = gravity;
			position = transform.position;
		}

		private void OnRevive()
		{
			gravity = prefabGravity;
			velocity = Vector2.zero;
			position = transform.position;
			age = 0;
		}

		private void FixedUpdate()
		{
			if (lifeFrames > 0 && ++age >= lifeFrames)
			{
				gameObject.SetActive(false);
				return;
			}

			velocity += gravity;
			if (drag > 0f)
			{
				velocity *= Mathf.Clamp01(1f - drag);
			}

			float distance = velocity.magnitude;
			if (distance <= 0f)
			{
				return;
			}

			RaycastHit hit;
			if (collideWithLevel && Physics.Raycast(position, velocity / distance, out hit, distance + radius, (int)GameManager.levelObstacleMask))
			{
				Vector2 normal = hit.normal;
				RealPosition = (Vector2)hit.point + normal * radius;

				// The part of the velocity into the obstacle is reflected by bounciness, so 0
				// slides along it.
				float into = Vector2.Dot(velocity, normal);
				if (into < 0f)
				{
					velocity -= normal * into * (1f + bounciness);
				}

				if (onCollision != null)
				{
					onCollision(hit);
				}
				return;
			}

			RealPosition = position + velocity;
		}
	}
}
