using UnityEngine;

namespace Butcher.Game.Particles.CommonComponents
{
	/// <summary>
	/// Drives a debris body through its Rigidbody. Velocity is given in units per frame like
	/// PhysicalComponent's, and the spin in degrees per frame slows down as the body does.
	/// </summary>
	[RequireComponent(typeof(Rigidbody))]
	public class UnityPhysicalComponent : MonoBehaviour
	{
		[SerializeField]
		private float spinDamping = 0.98f;

		private Rigidbody body;

		private float angularVelocity;

		private Rigidbody Body
		{
			get
			{
				if (body == null)
				{
					body = GetComponent<Rigidbody>();
				}
				return body;
			}
		}

		public Vector2 RealPosition
		{
			get { return transform.position; }
			set
			{
				transform.position = new Vector3(value.x, value.y, transform.position.z);
				Body.position = transform.position;
			}
		}

		public Vector2 Velocity
		{
			get { return Body.velocity * Time.fixedDeltaTime; }
			set { Body.velocity = value / Time.fixedDeltaTime; }
		}

		public float AngularVelocity
		{
			get { return angularVelocity; }
			set { angularVelocity = value; }
		}

		private void OnRevive()
		{
			Body.velocity = Vector3.zero;
			angularVelocity = 0f;
		}

		private void FixedUpdate()
		{
			if (angularVelocity != 0f)
			{
				transform.Rotate(0f, 0f, angularVelocity);
				angularVelocity *= spinDamping;
			}
		}
	}
}
