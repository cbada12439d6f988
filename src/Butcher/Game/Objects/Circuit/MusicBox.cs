/*
 * When the input turns on outside editor mode, it waits one frame end and then either stops the
 * music or plays the chosen event and sets a parameter. The input is passed on a frame later for
 * every input, on or off.
 */
using System.Collections;
using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Game.Objects.Circuit
{
	public class MusicBox : CircuitElement
	{
		[SpawnerAttribute(0f)]
		public float value;

		[SpawnerAttribute(false)]
		public bool stop;

		[SpawnerAttribute("")]
		[FMODEventEditorConfigAttribute("Music", "event:/", new[] { "event:/levels/", "event:/menu/" })]
		[SpawnerCustomEditorAttribute(typeof(FMODEventEditor))]
		public string music = string.Empty;

		[SpawnerAttribute("")]
		public string parameter = string.Empty;

		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			autoBroadcast = false;
			state = signal;

			if (CircuitSignal.IsON(state) && !InGameEditor.EditorManager.Instance.IsEditorMode)
			{
				StartCoroutine(SwitchMusic());
			}

			// Forwarded even when the music is not switched, such as in editor mode or for OFF.
			DelayedBroadcastSignal(state);
		}

		IEnumerator SwitchMusic()
		{
			yield return new WaitForEndOfFrame();

			if (stop)
			{
				MusicSystem.Instance.Stop();
			}
			else
			{
				// Both can be set: the event is started first, then the parameter is set to value.
				if (music.Length > 0)
				{
					MusicSystem.Instance.Play(music);
				}

				if (parameter.Length > 0)
				{
					MusicSystem.Instance.SetParam(parameter, value);
				}
			}
		}
	}
}
