using UnityEngine;
using UnityEngine.UI;
using UnityShared.Menu;

namespace Butcher.Start
{
	/// <summary>
	/// Small builders for the menu's UI objects: a RectTransform child, a caption, an image, and a
	/// menu button (every Selectable the menu reaches carries a MenuEventTriggers).
	/// </summary>
	public static class MenuParts
	{
		/// <summary>
		/// A new object with a RectTransform of the size, placed under the parent at the position.
		/// </summary>
		public static GameObject Child(Transform parent, string name, Vector2 size, Vector2 position)
		{
			GameObject go = new GameObject(name);
			RectTransform rect = go.AddComponent<RectTransform>();
			rect.sizeDelta = size;
			go.transform.SetParent(parent, false);
			rect.anchoredPosition = position;
			return go;
		}

		public static Text AddText(Transform parent, string name, string text, Vector2 size, Vector2 position)
		{
			Text label = Child(parent, name, size, position).AddComponent<Text>();
			label.fontSize = 8;
			label.text = text;
			return label;
		}

		public static Image AddImage(Transform parent, string name, Vector2 size, Vector2 position)
		{
			return Child(parent, name, size, position).AddComponent<Image>();
		}

		/// <summary>
		/// Image, MenuEventTriggers and ExposedButton on the object, with a caption child.
		/// </summary>
		public static ExposedButton MakeButton(GameObject go, string caption)
		{
			RectTransform rect = (RectTransform)go.transform;
			Image background = go.AddComponent<Image>();
			go.AddComponent<MenuEventTriggers>();
			ExposedButton button = go.AddComponent<ExposedButton>();
			button.targetGraphic = background;
			AddText(go.transform, "Text", caption, rect.sizeDelta, Vector2.zero);
			return button;
		}

		public static ExposedButton AddButton(Transform parent, string name, string caption, Vector2 size, Vector2 position)
		{
			return MakeButton(Child(parent, name, size, position), caption);
		}

		/// <summary>
		/// A plain white texture's sprite, as the blank art of every menu image.
		/// </summary>
		public static Sprite BlankSprite(int width, int height)
		{
			Texture2D texture = new Texture2D(width, height);
			return Sprite.Create(texture, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f), 1f);
		}
	}
}
