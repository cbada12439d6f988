// Stand-in helper for UnityEngine's physics (Unity is not available here): the world axis-aligned box the physics stand-in computes with.
namespace UnityEngine
{
	internal struct Aabb
	{
		public float minX, minY, minZ, maxX, maxY, maxZ;

		public Aabb(float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
		{
			this.minX = minX;
			this.minY = minY;
			this.minZ = minZ;
			this.maxX = maxX;
			this.maxY = maxY;
			this.maxZ = maxZ;
		}

		public Vector3 Center
		{
			get { return new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f); }
		}

		public Vector3 Size
		{
			get { return new Vector3(maxX - minX, maxY - minY, maxZ - minZ); }
		}

		public float Min(int axis)
		{
			return (axis == 0) ? minX : (axis == 1) ? minY : minZ;
		}

		public float Max(int axis)
		{
			return (axis == 0) ? maxX : (axis == 1) ? maxY : maxZ;
		}

		public void Shift(int axis, float d)
		{
			if (axis == 0) { minX += d; maxX += d; }
			else if (axis == 1) { minY += d; maxY += d; }
			else { minZ += d; maxZ += d; }
		}

		/// <summary>Interiors intersect (touching faces do not count).</summary>
		public bool Overlaps(in Aabb o)
		{
			return (minX < o.maxX) && (o.minX < maxX) && (minY < o.maxY) && (o.minY < maxY) && (minZ < o.maxZ) && (o.minZ < maxZ);
		}

		public Aabb Union(in Aabb o)
		{
			return new Aabb(System.Math.Min(minX, o.minX), System.Math.Min(minY, o.minY), System.Math.Min(minZ, o.minZ),
				System.Math.Max(maxX, o.maxX), System.Math.Max(maxY, o.maxY), System.Math.Max(maxZ, o.maxZ));
		}

		public Vector3 ClosestPoint(Vector3 p)
		{
			return new Vector3(System.Math.Clamp(p.x, minX, maxX), System.Math.Clamp(p.y, minY, maxY), System.Math.Clamp(p.z, minZ, maxZ));
		}

		/// <summary>Sphere and box share a point (distance from the centre to the box at most the radius).</summary>
		public bool TouchesSphere(Vector3 c, float radius)
		{
			float dx = System.Math.Max(System.Math.Max(minX - c.x, 0f), c.x - maxX);
			float dy = System.Math.Max(System.Math.Max(minY - c.y, 0f), c.y - maxY);
			float dz = System.Math.Max(System.Math.Max(minZ - c.z, 0f), c.z - maxZ);
			return dx * dx + dy * dy + dz * dz <= radius * radius;
		}

		/// <summary>
		/// Slab test of the ray o + t * d (d normalized) for 0 &lt;= t &lt;= maxDistance. As in Unity, a ray
		/// that starts inside the box does not hit it. Gives the entry distance and the axis of the
		/// face entered (0 x, 1 y, 2 z).
		/// </summary>
		public bool Raycast(Vector3 o, Vector3 d, float maxDistance, out float distance, out int axis)
		{
			float tNear = float.NegativeInfinity;
			float tFar = float.PositiveInfinity;
			int nearAxis = -1;
			distance = 0f;
			axis = 0;
			if (!Slab(0, o.x, d.x, minX, maxX, ref tNear, ref tFar, ref nearAxis) || !Slab(1, o.y, d.y, minY, maxY, ref tNear, ref tFar, ref nearAxis) ||
				!Slab(2, o.z, d.z, minZ, maxZ, ref tNear, ref tFar, ref nearAxis))
			{
				return false;
			}
			if ((tNear > tFar) || (tNear < 0f) || (tNear > maxDistance))
			{
				return false;
			}
			distance = tNear;
			axis = nearAxis;
			return true;
		}

		private static bool Slab(int axis, float o, float d, float min, float max, ref float tNear, ref float tFar, ref int nearAxis)
		{
			if (System.Math.Abs(d) < 1e-12f)
			{
				return (o >= min) && (o <= max);
			}
			float t1 = (min - o) / d;
			float t2 = (max - o) / d;
			if (t1 > t2)
			{
				float tmp = t1;
				t1 = t2;
				t2 = tmp;
			}
			if (t1 > tNear)
			{
				tNear = t1;
				nearAxis = axis;
			}
			if (t2 < tFar)
			{
				tFar = t2;
			}
			return true;
		}
	}
}
