using System.Collections;
using System.Collections.Generic;
using Butcher.Game.Level;

namespace Butcher.Game.Objects
{
	public static class CircuitSignal
	{
		public const double ON = 1.0;
		public const double OFF = 0.0;

		public static bool IsON(double value)
		{
			// Any nonzero value counts as on, including negative and fractional ones.
			return value != 0;
		}

		public static bool IsEquivalent(double a, double b)
		{
			return IsON(a) == IsON(b);
		}
	}

	/// <summary>
	/// An object that computes, relays, etc, logic and its state 
	/// as well as the state of its inputs.
	/// </summary>
	public abstract class CircuitElement : Core.PausableMonoBehaviour
	{
		protected double state = CircuitSignal.OFF;
		protected bool alwaysBroadcast = false;
		bool broadcasted = false;
		UnityEngine.Coroutine broadcastCoroutine;

		/// <summary>
		/// If this is on the auto-broadcast of the circuit will update its
		/// state and will broadcast it as its first task at the start of
		/// the level.
		/// </summary>
		[SpawnerAttribute(true)]
		public bool autoBroadcastOnStart;

		[SpawnerOldName("State")]
		[SpawnerAttribute(0.0)]
		public double InitState = 0.0;

		[UnityEngine.SerializeField]
		bool ignoreInEditor = false;
		public bool IgnoreInEditor { get { return ignoreInEditor; } }

		[SpawnerAttribute(0)]
		public int circuitPriority;

		/// <summary>
		/// The simple OUT value, if the element internally needs to
		/// calculate something else it could overwrite this.
		/// </summary>
		public virtual double State
		{
			get { return state; }
		}

		/// <summary>
		/// Custom input callback
		/// </summary>
		/// <param name="state"></param>
		protected abstract void SetState(double state, ref bool autoBroadcast);

		protected List<CircuitElement> inputs = new List<CircuitElement>();
		protected List<CircuitElement> outputs = new List<CircuitElement>();
		public int InputCount { get { return inputs.Count; } }

		public bool Broadcasted
		{
			get { return broadcasted; }
		}

		bool canBroadcast = true;
		long activationFrame = -1;

		public void InitCircuitElementState()
		{
			// Blocks every broadcast path so only local state is set during init.
			canBroadcast = false; // UpdateSignal() is used to directly update state without broadcasting
			UpdateSignal(InitState);
			canBroadcast = true;
		}

		public void InitCircuitElementBroadcast()
		{
			// Ensure the element is broadcasting at least once in the chain, so it
			// initializes all other elements in it

			if (autoBroadcastOnStart)
			{
				Broadcast(state, true);
			}
		}

		public CircuitElement ConnectTo(CircuitElement ce)
		{
			// Duplicate connections are ignored, keeping both sides of the link consistent.
			if (outputs.IndexOf(ce) == -1 && ce.inputs.IndexOf(this) == -1)
			{
				ce.inputs.Add(this);
				outputs.Add(ce);
			}

			return this;
		}

		public CircuitElement DisconnectFrom(CircuitElement ce)
		{
			if (outputs.IndexOf(ce) != -1)
			{
				outputs.Remove(ce);
			}
			if (ce.inputs.IndexOf(this) != -1)
			{
				ce.inputs.Remove(this);
			}

			return this;
		}

		public static bool debug = false;
		static int circuitBroadcasts = 0;

		public void UpdateSignal(double signal)
		{
			var autoBroadcast = true;
			SetState(signal, ref autoBroadcast);

			if (autoBroadcast)
			{
				BroadcastSignal(state);
			}
		}

		protected void BroadcastSignal(double signal)
		{
			// If the level has started broadcast immediately
			// otherwise delay to wait for the Init to be called

			if (GameManager.LevelFrames != activationFrame)
			{
				if (broadcastCoroutine != null)
				{
					StopCoroutine(broadcastCoroutine);
				}

				if (canBroadcast)
				{
					Broadcast(signal, false);
				}
			}
			else
			{
				DelayedBroadcastSignal(signal);
			}

		}

		protected void DelayedBroadcastSignal(double signal)
		{
			if (!canBroadcast)
			{
				return;
			}

			if (broadcastCoroutine != null)
			{
				StopCoroutine(broadcastCoroutine);
			}

			broadcastCoroutine = StartCoroutine(DelayedBroadcastCoroutine(signal));
		}

		static UnityEngine.WaitForEndOfFrame oneFrame = new UnityEngine.WaitForEndOfFrame();

		IEnumerator DelayedBroadcastCoroutine(double signal)
		{
			yield return oneFrame;

			if (canBroadcast)
			{
				Broadcast(signal, false);
			}
		}

		void Broadcast(double signal, bool alwaysBroadcast)
		{
			activationFrame = GameManager.LevelFrames;

			broadcasted = true;

			for (int i = 0; i < outputs.Count; i++)
			{
				var circuit = outputs[i];
				// A target that already holds the value is skipped unless forced or the target
				// always recomputes.
				if (alwaysBroadcast || circuit.alwaysBroadcast || circuit.state != signal)
				{
					if (debug)
					{
						circuitBroadcasts++;
					}

					circuit.UpdateSignal(signal);
				}
			}
		}

		/// <summary>
		/// Returns the count since the last call, then resets it.
		/// </summary>
		public static int UpdateBroadcastDebugStats()
		{
			var counter = circuitBroadcasts;
			circuitBroadcasts = 0;
			return counter;
		}

		public override string ToString()
		{
			return GetType().Name;
		}
	}
}
