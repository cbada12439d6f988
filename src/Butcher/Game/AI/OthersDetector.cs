using Butcher.Game.Actors;
using Butcher.Game.Components;
using UnityEngine;

namespace Butcher.Game.AI
{
	/// <summary>
	/// Keeps allies from bunching up: finds the nearest living ally within radius and steers away
	/// from it.
	/// </summary>
	public class OthersDetector : MonoBehaviour
	{
		[SerializeField]
		private float radius = 12f;

		private PlatformerActor actor;
		private PlatformerActor nearest;

		private void Awake()
		{
			actor = GetComponent<PlatformerActor>();
		}

		public bool IsNearSomeoneElse()
		{
			nearest = null;
			float nearestDistance = float.PositiveInfinity;
			Collider[] colliders = Physics.OverlapSphere(actor.CenterPosition, radius, 1 << gameObject.layer);

			for (int i = 0; i < colliders.Length; i++)
			{
				Rigidbody body = colliders[i].attachedRigidbody;
				PlatformerActor other = body != null ? body.GetComponent<PlatformerActor>() : null;
				if (other == null || other == actor || other.IsDead || other.IsCorpse || other.Hostility != actor.Hostility)
				{
					continue;
				}

				float distance = Mathf.Abs(other.transform.position.x - transform.position.x);
				if (distance < nearestDistance)
				{
					nearestDistance = distance;
					nearest = other;
				}
			}

			return nearest != null;
		}

		/// <summary>
		/// Walks away from the ally found by the last IsNearSomeoneElse.
		/// </summary>
		public void Repel(MovementController.Feed feed)
		{
			if (nearest == null)
			{
				return;
			}

			float away = transform.position.x - nearest.transform.position.x;
			if (away == 0f)
			{
				away = Random.value < 0.5f ? -1f : 1f;
			}

			feed.moveLeft = away < 0f;
			feed.moveRight = away > 0f;
		}
	}
}
