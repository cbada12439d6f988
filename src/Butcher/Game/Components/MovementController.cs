using Butcher.Core;
using System;
using UnityEngine;

namespace Butcher.Game.Components
{
	/// <summary>
	/// The "brain" of an actor: the player's input or an AI fills the feed that PlatformerActor
	/// acts on each update.
	/// </summary>
	public abstract class MovementController : PausableMonoBehaviour
	{
		/// <summary>
		/// What the actor is told to do this update. aim is a world point when isAbsoluteAim is
		/// set, else a direction relative to the actor.
		/// </summary>
		public class Feed
		{
			public bool moveLeft;
			public bool moveRight;
			public bool jump;
			public bool jumpOff;
			public bool melee;
			public bool run;
			public bool shoot;
			public bool dashLeft;
			public bool dashRight;
			public bool interact;
			public bool isAbsoluteAim;
			public Vector2 aim;
		}

		[NonSerialized]
		public Feed feed = new Feed();

		/// <summary>
		/// Whether the controller sleeps with its actor when the actor leaves the screen.
		/// </summary>
		public bool canTurnOff = true;

		public abstract void Update();

		public abstract void UpdateAim();
	}
}
