/*
 * Drives only a corpse's aim. Update does nothing, and aim is relative: while agonizing, it sweeps
 * a 16-unit vector over the right half-circle with time; otherwise it points straight ahead at
 * (16, 0).
 */
using UnityEngine;
using Butcher.Game.Components;

namespace Butcher.Game.AI
{
	using Actors;

	[RequireComponent(typeof(PlatformerActor))]
	[RequireComponent(typeof(Corpse))]
	public class CorpseController : MovementController
	{
		Corpse corpse;

		void Awake()
		{
			corpse = GetComponent<Corpse>();
			feed.isAbsoluteAim = false;
		}

		public override void Update()
		{
		}

		public override void UpdateAim()
		{
			if (corpse.IsAgonizing())
			{
				feed.aim = (new Vector2(Mathf.Abs(Mathf.Cos(Time.time)), Mathf.Sin(Time.time)) * 16);
			}
			else
			{
				feed.aim = new Vector2(16, 0);
			}
		}
	}
}
