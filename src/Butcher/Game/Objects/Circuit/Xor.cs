/*
 * Outputs ON when exactly one of its two inputs is on. Any other number of inputs gives OFF. The
 * incoming signal is ignored, and it always rebroadcasts.
 */
namespace Butcher.Game.Objects.Circuit
{
	public class Xor : CircuitElement
	{
		void Awake()
		{
			alwaysBroadcast = true;
		}

		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			if (inputs.Count != 2)
			{
				state = CircuitSignal.OFF;
				return;
			}

			CircuitElement input1 = inputs[0];
			CircuitElement input2 = inputs[1];

			state =
				CircuitSignal.IsON(input1.State) ^
				CircuitSignal.IsON(input2.State) ?
				CircuitSignal.ON : CircuitSignal.OFF;
		}
	}
}
