using UnityEngine;

namespace Butcher.Game.Actors
{
	/// <summary>
	/// The entrails of a fresh corpse, hidden when it dies in a liquid.
	/// </summary>
	public class Emboweled : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] bowels;

		public void Prepare()
		{
			SetBowels(true);
		}

		public void PrepareNoBowel()
		{
			SetBowels(false);
		}

		private void SetBowels(bool visible)
		{
			if (bowels == null)
			{
				return;
			}

			for (int i = 0; i < bowels.Length; i++)
			{
				if (bowels[i] != null)
				{
					bowels[i].SetActive(visible);
				}
			}
		}
	}
}
