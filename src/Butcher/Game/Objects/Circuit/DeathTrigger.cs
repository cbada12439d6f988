/*
 * Counts kill events raised by the actors on the spawns that GenericWaitTrigger matched. The count
 * is reset for each new wait, and the handlers are removed when the wait ends.
 */
using System.Collections.Generic;
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Game.Objects.Circuit
{
	public class DeathTrigger : GenericWaitTrigger
	{
		int killCounter;
		List<PlatformerActor> watchedActors = new List<PlatformerActor>();

		protected override int PassedCount
		{
			get { return killCounter; }
		}

		protected override void BeginWatching(Spawn[] spawns)
		{
			// Clearing both here lets a restarted wait begin from zero kills with a fresh actor
			// list.
			watchedActors.Clear();
			killCounter = 0;

			for (int i = 0; i < spawns.Length; i++)
			{
				// A spawn without a PlatformerActor adds null, which is then skipped when
				// subscribing.
				PlatformerActor actor = spawns[i].GetComponent<PlatformerActor>();
				watchedActors.Add(actor);
			}

			for (int i = 0; i < watchedActors.Count; i++)
			{
				if (watchedActors[i] != null)
				{
					Events.OnEvent(watchedActors[i], "kill", KillEventHandler);
				}
			}
		}

		protected override void EndWatching()
		{
			for (int i = 0; i < watchedActors.Count; i++)
			{
				if (watchedActors[i] != null)
				{
					// The same handler must be removed from each actor, or kills after the wait
					// would still raise the counter.
					Events.OffEvent(watchedActors[i], "kill", KillEventHandler);
				}
			}

			watchedActors.Clear();
		}

		void KillEventHandler(EventObject sender, object data)
		{
			// Every kill event from a watched actor counts; each wait starts the counter from zero.
			killCounter++;
		}
	}
}
