/*
 * When the input flips between off and on, an ON value makes the current level start its arena.
 * The stored state is then rebroadcast.
 */
using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Game.Objects.Circuit
{
	public class StartArena : CircuitElement
	{
		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			autoBroadcast = true;
			if (!CircuitSignal.IsEquivalent(signal, state))
			{
				state = signal;
				if (CircuitSignal.IsON(state))
				{
					ScriptEnvironment.CurrentLevel.StartArena();
				}
			}
		}

	}
}
