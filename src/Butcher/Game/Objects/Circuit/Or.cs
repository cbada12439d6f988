/*
 * Outputs the first on input's own value, not ON itself, or OFF if none is on. The incoming signal
 * is ignored, and it always rebroadcasts.
 */
using UnityEngine;

namespace Butcher.Game.Objects.Circuit
{
	public class Or : CircuitElement
	{
		void Awake()
		{
			alwaysBroadcast = true;
		}

		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			// do 0 | signal
			state = CircuitSignal.OFF;
			for (int i = 0; i < inputs.Count; i++)
			{
				if (CircuitSignal.IsON(inputs[i].State))
				{
					state = inputs[i].State;
					break;
				}
			}
		}
	}

}
