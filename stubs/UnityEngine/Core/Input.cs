// Stand-in for UnityEngine's Input (Unity is not available here): key, mouse, axis and wheel state set by the start's commands; the plugged joysticks from GAME_JOYSTICKS.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> pressedThisFrame = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> releasedThisFrame = new HashSet<KeyCode>();
		private static string[] joystickNames = PluggedJoysticks();
		private static Vector3 mousePositionValue = Vector3.zero;
		private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		private static float wheel;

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

		public static bool GetMouseButtonDown(int button)
		{
			return pressedThisFrame.Contains(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return releasedThisFrame.Contains(KeyCode.Mouse0 + button);
		}

		/// <summary>The value the start's `axis` command gave the named axis (0 until then); "mouse_wheel" is the wheel's turn this frame.</summary>
		public static float GetAxisRaw(string axisName)
		{
			if (axisName == "mouse_wheel")
			{
				return wheel;
			}
			float value;
			return axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static Vector3 mousePosition
		{
			get { return mousePositionValue; }
		}

		/// <summary>The wheel's turn this frame, in notches (up is positive).</summary>
		public static Vector2 mouseScrollDelta
		{
			get { return new Vector2(0f, wheel); }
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

		/// <summary>Stand-in only: moves a pad's axis (e.g. "j1_x"), held until moved again.</summary>
		public static void SetAxisStandIn(string axisName, float value)
		{
			axes[axisName] = value;
		}

		/// <summary>Stand-in only: turns the mouse wheel by some notches for the next frame.</summary>
		public static void SetWheelStandIn(float notches)
		{
			wheel = notches;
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
			wheel = 0f;
		}

		internal static void Reset()
		{
			held.Clear();
			axes.Clear();
			EndFrame();
			joystickNames = PluggedJoysticks();
			mousePositionValue = Vector3.zero;
		}
	}
}
