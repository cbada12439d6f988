// Stand-in for UnityEngine's GUILayout (Unity is not available here): controls placed one after another in
// areas, horizontal and vertical groups, scroll views and windows, with plain sizes (a line per control, a
// fixed width per character), and recorded by GUIUtility like the GUI ones.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUILayout
	{
		private const float LineHeight = 20f;
		private const float Spacing = 4f;
		private const float CharacterWidth = 8f;
		private const float TextPadding = 12f;
		private const float SliderWidth = 100f;

		private sealed class Group
		{
			public Rect rect;
			public bool horizontal;
			/// <summary>Space taken along the group's direction so far.</summary>
			public float used;
			/// <summary>Largest size across the group's direction so far.</summary>
			public float across;
			public float fixedWidth = -1f;
			public float fixedHeight = -1f;
		}

		private static readonly Stack<Group> parents = new Stack<Group>();
		private static Group current;

		/// <summary>The whole screen, top to bottom.</summary>
		internal static void ResetLayout()
		{
			parents.Clear();
			current = new Group { rect = new Rect(0f, 0f, Screen.width, Screen.height) };
		}

		private static Group Current
		{
			get
			{
				if (current == null)
				{
					ResetLayout();
				}
				return current;
			}
		}

		private static float TextWidth(string text)
		{
			return (text == null ? 0 : text.Length) * CharacterWidth + TextPadding;
		}

		private static void ReadOptions(GUILayoutOption[] options, ref float width, ref float height, out bool fixedWidth)
		{
			fixedWidth = false;
			if (options == null)
			{
				return;
			}
			foreach (GUILayoutOption option in options)
			{
				if (option == null)
				{
					continue;
				}
				if (option.kind == GUILayoutOption.Kind.Width)
				{
					width = option.value;
					fixedWidth = true;
				}
				else
				{
					height = option.value;
				}
			}
		}

		/// <summary>The next rect of the current group; in a vertical group, filling controls take its width.</summary>
		private static Rect Next(float width, float height, GUILayoutOption[] options, bool fill)
		{
			Group g = Current;
			bool fixedWidth;
			ReadOptions(options, ref width, ref height, out fixedWidth);
			if (fill && !fixedWidth && !g.horizontal && g.rect.width > 0f)
			{
				width = g.rect.width;
			}
			Rect r = g.horizontal
				? new Rect(g.rect.x + g.used, g.rect.y, width, height)
				: new Rect(g.rect.x, g.rect.y + g.used, width, height);
			g.used += (g.horizontal ? width : height) + Spacing;
			g.across = Mathf.Max(g.across, g.horizontal ? height : width);
			return r;
		}

		private static void Push(Group g)
		{
			parents.Push(Current);
			current = g;
		}

		private static Group Pop()
		{
			Group g = Current;
			current = parents.Count > 0 ? parents.Pop() : null;
			return g;
		}

		private static void BeginGroup(bool horizontal, GUILayoutOption[] options)
		{
			Group parent = Current;
			float width = parent.horizontal ? 0f : parent.rect.width;
			float height = 0f;
			bool fixedWidth;
			float optionWidth = -1f, optionHeight = -1f;
			ReadOptions(options, ref optionWidth, ref optionHeight, out fixedWidth);
			Group g = new Group { horizontal = horizontal, fixedWidth = optionWidth, fixedHeight = optionHeight };
			if (optionWidth >= 0f)
			{
				width = optionWidth;
			}
			if (optionHeight >= 0f)
			{
				height = optionHeight;
			}
			Vector2 origin = parent.horizontal
				? new Vector2(parent.rect.x + parent.used, parent.rect.y)
				: new Vector2(parent.rect.x, parent.rect.y + parent.used);
			g.rect = new Rect(origin.x, origin.y, width, height);
			Push(g);
		}

		/// <summary>The group takes the space its contents used (or its fixed size) in its parent.</summary>
		private static void EndGroup()
		{
			Group g = Pop();
			float along = Mathf.Max(0f, g.used - Spacing);
			float width = g.horizontal ? along : g.across;
			float height = g.horizontal ? g.across : along;
			if (g.fixedWidth >= 0f)
			{
				width = g.fixedWidth;
			}
			if (g.fixedHeight >= 0f)
			{
				height = g.fixedHeight;
			}
			Next(width, height, null, false);
		}

		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption(GUILayoutOption.Kind.Width, width);
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption(GUILayoutOption.Kind.Height, height);
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
			BeginGroup(true, options);
		}

		public static void EndHorizontal()
		{
			EndGroup();
		}

		public static void BeginVertical(params GUILayoutOption[] options)
		{
			BeginGroup(false, options);
		}

		public static void EndVertical()
		{
			EndGroup();
		}

		/// <summary>A layout of its own at screenRect (relative to the enclosing one); it takes no space there.</summary>
		public static void BeginArea(Rect screenRect)
		{
			GUIUtility.PushClip(screenRect.position);
			Push(new Group { rect = new Rect(0f, 0f, screenRect.width, screenRect.height) });
		}

		public static void EndArea()
		{
			Pop();
			GUIUtility.PopClip();
		}

		/// <summary>Takes the rest of the group (or the given size); its contents are laid out shifted by the scroll position, which is returned as given.</summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			Group parent = Current;
			float rest = Mathf.Max(0f, parent.rect.height - parent.used);
			Rect r = Next(parent.rect.width, rest, options, true);
			GUIUtility.PushClip(r.position - scrollPosition);
			Push(new Group { rect = new Rect(0f, 0f, r.width, 0f) });
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			Pop();
			GUIUtility.PopClip();
		}

		internal static void BeginWindowLayout(float width, float height)
		{
			// Contents start below the title bar.
			Push(new Group { rect = new Rect(0f, LineHeight, width, Mathf.Max(0f, height - LineHeight)) });
		}

		internal static void EndWindowLayout()
		{
			Pop();
		}

		public static void Space(float pixels)
		{
			Current.used += pixels;
		}

		public static void FlexibleSpace()
		{
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
			GUIUtility.DoLabel(Next(TextWidth(text), LineHeight, options, true), text, "Label");
		}

		/// <summary>A box showing a texture: it takes the texture's size and is not recorded.</summary>
		public static void Box(Texture image, params GUILayoutOption[] options)
		{
			Next(image != null ? image.width : 0f, image != null ? image.height : 0f, options, false);
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return GUIUtility.DoButton(Next(TextWidth(text), LineHeight, options, true), text);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			return GUIUtility.DoToggle(Next(TextWidth(text) + LineHeight, LineHeight, options, true), value, text);
		}

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			return GUIUtility.DoTextField(Next(TextWidth(text), LineHeight, options, true), text, "TextField");
		}

		public static string TextArea(string text, params GUILayoutOption[] options)
		{
			int lines = text == null ? 1 : text.Split('\n').Length;
			return GUIUtility.DoTextField(Next(TextWidth(text), LineHeight * lines, options, true), text, "TextArea");
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			return GUIUtility.DoHorizontalSlider(Next(SliderWidth, LineHeight, options, true), value, leftValue, rightValue);
		}
	}
}
