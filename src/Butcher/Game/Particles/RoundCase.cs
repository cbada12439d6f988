using UnityEngine;

namespace Butcher.Game.Particles
{
	/// <summary>
	/// An ejected shell case. The variant is the child object named like the weapon's
	/// roundCaseType; the first child is used when no name matches.
	/// </summary>
	[RequireComponent(typeof(PersistentShit))]
	public class RoundCase : MonoBehaviour
	{
		public PersistentShit persistentShit;

		[SerializeField]
		private GameObject[] variants = new GameObject[0];

		private void Awake()
		{
			if (persistentShit == null)
			{
				persistentShit = GetComponent<PersistentShit>();
			}
		}

		public void SetVariant(string roundCaseType)
		{
			int chosen = 0;
			for (int i = 0; i < variants.Length; i++)
			{
				if (variants[i].name == roundCaseType)
				{
					chosen = i;
					break;
				}
			}

			for (int i = 0; i < variants.Length; i++)
			{
				variants[i].SetActive(i == chosen);
			}
		}
	}
}
