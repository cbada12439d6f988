/*
 * Plays hit feedback for a shield. On a hit it emits four sparks along the force direction,
 * flashes an explosion light, triggers the "Hit" animation and plays a sound at the impact point;
 * SetState drives the "IsOn" animator flag.
 */
using UnityEngine;
using Random = UnityEngine.Random;
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using UnityShared.Sound;

namespace Butcher.Game.Components
{
	public class Shield : MonoBehaviour
	{
		[SerializeField]
		private FMODAudioSource ohHitSound;

		[SerializeField]
		private Animator animator;

		private ParticleSystemData gunSparkParticles;

        /// <summary>
        /// The animator parameter hashes are computed once per instance rather than on each call.
        /// </summary>
        private int hitHash = Animator.StringToHash("Hit");
        private int isOnHash = Animator.StringToHash("IsOn");

        private void Awake()
        {
            gunSparkParticles = SharedParticleSystem.GetParticleSystem("GunSpark");
        }

		public void DestroyMessage(DestructionData dd)
		{
			SharedParticleSystem.Emit(gunSparkParticles, 4, dd.point, dd.force.normalized * 4f);

            GameManager.Instance.FlashExplosion(dd.point, 5f, 1f);

			animator.SetTrigger(hitHash);
			ohHitSound.PlayOneShot(dd.point);
		}

		public void SetState(bool isOn)
		{
            animator.SetBool(isOnHash, isOn);
		}
	}
}
