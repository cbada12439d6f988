/*
 * Spawner objects whose names match the expression are found once in Start. When the input turns
 * on, the spawner waits one frame end, shuffles or name-sorts that cached array, and then spawns
 * them either one after another or all at once. Only after that does it broadcast ON. When the
 * input turns off, any running spawn is stopped and OFF is passed on.
 */
using System.Collections;
using System.Text.RegularExpressions;
using Butcher.Game.Level;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.Game.Objects.Circuit
{
	public class MassSpawner : CircuitElement
	{
		public enum SpawnMode
		{
			SEQUENTIALLY,
			ALL_AT_ONCE
		}

		public enum SortMode
		{
			SORT_BY_NAME,
			SHUFFLE
		}


		[SpawnerAttribute("")]
		public string searchExpression;

		[SpawnerAttribute(true)]
		public bool matchWholeWord;

		[SpawnerAttribute(0.5f)]
		public float sequenceDelay;

		[SpawnerAttribute(SpawnMode.SEQUENTIALLY)]
		public SpawnMode spawnMode;

		[SpawnerAttribute(SortMode.SORT_BY_NAME)]
		public SortMode sortMode;

		Coroutine spawnCoroutine;

		Spawner[] cachedFindResult;

		void Start()
		{
			// Whole-word mode wraps the expression in ^(?:...)$, so it must match the full name.
			var expression = new Regex(matchWholeWord ? "^(?:" + searchExpression + ")$" : searchExpression);

			cachedFindResult = LevelManager.Instance.FindAllSpawners(expression);
		}

		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			autoBroadcast = false;
			if (!CircuitSignal.IsEquivalent(state, signal))
			{
				state = signal;

				// Every on/off flip stops the running spawn coroutine before anything new starts.
				if (spawnCoroutine != null)
				{
					StopCoroutine(spawnCoroutine);
				}

				if (CircuitSignal.IsON(state))
				{
					spawnCoroutine = StartCoroutine(Spawn());
				}
				else
				{
					DelayedBroadcastSignal(state);
				}
			}
		}

		IEnumerator Spawn()
		{
			yield return new WaitForEndOfFrame();

			// An empty expression, editor mode or no matches skips spawning and only passes ON on.
			if (searchExpression.Length > 0 && !InGameEditor.EditorManager.Instance.IsEditorMode && cachedFindResult.Length > 0)
			{
				if (sortMode == SortMode.SHUFFLE)
				{
					Utils.Shuffle(cachedFindResult);
				}
				else
				{
					Utils.SortByName(cachedFindResult);
				}

				if (spawnMode == SpawnMode.SEQUENTIALLY)
				{
					// Waits for the whole timed sequence, so ON is broadcast only after the last
					// spawn.
					yield return ScriptEnvironment.CurrentLevel.SpawnAllTimed(cachedFindResult, sequenceDelay);
				}
				else
				{
					ScriptEnvironment.CurrentLevel.SpawnAll(cachedFindResult);
				}
			}

			DelayedBroadcastSignal(state);
		}
	}
}
