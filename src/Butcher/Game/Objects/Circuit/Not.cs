/*
 * Any nonzero incoming signal gives OFF and zero gives ON; it always rebroadcasts.
 */
using UnityEngine;

namespace Butcher.Game.Objects.Circuit
{
	public class Not : CircuitElement
	{
		void Awake()
		{
			alwaysBroadcast = true;
		}

		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			state = CircuitSignal.IsON(signal) ? CircuitSignal.OFF : CircuitSignal.ON;
		}
	}
}
