// Stand-in for UnityEngine's Renderer, SpriteRenderer, MeshRenderer and MeshFilter (Unity is not available here): draw settings that are kept, bounds from the transform.
namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private Material[] m_Materials = new Material[1];
		[SerializeField] private string m_SortingLayerName = "Default";
		[SerializeField] private int m_SortingOrder;

		[System.NonSerialized] private bool materialIsInstance;
		[System.NonSerialized] private MaterialPropertyBlock propertyBlock;
		[System.NonSerialized] internal bool visibleStandIn;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		/// <summary>True when a camera saw the renderer in the last rendered frame.</summary>
		public bool isVisible
		{
			get { return visibleStandIn; }
		}

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0) m_Materials = new Material[1];
				m_Materials[0] = value;
				materialIsInstance = false;
			}
		}

		/// <summary>The renderer's own copy of its first material, made on first use as in Unity.</summary>
		public Material material
		{
			get
			{
				Material shared = sharedMaterial;
				if (shared == null) return null;
				if (!materialIsInstance)
				{
					Material instance = new Material(shared);
					instance.name = shared.name + " (Instance)";
					sharedMaterial = instance;
					materialIsInstance = true;
				}
				return m_Materials[0];
			}
			set
			{
				sharedMaterial = value;
				materialIsInstance = true;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set
			{
				m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
				materialIsInstance = false;
			}
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++)
				{
					if (m_Materials[i] != null && !(i == 0 && materialIsInstance))
					{
						Material instance = new Material(m_Materials[i]);
						instance.name = m_Materials[i].name + " (Instance)";
						m_Materials[i] = instance;
					}
				}
				materialIsInstance = true;
				return (Material[])m_Materials.Clone();
			}
			set
			{
				sharedMaterials = value;
				materialIsInstance = true;
			}
		}

		public string sortingLayerName
		{
			get { return m_SortingLayerName; }
			set { m_SortingLayerName = value; }
		}

		public int sortingOrder
		{
			get { return m_SortingOrder; }
			set { m_SortingOrder = value; }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null)
			{
				propertyBlock = null;
				return;
			}
			if (propertyBlock == null) propertyBlock = new MaterialPropertyBlock();
			propertyBlock.CopyFrom(properties);
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			if (propertyBlock == null) dest.Clear();
			else dest.CopyFrom(propertyBlock);
		}

		/// <summary>World-space box around what the renderer draws.</summary>
		public Bounds bounds
		{
			get
			{
				Bounds local;
				if (!GetLocalBounds(out local)) return new Bounds(transform.position, Vector3.zero);
				Vector3 min = local.min, max = local.max;
				Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					world.Encapsulate(transform.TransformPoint(new Vector3(
						(i & 1) != 0 ? max.x : min.x,
						(i & 2) != 0 ? max.y : min.y,
						(i & 4) != 0 ? max.z : min.z)));
				}
				return world;
			}
		}

		internal virtual bool GetLocalBounds(out Bounds local)
		{
			local = default(Bounds);
			return false;
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_FlipX;
		[SerializeField] private bool m_FlipY;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public bool flipX
		{
			get { return m_FlipX; }
			set { m_FlipX = value; }
		}

		public bool flipY
		{
			get { return m_FlipY; }
			set { m_FlipY = value; }
		}

		internal override bool GetLocalBounds(out Bounds local)
		{
			local = default(Bounds);
			if (m_Sprite == null) return false;
			local = m_Sprite.bounds;
			Vector3 c = local.center;
			if (m_FlipX) c.x = -c.x;
			if (m_FlipY) c.y = -c.y;
			local.center = c;
			return true;
		}
	}

	public sealed class MeshRenderer : Renderer
	{
		internal override bool GetLocalBounds(out Bounds local)
		{
			local = default(Bounds);
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter == null || filter.sharedMesh == null) return false;
			local = filter.sharedMesh.bounds;
			return true;
		}
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField] private Mesh m_Mesh;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}

		public Mesh mesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}
	}
}
