using System.Globalization;
using System.Text;
using Butcher.Game;
using Butcher.Game.Actors;
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Start
{
	/// <summary>
	/// What a player would see, as text: the UI texts, the named sprites of the UI images and the
	/// selection, the IMGUI controls of the last frame, the game state and the actors near the
	/// camera.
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
	}
}
