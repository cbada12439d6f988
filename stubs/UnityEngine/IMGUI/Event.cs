// Stand-in for UnityEngine's IMGUI Event (Unity is not available here): the one event of the current OnGUI pass,
// made by GUIUtility.BeginPassStandIn from the queued mouse events, the keys pressed this frame, or a repaint.

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		Ignore = 11,
		Used = 12
	}

	public sealed class Event
	{
		/// <summary>Mouse position in screen GUI coordinates (origin top left), before the group offsets.</summary>
		private Vector2 screenMousePosition;

		/// <summary>The event being handled; null outside the OnGUI pass.</summary>
		public static Event current { get; set; }

		public EventType type { get; set; }

		/// <summary>In the coordinates of the innermost area, group, scroll view or window being drawn.</summary>
		public Vector2 mousePosition
		{
			get { return screenMousePosition - GUIUtility.ClipOffset; }
			set { screenMousePosition = value + GUIUtility.ClipOffset; }
		}

		public Vector2 delta { get; set; }

		public int button { get; set; }

		public KeyCode keyCode { get; set; }

		/// <summary>A Ctrl key was held when the event was made.</summary>
		public bool control { get; set; }

		public void Use()
		{
			type = EventType.Used;
		}

		internal void SetScreenMousePosition(Vector2 position)
		{
			screenMousePosition = position;
		}
	}
}
