// Stand-in for UnityEngine's Mesh (Unity is not available here): vertex and index data that are kept, with real bounds.
using System;

namespace UnityEngine
{
	public enum MeshTopology
	{
		Triangles = 0,
	}

	public sealed class Mesh : Object
	{
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector3[] m_Normals = new Vector3[0];
		private Vector4[] m_Tangents = new Vector4[0];
		private Vector2[] m_UV = new Vector2[0];
		private Color32[] m_Colors32 = new Color32[0];
		private int[] m_Indices = new int[0];
		private MeshTopology m_Topology = MeshTopology.Triangles;

		public Mesh()
		{
		}

		public Bounds bounds { get; set; }

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = Copy(value); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_Normals.Clone(); }
			set { m_Normals = Copy(value); }
		}

		public Vector4[] tangents
		{
			get { return (Vector4[])m_Tangents.Clone(); }
			set { m_Tangents = Copy(value); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_UV.Clone(); }
			set { m_UV = Copy(value); }
		}

		public Color32[] colors32
		{
			get { return (Color32[])m_Colors32.Clone(); }
			set { m_Colors32 = Copy(value); }
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			if (submesh != 0) throw new ArgumentException("Only one submesh is kept.");
			int[] copy = Copy(indices);
			foreach (int index in copy)
			{
				if (index < 0 || index >= m_Vertices.Length)
				{
					Debug.LogError("Failed setting indices: some indices reference out of bounds vertices.");
					return;
				}
			}
			m_Indices = copy;
			m_Topology = topology;
			RecalculateBounds();
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_UV = new Vector2[0];
			m_Colors32 = new Color32[0];
			m_Indices = new int[0];
			bounds = default(Bounds);
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				bounds = default(Bounds);
				return;
			}
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
			bounds = b;
		}

		private static T[] Copy<T>(T[] values)
		{
			return values == null ? new T[0] : (T[])values.Clone();
		}
	}
}
