// Stand-in for UnityEngine's Texture, Texture2D and their enums (Unity is not available here): textures keep real pixels.
using System;

namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
	}

	public enum TextureFormat
	{
		RGBA32 = 4,
		ARGB32 = 5,
	}

	public class Texture : Object
	{
		public virtual int width { get { return 0; } }
		public virtual int height { get { return 0; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
	}

	/// <summary>
	/// A readable texture: pixels are kept row by row from the bottom row up, as Unity's arrays are.
	/// </summary>
	public class Texture2D : Texture
	{
		private int texWidth;
		private int texHeight;
		private Color32[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			Allocate(width, height);
		}

		public override int width { get { return texWidth; } }
		public override int height { get { return texHeight; } }

		private void Allocate(int width, int height)
		{
			if (width < 0 || height < 0) throw new ArgumentException("Texture size must not be negative.");
			texWidth = width;
			texHeight = height;
			pixels = new Color32[width * height];
		}

		private int Index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x = ((x % texWidth) + texWidth) % texWidth;
				y = ((y % texHeight) + texHeight) % texHeight;
			}
			else
			{
				x = Math.Clamp(x, 0, texWidth - 1);
				y = Math.Clamp(y, 0, texHeight - 1);
			}
			return y * texWidth + x;
		}

		public Color GetPixel(int x, int y)
		{
			if (texWidth == 0 || texHeight == 0) return Color.clear;
			return pixels[Index(x, y)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= texWidth || y >= texHeight) return;
			pixels[y * texWidth + x] = color;
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			Color[] result = new Color[blockWidth * blockHeight];
			for (int row = 0; row < blockHeight; row++)
			{
				int src = (y + row) * texWidth + x;
				for (int col = 0; col < blockWidth; col++)
				{
					result[row * blockWidth + col] = pixels[src + col];
				}
			}
			return result;
		}

		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height.");
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = colors[i];
			}
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])pixels.Clone();
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height.");
			Array.Copy(colors, pixels, pixels.Length);
		}

		private void CheckBlock(int x, int y, int blockWidth, int blockHeight)
		{
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > texWidth || y + blockHeight > texHeight)
			{
				throw new ArgumentException("Texture rectangle is out of bounds (" + x + ", " + y + ", " + blockWidth + ", " + blockHeight
					+ ") for a " + texWidth + "x" + texHeight + " texture.");
			}
		}

		/// <summary>Uploads to the graphics card in Unity; pixels here are already where they are read from.</summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
		{
		}

		/// <summary>Reads from RenderTexture.active in Unity; nothing is ever drawn into render textures here, so the pixels are left as they are.</summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
		}

		/// <summary>Replaces size and pixels with a decoded PNG image; false if the data is not a PNG this can read.</summary>
		public bool LoadImage(byte[] data)
		{
			int w, h;
			Color32[] decoded = PngCodec.Decode(data, out w, out h);
			if (decoded == null) return false;
			texWidth = w;
			texHeight = h;
			pixels = decoded;
			return true;
		}

		public byte[] EncodeToPNG()
		{
			return PngCodec.Encode(pixels, texWidth, texHeight);
		}
	}
}
