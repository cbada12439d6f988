using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.Cutscenes;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Start
{
	/// <summary>
	/// What a player would see, as text: the UI texts, the named sprites of the UI images and the
	/// selection, the IMGUI controls of the last frame, the game state, the window, the music, the
	/// scrolling credits and the actors near the camera.
	/// </summary>
	public static class ScreenDump
	{
		/// <summary>
		/// Actors within this many pixels of the camera count as on screen (the view is 320 by 180).
		/// </summary>
		private const float nearCamera = 240f;

		public static string Describe()
		{
			StringBuilder text = new StringBuilder();
			GameManager game = GameManager.Instance;
			text.AppendLine("frame " + Time.frameCount + ", state " + (game != null ? game.State.ToString() : "none"));
			text.AppendLine("screen " + Screen.width + "x" + Screen.height + (Screen.fullScreen ? " fullscreen" : " windowed") + ", active displays "
				+ string.Join(" ", Enumerable.Range(0, Display.displays.Length).Where(i => Display.displays[i].active)));
			text.AppendLine("music " + Music());
			foreach (string label in UIStandIn.VisibleTextsStandIn())
			{
				text.AppendLine("text: " + label);
			}
			foreach (string sprite in UIStandIn.VisibleImagesStandIn())
			{
				text.AppendLine("image: " + sprite);
			}
			string selected = UIStandIn.SelectedStandIn();
			if (selected != null)
			{
				text.AppendLine("selected: " + selected);
			}
			foreach (GUIControlStandIn control in GUIUtility.LastPassControlsStandIn)
			{
				text.Append("gui " + control.Kind);
				if (control.FieldIndex > 0)
				{
					text.Append(" #" + control.FieldIndex);
				}
				text.Append(" \"" + control.Text + "\"");
				if (control.Value != null)
				{
					text.Append(" = " + control.Value);
				}
				text.AppendLine(control.Enabled ? string.Empty : " (disabled)");
			}
			foreach (CreditsScroll scroll in Object.FindObjectsOfType<CreditsScroll>())
			{
				text.AppendLine(string.Format(CultureInfo.InvariantCulture, "scroll at y {0:0.##}", scroll.target.position.y));
			}
			Camera camera = Camera.main;
			foreach (PlatformerActor actor in Object.FindObjectsOfType<PlatformerActor>())
			{
				Vector2 position = actor.transform.position;
				if (camera == null || (position - (Vector2)camera.transform.position).magnitude < nearCamera)
				{
					text.AppendLine(string.Format(CultureInfo.InvariantCulture, "actor {0} at ({1:0.##}, {2:0.##}){3}",
						actor.name, position.x, position.y, actor.IsDead ? " dead" : string.Empty));
				}
			}
			return text.ToString();
		}

		/// <summary>The event that MusicSystem plays, with its playback state.</summary>
		private static string Music()
		{
			FieldInfo field = typeof(MusicSystem).GetField("eventInstance", BindingFlags.Instance | BindingFlags.NonPublic);
			EventInstance music = MusicSystem.Instance != null ? (EventInstance)field.GetValue(MusicSystem.Instance) : null;
			if (music == null)
			{
				return "none";
			}
			EventDescription description;
			string path;
			PLAYBACK_STATE state;
			music.getDescription(out description);
			description.getPath(out path);
			music.getPlaybackState(out state);
			return path + " " + state;
		}
	}
}
