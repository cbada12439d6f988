using Butcher.Core;
using Butcher.Game.Particles.CommonComponents;
using UnityEngine;

namespace Butcher.Game.Particles
{
	/// <summary>
	/// Pooled debris (gibs, shell cases) with real physics that stays in the level until the pool
	/// reuses it, unless decals are off. A bleeding piece drips blood paint while it moves.
	/// </summary>
	[RequireComponent(typeof(UnityPhysicalComponent))]
	public class PersistentShit : PausableMonoBehaviour
	{
		public UnityPhysicalComponent unityPhysical;

		[SerializeField]
		private bool bleeds;

		[SerializeField]
		private int bleedFrames = 60;

		[SerializeField]
		private int bleedInterval = 6;

		private int age;

		private void Awake()
		{
			if (unityPhysical == null)
			{
				unityPhysical = GetComponent<UnityPhysicalComponent>();
			}
		}

		private void OnRevive()
		{
			age = 0;
			if (!Config.visualDecals.Value)
			{
				gameObject.SetActive(false);
			}
		}

		private void FixedUpdate()
		{
			age++;
			if (bleeds && age <= bleedFrames && age % bleedInterval == 0 && unityPhysical.Velocity.sqrMagnitude > 0.01f)
			{
				PaintSystem.Current.Spawn(unityPhysical.RealPosition, unityPhysical.Velocity * 0.5f, 30, true, ConstSettingsManager.GetBloodColor(), 0, false);
			}
		}

		/// <summary>
		/// Broadcast when the decals setting changes; debris is hidden when decals are off.
		/// </summary>
		private void OnDecalEnable(bool value)
		{
			if (!value)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
