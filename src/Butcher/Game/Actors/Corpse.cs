using UnityEngine;

namespace Butcher.Game.Actors
{
	/// <summary>
	/// Marks a corpse actor, which writhes in agony for a while after it is spawned.
	/// </summary>
	public class Corpse : MonoBehaviour
	{
		[SerializeField]
		private float minAgonyTime = 1f;

		[SerializeField]
		private float maxAgonyTime = 4f;

		private float agonyUntil = float.NegativeInfinity;

		private void Respawn()
		{
			agonyUntil = Time.time + Random.Range(minAgonyTime, maxAgonyTime);
		}

		public bool IsAgonizing()
		{
			return Time.time < agonyUntil;
		}
	}
}
