using Butcher.CameraUtils;
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.Components
{
	/// <summary>
	/// The weight of a big walker: its landings thump and shake the camera, less with distance.
	/// </summary>
	public class HeavyWalker : MonoBehaviour
	{
		[SerializeField]
		private FMODAudioSource landSound;

		[SerializeField]
		private float landShake = 4f;

		[SerializeField]
		private float shakeRange = 160f;

		public void OnLand()
		{
			if (landSound != null)
			{
				landSound.PlayOneShot(transform.position);
			}

			SideScroller camera = SideScroller.Instance;
			if (camera != null && camera.Following != null)
			{
				float distance = ((Vector2)camera.Following.position - (Vector2)transform.position).magnitude;
				if (distance < shakeRange)
				{
					camera.Shake(landShake * (1f - distance / shakeRange));
				}
			}
		}
	}
}
