using Butcher.Game.Actors;
using Butcher.Game.Components;
using UnityEngine;

namespace Butcher.Game.AI
{
	/// <summary>
	/// Panic: a hurt actor may, and a burning one does, run away from the threat for a while,
	/// taking over its controller's feed. Also tells the AI when a step ahead would be a deadly
	/// drop.
	/// </summary>
	public class Fear : MonoBehaviour
	{
		[SerializeField]
		private float fearProbability = 0.3f;

		[SerializeField]
		private float fearTime = 3f;

		/// <summary>
		/// How far ahead of the feet the ground is looked for.
		/// </summary>
		[SerializeField]
		private float edgeLookAhead = 8f;

		/// <summary>
		/// A drop deeper than this is dangerous.
		/// </summary>
		[SerializeField]
		private float maxSafeDrop = 32f;

		private PlatformerActor actor;
		private AIUtils aiUtils;
		private float fearUntil = float.NegativeInfinity;
		private float fleeDirection = 1f;

		public bool isFear
		{
			get { return Time.time < fearUntil; }
		}

		/// <summary>
		/// True when there is no ground within maxSafeDrop just ahead of where the actor is going.
		/// </summary>
		public bool isOnDangerousEdge
		{
			get
			{
				float direction = Mathf.Abs(actor.platformer.velocity.x) > 0.05f ? Mathf.Sign(actor.platformer.velocity.x) : (float)(int)actor.Direction;
				return IsDangerousEdge(direction);
			}
		}

		private void Awake()
		{
			actor = GetComponent<PlatformerActor>();
			aiUtils = GetComponent<AIUtils>();
		}

		private void OnStagger()
		{
			if (Random.value < fearProbability)
			{
				Frighten();
			}
		}

		private void OnBurnStagger()
		{
			Frighten();
		}

		private void Frighten()
		{
			// The attacker is only known while the hurt message is handled.
			PlatformerActor threat = actor.attacker != null ? actor.attacker : aiUtils != null ? aiUtils.currentVictim : null;
			if (threat != null && threat.transform.position.x != transform.position.x)
			{
				fleeDirection = Mathf.Sign(transform.position.x - threat.transform.position.x);
			}
			else
			{
				fleeDirection = Random.value < 0.5f ? -1f : 1f;
			}

			fearUntil = Time.time + fearTime;
		}

		/// <summary>
		/// Runs away, turning back at deadly drops; no shooting, melee or jumping.
		/// </summary>
		public void ChangeFeed(ref MovementController.Feed feed)
		{
			if (IsDangerousEdge(fleeDirection))
			{
				fleeDirection = -fleeDirection;
			}

			feed.moveLeft = fleeDirection < 0f;
			feed.moveRight = fleeDirection > 0f;
			feed.run = true;
			feed.shoot = false;
			feed.melee = false;
			feed.jump = false;
			feed.jumpOff = false;
		}

		private bool IsDangerousEdge(float direction)
		{
			if (actor.platformer.isGrounded == 0 || actor.platformer.isSwimming > 0)
			{
				return false;
			}

			Vector3 origin = actor.transform.position + new Vector3(direction * edgeLookAhead, 1f, 0f);
			int ground = GameManager.levelObstacleMask | GameManager.levelOneWayMask | GameManager.actorObstacleMask;
			return !Physics.Raycast(origin, Vector3.down, maxSafeDrop + 1f, ground);
		}
	}
}
