/*
 * Portal respawn effect. It plays its sound at both the start and the finish of a respawn. In
 * between it sprays cyan sparks that thin out and slow down as progress t rises.
 */
using UnityEngine;
using UnityShared.Sound;
using Butcher.Game.Particles;

namespace Butcher.Game.SpawnEffects {

    public class PortalSpawnEffect : SpawnEffect{
        [SerializeField]
        private FMODAudioSource audioClip;

        private ParticleSystemData sparkParticles;

        private void Awake() {
            sparkParticles = SharedParticleSystem.GetParticleSystem("Spark");
        }

        public override void FinishRespawn(Vector2 position) {
            audioClip.PlayOneShot(position);
        }

        public override void StartRespawn(Vector2 position) {
            audioClip.PlayOneShot(position);
        }

        public override void ProcessRespawn(Vector2 position, float t) {
            // Sparks peak at the start: t=0 gives 3 sparks at speed 30, t=0.5 gives 1, and for t
            // above 2/3 none are emitted.
            float amount = 3*(1f-t);
            if(Mathf.Floor(amount) > 0) {
                SharedParticleSystem.Emit(sparkParticles, (int)(amount), position, amount*10, 0.01f+0.3f*t, new Color(0.5f, 1f, 1f));
                amount-=Mathf.Floor(amount);
            }
        }

    }
}
