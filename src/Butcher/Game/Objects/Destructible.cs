using Butcher.Core;
using Butcher.Game.Level;
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.Objects
{
	/// <summary>
	/// A physical prop or wreck part shown as one of its variants. Hits ("DestroyMessage") wear
	/// it down, and it breaks when its health is gone.
	/// </summary>
	[RequireComponent(typeof(Rigidbody))]
	public class Destructible : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] variants = new GameObject[0];

		[SerializeField]
		private float health = 100f;

		[SerializeField]
		private FMODAudioSource breakSound;

		private int variant;

		[Spawner(0)]
		public int Variant
		{
			get { return variant; }
			set
			{
				if (variants.Length == 0)
				{
					variant = 0;
					return;
				}

				variants[variant].SetActive(false);
				variant = Mathf.Clamp(value, 0, variants.Length - 1);
				variants[variant].SetActive(true);
			}
		}

		private void Awake()
		{
			for (int i = 0; i < variants.Length; i++)
			{
				variants[i].SetActive(i == variant);
			}
		}

		private void DestroyMessage(DestructionData data)
		{
			// Once broken, further hits are ignored until the object is gone.
			if (health <= 0f)
			{
				return;
			}

			health -= data.hurt;
			if (health <= 0f)
			{
				if (breakSound != null)
				{
					breakSound.PlayOneShot(transform.position);
				}

				Destroy(gameObject);
			}
		}
	}
}
