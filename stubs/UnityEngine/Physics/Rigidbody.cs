// Stand-in for UnityEngine's Rigidbody (Unity is not available here): a body moved by the physics step (Physics.Simulate) with gravity, forces and velocity, stopped by solid colliders.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		[SerializeField] private bool gravityOn = true;
		[SerializeField] private bool kinematic;
		[SerializeField] private RigidbodyConstraints frozen;

		private Vector3 linearVelocity;
		private Vector3 spin;
		// Forces wait for the next physics step: an acceleration over the step and a velocity change.
		private Vector3 pendingAcceleration;
		private Vector3 pendingVelocityChange;
		private bool hasPendingMove;
		private Vector3 pendingMove;

		public Rigidbody()
		{
			Physics.bodiesMade++;
			Physics.MarkCollidersChanged();
		}

		public Vector3 velocity
		{
			get { return linearVelocity; }
			set { linearVelocity = value; }
		}

		public Vector3 angularVelocity
		{
			get { return spin; }
			set { spin = value; }
		}

		public bool useGravity
		{
			get { return gravityOn; }
			set { gravityOn = value; }
		}

		public bool isKinematic
		{
			get { return kinematic; }
			set { kinematic = value; }
		}

		public RigidbodyConstraints constraints
		{
			get { return frozen; }
			set { frozen = value; }
		}

		/// <summary>Setting it puts the body there at once (a teleport, no sweep).</summary>
		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; hasPendingMove = false; }
		}

		/// <summary>Moves the body to the position in the next physics step.</summary>
		public void MovePosition(Vector3 position)
		{
			pendingMove = position;
			hasPendingMove = true;
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (kinematic)
			{
				return;
			}
			switch (mode)
			{
				case ForceMode.Impulse:
					// Every body has Unity's default mass of 1.
					pendingVelocityChange += force;
					break;
				case ForceMode.Acceleration:
					pendingAcceleration += force;
					break;
			}
		}

		internal bool IsFrozen(int axis, bool rotation)
		{
			int bit = (rotation ? 16 : 2) << axis;
			return ((int)frozen & bit) != 0;
		}

		/// <summary>
		/// Start of a physics step: the pending MovePosition is carried out, and for a dynamic body the
		/// velocity takes the step's forces and gravity. Gives the wanted displacement.
		/// </summary>
		internal Vector3 BeginStep(float step, Vector3 gravity)
		{
			if (hasPendingMove)
			{
				transform.position = pendingMove;
				hasPendingMove = false;
			}
			Vector3 acceleration = pendingAcceleration;
			Vector3 velocityChange = pendingVelocityChange;
			pendingAcceleration = Vector3.zero;
			pendingVelocityChange = Vector3.zero;
			if (kinematic)
			{
				return Vector3.zero;
			}
			if (gravityOn)
			{
				acceleration += gravity;
			}
			Vector3 v = linearVelocity + velocityChange + acceleration * step;
			linearVelocity = new Vector3(IsFrozen(0, false) ? 0f : v.x, IsFrozen(1, false) ? 0f : v.y, IsFrozen(2, false) ? 0f : v.z);
			return linearVelocity * step;
		}

		/// <summary>The body was stopped along the axis by a solid collider.</summary>
		internal void StopAxis(int axis)
		{
			linearVelocity = Physics.WithAxis(linearVelocity, axis, 0f);
		}

		/// <summary>Turns the body by its angular velocity (radians per second) over the step.</summary>
		internal void Turn(float step)
		{
			Vector3 w = new Vector3(IsFrozen(0, true) ? 0f : spin.x, IsFrozen(1, true) ? 0f : spin.y, IsFrozen(2, true) ? 0f : spin.z);
			if ((w.x == 0f) && (w.y == 0f) && (w.z == 0f))
			{
				return;
			}
			Transform t = transform;
			t.rotation = Quaternion.Euler(w * (step * Mathf.Rad2Deg)) * t.rotation;
		}
	}
}
