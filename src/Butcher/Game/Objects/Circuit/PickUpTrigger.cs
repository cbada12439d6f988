/*
 * Counts matched spawns whose pickups are destroyed or deactivated. GenericWaitTrigger compares
 * that count with its required percentage.
 */
using System.Collections.Generic;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.PickUps;
using UnityEngine;

namespace Butcher.Game.Objects.Circuit
{
	public class PickUpTrigger : GenericWaitTrigger
	{
		List<GenericPickUp> watchedPickups = new List<GenericPickUp>();

		protected override int PassedCount
		{
			get
			{
				int activatedCount = 0;

				for (int i = 0; i < watchedPickups.Count; i++)
				{
					GenericPickUp pu = watchedPickups[i];
					// A spawn without a GenericPickUp adds null here, which counts as passed from
					// the start.
					if (pu == null || !pu.gameObject.activeSelf)
					{
						activatedCount++;
					}
				}

				return activatedCount;
			}
		}

		protected override void BeginWatching(Spawn[] spawns)
		{
			watchedPickups.Clear();

			for (int i = 0; i < spawns.Length; i++)
			{
				GenericPickUp pu = spawns[i].GetComponent<GenericPickUp>();
				// The list is kept in spawn order, so PassedCount recounts it in full on every
				// poll.
				watchedPickups.Add(pu);
			}
		}

		protected override void EndWatching()
		{
			watchedPickups.Clear();
		}
	}
}
