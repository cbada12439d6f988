// Stand-in for UnityEngine's RenderTexture (Unity is not available here): size, format and the active target; nothing draws into it.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps size, depth and format without drawing; temporary textures are pooled by exact match
	/// and, unlike Unity, are never freed.
	/// </summary>
	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Default = 7,
	}

	public class RenderTexture : Texture
	{
		private static readonly List<RenderTexture> temporaryPool = new List<RenderTexture>();

		private int texWidth;
		private int texHeight;
		[System.NonSerialized] private bool inUseAsTemporary;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			texWidth = width;
			texHeight = height;
			this.depth = depth;
			this.format = format;
		}

		public static RenderTexture active { get; set; }

		public override int width { get { return texWidth; } }
		public override int height { get { return texHeight; } }

		public int depth { get; set; }
		private RenderTextureFormat format;

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
		{
			foreach (RenderTexture t in temporaryPool)
			{
				if (t != null && !t.inUseAsTemporary && t.texWidth == width && t.texHeight == height && t.depth == depthBuffer && t.format == format)
				{
					t.inUseAsTemporary = true;
					return t;
				}
			}
			RenderTexture texture = new RenderTexture(width, height, depthBuffer, format);
			texture.name = "TempBuffer " + temporaryPool.Count + " " + width + "x" + height;
			texture.inUseAsTemporary = true;
			temporaryPool.Add(texture);
			return texture;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null) temp.inUseAsTemporary = false;
		}
	}
}
