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
		[System.NonSerialized] private ShaderProperties propertyBlock;
		[System.NonSerialized] internal bool visibleStandIn;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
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

		/// <summary>Keeps a copy of the block's values, as Unity does.</summary>
		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			propertyBlock = properties == null ? null : properties.properties.Copy();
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

		internal override bool GetLocalBounds(out Bounds local)
		{
			local = default(Bounds);
			if (m_Sprite == null) return false;
			local = m_Sprite.bounds;
			return true;
		}
	}

	public sealed class MeshRenderer : Renderer
	{
		internal override bool GetLocalBounds(out Bounds local)
		{
			local = default(Bounds);
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter == null || filter.mesh == null) return false;
			local = filter.mesh.bounds;
			return true;
		}
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField] private Mesh m_Mesh;

		public Mesh mesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}
	}
}
