/*
 * A deadly teleport pad. When a rigidbody tagged Player enters while the pad is inactive, a
 * 60-frame coroutine drags the player to the pad's centre. Meanwhile the shake, blood spray and
 * hum rise and the lights cross-fade. Then the player object is disabled, gore bursts out,
 * "teleport_player_kill" fires, and "teleport_end" follows 2 s later. isActive blocks a second
 * run; only SetState clears it. SetState sets the idle look and also writes startActive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Butcher.Core;
using Butcher.CameraUtils;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.Game.Actors;
using UnityShared.Sound;
using Random = UnityEngine.Random;
using Butcher.Game.Particles;

namespace Butcher.Game.Objects
{
	public class Teleport : MonoBehaviour
	{
		[SerializeField]
		private FMODAudioSource teleportSounds;
		[SerializeField]
		private FMODAudioSource goreSounds;
		[SerializeField]
		private FMODAudioSource teleportActive;

		[SerializeField]
		private SpriteRenderer checkedLight;
		[SerializeField]
		private SpriteRenderer uncheckedLight;
		
		[SerializeField]
		private SpriteAnimation activeAnimation;

		[SerializeField]
		private PersistentShit gibParticle;

		private SpriteRenderer animationSpriteRenderer;
		
		[SerializeField]
		private Color inactiveColor;
		[SerializeField]
		private Color activeColor;

		private SpriteRenderer ownRenderer;
		
		[HideInInspector]
		[Spawner(false)]
		public bool startActive;

		private bool isActive;

		void Awake()
		{
			animationSpriteRenderer = activeAnimation.GetComponent<SpriteRenderer>();
			ownRenderer = GetComponent<SpriteRenderer>();
		}

		void Start()
		{
			SetState(startActive);
		}

		public void SetState(bool state)
		{
			animationSpriteRenderer.enabled = state;
			checkedLight.enabled = state;
			uncheckedLight.enabled = !state;
			// Resetting volume to 1 matters because TurnOn takes the current volume as its fade
			// target before zeroing it.
			teleportActive.Volume = 1;
			teleportActive.gameObject.SetActive(state);
			ownRenderer.color = Color.Lerp(inactiveColor, activeColor, state ? 1 : 0);

			isActive = state;
			startActive = state;
		}

		IEnumerator TurnOn(GameObject user)
		{
			int frames = 60;
			isActive = true;

			teleportSounds.Play();
			checkedLight.enabled = true;
			animationSpriteRenderer.enabled = true;
			teleportActive.gameObject.SetActive(true);

			float maxVolume = teleportActive.Volume;
			teleportActive.Volume = 0;
			// The user must carry both a MovementController and a PlatformerActor. Its controller
			// is switched off so that only this loop positions it.
			user.GetComponent<MovementController>().enabled = false;
			PlatformerActor actor          = user.GetComponent<PlatformerActor>();
			Vector2         originalPos = actor.platformer.position;

			while( frames > 0 )
			{
				// factor is read before the decrement, so it runs 1, 59/60 … 1/60. The lerp goes
				// from the start up to 59/60 of the way to the centre.
				float factor = frames / 60.0f;
				
				frames--;

				actor.platformer.position = Vector2.Lerp(originalPos, transform.position, 1 - factor);
				actor.platformer.isGrounded = 0;

				SideScroller.Instance.Shake((1 - factor) * 5);

				Color tempColor = checkedLight.color;
				tempColor.a = 1 - factor;
				checkedLight.color = tempColor;

				tempColor = uncheckedLight.color;
				tempColor.a = factor;
				uncheckedLight.color = tempColor;
			
				// Blood per frame grows from 0 to 9 as the pull goes on.
				BloodExplosion((int)(10 * (1 - factor)));

				ownRenderer.color = Color.Lerp(activeColor, inactiveColor, factor);

				teleportActive.Volume = maxVolume * (1-factor);

				yield return new WaitForEndOfFrame();
				
				if (GameManager.IsPaused)
				{
					yield return new WaitForSeconds(0.001f);
				}
			}

			// The player object is deactivated, not destroyed.
			user.SetActive(false);

			GameManager.Instance.FlashExplosion(transform.position, 10, 2);
			goreSounds.Play();
			GoreExplosion();
			
			this.Events().Trigger("teleport_player_kill");

			uncheckedLight.enabled = false;

			yield return new WaitForSeconds(2);

			this.Events().Trigger("teleport_end");
		}

		void OnTriggerEnter(Collider c)
		{
			if (isActive) return;
			if (!c.attachedRigidbody.CompareTag("Player")) return;

			StartCoroutine(TurnOn(c.attachedRigidbody.gameObject));
		}

		void GoreExplosion()
		{
			BloodExplosion(150);

			// Fifteen gib objects are taken from the pool, each given a random launch speed of 1.5
			// to 5 and a random rotation.
			for( int i = 0; i < 15; i++ )
			{
				float angle = Random.Range(0, 360);
				PersistentShit spot = ObjectPool.Next<PersistentShit>(gibParticle);
				spot.unityPhysical.RealPosition = transform.position;
				spot.unityPhysical.Velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * Random.Range(1.5f, 5.0f);
				spot.transform.rotation = Quaternion.Euler( 0, 0, Random.Range(0, 360));
				ObjectPool.Done(spot);
			}		
		}

		void BloodExplosion(int amount)
		{
			for( int i = 0; i < amount; i++ )
			{
				float angle = Random.Range(0, 360);
				// The final flag is true for roughly 30% of the drops.
				PaintSystem.Current.Spawn(transform.position, new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * Random.Range(2f, 5f), Random.Range(50, 70), true, ConstSettingsManager.GetBloodColor(), 0, Random.value > 0.7f);
			}
		}
	}
}
