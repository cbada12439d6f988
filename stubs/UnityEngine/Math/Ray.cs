// Stand-in for UnityEngine's Ray (Unity is not available here): origin and normalized direction.
namespace UnityEngine
{
	public struct Ray
	{
		private Vector3 start;
		private Vector3 dir;

		public Ray(Vector3 origin, Vector3 direction)
		{
			start = origin;
			dir = direction.normalized;
		}

		public Vector3 origin { get { return start; } set { start = value; } }
		public Vector3 direction { get { return dir; } set { dir = value.normalized; } }

		public override string ToString()
		{
			return "from " + start + " towards " + dir;
		}
	}
}
