// Stand-in for UnityEngine's Renderer, SpriteRenderer, MeshRenderer and MeshFilter (Unity is not available here): draw settings that are kept, bounds from the transform.
namespace UnityEngine
{
	/// <summary>
	/// Keeps draw settings without drawing anything. bounds boxes the transformed corners of a
	/// local box, which SpriteRenderer takes from its sprite and MeshRenderer from its MeshFilter's
	/// mesh.
	/// </summary>
	public class Renderer : Component
	{
		[SerializeField] private bool isEnabled = true;
		[SerializeField] private Material[] materialList = new Material[1];
		[SerializeField] private string layerName = "Default";
		[SerializeField] private int order;

		[System.NonSerialized] private bool materialIsInstance;
		[System.NonSerialized] private ShaderProperties propertyBlock;
		[System.NonSerialized] internal bool visibleStandIn;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		public Material sharedMaterial
		{
			get { return materialList.Length > 0 ? materialList[0] : null; }
			set
			{
				if (materialList.Length == 0) materialList = new Material[1];
				materialList[0] = value;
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
				return materialList[0];
			}
			set
			{
				sharedMaterial = value;
				materialIsInstance = true;
			}
		}

		public string sortingLayerName
		{
			get { return layerName; }
			set { layerName = value; }
		}

		public int sortingOrder
		{
			get { return order; }
			set { order = value; }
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
		[SerializeField] private Sprite spriteShown;
		[SerializeField] private Color tint = Color.white;

		public Sprite sprite
		{
			get { return spriteShown; }
			set { spriteShown = value; }
		}

		public Color color
		{
			get { return tint; }
			set { tint = value; }
		}

		internal override bool GetLocalBounds(out Bounds local)
		{
			local = default(Bounds);
			if (spriteShown == null) return false;
			local = spriteShown.bounds;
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
		[SerializeField] private Mesh meshShown;

		public Mesh mesh
		{
			// Gives the stored mesh itself, whereas Unity's mesh getter makes and keeps a copy of
			// a shared mesh.
			get { return meshShown; }
			set { meshShown = value; }
		}
	}
}
