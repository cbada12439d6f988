/*
 * Base for triggers that wait on a set of spawns. When the input turns on, Wait waits one frame
 * end, finds the spawns whose names match the expression and hands them to the subclass. It then
 * polls PassedCount each frame until the required percentage is reached and broadcasts ON. When
 * the input turns off, OFF is broadcast a frame later without stopping the wait.
 */
using System.Collections;
using System.Text.RegularExpressions;
using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Game.Objects.Circuit
{
	public abstract class GenericWaitTrigger : CircuitElement
	{
		[SpawnerAttribute("")]
		public string searchExpression;

		[SpawnerAttribute(true)]
		public bool matchWholeWord;

		[SpawnerOldName("requiredKillsPercent")]
		[SpawnerAttribute(100)]
		public int requiredPercent;

		Coroutine waitCoroutine;

		int totalCount;

		protected abstract int PassedCount { get; }

		protected abstract void BeginWatching(Spawn[] spawns);

		protected abstract void EndWatching();

		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			autoBroadcast = false;
			if (!CircuitSignal.IsEquivalent(state, signal))
			{
				state = signal;

				if (CircuitSignal.IsON(state))
				{
					// Only an off-then-on change while a wait is still running reaches this point.
					// The old watch is ended before its coroutine stops.
					if (waitCoroutine != null)
					{
						EndWatching();
						StopCoroutine(waitCoroutine);
					}

					waitCoroutine = StartCoroutine(Wait());
				}
				else
				{
					DelayedBroadcastSignal(state);
				}
			}
		}

		IEnumerator Wait()
		{
			yield return new WaitForEndOfFrame();

			// With an empty expression, or in editor mode, ON is passed on right after the frame
			// end.
			if (searchExpression.Length > 0 && !InGameEditor.EditorManager.Instance.IsEditorMode)
			{
				// Whole-word mode anchors the whole alternation, so "grunt" does not match
				// "grunt2".
				var expression = new Regex(matchWholeWord ? "^(?:" + searchExpression + ")$" : searchExpression);

				Spawn[] spawns = LevelManager.Instance.FindAllSpawns(expression);

				if (spawns.Length > 0)
				{
					totalCount = spawns.Length;

					BeginWatching(spawns);

					// Integer division rounds down; 7 spawns at 50% need 350 / 100 = 3 passes.
					while (PassedCount < (totalCount * requiredPercent / 100))
					{
						yield return null;
					}

					EndWatching();
				}
			}

			DelayedBroadcastSignal(state);
		}

		void OnDestroyed()
		{
			EndWatching();
		}
	}
}
