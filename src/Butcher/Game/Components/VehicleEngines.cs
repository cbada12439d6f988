/*
 * Emits exhaust smoke for a vehicle and mutes its engine sound while the renderer is off screen.
 * Exhaust(num) refills ten shared particle definitions for one exhaust point and sends them in a
 * single bulk emit.
 */
using Butcher.Core;
using Butcher.Game.Particles;
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.Components
{
    public class VehicleEngines : PausableMonoBehaviour
    {
        [SerializeField]
        private Vehicle parent;
        [SerializeField]
        private Transform[] exhausts;
        [SerializeField]
        private Vector2[] exhaustVelocities;
        [SerializeField]
        private FMODAudioSource engineSound;

        /// <summary>
        /// Ten definitions made once in Awake and rewritten on every emit.
        /// </summary>
        private readonly ParticleDefinition[] particles = new ParticleDefinition[10];

        private void Awake()
        {
            for (var i = 0; i < particles.Length; i++)
            {
                particles[i] = new ParticleDefinition();
            }
        }

        private void OnBecameInvisible()
        {
            if (engineSound != null)
            {
                engineSound.enabled = false;
            }
        }

        private void OnBecameVisible()
        {
            if (engineSound != null)
            {
                engineSound.enabled = true;
            }
        }

        private void Exhaust(int num)
        {
            var e = exhausts[num].position;
            // exhaustVelocities must have an entry for each exhaust index used.
            var v = exhaustVelocities[num];
            for (var i = 0; i < particles.Length; i++)
            {
                var p = particles[i];
                // Smoke keeps 50–100% of the exhaust velocity plus the vehicle's per-step motion,
                // so it drifts with the moving vehicle.
                p.generalVelocity = v * Random.Range(0.5f, 1f) + parent.Velocity;
                p.position = e;
                p.lifeMul = Random.Range(0.1f, 0.4f);
                p.color = Color.white;
            }
            SharedParticleSystem.EmitBulk("Smoke", particles);
        }
    }
}
