// Stand-in for UnityEngine's Physics (Unity is not available here): the collider grid the queries use, and the physics step (Physics.Simulate) with its trigger and collision messages.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Physics
	{
		private const float CellSize = 32f;
		private const int MaxCellsPerCollider = 1024;
		private const int MaxCellsPerQuery = 4096;
		// Faces closer than this count as touching: a resting body neither sinks nor sticks to walls.
		private const float Skin = 1e-3f;

		private static readonly Aabb Everywhere = new Aabb(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity,
			float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);

		private sealed class Entry
		{
			public Collider collider;
			public Rigidbody body;
			public Aabb box;
			public int stamp;
		}

		private struct Contact
		{
			public Pair pair;
			public Collision collision;
		}

		// Colliders without a Rigidbody sit in a grid of CellSize squares (x, y) with the box they had
		// when it was built; colliders of a body are checked each time with their current box.
		private static readonly Dictionary<long, List<Entry>> grid = new Dictionary<long, List<Entry>>();
		private static readonly List<Entry> statics = new List<Entry>();
		private static readonly List<Entry> largeStatics = new List<Entry>();
		private static readonly List<Entry> dynamics = new List<Entry>();
		private static readonly Dictionary<Rigidbody, List<Entry>> bodyColliders = new Dictionary<Rigidbody, List<Entry>>(ReferenceEqualityComparer.Instance);
		private static readonly List<Entry> candidates = new List<Entry>();
		private static bool collidersChanged = true;
		internal static int bodiesMade;
		private static int builtFrame = -1;
		private static int stamp;

		private static List<Pair> triggerPairs = new List<Pair>();
		private static HashSet<Pair> triggerSet = new HashSet<Pair>();
		private static List<Contact> contacts = new List<Contact>();
		private static HashSet<Pair> contactSet = new HashSet<Pair>();

		internal static void MarkCollidersChanged()
		{
			collidersChanged = true;
		}

		/// <summary>
		/// Rebuilds the grid once a frame (colliders may have moved, also while no physics step runs)
		/// and when a collider or body was made or a box resized since it was built.
		/// </summary>
		private static void EnsureBuilt()
		{
			if (collidersChanged || (builtFrame != Time.frameCount))
			{
				Rebuild(Object.AllLive<Collider>());
			}
		}

		private static void Rebuild(List<Collider> all)
		{
			foreach (List<Entry> cell in grid.Values)
			{
				cell.Clear();
			}
			statics.Clear();
			largeStatics.Clear();
			dynamics.Clear();
			bodyColliders.Clear();
			// Many colliders may share an object (a tile layer), so its body is looked up once.
			var bodyOf = new Dictionary<GameObject, Rigidbody>(ReferenceEqualityComparer.Instance);
			foreach (Collider c in all)
			{
				if (c == null)
				{
					continue;
				}
				Rigidbody body;
				if (bodyOf.TryGetValue(c.gameObject, out body))
				{
					c.KeepFoundBody(body);
				}
				else
				{
					body = c.attachedRigidbody;
					bodyOf.Add(c.gameObject, body);
				}
				var e = new Entry { collider = c, body = body };
				if (e.body != null)
				{
					dynamics.Add(e);
					List<Entry> own;
					if (!bodyColliders.TryGetValue(e.body, out own))
					{
						own = new List<Entry>();
						bodyColliders.Add(e.body, own);
					}
					own.Add(e);
					continue;
				}
				e.box = c.WorldBox();
				statics.Add(e);
				int x0, y0, x1, y1;
				if (!CellRange(e.box, MaxCellsPerCollider, out x0, out y0, out x1, out y1))
				{
					largeStatics.Add(e);
					continue;
				}
				for (int x = x0; x <= x1; x++)
				{
					for (int y = y0; y <= y1; y++)
					{
						List<Entry> cell;
						long key = CellKey(x, y);
						if (!grid.TryGetValue(key, out cell))
						{
							cell = new List<Entry>();
							grid.Add(key, cell);
						}
						cell.Add(e);
					}
				}
			}
			collidersChanged = false;
			builtFrame = Time.frameCount;
		}

		private static long CellKey(int x, int y)
		{
			return ((long)x << 32) | (uint)y;
		}

		private static bool CellRange(in Aabb box, int maxCells, out int x0, out int y0, out int x1, out int y1)
		{
			double fx0 = System.Math.Floor(box.minX / CellSize);
			double fy0 = System.Math.Floor(box.minY / CellSize);
			double fx1 = System.Math.Floor(box.maxX / CellSize);
			double fy1 = System.Math.Floor(box.maxY / CellSize);
			x0 = y0 = x1 = y1 = 0;
			double cells = (fx1 - fx0 + 1) * (fy1 - fy0 + 1);
			if (!(cells <= maxCells))
			{
				return false;
			}
			x0 = (int)fx0;
			y0 = (int)fy0;
			x1 = (int)fx1;
			y1 = (int)fy1;
			return true;
		}

		/// <summary>
		/// Fills candidates with the colliders that may touch the region: those of the grid cells it
		/// covers, and every live collider of a body on a layer of bodyLayers that is in the region
		/// (refresh: with the box it has now, else with the one last kept).
		/// </summary>
		private static void Collect(in Aabb region, int bodyLayers, bool refresh = true)
		{
			stamp++;
			candidates.Clear();
			int x0, y0, x1, y1;
			if (!CellRange(region, MaxCellsPerQuery, out x0, out y0, out x1, out y1))
			{
				candidates.AddRange(statics);
			}
			else
			{
				for (int x = x0; x <= x1; x++)
				{
					for (int y = y0; y <= y1; y++)
					{
						List<Entry> cell;
						if (grid.TryGetValue(CellKey(x, y), out cell))
						{
							foreach (Entry e in cell)
							{
								if (e.stamp != stamp)
								{
									e.stamp = stamp;
									candidates.Add(e);
								}
							}
						}
					}
				}
				candidates.AddRange(largeStatics);
			}
			if (bodyLayers != 0)
			{
				foreach (Entry e in dynamics)
				{
					if (((bodyLayers & (1 << e.collider.gameObject.layer)) != 0) && e.collider.IsLive)
					{
						if (refresh)
						{
							e.box = e.collider.WorldBox();
						}
						if (Touches(e.box, region))
						{
							candidates.Add(e);
						}
					}
				}
			}
		}

		/// <summary>
		/// One physics step: carries out MovePosition, moves every dynamic body by forces, gravity and
		/// velocity and stops it at solid colliders of layers that collide with its own, then sends
		/// OnCollisionEnter/Stay/Exit for the contacts and OnTriggerEnter/Stay/Exit for overlaps of a
		/// trigger with a collider when one of the two has a Rigidbody.
		/// </summary>
		public static void Simulate(float step)
		{
			Rebuild(Object.AllLive<Collider>());
			if (step <= 0f)
			{
				return;
			}
			var newContacts = new List<Contact>();
			var newContactSet = new HashSet<Pair>();
			var moving = new List<(Rigidbody body, Vector3 move)>();
			foreach (Rigidbody body in Object.AllLive<Rigidbody>())
			{
				if ((body != null) && body.gameObject.activeInHierarchy)
				{
					Vector3 move = body.BeginStep(step, gravity);
					if (!body.isKinematic)
					{
						moving.Add((body, move));
					}
				}
			}
			RefreshBodyBoxes();
			foreach (var m in moving)
			{
				Sweep(m.body, m.move, newContacts, newContactSet);
				m.body.Turn(step);
			}

			var newTriggers = new List<Pair>();
			var newTriggerSet = new HashSet<Pair>();
			FindTriggerPairs(newTriggers, newTriggerSet);

			List<Contact> oldContacts = contacts;
			HashSet<Pair> oldContactSet = contactSet;
			List<Pair> oldTriggers = triggerPairs;
			HashSet<Pair> oldTriggerSet = triggerSet;
			// Pairs whose message was sent; a pair a handler has switched off is dropped, so it gets
			// Enter again when it is back.
			contacts = new List<Contact>();
			contactSet = new HashSet<Pair>();
			triggerPairs = new List<Pair>();
			triggerSet = new HashSet<Pair>();

			foreach (Contact c in newContacts)
			{
				if (BothLive(c.pair))
				{
					Send(c.pair, oldContactSet.Contains(c.pair) ? "OnCollisionStay" : "OnCollisionEnter", c.collision, c.collision);
					contacts.Add(c);
					contactSet.Add(c.pair);
				}
			}
			foreach (Contact c in oldContacts)
			{
				if (!newContactSet.Contains(c.pair) && BothLive(c.pair))
				{
					Send(c.pair, "OnCollisionExit", c.collision, c.collision);
				}
			}
			foreach (Pair p in newTriggers)
			{
				if (BothLive(p))
				{
					Send(p, oldTriggerSet.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter", p.b, p.a);
					triggerPairs.Add(p);
					triggerSet.Add(p);
				}
			}
			foreach (Pair p in oldTriggers)
			{
				// As Unity, no Exit when one of the two was destroyed, disabled or deactivated.
				if (!newTriggerSet.Contains(p) && BothLive(p))
				{
					Send(p, "OnTriggerExit", p.b, p.a);
				}
			}
		}

		/// <summary>
		/// Moves the body by move one axis at a time; its solid colliders stop at the near face of
		/// solid colliders in the way (colliders it already overlaps do not stop it). A stopped axis
		/// loses its velocity and gives a contact.
		/// </summary>
		private static void Sweep(Rigidbody body, Vector3 move, List<Contact> newContacts, HashSet<Pair> newContactSet)
		{
			Transform t = body.transform;
			var own = new List<Entry>();
			List<Entry> attached;
			if (bodyColliders.TryGetValue(body, out attached))
			{
				foreach (Entry e in attached)
				{
					if (!e.collider.isTrigger && e.collider.IsLive)
					{
						own.Add(e);
					}
				}
			}
			if (own.Count == 0)
			{
				t.position += move;
				return;
			}
			Vector3 position = t.position;
			for (int axis = 0; axis < 3; axis++)
			{
				float d = Axis(move, axis);
				if (d == 0f)
				{
					continue;
				}
				Aabb region = own[0].box;
				foreach (Entry m in own)
				{
					Aabb moved = m.box;
					moved.Shift(axis, d);
					region = region.Union(m.box).Union(moved);
				}
				Collect(region, AllLayers, false);
				float allowed = System.Math.Abs(d);
				var stops = new List<(Entry self, Entry other, float gap)>();
				foreach (Entry m in own)
				{
					int layer = m.collider.gameObject.layer;
					foreach (Entry o in candidates)
					{
						if (ReferenceEquals(o.body, body) || o.collider.isTrigger || !o.collider.IsLive ||
							!LayersCollide(layer, o.collider.gameObject.layer) || !OverlapsAcross(m.box, o.box, axis))
						{
							continue;
						}
						float gap = (d > 0f) ? o.box.Min(axis) - m.box.Max(axis) : m.box.Min(axis) - o.box.Max(axis);
						if ((gap < -Skin) || (gap > allowed + Skin))
						{
							continue;
						}
						gap = System.Math.Max(gap, 0f);
						stops.Add((m, o, gap));
						allowed = System.Math.Min(allowed, gap);
					}
				}
				float step = (d > 0f) ? allowed : -allowed;
				foreach (Entry m in own)
				{
					m.box.Shift(axis, step);
				}
				position = WithAxis(position, axis, Axis(position, axis) + step);
				if (allowed >= System.Math.Abs(d))
				{
					continue;
				}
				foreach (var s in stops)
				{
					if (s.gap > allowed + Skin)
					{
						continue;
					}
					var pair = new Pair(s.self.collider, s.other.collider);
					if (newContactSet.Add(pair))
					{
						Vector3 otherVelocity = (s.other.body != null) ? s.other.body.velocity : Vector3.zero;
						Vector3 point = WithAxis(OverlapCenter(s.self.box, s.other.box), axis, (d > 0f) ? s.self.box.Max(axis) : s.self.box.Min(axis));
						newContacts.Add(new Contact { pair = pair, collision = new Collision(body.velocity - otherVelocity, point) });
					}
				}
				body.StopAxis(axis);
			}
			t.position = position;
		}

		private static void RefreshBodyBoxes()
		{
			foreach (Entry e in dynamics)
			{
				if (e.collider.IsLive)
				{
					e.box = e.collider.WorldBox();
				}
			}
		}

		private static bool Touches(in Aabb a, in Aabb b)
		{
			return (a.minX <= b.maxX) && (b.minX <= a.maxX) && (a.minY <= b.maxY) && (b.minY <= a.maxY) && (a.minZ <= b.maxZ) && (b.minZ <= a.maxZ);
		}

		/// <summary>The two boxes overlap on the axes other than the one of the motion.</summary>
		private static bool OverlapsAcross(in Aabb m, in Aabb o, int axis)
		{
			for (int b = 0; b < 3; b++)
			{
				if ((b != axis) && !((m.Min(b) < o.Max(b) - Skin) && (o.Min(b) < m.Max(b) - Skin)))
				{
					return false;
				}
			}
			return true;
		}

		private static Vector3 OverlapCenter(in Aabb m, in Aabb o)
		{
			return new Vector3((System.Math.Max(m.minX, o.minX) + System.Math.Min(m.maxX, o.maxX)) * 0.5f,
				(System.Math.Max(m.minY, o.minY) + System.Math.Min(m.maxY, o.maxY)) * 0.5f,
				(System.Math.Max(m.minZ, o.minZ) + System.Math.Min(m.maxZ, o.maxZ)) * 0.5f);
		}

		/// <summary>
		/// Pairs whose boxes overlap where one is a trigger and one has a Rigidbody (not the same
		/// body), of layers that collide.
		/// </summary>
		private static void FindTriggerPairs(List<Pair> pairs, HashSet<Pair> set)
		{
			RefreshBodyBoxes();
			var live = new List<Entry>();
			foreach (Entry e in dynamics)
			{
				if (e.collider.IsLive)
				{
					live.Add(e);
				}
			}
			for (int i = 0; i < live.Count; i++)
			{
				Entry e = live[i];
				int layer = e.collider.gameObject.layer;
				Collect(e.box, 0);
				foreach (Entry o in candidates)
				{
					if ((e.collider.isTrigger || o.collider.isTrigger) && o.collider.IsLive &&
						LayersCollide(layer, o.collider.gameObject.layer) && e.box.Overlaps(o.box))
					{
						AddPair(pairs, set, e.collider, o.collider);
					}
				}
				for (int j = i + 1; j < live.Count; j++)
				{
					Entry o = live[j];
					if (!ReferenceEquals(o.body, e.body) && (e.collider.isTrigger || o.collider.isTrigger) &&
						LayersCollide(layer, o.collider.gameObject.layer) && e.box.Overlaps(o.box))
					{
						AddPair(pairs, set, e.collider, o.collider);
					}
				}
			}
		}

		private static void AddPair(List<Pair> pairs, HashSet<Pair> set, Collider a, Collider b)
		{
			var p = new Pair(a, b);
			if (set.Add(p))
			{
				pairs.Add(p);
			}
		}

		private static bool BothLive(Pair p)
		{
			return p.a.IsLive && p.b.IsLive;
		}

		/// <summary>
		/// Sends the message to the objects of p.a and of its body (argument argForA) and to those of
		/// p.b and of its body (argument argForB).
		/// </summary>
		private static void Send(Pair p, string message, object argForA, object argForB)
		{
			SendTo(p.a, message, argForA);
			SendTo(p.b, message, argForB);
		}

		private static void SendTo(Collider c, string message, object arg)
		{
			GameObject go = c.gameObject;
			Rigidbody body = c.attachedRigidbody;
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			if ((body != null) && (body.gameObject != go))
			{
				body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
