using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Game.Objects
{
	/// <summary>
	/// A door body that a circuit opens: while its signal is ON it slides up by OpenHeight at
	/// speed units a frame, and back down when OFF. It carries what stands on it.
	/// </summary>
	[RequireComponent(typeof(Rigidbody))]
	public class Door : CircuitElement, IVelocityPlatform
	{
		[Spawner(32f)]
		public float OpenHeight = 32f;

		[SerializeField]
		private float speed = 1f;

		private Rigidbody body;

		private Vector2 closedPosition;

		private Vector2 position;

		private Vector2 oldPosition;

		private float offset;

		private void Awake()
		{
			body = GetComponent<Rigidbody>();
			Place(transform.position);
		}

		/// <summary>
		/// Sent by the spawner after the door is made and its initial state is set.
		/// </summary>
		private void PreRespawn(Spawn spawn)
		{
			Place(transform.position);
			if (CircuitSignal.IsON(state))
			{
				offset = OpenHeight;
				position = oldPosition = closedPosition + Vector2.up * offset;
				transform.position = new Vector3(position.x, position.y, transform.position.z);
			}
		}

		private void UpdateAfterMove()
		{
			Place(transform.position);
		}

		private void Place(Vector2 closed)
		{
			closedPosition = closed;
			position = oldPosition = closed;
			offset = 0f;
		}

		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			state = signal;
		}

		private void FixedUpdate()
		{
			oldPosition = position;
			float target = CircuitSignal.IsON(state) ? OpenHeight : 0f;
			offset = Mathf.MoveTowards(offset, target, speed);
			position = closedPosition + Vector2.up * offset;

			if (position != oldPosition)
			{
				body.MovePosition(new Vector3(position.x, position.y, transform.position.z));
			}
		}

		public void GetPlatformExactSpeed(ref Vector2 speed)
		{
			speed = position - oldPosition;
		}

		public void ApplyPlatformMovement(ref Vector2 pos)
		{
			pos += position - oldPosition;
		}
	}
}
