// Stand-in for UnityEngine's GUI (Unity is not available here): controls at given rects, recorded in the OnGUI
// pass by GUIUtility; state (color, enabled, changed, skin) is kept; textures are not drawn.
namespace UnityEngine
{
	public static class GUI
	{
		public delegate void WindowFunction(int id);

		private static GUISkin defaultSkin;
		private static GUISkin currentSkin;

		public static Color color { get; set; } = Color.white;

		public static bool enabled { get; set; } = true;

		public static bool changed { get; set; }

		/// <summary>The skin in use; null selects the default skin.</summary>
		public static GUISkin skin
		{
			get
			{
				if (currentSkin != null)
				{
					return currentSkin;
				}
				if (defaultSkin == null)
				{
					defaultSkin = ScriptableObject.CreateInstance<GUISkin>();
					defaultSkin.name = "Default";
				}
				return defaultSkin;
			}
			set { currentSkin = value; }
		}

		internal static void ResetState()
		{
			currentSkin = null;
			color = Color.white;
			enabled = true;
			changed = false;
		}

		public static void Label(Rect position, string text)
		{
			GUIUtility.DoLabel(position, text, "Label");
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			GUIUtility.DoLabel(position, text, "Label");
		}

		/// <summary>Recorded only when it shows text.</summary>
		public static void Box(Rect position, string text)
		{
			if (!string.IsNullOrEmpty(text))
			{
				GUIUtility.DoLabel(position, text, "Box");
			}
		}

		public static bool Button(Rect position, string text)
		{
			return GUIUtility.DoButton(position, text);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
		}

		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
		{
		}

		public static void FocusControl(string name)
		{
			GUIUtility.FocusControl(name);
		}

		public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text)
		{
			GUIUtility.DoWindow(id, clientRect, func, text, true);
			return clientRect;
		}

		/// <summary>The scroll position kept within the view; contents are then placed relative to it.</summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			Vector2 scroll = new Vector2(
				Mathf.Clamp(scrollPosition.x, 0f, Mathf.Max(0f, viewRect.width - position.width)),
				Mathf.Clamp(scrollPosition.y, 0f, Mathf.Max(0f, viewRect.height - position.height)));
			GUIUtility.PushClip(position.position - scroll - viewRect.position);
			return scroll;
		}

		public static void EndScrollView()
		{
			GUIUtility.PopClip();
		}
	}
}
