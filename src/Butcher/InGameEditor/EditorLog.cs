using System.Collections.Generic;
using UnityEngine;

namespace Butcher.InGameEditor
{
	/// <summary>
	/// The editor's on-screen log: the last messages the game logged while it is enabled, shown at
	/// the bottom of the screen, warnings in yellow and errors in red.
	/// </summary>
	public class EditorLog : MonoBehaviour
	{
		private const int maxLines = 10;
		private const float lineHeight = 20f;
		/// <summary>
		/// The log starts right of the editor's side panel.
		/// </summary>
		private const float left = 230f;

		private struct Line
		{
			public string text;
			public LogType type;
		}

		private readonly List<Line> lines = new List<Line>();

		private void OnEnable()
		{
			Application.logMessageReceived += HandleLog;
		}

		private void OnDisable()
		{
			Application.logMessageReceived -= HandleLog;
		}

		private void HandleLog(string condition, string stackTrace, LogType type)
		{
			lines.Add(new Line { text = condition, type = type });
			if (lines.Count > maxLines)
			{
				lines.RemoveAt(0);
			}
		}

		private void OnGUI()
		{
			float y = Screen.height - lines.Count * lineHeight;
			for (int i = 0; i < lines.Count; i++)
			{
				CommonGUI.PushColor(LineColor(lines[i].type));
				GUI.Label(new Rect(left, y + i * lineHeight, Screen.width - left, lineHeight), lines[i].text);
				CommonGUI.PopColor();
			}
		}

		private static Color LineColor(LogType type)
		{
			switch (type)
			{
				case LogType.Warning:
					return Color.yellow;
				case LogType.Log:
					return Color.white;
				default:
					return Color.red;
			}
		}
	}
}
