using UnityEngine;

namespace Butcher.Game.Effects
{
	/// <summary>
	/// A sprite that can be stained with blood. The first stain swaps the renderer's sprite for a
	/// copy of the original on its own texture; stains only cover the sprite's visible pixels.
	/// </summary>
	[RequireComponent(typeof(SpriteRenderer))]
	public class PaintableObject : MonoBehaviour
	{
		[SerializeField]
		private int bloodRadius = 2;

		private SpriteRenderer spriteRenderer;

		private Sprite originalSprite;

		private Texture2D paintedTexture;

		public Sprite OriginalSprite
		{
			get
			{
				if (originalSprite == null)
				{
					originalSprite = GetComponent<SpriteRenderer>().sprite;
				}
				return originalSprite;
			}
		}

		private void Awake()
		{
			spriteRenderer = GetComponent<SpriteRenderer>();
			if (originalSprite == null)
			{
				originalSprite = spriteRenderer.sprite;
			}
		}

		public void PaintBlood(Vector2 worldPoint)
		{
			Sprite sprite = OriginalSprite;
			if (sprite == null)
			{
				return;
			}

			if (paintedTexture == null)
			{
				CreatePaintedCopy(sprite);
			}

			// The point in the sprite's pixels, counted from its bottom left corner.
			Vector2 local = transform.InverseTransformPoint(worldPoint);
			int cx = (int)(local.x * sprite.pixelsPerUnit + sprite.pivot.x);
			int cy = (int)(local.y * sprite.pixelsPerUnit + sprite.pivot.y);
			Color blood = ConstSettingsManager.GetBloodColor();

			for (int y = cy - bloodRadius; y <= cy + bloodRadius; y++)
			{
				for (int x = cx - bloodRadius; x <= cx + bloodRadius; x++)
				{
					if (x < 0 || y < 0 || x >= paintedTexture.width || y >= paintedTexture.height)
					{
						continue;
					}
					if ((x - cx) * (x - cx) + (y - cy) * (y - cy) > bloodRadius * bloodRadius)
					{
						continue;
					}

					Color pixel = paintedTexture.GetPixel(x, y);
					if (pixel.a > 0f)
					{
						paintedTexture.SetPixel(x, y, new Color(blood.r, blood.g, blood.b, pixel.a));
					}
				}
			}
			paintedTexture.Apply();
		}

		private void CreatePaintedCopy(Sprite sprite)
		{
			Rect rect = sprite.rect;
			int width = (int)rect.width;
			int height = (int)rect.height;
			paintedTexture = new Texture2D(width, height);
			paintedTexture.filterMode = FilterMode.Point;
			paintedTexture.SetPixels(sprite.texture.GetPixels((int)rect.x, (int)rect.y, width, height));
			paintedTexture.Apply();

			spriteRenderer.sprite = Sprite.Create(paintedTexture, new Rect(0f, 0f, width, height), new Vector2(sprite.pivot.x / width, sprite.pivot.y / height), sprite.pixelsPerUnit);
		}
	}
}
