// Stand-in for UnityEngine's Bounds (Unity is not available here): axis-aligned 3D box given by centre and extents.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Axis-aligned box kept as a centre and half size; min, max and size are derived from those
	/// two, and the min and max setters and Encapsulate rebuild both through SetMinMax.
	/// </summary>
	public struct Bounds : IEquatable<Bounds>
	{
		private Vector3 centre;
		private Vector3 halfSize;

		public Bounds(Vector3 center, Vector3 size)
		{
			centre = center;
			halfSize = size * 0.5f;
		}

		public Vector3 center { get { return centre; } set { centre = value; } }
		public Vector3 size { get { return halfSize * 2f; } set { halfSize = value * 0.5f; } }
		/// <summary>
		/// extents has no setter in this stub, unlike Unity, where extents can be assigned
		/// directly.
		/// </summary>
		public Vector3 extents { get { return halfSize; } }
		public Vector3 min { get { return centre - halfSize; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return centre + halfSize; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			halfSize = (max - min) * 0.5f;
			centre = min + halfSize;
		}

		public void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.min);
			Encapsulate(bounds.max);
		}

		public bool Intersects(Bounds bounds)
		{
			Vector3 aMin = min, aMax = max, bMin = bounds.min, bMax = bounds.max;
			return aMin.x <= bMax.x && aMax.x >= bMin.x && aMin.y <= bMax.y && aMax.y >= bMin.y && aMin.z <= bMax.z && aMax.z >= bMin.z;
		}

		public Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			return new Vector3(Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y), Mathf.Clamp(point.z, lo.z, hi.z));
		}

		/// <summary>Slab test; distance is where the ray enters the box (0 when it starts inside).</summary>
		public bool IntersectRay(Ray ray, out float distance)
		{
			distance = 0f;
			Vector3 o = ray.origin, d = ray.direction, lo = min, hi = max;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < lo[i] || o[i] > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i];
				float t2 = (hi[i] - o[i]) / d[i];
				if (t1 > t2)
				{
					float t = t1;
					t1 = t2;
					t2 = t;
				}
				tMin = Math.Max(tMin, t1);
				tMax = Math.Min(tMax, t2);
				if (tMin > tMax) return false;
			}
			if (tMax < 0f) return false;
			distance = Math.Max(tMin, 0f);
			return true;
		}

		public static bool operator ==(Bounds a, Bounds b) { return a.center == b.center && a.extents == b.extents; }
		public static bool operator !=(Bounds a, Bounds b) { return !(a == b); }

		public bool Equals(Bounds other) { return centre.Equals(other.centre) && halfSize.Equals(other.halfSize); }
		public override bool Equals(object other) { return other is Bounds b && Equals(b); }
		public override int GetHashCode() { return centre.GetHashCode() ^ (halfSize.GetHashCode() << 2); }
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "centre {0} half size {1}", centre, halfSize);
		}
	}
}
