using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Butcher.InGameEditor
{
	/// <summary>
	/// IMGUI helpers of the editor. A drop-down is a button showing the chosen item; clicking it
	/// opens the item list, which DrawVisibleContent draws over everything else. The choice is
	/// handed back by the next DropDown call with the same content ID.
	/// </summary>
	public static class CommonGUI
	{
		private const float dropDownWidth = 200f;
		private const float dropDownItemHeight = 22f;

		private static int nextContentID = 1;

		private static readonly Stack<Color> colors = new Stack<Color>();
		private static readonly Stack<bool> enabledStates = new Stack<bool>();

		private static int openID = -1;
		private static List<object> openItems = new List<object>();
		private static List<string> openLabels = new List<string>();
		private static Rect openRect;
		private static Vector2 openScroll;
		private static int openDrawnFrame;

		private static int chosenID = -1;
		private static object chosenItem;

		/// <summary>
		/// Number fields are counted in drawing order, so the text being typed into one (such as
		/// "0." or "-") survives until it parses.
		/// </summary>
		private static int fieldIndex;
		private static int editedField = -1;
		private static string editedText;
		private static string editedValue;

		public static int GetNextContentID()
		{
			return nextContentID++;
		}

		/// <summary>
		/// Called at the start of a GUI pass: restarts the count of number fields.
		/// </summary>
		public static void Reset()
		{
			fieldIndex = 0;
		}

		/// <summary>
		/// Draws the list of the open drop-down, if any.
		/// </summary>
		public static void DrawVisibleContent()
		{
			if (openID < 0)
			{
				return;
			}
			// The list closes when its drop-down is no longer drawn (its panel was closed).
			if (Time.frameCount - openDrawnFrame > 1)
			{
				openID = -1;
				return;
			}

			GUI.Box(openRect, string.Empty);
			GUILayout.BeginArea(openRect);
			openScroll = GUILayout.BeginScrollView(openScroll);
			int chosen = -1;
			for (int i = 0; i < openLabels.Count; i++)
			{
				if (GUILayout.Button(openLabels[i]))
				{
					chosen = i;
				}
			}
			GUILayout.EndScrollView();
			GUILayout.EndArea();

			if (chosen >= 0)
			{
				chosenID = openID;
				chosenItem = openItems[chosen];
				openID = -1;
			}
		}

		public static void PushColor(Color color)
		{
			colors.Push(GUI.color);
			GUI.color = color;
		}

		public static void PushColor()
		{
			colors.Push(GUI.color);
		}

		public static void PopColor()
		{
			if (colors.Count > 0)
			{
				GUI.color = colors.Pop();
			}
		}

		/// <summary>
		/// Nested pushes only narrow: a control is enabled when every pushed state is.
		/// </summary>
		public static void PushEnabled(bool enabled)
		{
			enabledStates.Push(GUI.enabled);
			GUI.enabled = GUI.enabled && enabled;
		}

		public static void PopEnabled()
		{
			if (enabledStates.Count > 0)
			{
				GUI.enabled = enabledStates.Pop();
			}
		}

		public static bool EnabledButton(string label, bool enabled, params GUILayoutOption[] options)
		{
			PushEnabled(enabled);
			bool clicked = GUILayout.Button(label, options);
			PopEnabled();
			return clicked && enabled;
		}

		public static T DropDown<T>(int id, IEnumerable<T> items, T selected, params GUILayoutOption[] options)
		{
			return DropDown(id, items, selected, (Func<T, string>)null, options);
		}

		/// <summary>
		/// Shows each item as toString gives it (ToString when null) and returns the newly chosen
		/// item, else selected.
		/// </summary>
		public static T DropDown<T>(int id, IEnumerable<T> items, T selected, Func<T, string> toString, params GUILayoutOption[] options)
		{
			T result = selected;
			if (chosenID == id)
			{
				chosenID = -1;
				if (chosenItem is T || (chosenItem == null && default(T) == null))
				{
					result = (T)chosenItem;
					GUI.changed = true;
				}
				chosenItem = null;
			}

			if (GUILayout.Button(Label(result, toString), options))
			{
				if (openID == id)
				{
					openID = -1;
				}
				else
				{
					openID = id;
					openScroll = Vector2.zero;
					Vector3 mouse = Input.mousePosition;
					openRect = new Rect(mouse.x, Screen.height - mouse.y, dropDownWidth, 0f);
				}
			}

			if (openID == id)
			{
				openDrawnFrame = Time.frameCount;
				openItems.Clear();
				openLabels.Clear();
				if (items != null)
				{
					foreach (T item in items)
					{
						openItems.Add(item);
						openLabels.Add(Label(item, toString));
					}
				}
				openRect.height = Mathf.Min(openLabels.Count * dropDownItemHeight + 8f, Mathf.Max(Screen.height - openRect.y, dropDownItemHeight));
			}

			return result;
		}

		private static string Label<T>(T item, Func<T, string> toString)
		{
			if (item == null)
			{
				return "(none)";
			}
			return toString != null ? toString(item) : item.ToString();
		}

		/// <summary>
		/// A field for a value of the given type: toggle, text, number, colour, vector or enum
		/// drop-down (keyed by id). Other types are shown read-only.
		/// </summary>
		public static object AutoField(Type type, object value, int id)
		{
			if (type == typeof(bool))
			{
				return GUILayout.Toggle((bool)value, string.Empty);
			}
			if (type == typeof(string))
			{
				return AutoField((string)value);
			}
			if (type == typeof(int))
			{
				return IntField((int)value, 60);
			}
			if (type == typeof(float))
			{
				return AutoField((float)value);
			}
			if (type == typeof(double))
			{
				double d = (double)value;
				string text = NumberField(d.ToString(CultureInfo.InvariantCulture), GUILayout.Width(60));
				return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : value;
			}
			if (type == typeof(Color))
			{
				return ColorField((Color)value);
			}
			if (type == typeof(Vector2))
			{
				return Vector2Field((Vector2)value);
			}
			if (type.IsEnum)
			{
				return DropDown(id, EnumValues(type), value);
			}
			GUILayout.Label(value == null ? string.Empty : value.ToString());
			return value;
		}

		private static IEnumerable<object> EnumValues(Type type)
		{
			foreach (object value in Enum.GetValues(type))
			{
				yield return value;
			}
		}

		public static string AutoField(string value)
		{
			return GUILayout.TextField(value ?? string.Empty);
		}

		public static float AutoField(float value)
		{
			return ParseFloat(NumberField(value.ToString(CultureInfo.InvariantCulture)), value);
		}

		public static int IntField(int value, int width)
		{
			int result;
			string text = NumberField(value.ToString(CultureInfo.InvariantCulture), GUILayout.Width(width));
			return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : value;
		}

		public static float FloatField(float value, int width)
		{
			return ParseFloat(NumberField(value.ToString(CultureInfo.InvariantCulture), GUILayout.Width(width)), value);
		}

		/// <summary>
		/// Red, green, blue and alpha fields, each 0 to 1.
		/// </summary>
		public static Color ColorField(Color value)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("R");
			value.r = Mathf.Clamp01(FloatField(value.r, 36));
			GUILayout.Label("G");
			value.g = Mathf.Clamp01(FloatField(value.g, 36));
			GUILayout.Label("B");
			value.b = Mathf.Clamp01(FloatField(value.b, 36));
			GUILayout.Label("A");
			value.a = Mathf.Clamp01(FloatField(value.a, 36));
			GUILayout.EndHorizontal();
			return value;
		}

		public static Vector2 Vector2Field(Vector2 value)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("X");
			value.x = FloatField(value.x, 60);
			GUILayout.Label("Y");
			value.y = FloatField(value.y, 60);
			GUILayout.EndHorizontal();
			return value;
		}

		/// <summary>
		/// A slider with a number field beside it; the result stays within min and max.
		/// </summary>
		public static float NumberSliderField(float value, float min, float max)
		{
			GUILayout.BeginHorizontal();
			value = GUILayout.HorizontalSlider(value, min, max);
			value = FloatField(value, 40);
			GUILayout.EndHorizontal();
			return Mathf.Clamp(value, min, max);
		}

		/// <summary>
		/// The tint of a selected item: its colour pulled towards green.
		/// </summary>
		public static Color GenerateSelected(Color color)
		{
			Color selected = Color.Lerp(color, Color.green, 0.75f);
			selected.a = 1f;
			return selected;
		}

		/// <summary>
		/// Draws the texture centred on a screen point, tinted by GUI.color.
		/// </summary>
		public static void DrawTexture(Vector2 screenPos, Texture texture)
		{
			if (texture == null)
			{
				return;
			}
			GUI.DrawTexture(new Rect(screenPos.x - texture.width * 0.5f, screenPos.y - texture.height * 0.5f, texture.width, texture.height), texture);
		}

		public static void ValueLabel(string label, int value)
		{
			GUILayout.Label(label + ": " + value);
		}

		/// <summary>
		/// "used/max" characters of a text field.
		/// </summary>
		public static string MaxLengthText(string text, int max)
		{
			return (text == null ? 0 : text.Length) + "/" + max;
		}

		public static string LimitChars(string text, int max)
		{
			if (text == null)
			{
				return string.Empty;
			}
			return text.Length > max ? text.Substring(0, max) : text;
		}

		/// <summary>
		/// A text field for a number. While its text is being typed, the typed text is shown
		/// instead of the value.
		/// </summary>
		private static string NumberField(string valueText, params GUILayoutOption[] options)
		{
			int index = fieldIndex++;
			// The typed text stays while the field holds the value it gave (or, not a number, the
			// value it had): another field with this index, or a value changed elsewhere, shows its own.
			if (index == editedField && (IsNumber(editedText) ? ParseDouble(editedText) != ParseDouble(valueText) : valueText != editedValue))
			{
				editedField = -1;
			}
			string shown = index == editedField ? editedText : valueText;
			string text = GUILayout.TextField(shown, options);
			if (text != shown)
			{
				editedField = index;
				editedText = text;
				editedValue = valueText;
			}
			return text;
		}

		private static bool IsNumber(string text)
		{
			double d;
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
		}

		private static double ParseDouble(string text)
		{
			double d;
			double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
			return d;
		}

		private static float ParseFloat(string text, float value)
		{
			float result;
			return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : value;
		}
	}
}
