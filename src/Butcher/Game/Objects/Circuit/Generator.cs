/*
 * Produces a waveform while its last input is on. On each frame, Update computes the wave from the
 * time since that input arrived and broadcasts it. State reports the generated value, not the
 * input.
 */
using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Game.Objects.Circuit
{
	public class Generator : CircuitElement
	{
		public enum SignalType
		{
			SINE = 0,
			/// <summary>
			/// duty square
			/// </summary>
			SQUARE = 1,
			TRIANGLE = 2,
			SAW_A = 3,
			SAW_B = 4,
			CONSTANT = 5
		}

		[SpawnerAttribute(SignalType.SINE)]
		public SignalType signalType;

		[SpawnerAttribute(1f)]
		public float frequency;

		[SpawnerAttribute(1f)]
		public float amplitude;

		[SpawnerAttribute(0.5f)]
		public float squareDutyCycle;

		[SpawnerAttribute(0)]
		public float phase;

		public float generated = 0f;

		bool generating = false;
		float startTime = 0f;

		public override double State
		{
			get { return generated; }
		}

		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			autoBroadcast = false;
			state = signal;
			// OFF stops generation, but generated keeps its last value.
			generating = CircuitSignal.IsON(state);
			if (generating)
			{
				// Every ON input restarts the waveform from time zero.
				startTime = Time.time;
			}
		}

		void Update()
		{
			if (generating)
			{
				generated = Generate(Time.time - startTime);

				BroadcastSignal(generated);
			}
		}

		float Generate(float time)
		{
			// The input value scales the amplitude; input 1 with amplitude 2 gives a peak of 2.
			var amp = (float)state * amplitude;

			switch (signalType)
			{
				case SignalType.SINE:
					// Shifted to run from 0 to amp; at time 0 with phase 0 it gives amp / 2.
					return (Mathf.Sin((time * frequency + phase) * 2 * Mathf.PI) + 1) * amp * 0.5f;

				case SignalType.SQUARE:
					// Repeat * frequency gives the position within a cycle, from 0 to 1. With
					// frequency 2 and time 0.3: Repeat(0.3, 0.5) = 0.3, and 0.3 * 2 = 0.6, which
					// is not below a duty of 0.5, so the output is 0.
					return ((Mathf.Repeat(time + phase, 1 / frequency) * frequency) < squareDutyCycle) ? amp : 0;

				case SignalType.SAW_A:
					return (Mathf.Repeat(time + phase, 1 / frequency) * frequency) * amp;

				case SignalType.SAW_B:
					return (1 - (Mathf.Repeat(time + phase, 1 / frequency) * frequency)) * amp;

				case SignalType.TRIANGLE:
					// Rises from 0 to amp over 1 / frequency seconds, then falls back over the
					// next.
					return Mathf.PingPong(time, 1 / frequency) * frequency * amp;

				case SignalType.CONSTANT:
					return amp;

				default:
					return 0f;
			}
		}
	}
}
