// Stand-in for UnityEngine's Physics (Unity is not available here): ray and overlap queries against the live colliders, the layer collision matrix, and the physics step that EngineLoop runs after FixedUpdate.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static partial class Physics
	{
		private const int DefaultRaycastLayers = ~(1 << 2);
		private const int AllLayers = -1;

		private static readonly int[] ignoredLayers = new int[32];

		/// <summary>Unity's default; the start may set the project's value.</summary>
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore)
			{
				ignoredLayers[layer1] |= 1 << layer2;
				ignoredLayers[layer2] |= 1 << layer1;
			}
			else
			{
				ignoredLayers[layer1] &= ~(1 << layer2);
				ignoredLayers[layer2] &= ~(1 << layer1);
			}
		}

		internal static bool LayersCollide(int layer1, int layer2)
		{
			return (ignoredLayers[layer1] & (1 << layer2)) == 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			RaycastHit hit;
			return Cast(origin, direction, maxDistance, layerMask, out hit, null);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Cast(origin, direction, maxDistance, layerMask, out hitInfo, null);
		}

		public static bool Raycast(Ray ray, float maxDistance, int layerMask)
		{
			RaycastHit hit;
			return Cast(ray.origin, ray.direction, maxDistance, layerMask, out hit, null);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Cast(ray.origin, ray.direction, maxDistance, layerMask, out hitInfo, null);
		}

		/// <summary>Every collider the ray hits, in no particular order (as Unity).</summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask = DefaultRaycastLayers)
		{
			return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			RaycastHit nearest;
			Cast(origin, direction, maxDistance, layerMask, out nearest, hits);
			return hits.ToArray();
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			var found = new List<Collider>();
			Sphere(position, radius, layerMask, found);
			return found.ToArray();
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask)
		{
			return Sphere(position, radius, layerMask, null);
		}

		private static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hit, List<RaycastHit> all)
		{
			hit = default(RaycastHit);
			float length = direction.magnitude;
			if ((length < 1e-12f) || !(maxDistance >= 0f))
			{
				return false;
			}
			Vector3 d = direction / length;
			Aabb region = Everywhere;
			if (!float.IsInfinity(maxDistance))
			{
				Vector3 end = origin + d * maxDistance;
				region = new Aabb(System.Math.Min(origin.x, end.x), System.Math.Min(origin.y, end.y), System.Math.Min(origin.z, end.z),
					System.Math.Max(origin.x, end.x), System.Math.Max(origin.y, end.y), System.Math.Max(origin.z, end.z));
			}
			EnsureBuilt();
			Collect(region, layerMask);
			bool found = false;
			foreach (Entry e in candidates)
			{
				float distance;
				int axis;
				// This stub tests the ray against each collider's world axis-aligned box. A
				// rotated collider is therefore hit on the larger box around it, and the normal is
				// always a world axis. Unity tests the collider's actual shape and gives its
				// surface normal.
				if (e.box.Raycast(origin, d, maxDistance, out distance, out axis) && Accepts(e, layerMask))
				{
					// The normal of the face entered points back against the ray.
					var h = new RaycastHit(e.collider, origin + d * distance, WithAxis(Vector3.zero, axis, (Axis(d, axis) > 0f) ? -1f : 1f), distance);
					if (all != null)
					{
						all.Add(h);
					}
					if (!found || (distance < hit.distance))
					{
						hit = h;
						found = true;
					}
				}
			}
			return found;
		}

		private static bool Sphere(Vector3 c, float radius, int layerMask, List<Collider> all)
		{
			EnsureBuilt();
			Collect(new Aabb(c.x - radius, c.y - radius, c.z - radius, c.x + radius, c.y + radius, c.z + radius), layerMask);
			bool found = false;
			foreach (Entry e in candidates)
			{
				if (e.box.TouchesSphere(c, radius) && Accepts(e, layerMask))
				{
					found = true;
					if (all == null)
					{
						break;
					}
					all.Add(e.collider);
				}
			}
			return found;
		}

		private static bool Accepts(Entry e, int layerMask)
		{
			return ((layerMask & (1 << e.collider.gameObject.layer)) != 0) && e.collider.IsLive;
		}

		internal static Vector3 WithAxis(Vector3 v, int axis, float value)
		{
			return new Vector3((axis == 0) ? value : v.x, (axis == 1) ? value : v.y, (axis == 2) ? value : v.z);
		}

		private static float Axis(Vector3 v, int axis)
		{
			return (axis == 0) ? v.x : (axis == 1) ? v.y : v.z;
		}

		/// <summary>Two colliders that touch or overlap, the same pair whichever comes first.</summary>
		private readonly struct Pair : System.IEquatable<Pair>
		{
			public readonly Collider a;
			public readonly Collider b;

			public Pair(Collider a, Collider b)
			{
				this.a = a;
				this.b = b;
			}

			public bool Equals(Pair o)
			{
				return (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a));
			}

			public override bool Equals(object o)
			{
				return (o is Pair) && Equals((Pair)o);
			}

			public override int GetHashCode()
			{
				return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b);
			}
		}
	}
}
