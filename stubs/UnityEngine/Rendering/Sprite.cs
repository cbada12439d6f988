// Stand-in for UnityEngine's Sprite (Unity is not available here): a rectangle of a texture with a pivot and a pixels-per-unit scale.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		private Texture2D sourceTexture;
		private Rect areaInTexture;
		private Vector2 pivotPoint;
		private float unitPixels;

		private Sprite()
		{
		}

		/// <summary>pivot is relative to the rectangle (0..1); the sprite keeps it in pixels, as Unity reports it.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			if (texture == null) return null;
			if (rect.xMin < 0f || rect.yMin < 0f || rect.xMax > texture.width || rect.yMax > texture.height)
			{
				Debug.LogError("Could not create sprite: the rectangle is outside the texture.");
				return null;
			}
			Sprite sprite = new Sprite();
			sprite.sourceTexture = texture;
			sprite.areaInTexture = rect;
			sprite.pivotPoint = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			sprite.unitPixels = pixelsPerUnit;
			return sprite;
		}

		public Texture2D texture { get { return sourceTexture; } }
		public Rect rect { get { return areaInTexture; } }

		/// <summary>Where the sprite sits in its texture; sprites are not packed here, so this is rect.</summary>
		public Rect textureRect { get { return areaInTexture; } }

		public Vector2 pivot { get { return pivotPoint; } }
		public float pixelsPerUnit { get { return unitPixels; } }

		/// <summary>Local box in world units around the pivot, 0.2 deep as Unity gives it.</summary>
		public Bounds bounds
		{
			get
			{
				Vector2 size = areaInTexture.size / unitPixels;
				Vector2 center = (areaInTexture.size * 0.5f - pivotPoint) / unitPixels;
				return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0.2f));
			}
		}
	}
}
