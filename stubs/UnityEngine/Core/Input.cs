// Stand-in for UnityEngine's Input (Unity is not available here): key, mouse, axis and joystick state set by the start's commands; the plugged joysticks from GAME_JOYSTICKS.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> pressedThisFrame = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> releasedThisFrame = new HashSet<KeyCode>();
		private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		private static string[] joystickNames = PluggedJoysticks();
		private static Vector3 mousePositionValue = Vector3.zero;
		private static Vector2 scrollDelta = Vector2.zero;

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return pressedThisFrame.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return releasedThisFrame.Contains(key);
		}

		public static bool GetKey(string name)
		{
			return GetKey(KeyFromName(name));
		}

		public static bool GetKeyDown(string name)
		{
			return GetKeyDown(KeyFromName(name));
		}

		public static bool GetKeyUp(string name)
		{
			return GetKeyUp(KeyFromName(name));
		}

		private static KeyCode KeyFromName(string name)
		{
			KeyCode key;
			if (Enum.TryParse(name.Replace(" ", ""), true, out key))
			{
				return key;
			}
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		public static bool GetMouseButton(int button)
		{
			return held.Contains(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return pressedThisFrame.Contains(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return releasedThisFrame.Contains(KeyCode.Mouse0 + button);
		}

		/// <summary>The axis value the start set; an axis never set reads 0.</summary>
		public static float GetAxisRaw(string axisName)
		{
			float v;
			return axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static Vector3 mousePosition
		{
			get { return mousePositionValue; }
		}

		public static Vector2 mouseScrollDelta
		{
			get { return scrollDelta; }
		}

		public static string[] GetJoystickNames()
		{
			return (string[])joystickNames.Clone();
		}

		// ---- stand-in only ----

		/// <summary>Stand-in only: presses (true) or releases (false) a key; the edge is seen until the end of the next frame.</summary>
		public static void SetKeyStandIn(KeyCode key, bool down)
		{
			if (down && held.Add(key))
			{
				pressedThisFrame.Add(key);
			}
			else if (!down && held.Remove(key))
			{
				releasedThisFrame.Add(key);
			}
		}

		/// <summary>Stand-in only: mouse button 0-6 (the same state as KeyCode.Mouse0-6).</summary>
		public static void SetMouseButtonStandIn(int button, bool down)
		{
			SetKeyStandIn(KeyCode.Mouse0 + button, down);
		}

		/// <summary>Stand-in only: the mouse position in screen pixels (origin bottom left).</summary>
		public static void SetMouseStandIn(Vector3 position)
		{
			mousePositionValue = position;
		}

		/// <summary>Stand-in only: the scroll of this frame (cleared at the end of the frame).</summary>
		public static void SetMouseScrollStandIn(Vector2 delta)
		{
			scrollDelta = delta;
		}

		/// <summary>Stand-in only: the raw value (-1..1) of a named axis, kept until set again.</summary>
		public static void SetAxisStandIn(string axisName, float value)
		{
			axes[axisName] = value;
		}

		/// <summary>Stand-in only: the names of the connected joysticks.</summary>
		public static void SetJoystickNamesStandIn(string[] names)
		{
			joystickNames = names == null ? new string[0] : (string[])names.Clone();
		}

		/// <summary>The pads plugged in at start: GAME_JOYSTICKS, names separated by ';' (none when unset).</summary>
		private static string[] PluggedJoysticks()
		{
			string names = Environment.GetEnvironmentVariable("GAME_JOYSTICKS");
			return string.IsNullOrEmpty(names) ? new string[0] : names.Split(';');
		}

		internal static void EndFrame()
		{
			pressedThisFrame.Clear();
			releasedThisFrame.Clear();
			scrollDelta = Vector2.zero;
		}

		internal static void Reset()
		{
			held.Clear();
			EndFrame();
			axes.Clear();
			joystickNames = PluggedJoysticks();
			mousePositionValue = Vector3.zero;
		}
	}
}
