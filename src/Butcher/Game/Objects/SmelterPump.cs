/*
 * A circuit-driven pump that, on an ON signal while ready, triggers its animation and engine
 * sound. It then re-arms after 5.5 s and raises "finished_job". A temperature value is pushed up
 * by SinglePump, clamped at 0.6 and decays each frame. It sets the alpha of the temperature
 * sprites and how many sparks CloseSound emits. SinglePump, SteamSound, CloseSound and SpawnSmoke
 * aren't called from this class. The particle systems they use are fetched in Awake.
 */
using System;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using UnityEngine;
using UnityShared.Sound;
using Random = UnityEngine.Random;

namespace Butcher.Game.Objects
{
	public class SmelterPump : CircuitElement
	{
		[SerializeField]
		private Renderer lavaRenderer;
		
		[SerializeField]
		private Animator pumpAnimator;
		
		[SerializeField]
		private Transform smokeEmitPos;
		
		[SerializeField]
		private Transform sparkEmitPos;
		
		[SerializeField]
		private SpriteRenderer[] temperatureSprites;

		[SerializeField]
		private FMODAudioSource pumpEngine;
		[SerializeField]
		private FMODAudioSource steamSound;
		[SerializeField]
		private FMODAudioSource closeSound;

		private ParticleSystemData explosionSparkParticles;
		private ParticleSystemData persistentSmokeParticles;

		private int pumpHash = Animator.StringToHash("Operation");

		private float temperature;
		private float temperatureRiseSpeed;
		private const float maxTemperature = 0.6f;
		private const float minTemperature = 0;

		private bool isReady = true;
		
		private Color color = Color.white;
		[Spawner]
		public Color Color
		{
			get
			{
				return color;
			}
			set
			{
				// Alpha is forced to 1. Renderer.material gives this renderer its own material
				// instance, so other pumps keep their colour.
				color = value;
				color.a = 1;
				lavaRenderer.material.SetColor("_Color", color);
			}
		}

		public bool IsReady
		{
			get
			{
				return isReady;
			}
		}

		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			// The signal is stored every time, but a cycle starts only if the signal is ON and the
			// pump is idle. ON signals during a running cycle are ignored.
			state = signal;

			if (CircuitSignal.IsON(signal) && isReady)
			{
				isReady = false;
				pumpAnimator.SetTrigger(pumpHash);
				pumpEngine.Play();
				// Invoked by method name, so renaming DelayFinishJob breaks the cycle without a
				// compile error.
				Invoke("DelayFinishJob", 5.5f);
			}
		}

		void Awake()
		{
			explosionSparkParticles = SharedParticleSystem.GetParticleSystem("ExplosionSpark");
			persistentSmokeParticles = SharedParticleSystem.GetParticleSystem("PersistentSmoke");
		}

		private void SinglePump()
		{
			// Each pump adds 0.01 to the rise rate, which then shrinks by 1% per frame in Update.
			temperatureRiseSpeed += 0.01f;
		}

		private void SteamSound()
		{
			steamSound.PlayOneShot(smokeEmitPos.position);
		}

		private void CloseSound()
		{
			closeSound.PlayOneShot(smokeEmitPos.position);

			var dist = (CameraUtils.SideScroller.Instance.transform.position - sparkEmitPos.position).magnitude;
			// Shake falls off linearly with camera distance: full 8 at 0, 4 at 250 units, none at
			// 500 or more.
			CameraUtils.SideScroller.Instance.Shake(8 * (1 - Mathf.Min(1, dist / 500)));

			// Sparks appear only above 0.3, at 20 × temperature; at the 0.6 cap that is 12.
			if (temperature > 0.3f)
			{
				SharedParticleSystem.Emit(explosionSparkParticles, (int)(20 * temperature), sparkEmitPos.position, 500f, 5f);
			}
		}

		private void SpawnSmoke()
		{
			SharedParticleSystem.Emit(persistentSmokeParticles, 8, smokeEmitPos.position, 0f, 5f);
		}

		void Update()
		{
			// Sprites show the previous frame's temperature, since the update happens below.
			foreach (SpriteRenderer spriteRenderer in temperatureSprites)
			{
				Color c1 = spriteRenderer.color;
				spriteRenderer.color = new Color(c1.r, c1.g, c1.b, temperature);
			}

			temperature = Mathf.Min(temperature + temperatureRiseSpeed, maxTemperature);
			// After clamping, temperature relaxes 0.1% of the way toward 0 each frame; 0.6 with no
			// rise becomes 0.5994.
			temperature += (minTemperature - temperature) * 0.001f;
			temperatureRiseSpeed *= 0.99f;
		}

		private void DelayFinishJob()
		{
			isReady = true;
			pumpEngine.Stop();
			this.Events().Trigger("finished_job");
		}
	}
}
