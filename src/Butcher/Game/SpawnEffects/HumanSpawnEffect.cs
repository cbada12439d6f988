/*
 * Human respawn effect. It plays a sound when the respawn starts and emits cyan-tinted sparks
 * while the respawn progresses. It ends with a burst of 20 small particles. Both particle systems
 * are looked up once in Awake.
 */
using UnityEngine;
using UnityShared.Sound;
using Butcher.Game.Particles;

namespace Butcher.Game.SpawnEffects {

    public class HumanSpawnEffect : SpawnEffect {

        [SerializeField]
        private FMODAudioSource audioClip;

        private ParticleSystemData smallParticles;
        private ParticleSystemData sparkParticles;

        private float respawnAmount;

        private void Awake() {
            smallParticles = SharedParticleSystem.GetParticleSystem("Small");
            sparkParticles = SharedParticleSystem.GetParticleSystem("Spark");
        }

        public override void FinishRespawn(Vector2 position) {
            SharedParticleSystem.Emit(smallParticles, 20, position, 50f, 0.2f);
        }

        public override void StartRespawn(Vector2 position) {
            respawnAmount = 0;
            audioClip.PlayOneShot(position);
        }

        public override void ProcessRespawn(Vector2 position, float t) {
            // Progress is accumulated at half rate and only whole units are emitted, keeping the
            // fraction; e.g. t=0.8 three times gives 0.4, 0.8, 1.2, so 1 spark is emitted and 0.2
            // is kept.
            respawnAmount += t * 0.5f;
            if (Mathf.Floor(respawnAmount) > 0) {
                // As t grows, spark speed (1-t)*100 and lifetime 0.05*(2-t) both shrink.
                SharedParticleSystem.Emit(sparkParticles, (int)(respawnAmount), position, (1 - t) * 100, 0.05f * (2 - t), new Color(0.5f, 1f, 1f));
                respawnAmount -= Mathf.Floor(respawnAmount);
            }
        }
    }
}
