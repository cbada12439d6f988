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
		private Vector3[] vertexList = new Vector3[0];
		private Vector3[] normalList = new Vector3[0];
		private Vector4[] tangentList = new Vector4[0];
		private Vector2[] uvList = new Vector2[0];
		private Color32[] vertexColors = new Color32[0];
		private int[] indexList = new int[0];
		private MeshTopology topologyKind = MeshTopology.Triangles;

		public Mesh()
		{
		}

		public Bounds bounds { get; set; }

		public Vector3[] vertices
		{
			get { return (Vector3[])vertexList.Clone(); }
			// Setting vertices here never checks the array against the indices already kept, while
			// Unity logs an error when the new array has fewer vertices than the indices
			// reference.
			set { vertexList = Copy(value); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])normalList.Clone(); }
			set { normalList = Copy(value); }
		}

		public Vector4[] tangents
		{
			get { return (Vector4[])tangentList.Clone(); }
			set { tangentList = Copy(value); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])uvList.Clone(); }
			set { uvList = Copy(value); }
		}

		public Color32[] colors32
		{
			get { return (Color32[])vertexColors.Clone(); }
			set { vertexColors = Copy(value); }
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			if (submesh != 0) throw new ArgumentException("Only one submesh is kept.");
			int[] copy = Copy(indices);
			foreach (int index in copy)
			{
				if (index < 0 || index >= vertexList.Length)
				{
					Debug.LogError("Failed setting indices: some indices reference out of bounds vertices.");
					return;
				}
			}
			indexList = copy;
			topologyKind = topology;
			RecalculateBounds();
		}

		public void Clear()
		{
			vertexList = new Vector3[0];
			normalList = new Vector3[0];
			tangentList = new Vector4[0];
			uvList = new Vector2[0];
			vertexColors = new Color32[0];
			indexList = new int[0];
			bounds = default(Bounds);
		}

		public void RecalculateBounds()
		{
			if (vertexList.Length == 0)
			{
				bounds = default(Bounds);
				return;
			}
			Bounds b = new Bounds(vertexList[0], Vector3.zero);
			for (int i = 1; i < vertexList.Length; i++) b.Encapsulate(vertexList[i]);
			bounds = b;
		}

		private static T[] Copy<T>(T[] values)
		{
			return values == null ? new T[0] : (T[])values.Clone();
		}
	}
}
