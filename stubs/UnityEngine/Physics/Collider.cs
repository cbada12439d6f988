// Stand-in for UnityEngine's Collider (Unity is not available here): a shape in the world, seen by the Physics queries and step as an axis-aligned box.
namespace UnityEngine
{
	public abstract class Collider : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private bool m_IsTrigger;
		[SerializeField] private PhysicMaterial m_Material;

		protected Collider()
		{
			Physics.MarkCollidersChanged();
		}

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public bool isTrigger
		{
			get { return m_IsTrigger; }
			set { m_IsTrigger = value; }
		}

		public PhysicMaterial sharedMaterial
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		// The body found last, kept for the frame while no Rigidbody is made (objects such as a tile
		// layer hold very many components, which makes the lookup slow).
		private Rigidbody bodyFound;
		private int bodyFoundFrame = -1;
		private int bodyFoundVersion;

		/// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
		public Rigidbody attachedRigidbody
		{
			get
			{
				if ((bodyFoundFrame != Time.frameCount) || (bodyFoundVersion != Physics.bodiesMade) ||
					(!ReferenceEquals(bodyFound, null) && (bodyFound == null)))
				{
					bodyFound = null;
					for (Transform t = transform; t != null; t = t.parent)
					{
						Rigidbody body = t.GetComponent<Rigidbody>();
						if (body != null)
						{
							bodyFound = body;
							break;
						}
					}
					bodyFoundFrame = Time.frameCount;
					bodyFoundVersion = Physics.bodiesMade;
				}
				return bodyFound;
			}
		}

		/// <summary>Keeps the body that the physics grid found for this collider's object.</summary>
		internal void KeepFoundBody(Rigidbody body)
		{
			bodyFound = body;
			bodyFoundFrame = Time.frameCount;
			bodyFoundVersion = Physics.bodiesMade;
		}

		public Bounds bounds
		{
			get
			{
				Aabb box = WorldBox();
				return new Bounds(box.Center, box.Size);
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			return WorldBox().ClosestPoint(position);
		}

		/// <summary>The world axis-aligned box that this collider covers.</summary>
		internal abstract Aabb WorldBox();

		internal bool IsLive
		{
			get { return this != null && m_Enabled && gameObject.activeInHierarchy; }
		}
	}
}
