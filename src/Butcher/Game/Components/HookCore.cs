using Butcher.Game.Actors;
using UnityEngine;

namespace Butcher.Game.Components
{
	/// <summary>
	/// The deadly part of spikes and hooks (a trigger): actors that can be spiked are hurt on
	/// touch, bodies that can be hooked stay impaled on it. Either way the sprite turns bloody.
	/// </summary>
	public class HookCore : MonoBehaviour
	{
		[HideInInspector]
		public Sprite bloodSprite;

		[SerializeField]
		private SpriteRenderer spriteRenderer;

		[SerializeField]
		private float hurt = 1000f;

		private void OnTriggerEnter(Collider other)
		{
			Touch(other);
		}

		private void OnTriggerStay(Collider other)
		{
			Touch(other);
		}

		private void Touch(Collider other)
		{
			Rigidbody body = other.attachedRigidbody;
			PlatformerActor actor = body != null ? body.GetComponent<PlatformerActor>() : null;
			if (actor == null || actor.IsDead)
			{
				return;
			}

			if (actor.canBeHooked)
			{
				// An impaled body is held where it was caught.
				if (!actor.isHooked)
				{
					actor.isHooked = true;
					Bleed();
				}

				actor.platformer.velocity = Vector2.zero;
				actor.platformer.isGrounded = 1;
			}
			else if (actor.canBeSpiked)
			{
				actor.HurtMessage(hurt, actor.CenterPosition, Vector2.up);
				if (actor.IsDead)
				{
					Bleed();
				}
			}
		}

		private void Bleed()
		{
			if (spriteRenderer != null && bloodSprite != null)
			{
				spriteRenderer.sprite = bloodSprite;
			}
		}
	}
}
