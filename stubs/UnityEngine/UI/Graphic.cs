// Stand-in for UnityEngine.UI's Graphic, Text, Image, RawImage and LayoutUtility (Unity is not
// available here): they keep what they show (colour, text, sprite, texture, material) and draw nothing.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Keeps what UI graphics show and marks them dirty without drawing anything. Cross-fades drive
	/// a separate tint through a coroutine. Text measures its width from character counts, and
	/// LayoutUtility takes the widest Text or Image sprite on an object.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		private static Material defaultMaterial;

		[SerializeField]
		private Material assignedMaterial;

		[SerializeField]
		private Color baseColor = Color.white;

		[SerializeField]
		private bool hitByRaycast = true;

		/// <summary>The tint that cross-fades drive; it multiplies color where the graphic is shown.</summary>
		private Color fadeTint = Color.white;
		private Coroutine fade;
		private bool layoutDirty;
		private bool verticesDirty;
		private bool materialDirty;

		public static Material defaultGraphicMaterial
		{
			get
			{
				if (defaultMaterial == null)
				{
					defaultMaterial = new Material(Shader.Find("UI/Default"));
				}
				return defaultMaterial;
			}
		}

		public virtual Color color
		{
			get { return baseColor; }
			set
			{
				if (baseColor == value)
				{
					return;
				}
				baseColor = value;
				SetVerticesDirty();
			}
		}

		public virtual Material material
		{
			get { return assignedMaterial != null ? assignedMaterial : defaultGraphicMaterial; }
			set
			{
				assignedMaterial = value;
				SetMaterialDirty();
			}
		}

		public bool raycastTarget
		{
			get { return hitByRaycast; }
			set { hitByRaycast = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public virtual void SetAllDirty()
		{
			SetLayoutDirty();
			SetVerticesDirty();
			SetMaterialDirty();
		}

		public virtual void SetLayoutDirty()
		{
			layoutDirty = true;
		}

		public virtual void SetVerticesDirty()
		{
			verticesDirty = true;
		}

		public virtual void SetMaterialDirty()
		{
			materialDirty = true;
		}

		public virtual void Rebuild(CanvasUpdate update)
		{
			// Only clears the dirty flags at PreRender; Unity's rebuild at that step also
			// regenerates the geometry and material for the canvas renderer.
			if (update == CanvasUpdate.PreRender)
			{
				verticesDirty = false;
				materialDirty = false;
			}
		}

		public virtual void LayoutComplete()
		{
			layoutDirty = false;
		}

		public virtual void GraphicUpdateComplete()
		{
		}

		public virtual void SetNativeSize()
		{
		}

		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
		}

		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
		{
			if (!useRGB && !useAlpha)
			{
				return;
			}
			Color target = fadeTint;
			if (useRGB)
			{
				target.r = targetColor.r;
				target.g = targetColor.g;
				target.b = targetColor.b;
			}
			if (useAlpha)
			{
				target.a = targetColor.a;
			}
			StartFade(target, duration, ignoreTimeScale);
		}

		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			Color target = fadeTint;
			target.a = alpha;
			StartFade(target, duration, ignoreTimeScale);
		}

		/// <summary>A fade on an inactive graphic, or with no duration, lands at once.</summary>
		private void StartFade(Color target, float duration, bool ignoreTimeScale)
		{
			if (fade != null)
			{
				StopCoroutine(fade);
				fade = null;
			}
			if (duration <= 0f || !isActiveAndEnabled)
			{
				fadeTint = target;
				return;
			}
			fade = StartCoroutine(Fade(fadeTint, target, duration, ignoreTimeScale));
		}

		private IEnumerator Fade(Color from, Color to, float duration, bool ignoreTimeScale)
		{
			float elapsed = 0f;
			while (elapsed < duration)
			{
				elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
				fadeTint = Color.Lerp(from, to, Mathf.Clamp01(elapsed / duration));
				yield return null;
			}
			fade = null;
		}

		protected override void OnDisable()
		{
			if (fade != null)
			{
				StopCoroutine(fade);
				fade = null;
			}
			base.OnDisable();
		}
	}

	public class Text : Graphic
	{
		/// <summary>Advance of one character as a share of the font size, in place of font metrics.</summary>
		private const float CharacterWidth = 0.6f;

		[SerializeField]
		private string shownText = string.Empty;

		[SerializeField]
		private int size = 14;

		public virtual string text
		{
			get { return shownText; }
			set
			{
				string newText = value ?? string.Empty;
				if (shownText == newText)
				{
					return;
				}
				shownText = newText;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		public int fontSize
		{
			get { return size; }
			set
			{
				size = value;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		/// <summary>Width of the longest line at fontSize.</summary>
		public virtual float preferredWidth
		{
			get
			{
				int longest = 0;
				foreach (string line in shownText.Split('\n'))
				{
					longest = Mathf.Max(longest, line.Length);
				}
				return longest * size * CharacterWidth;
			}
		}
	}

	public class Image : Graphic
	{
		[SerializeField]
		private Sprite shownSprite;

		[SerializeField]
		private bool keepAspect;

		public Sprite sprite
		{
			get { return shownSprite; }
			set
			{
				if (shownSprite == value)
				{
					return;
				}
				shownSprite = value;
				SetAllDirty();
			}
		}

		public bool preserveAspect
		{
			get { return keepAspect; }
			set
			{
				keepAspect = value;
				SetVerticesDirty();
			}
		}

		/// <summary>Sizes the rect to the sprite's pixel size.</summary>
		public override void SetNativeSize()
		{
			RectTransform rt = rectTransform;
			if (shownSprite == null || rt == null)
			{
				return;
			}
			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = new Vector2(shownSprite.rect.width, shownSprite.rect.height);
			SetAllDirty();
		}
	}

	public class RawImage : Graphic
	{
		[SerializeField]
		private Texture shownTexture;

		public Texture texture
		{
			get { return shownTexture; }
			set
			{
				if (shownTexture == value)
				{
					return;
				}
				shownTexture = value;
				SetVerticesDirty();
				SetMaterialDirty();
			}
		}
	}

	public static class LayoutUtility
	{
		/// <summary>The largest preferred width among the layout elements on the rect's object.</summary>
		public static float GetPreferredWidth(RectTransform rect)
		{
			float width = 0f;
			// Counts only Text and Image here, unlike Unity, which asks every layout element on
			// the object and keeps the answer with the highest priority.
			foreach (Component component in rect.GetComponents<Component>())
			{
				Behaviour behaviour = component as Behaviour;
				if (behaviour == null || !behaviour.isActiveAndEnabled)
				{
					continue;
				}
				Text text = component as Text;
				if (text != null)
				{
					width = Mathf.Max(width, text.preferredWidth);
				}
				Image image = component as Image;
				if (image != null && image.sprite != null)
				{
					width = Mathf.Max(width, image.sprite.rect.width);
				}
			}
			return width;
		}
	}
}
