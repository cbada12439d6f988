/*
 * Turns each accepted trigger pull of the Weapon on the same object into one pooled Grenade,
 * launched from the sight position with the velocity Weapon computed.
 */
using Butcher.Core;
using Butcher.Game.Particles;
using Butcher.Game.Particles.CommonComponents;
using UnityEngine;

namespace Butcher.Game.Weapons
{
    [RequireComponent(typeof(Weapon))]
    public class RocketLauncher : MonoBehaviour
    {
        [SerializeField]
        private Grenade grenadePrefab;

        private Weapon weapon;

        private Missile trackedMissile;

        private void Awake()
        {
            weapon = GetComponent<Weapon>();
            weapon.shootingCallback = ShootGrenade;
        }

        /// <summary>
        /// Returns the grenade so Weapon can forward a homing target to it; its lifetime comes from
        /// the weapon's bulletLife.
        /// </summary>
        private MonoBehaviour ShootGrenade(Vector2 velocity, Vector3 sightPosition, int flameIndex, float distribution)
        {
            var grenade = ObjectPool.Next(grenadePrefab);
            grenade.physical.RealPosition = sightPosition;
            grenade.physical.velocity = velocity;
            grenade.maxLife = weapon.bulletLife;
            grenade.owner = weapon.owner;
            ObjectPool.Done(grenade);
            return grenade;
        }
    }
}
