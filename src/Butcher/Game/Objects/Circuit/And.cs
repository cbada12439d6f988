/*
 * Outputs OFF if any input is off. Otherwise it outputs the last input's own value, or ON with no
 * inputs, and it always rebroadcasts.
 */
using UnityEngine;

namespace Butcher.Game.Objects.Circuit
{
	public class And : CircuitElement
	{
		void Awake()
		{
			alwaysBroadcast = true;
		}

		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			state = CircuitSignal.ON;
			for (int i = 0; i < inputs.Count; i++)
			{
				state = inputs[i].State;
				if (!CircuitSignal.IsON(state))
				{
					state = CircuitSignal.OFF;
					break;
				}
			}
		}
	}
}
