using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Start
{
	/// <summary>
	/// The keyboard, mouse, pads and screen of this host: one command a line (wait, press, release,
	/// tap, axis, wheel, mouse, click, set, dump, quit).
	/// </summary>
	public class TypedCommands
	{
		private readonly TextWriter output;

		public TypedCommands(TextWriter output)
		{
			this.output = output;
		}

		/// <summary>
		/// Runs every line until quit, the end of input, or the game quitting.
		/// </summary>
		public void Run(TextReader input)
		{
			string line;
			while (!EngineLoop.QuitRequested && (line = input.ReadLine()) != null)
			{
				if (!Execute(line))
				{
					break;
				}
			}
		}

		/// <summary>
		/// Runs one command; false on quit.
		/// </summary>
		public bool Execute(string line)
		{
			string[] words = line.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				return true;
			}
			switch (words[0])
			{
				case "wait":
					Wait(words.Length > 1 ? int.Parse(words[1], CultureInfo.InvariantCulture) : 1);
					break;
				case "press":
					Input.SetKeyStandIn(ParseKey(words[1]), true);
					break;
				case "release":
					Input.SetKeyStandIn(ParseKey(words[1]), false);
					break;
				case "tap":
					Input.SetKeyStandIn(ParseKey(words[1]), true);
					Wait(1);
					Input.SetKeyStandIn(ParseKey(words[1]), false);
					Wait(1);
					break;
				case "axis":
					Input.SetAxisStandIn(words[1], float.Parse(words[2], CultureInfo.InvariantCulture));
					break;
				case "wheel":
					Input.SetWheelStandIn(float.Parse(words[1], CultureInfo.InvariantCulture));
					Wait(1);
					break;
				case "mouse":
					Mouse(line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
					break;
				case "click":
					Click(line.Trim().Substring(5).Trim());
					break;
				case "set":
					GUIUtility.QueueSetStandIn(int.Parse(words[1], CultureInfo.InvariantCulture), words.Length > 2 ? words[2] : string.Empty);
					Wait(1);
					break;
				case "dump":
					output.Write(ScreenDump.Describe());
					break;
				case "quit":
					return false;
				default:
					output.WriteLine("unknown command: " + words[0]);
					break;
			}
			output.Flush();
			return true;
		}

		private void Wait(int frames)
		{
			for (int i = 0; i < frames && !EngineLoop.QuitRequested; i++)
			{
				EngineLoop.Frame();
			}
		}

		private static KeyCode ParseKey(string name)
		{
			return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
		}

		private void Mouse(string[] words)
		{
			Vector2 position = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
			Input.SetMouseStandIn(position);
			if (words.Length > 4)
			{
				int button = int.Parse(words[3], CultureInfo.InvariantCulture);
				bool down = words[4] == "down";
				Input.SetMouseButtonStandIn(button, down);
				GUIUtility.QueueMouseStandIn(position, button, down);
			}
			else
			{
				GUIUtility.QueueMouseMoveStandIn(position);
			}
			Wait(1);
		}

		/// <summary>
		/// A UI button is clicked at once; an IMGUI button fires in the next OnGUI pass.
		/// </summary>
		private void Click(string text)
		{
			if (!UIStandIn.ClickButtonWithText(text))
			{
				GUIUtility.QueueClickStandIn(text);
			}
			Wait(1);
		}
	}
}
