// Stand-in for UnityEngine's Input (Unity is not available here): key and mouse state set by the start's commands; the plugged joysticks from GAME_JOYSTICKS.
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

		/// <summary>No axis input reaches the stand-in (the start types keys and mouse only), so every axis reads 0.</summary>
		public static float GetAxisRaw(string axisName)
		{
			return 0f;
		}

		public static Vector3 mousePosition
		{
			get { return mousePositionValue; }
		}

		/// <summary>No scroll wheel reaches the stand-in (the start types keys and mouse only).</summary>
		public static Vector2 mouseScrollDelta
		{
			get { return Vector2.zero; }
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
		}

		internal static void Reset()
		{
			held.Clear();
			EndFrame();
			joystickNames = PluggedJoysticks();
			mousePositionValue = Vector3.zero;
		}
	}
}
