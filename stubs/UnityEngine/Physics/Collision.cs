// Stand-in for UnityEngine's Collision and ContactPoint (Unity is not available here): the argument of OnCollisionEnter/Stay/Exit.
namespace UnityEngine
{
	public class Collision
	{
		internal Collision(Vector3 relativeVelocity, Vector3 point)
		{
			this.relativeVelocity = relativeVelocity;
			contacts = new ContactPoint[] { new ContactPoint(point) };
		}

		public Vector3 relativeVelocity { get; }

		public ContactPoint[] contacts { get; }
	}

	public struct ContactPoint
	{
		internal ContactPoint(Vector3 point)
		{
			this.point = point;
		}

		public Vector3 point { get; }
	}
}
