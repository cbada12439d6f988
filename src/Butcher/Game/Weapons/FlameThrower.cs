using Butcher.Core;
using Butcher.Game.Particles;
using UnityEngine;

namespace Butcher.Game.Weapons
{
	/// <summary>
	/// Supplies the sibling Weapon's shots for flame weapons: each bullet is a pooled burning
	/// ExplosionPart thrown from the sight position at the bullet velocity (units per frame). It
	/// lives bulletLife frames plus up to bulletLifeRange, and burns by the weapon's bulletHurt.
	/// </summary>
	[RequireComponent(typeof(Weapon))]
	public class FlameThrower : MonoBehaviour
	{
		[SerializeField]
		private ExplosionPart flamePrefab;

		private Weapon weapon;

		private void Awake()
		{
			weapon = GetComponent<Weapon>();
			weapon.shootingCallback = Shoot;
		}

		private MonoBehaviour Shoot(Vector2 velocity, Vector3 sightPosition, int bulletIndex, float distribution)
		{
			ExplosionPart flame = ObjectPool.Next(flamePrefab);
			flame.physical.RealPosition = sightPosition;
			flame.physical.velocity = velocity;
			flame.life = weapon.bulletLife + Random.Range(0, weapon.bulletLifeRange + 1);
			flame.owner = weapon.owner;
			flame.burnAmount = weapon.bulletHurt;
			ObjectPool.Done(flame);
			return null;
		}
	}
}
