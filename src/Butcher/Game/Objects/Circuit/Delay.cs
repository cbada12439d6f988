using System.Collections;
using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Game.Objects.Circuit
{
	public class Delay : CircuitElement
	{
		public enum BroadcastMode
		{
			BROADCAST_OFF = 0, // Broadcast when signal turns off
			BROADCAST_ON = 1, // Broadcast when signal turns on
			BROADCAST_ALL = 2 // Broadcast on any signal
		}


		[SpawnerAttribute(1f)]
		public float delay = 0;

		[SpawnerAttribute(BroadcastMode.BROADCAST_ON)]
		public BroadcastMode broadcastMode;

		Coroutine waitCoroutine;

		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			// Broadcasting is done only by the coroutine, never directly.
			autoBroadcast = false;
			state = signal;

			bool broadcast =
				(broadcastMode == BroadcastMode.BROADCAST_ON &&
				CircuitSignal.IsON(signal)) ||
				(broadcastMode == BroadcastMode.BROADCAST_OFF &&
				!CircuitSignal.IsON(signal)) ||
				(broadcastMode == BroadcastMode.BROADCAST_ALL);

			// A new matching signal restarts the wait, so only the last change within the delay is
			// broadcast.
			if (broadcast)
			{
				if (waitCoroutine != null)
				{
					StopCoroutine(waitCoroutine);
				}

				waitCoroutine = StartCoroutine(Delayed(signal, delay));
			}
		}

		IEnumerator Delayed(double signal, float timeout)
		{
			yield return new WaitForSeconds(timeout);

			// Sends the signal that started the wait, so a change the mode ignores is not sent.
			DelayedBroadcastSignal(signal);
		}
	}
}
