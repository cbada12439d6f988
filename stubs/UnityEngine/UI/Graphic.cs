// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic, Text, Image, RawImage and LayoutUtility (Unity is not
// available here): they keep what they show (colour, text, sprite, texture, material) and draw nothing.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		private static Material defaultMaterial;

		[SerializeField]
		private Material m_Material;

		[SerializeField]
		private Color m_Color = Color.white;

		[SerializeField]
		private bool m_RaycastTarget = true;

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
			get { return m_Color; }
			set
			{
				if (m_Color == value)
				{
					return;
				}
				m_Color = value;
				SetVerticesDirty();
			}
		}

		public virtual Material material
		{
			get { return m_Material != null ? m_Material : defaultGraphicMaterial; }
			set
			{
				m_Material = value;
				SetMaterialDirty();
			}
		}

		public bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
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

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		/// <summary>Advance of one character as a share of the font size, in place of font metrics.</summary>
		private const float CharacterWidth = 0.6f;

		[SerializeField]
		private string m_Text = string.Empty;

		[SerializeField]
		private int m_FontSize = 14;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				string newText = value ?? string.Empty;
				if (m_Text == newText)
				{
					return;
				}
				m_Text = newText;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set
			{
				m_FontSize = value;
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
				foreach (string line in m_Text.Split('\n'))
				{
					longest = Mathf.Max(longest, line.Length);
				}
				return longest * m_FontSize * CharacterWidth;
			}
		}
	}

	public class Image : MaskableGraphic
	{
		[SerializeField]
		private Sprite m_Sprite;

		[SerializeField]
		private bool m_PreserveAspect;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				if (m_Sprite == value)
				{
					return;
				}
				m_Sprite = value;
				SetAllDirty();
			}
		}

		public bool preserveAspect
		{
			get { return m_PreserveAspect; }
			set
			{
				m_PreserveAspect = value;
				SetVerticesDirty();
			}
		}

		/// <summary>Sizes the rect to the sprite's pixel size.</summary>
		public override void SetNativeSize()
		{
			RectTransform rt = rectTransform;
			if (m_Sprite == null || rt == null)
			{
				return;
			}
			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
			SetAllDirty();
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField]
		private Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set
			{
				if (m_Texture == value)
				{
					return;
				}
				m_Texture = value;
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
