/*
 * Shows a short-lived animated icon above an AI actor. SetAttack plays the attack frames for 0.5
 * seconds and SetConfusion plays the confusion frames for 2 seconds; a coroutine then hides the
 * icon, and Stop or Reset hides it early. The component, its SpriteAnimation and its
 * SpriteRenderer are switched on and off together, so LateUpdate only runs while an icon is
 * showing.
 */
using UnityEngine;

namespace Butcher.Game.AI
{
	using Components;

	public class AIIcons : MonoBehaviour
	{
		public Sprite[] attack;
		public Sprite[] confusion;

		SpriteAnimation spriteAnimation;
		SpriteRenderer spriteRenderer;

		Coroutine currentMode;

		Vector3 originalPosition;

		void Awake()
		{
			spriteAnimation = GetComponent<SpriteAnimation>();
			spriteRenderer = GetComponent<SpriteRenderer>();
			SetEnabled(false);
		}

		void Start()
		{
			originalPosition = transform.localPosition;
		}

		public void SetAttack()
		{
			SetAnimation(attack, 0.5f);
		}

		public void SetConfusion()
		{
			SetAnimation(confusion, 2f);
		}

		public void Reset()
		{
			Stop();
		}

		void SetAnimation(Sprite[] variant, float maxTime)
		{
			// Stopping first lets a new icon replace a running one, so the old timer cannot hide
			// the new icon early.
			Stop();
			SetEnabled(true);
			currentMode = StartCoroutine(SetAnimationCoroutine(variant, maxTime));
		}

		void Stop()
		{
			if (currentMode != null)
			{
				StopCoroutine(currentMode);
			}
			SetEnabled(false);
		}

		void SetEnabled(bool enabled)
		{
			this.enabled = enabled;
			spriteAnimation.enabled = enabled;
			spriteRenderer.enabled = enabled;
		}

		System.Collections.IEnumerator SetAnimationCoroutine(Sprite[] variant, float maxTime)
		{
			spriteAnimation.SetFrames(variant);
			float targetTime = Time.time + maxTime;
			while (Time.time < targetTime)
			{
				yield return null;
			}
			currentMode = null;
			SetEnabled(false);
		}

		void LateUpdate()
		{
			Butcher.CameraUtils.Pixelation pixelation = Butcher.CameraUtils.Pixelation.Instance;
			Vector3 camera = Butcher.CameraUtils.SideScroller.Instance.transform.position;
			Vector3 own = transform.parent.position;

			int halfScreenHeihgt = pixelation.pixelHeight / 2;

			// The icon is adjusted only while its parent is within 8 units past the screen's top
			// or bottom edge, and it is then kept 10 units inside them. With pixelHeight 180 and
			// camera y 0, a parent at y 95 has its icon clamped to y 80.
			if (own.y > camera.y - halfScreenHeihgt - 8 && own.y < camera.y + halfScreenHeihgt + 8)
			{
				transform.localPosition = originalPosition;
				Vector3 pos = transform.position;
				pos.y = Mathf.Clamp(pos.y, camera.y - halfScreenHeihgt + 10, camera.y + halfScreenHeihgt - 10);
				transform.position = pos;
			}
		}
	}
}
