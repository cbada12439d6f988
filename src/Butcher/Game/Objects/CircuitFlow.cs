/*
 * Factory helpers for building logic gates in code. Each one creates a GameObject named after the
 * gate type, places it under one shared "LogicGates" object inside the level's objects container,
 * and adds the gate component. The overloads that take an element connect the new gate's output to
 * it and return the gate.
 */
using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Game.Objects
{
	using Circuit;

	public static class CircuitFlow
	{
		/// <summary>
		/// Cached across calls, so every gate lands under the same container.
		/// </summary>
		static Transform logicGates = null;

		static T Create<T>() where T : Component
		{
			var go = new GameObject(typeof(T).Name);

			// Unity's == treats a destroyed object as null, so a new container is made once the
			// old one is gone.
			if (logicGates == null)
			{
				logicGates = new GameObject("LogicGates").transform;
				logicGates.parent = LevelManager.Instance.ObjectsContainer;
			}

			go.transform.parent = logicGates;
			return go.AddComponent<T>();
		}

		public static CircuitElement NOT()
		{
			return Create<Not>();
		}

		public static CircuitElement NOT(CircuitElement ce)
		{
			var not = Create<Not>();
			// ConnectTo makes ce an output of the new gate, so the gate drives ce; inputs feeding
			// the gate must be connected separately.
			not.ConnectTo(ce);
			return not;
		}

		public static CircuitElement AND()
		{
			return Create<And>();
		}

		public static CircuitElement AND(CircuitElement ce)
		{
			var and = Create<And>();
			and.ConnectTo(ce);
			return and;
		}

		public static CircuitElement OR()
		{
			return Create<Or>();
		}

		public static CircuitElement OR(CircuitElement ce)
		{
			var or = Create<Or>();
			or.ConnectTo(ce);
			return or;
		}

		public static CircuitElement XOR()
		{
			return Create<Xor>();
		}

		public static CircuitElement XOR(CircuitElement ce)
		{
			var xor = Create<Xor>();
			xor.ConnectTo(ce);
			return xor;
		}

		public static CircuitElement DELAY(CircuitElement ce, float time)
		{
			var delay = Create<Delay>();
			delay.ConnectTo(ce);
			// The delay in seconds is set after the gate is connected.
			delay.delay = time;
			return delay;
		}
	}
}
