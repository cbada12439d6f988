// Stand-in for UnityEngine's GUIUtility and the IMGUI machinery behind GUI and GUILayout (Unity is not available
// here): each OnGUI pass records the controls drawn; stand-in-only calls queue the mouse, clicks and field
// values that the typed commands give, and read back the last pass's controls.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>Stand-in only: one control drawn in an OnGUI pass.</summary>
	public sealed class GUIControlStandIn
	{
		internal GUIControlStandIn(string kind, string text, string value, int fieldIndex, Rect rect, bool enabled)
		{
			Kind = kind;
			Text = text;
			Value = value;
			FieldIndex = fieldIndex;
			Rect = rect;
			Enabled = enabled;
		}

		/// <summary>Label, Box, Button, Toggle, TextField, TextArea, HorizontalSlider or Window.</summary>
		public string Kind { get; }

		/// <summary>The caption, label or window title ("" for text fields and sliders).</summary>
		public string Text { get; }

		/// <summary>The value a field shows after this pass (null for controls that are not fields).</summary>
		public string Value { get; }

		/// <summary>1 for the first field of the pass, 2 for the next...; 0 for controls that are not fields.</summary>
		public int FieldIndex { get; }

		/// <summary>Where it is on the screen, in GUI coordinates (origin top left); layout rects are approximate.</summary>
		public Rect Rect { get; }

		/// <summary>False when drawn with GUI.enabled off or behind a modal window.</summary>
		public bool Enabled { get; }

		public override string ToString()
		{
			string s = FieldIndex > 0 ? "[" + FieldIndex + "] " + Kind : Kind;
			if (!string.IsNullOrEmpty(Text))
			{
				s += " \"" + Text + "\"";
			}
			if (Value != null)
			{
				s += " = " + Value;
			}
			return Enabled ? s : s + " (disabled)";
		}
	}

	public static class GUIUtility
	{
		private struct MouseInput
		{
			public Vector2 position;
			public int button;
			/// <summary>True for a press, false for a release, null for a move.</summary>
			public bool? down;
		}

		private const int MouseButtons = 3;

		private static readonly Queue<MouseInput> mouseQueue = new Queue<MouseInput>();
		private static readonly bool[] mouseHeld = new bool[MouseButtons];
		private static Vector2 lastMouse;

		private static string queuedClick;
		private static Dictionary<int, string> queuedSets = new Dictionary<int, string>();
		private static string passClick;
		private static bool passClickTaken;
		private static Dictionary<int, string> passSets = new Dictionary<int, string>();

		private static List<GUIControlStandIn> controls = new List<GUIControlStandIn>();
		private static IReadOnlyList<GUIControlStandIn> lastControls = new List<GUIControlStandIn>().AsReadOnly();

		private static int controlCount;
		private static int fieldCount;
		private static int hotControl;
		private static int keyboardControl;
		private static bool modalLastPass;
		private static bool modalThisPass;
		private static int windowDepth;

		private static Vector2 clipOffset;
		private static readonly Stack<Vector2> clipStack = new Stack<Vector2>();

		/// <summary>Stand-in only: the controls of the last finished OnGUI pass, in drawing order.</summary>
		public static IReadOnlyList<GUIControlStandIn> LastPassControlsStandIn
		{
			get { return lastControls; }
		}

		/// <summary>
		/// Stand-in only: a mouse press (down true) or release (down false) of button 0 (left), 1 (right) or
		/// 2 (middle) at pos, in screen pixels from the bottom left as Input.mousePosition. Each queued mouse
		/// input is the event of one later OnGUI pass, in order.
		/// </summary>
		public static void QueueMouseStandIn(Vector2 pos, int button, bool down)
		{
			mouseQueue.Enqueue(new MouseInput { position = pos, button = Mathf.Clamp(button, 0, MouseButtons - 1), down = down });
		}

		/// <summary>Stand-in only: the mouse moved to pos (a drag while a button is held).</summary>
		public static void QueueMouseMoveStandIn(Vector2 pos)
		{
			mouseQueue.Enqueue(new MouseInput { position = pos, button = 0, down = null });
		}

		/// <summary>
		/// Stand-in only: in the next pass, the first enabled Button or Toggle (GUI or GUILayout) showing this
		/// text (exactly, else ignoring case) returns true once, a Toggle its flipped value.
		/// </summary>
		public static void QueueClickStandIn(string text)
		{
			queuedClick = text;
		}

		/// <summary>
		/// Stand-in only: in the next pass, the field with FieldIndex n (as listed in LastPassControlsStandIn)
		/// returns value, parsed for sliders (invariant culture) and toggles (true/false, 1/0, on/off).
		/// </summary>
		public static void QueueSetStandIn(int n, string value)
		{
			queuedSets[n] = value;
		}

		/// <summary>Stand-in only, called by EngineLoop.Frame before the OnGUI calls: sets up Event.current and the GUI state.</summary>
		public static void BeginPassStandIn()
		{
			passClick = queuedClick;
			queuedClick = null;
			passClickTaken = false;
			passSets = queuedSets;
			queuedSets = new Dictionary<int, string>();
			controls = new List<GUIControlStandIn>();
			controlCount = 0;
			fieldCount = 0;
			modalThisPass = false;
			Event.current = MakeEvent();
			BeginOnGUIStandIn();
		}

		/// <summary>
		/// Stand-in only, for the loop to call before each behaviour's OnGUI: the state Unity resets for
		/// every OnGUI call (skin, colour, enabled, changed, layout and groups).
		/// </summary>
		public static void BeginOnGUIStandIn()
		{
			GUI.ResetState();
			clipOffset = Vector2.zero;
			clipStack.Clear();
			windowDepth = 0;
			GUILayout.ResetLayout();
		}

		/// <summary>Stand-in only, called by EngineLoop.Frame after the OnGUI calls: the pass's controls become LastPassControlsStandIn.</summary>
		public static void EndPassStandIn()
		{
			lastControls = controls.AsReadOnly();
			modalLastPass = modalThisPass;
			if (passClick != null && !passClickTaken)
			{
				Debug.LogWarning("click: no enabled IMGUI button or toggle showed \"" + passClick + "\"");
			}
			foreach (KeyValuePair<int, string> set in passSets)
			{
				Debug.LogWarning("set: no enabled IMGUI field " + set.Key + " took \"" + set.Value + "\"");
			}
			passClick = null;
			passSets = new Dictionary<int, string>();
			Event.current = null;
			clipOffset = Vector2.zero;
			clipStack.Clear();
		}

		private static Vector2 ToGui(Vector2 screen)
		{
			return new Vector2(screen.x, Screen.height - screen.y);
		}

		/// <summary>The queued mouse input if any, else the wheel turned this frame, else the first key pressed this frame, else a repaint.</summary>
		private static Event MakeEvent()
		{
			Event e = new Event();
			Vector3 mouse = Input.mousePosition;
			Vector2 position = ToGui(new Vector2(mouse.x, mouse.y));
			e.type = EventType.Repaint;
			if (mouseQueue.Count > 0)
			{
				MouseInput input = mouseQueue.Dequeue();
				position = ToGui(input.position);
				e.delta = position - lastMouse;
				e.button = input.button;
				if (input.down == true)
				{
					e.type = EventType.MouseDown;
					mouseHeld[input.button] = true;
				}
				else if (input.down == false)
				{
					e.type = EventType.MouseUp;
					mouseHeld[input.button] = false;
				}
				else
				{
					e.type = EventType.MouseMove;
					for (int b = MouseButtons - 1; b >= 0; b--)
					{
						if (mouseHeld[b])
						{
							e.type = EventType.MouseDrag;
							e.button = b;
						}
					}
				}
				lastMouse = position;
			}
			else if (Input.mouseScrollDelta != Vector2.zero)
			{
				// The wheel turned towards the user (down) gives a positive y, as IMGUI reports it.
				Vector2 scroll = Input.mouseScrollDelta;
				e.type = EventType.ScrollWheel;
				e.delta = new Vector2(scroll.x, -scroll.y);
			}
			else
			{
				KeyCode key = FirstKeyDown();
				if (key != KeyCode.None)
				{
					e.type = EventType.KeyDown;
					e.keyCode = key;
				}
			}
			e.SetScreenMousePosition(position);
			e.control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
			return e;
		}

		/// <summary>The first key (below the mouse buttons) pressed this frame; modifier keys only when nothing else was.</summary>
		private static KeyCode FirstKeyDown()
		{
			KeyCode modifier = KeyCode.None;
			foreach (KeyCode key in (KeyCode[])Enum.GetValues(typeof(KeyCode)))
			{
				if (key == KeyCode.None || key >= KeyCode.Mouse0 || !Input.GetKeyDown(key))
				{
					continue;
				}
				bool isModifier = key >= KeyCode.RightShift && key <= KeyCode.LeftAlt;
				if (!isModifier)
				{
					return key;
				}
				if (modifier == KeyCode.None)
				{
					modifier = key;
				}
			}
			return modifier;
		}

		internal static Vector2 ClipOffset
		{
			get { return clipOffset; }
		}

		internal static void PushClip(Vector2 localOrigin)
		{
			clipStack.Push(clipOffset);
			clipOffset += localOrigin;
		}

		internal static void PopClip()
		{
			if (clipStack.Count > 0)
			{
				clipOffset = clipStack.Pop();
			}
		}

		/// <summary>Controls take input when enabled, and, while a modal window is up, only inside windows.</summary>
		private static bool Interactive
		{
			get { return GUI.enabled && (!modalLastPass || windowDepth > 0); }
		}

		private static void Record(string kind, string text, string value, int field, Rect local, bool enabled)
		{
			Rect screen = new Rect(local.x + clipOffset.x, local.y + clipOffset.y, local.width, local.height);
			controls.Add(new GUIControlStandIn(kind, text ?? string.Empty, value, field, screen, enabled));
		}

		internal static void DoLabel(Rect rect, string text, string kind)
		{
			controlCount++;
			Record(kind, text, null, 0, rect, GUI.enabled);
		}

		private static bool TakeClick(string text)
		{
			if (passClick == null || passClickTaken || text == null)
			{
				return false;
			}
			if (text == passClick || string.Equals(text.Trim(), passClick.Trim(), StringComparison.OrdinalIgnoreCase))
			{
				passClickTaken = true;
				return true;
			}
			return false;
		}

		private static bool TakeSet(int field, out string value)
		{
			if (passSets.TryGetValue(field, out value))
			{
				passSets.Remove(field);
				return true;
			}
			return false;
		}

		/// <summary>A press inside makes the control hot; a release of the hot control inside it clicks.</summary>
		private static bool MouseClick(int id, Rect rect)
		{
			Event e = Event.current;
			if (e == null)
			{
				return false;
			}
			if (e.type == EventType.MouseDown && rect.Contains(e.mousePosition))
			{
				hotControl = id;
				e.Use();
			}
			else if (e.type == EventType.MouseUp && hotControl == id)
			{
				hotControl = 0;
				e.Use();
				return rect.Contains(e.mousePosition);
			}
			return false;
		}

		internal static bool DoButton(Rect rect, string text)
		{
			int id = ++controlCount;
			bool interactive = Interactive;
			Record("Button", text, null, 0, rect, interactive);
			if (!interactive)
			{
				return false;
			}
			bool clicked = TakeClick(text) | MouseClick(id, rect);
			if (clicked)
			{
				GUI.changed = true;
			}
			return clicked;
		}

		internal static bool DoToggle(Rect rect, bool value, string text)
		{
			int id = ++controlCount;
			int field = ++fieldCount;
			bool interactive = Interactive;
			bool result = value;
			if (interactive)
			{
				string set;
				if (TakeClick(text) | MouseClick(id, rect))
				{
					result = !value;
				}
				else if (TakeSet(field, out set))
				{
					bool parsed;
					if (ParseBool(set, out parsed))
					{
						result = parsed;
					}
					else
					{
						Debug.LogWarning("set: \"" + set + "\" is not true or false");
					}
				}
			}
			if (result != value)
			{
				GUI.changed = true;
			}
			Record("Toggle", text, result ? "True" : "False", field, rect, interactive);
			return result;
		}

		internal static string DoTextField(Rect rect, string text, string kind)
		{
			int id = ++controlCount;
			int field = ++fieldCount;
			bool interactive = Interactive;
			string result = text ?? string.Empty;
			if (interactive)
			{
				string set;
				if (TakeSet(field, out set))
				{
					result = set;
				}
				Event e = Event.current;
				if (e != null && e.type == EventType.MouseDown && rect.Contains(e.mousePosition))
				{
					keyboardControl = id;
					e.Use();
				}
			}
			if (result != (text ?? string.Empty))
			{
				GUI.changed = true;
			}
			Record(kind, string.Empty, result, field, rect, interactive);
			return result;
		}

		/// <summary>A set value or the mouse (pressed on it and dragged) moves the value along the rect; it stays within left..right.</summary>
		internal static float DoHorizontalSlider(Rect rect, float value, float left, float right)
		{
			int id = ++controlCount;
			int field = ++fieldCount;
			bool interactive = Interactive;
			float result = value;
			if (interactive)
			{
				string set;
				if (TakeSet(field, out set))
				{
					float parsed;
					if (float.TryParse(set, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
					{
						result = Clamp(parsed, left, right);
					}
					else
					{
						Debug.LogWarning("set: \"" + set + "\" is not a number");
					}
				}
				Event e = Event.current;
				if (e != null)
				{
					bool press = e.type == EventType.MouseDown && rect.Contains(e.mousePosition);
					bool drag = e.type == EventType.MouseDrag && hotControl == id;
					if (press || drag)
					{
						hotControl = id;
						float t = rect.width > 0f ? Mathf.Clamp01((e.mousePosition.x - rect.x) / rect.width) : 0f;
						result = left + (right - left) * t;
						e.Use();
					}
					else if (e.type == EventType.MouseUp && hotControl == id)
					{
						hotControl = 0;
						e.Use();
					}
				}
			}
			if (result != value)
			{
				GUI.changed = true;
			}
			Record("HorizontalSlider", string.Empty, result.ToString("R", CultureInfo.InvariantCulture), field, rect, interactive);
			return result;
		}

		private static float Clamp(float value, float a, float b)
		{
			return Mathf.Clamp(value, Mathf.Min(a, b), Mathf.Max(a, b));
		}

		private static bool ParseBool(string text, out bool value)
		{
			string t = text.Trim().ToLowerInvariant();
			if (t == "true" || t == "1" || t == "on")
			{
				value = true;
				return true;
			}
			if (t == "false" || t == "0" || t == "off")
			{
				value = false;
				return true;
			}
			value = false;
			return false;
		}

		internal static void FocusControl(string name)
		{
			// Controls here are not named, so any name, as the empty one, only clears the focus.
			keyboardControl = 0;
		}

		/// <summary>Draws a window: its function runs at once, with its contents placed inside rect.</summary>
		internal static void DoWindow(int id, Rect rect, GUI.WindowFunction func, string title, bool modal)
		{
			controlCount++;
			Record("Window", title, null, 0, rect, true);
			if (modal)
			{
				modalThisPass = true;
			}
			windowDepth++;
			PushClip(rect.position);
			GUILayout.BeginWindowLayout(rect.width, rect.height);
			try
			{
				func(id);
			}
			finally
			{
				GUILayout.EndWindowLayout();
				PopClip();
				windowDepth--;
			}
		}
	}
}
