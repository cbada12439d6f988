/*
 * Outside editor mode, after initDelay seconds it feeds itself ON, which is stored and passed on a
 * frame later. OFF signals leave its state unchanged, so it cannot be turned off by input.
 */
using System.Collections;
using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Game.Objects.Circuit
{
	public class Starter : CircuitElement
	{
		[SpawnerAttribute(0f)]
		float initDelay = 0;


		void Start()
		{
			if (!InGameEditor.EditorManager.Instance.IsEditorMode)
			{
				StartCoroutine(Delay());
			}
		}

		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			autoBroadcast = false;
			if (CircuitSignal.IsON(signal))
			{
				state = signal;
				DelayedBroadcastSignal(signal);
			}
		}

		IEnumerator Delay()
		{
			yield return new WaitForSeconds(initDelay);

			UpdateSignal(CircuitSignal.ON);
		}
	}
}
