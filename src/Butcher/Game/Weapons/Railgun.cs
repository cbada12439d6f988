/*
 * Charges a two-stage railgun shot and fires one pooled RailgunBullet whose damage, sound and
 * camera shake grow with the charge. It plugs into Weapon by replacing its shootingCallback and
 * canAutoSwitch. For a player, each accepted trigger pull raises energyLevel by one, capped by
 * ammo, and letting go of the trigger fires in Update. For an AI, the pull starts a coroutine that
 * charges both levels on a frame timer and then fires by itself. energyLevel, feedbackCount and
 * isLocked are shared by both paths, and isLocked blocks new charging until a shot's cooldown
 * ends.
 */
using System.Collections;
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Particles;
using Butcher.Game.Particles.CommonComponents;
using UnityEngine;

namespace Butcher.Game.Weapons
{
    public class Railgun : MonoBehaviour
    {
        [SerializeField]
        protected RailgunBullet bulletParticle;

        [SerializeField]
        private GameObject flameConeMax;

        [SerializeField]
        private GameObject flameConeNormal;

        [SerializeField]
        private GameObject flameConeLow;

        /// <summary>
        /// Frames, counted in GameManager.LevelFrames, that an AI holds each energy level before
        /// charging the next one or firing.
        /// </summary>
        [SerializeField]
        private int aiShootingDelay = 20;

        /// <summary>
        /// Number of UpdateFeedback calls over which the loading sound parameter ramps across one
        /// level.
        /// </summary>
        [SerializeField]
        private int feedbackCountPerLevel = 30;

        [SerializeField]
        private UnityShared.Sound.FMODAudioSource shot;

        [SerializeField]
        private UnityShared.Sound.FMODAudioSource loading;

        [SerializeField]
        private Transform flameSphere;

        [SerializeField]
        private SpriteRenderer flameLight;

        [SerializeField]
        private SpriteRenderer overloadFlameLight;

        private Weapon weapon;

        /// <summary>
        /// Charged levels: 0 when idle and at most maxEnergyLevels. Each level spends one round
        /// when the shot fires, and the HUD shows the count through weapon.hudLockedAmmo.
        /// </summary>
        private int energyLevel = 1;

        private const int maxEnergyLevels = 2;

        /// <summary>
        /// energyLevel as a fraction of maxEnergyLevels. It is recomputed only in UpdateFeedback
        /// and read by Shoot for bullet energy, sound and shake.
        /// </summary>
        private float energy;

        private int feedbackCount;

        private Color originalLightColor;

        private const float minimumEnergy = 0.2f;

        private const float speed = 0.05f;

        /// <summary>
        /// Frame number after which a player's post-shot lock ends; AI locks ignore it and end
        /// inside AIShooting.
        /// </summary>
        private long locked;

        private bool isLocked;

        private ParticleSystemData sparkParticles;

        private void Awake()
        {
            sparkParticles = Butcher.Game.Particles.SharedParticleSystem.GetParticleSystem("Spark");
            weapon = GetComponent<Weapon>();
            // Weapon.PullTrigger calls this once per accepted trigger pull instead of spawning
            // bullets itself.
            weapon.shootingCallback = ShootRailgunBullet;

            // Captured before UpdateFeedback starts tinting the light, so the full-charge colour
            // stays known.
            originalLightColor = flameLight.color;

            flameSphere.gameObject.SetActive(false);
            flameLight.gameObject.SetActive(false);

            // Weapon.Start only installs its default canAutoSwitch when none is set, and this
            // Awake runs first, so this callback stays in place.
            weapon.canAutoSwitch = CanAutoSwitch;
        }

        private void OnEnable()
        {
            flameSphere.gameObject.SetActive(false);
            flameLight.gameObject.SetActive(false);

            // A charge is dropped on re-enable without spending any ammo.
            energyLevel = 0;

            // An AI's lock is released only at the end of its charge coroutine, which disabling
            // stops, so it is released here.
            if(weapon.owner != null && !weapon.owner.IsPlayer)
            {
                isLocked = false;
            }
        }

        private void OnDisable()
        {
            // Clears the ammo reserved on the HUD, since a charge cut short by disabling is never
            // fired.
            if(weapon.owner != null && weapon.owner.IsPlayer)
            {
                weapon.hudLockedAmmo = 0;
            }

            loading.Stop();
            shot.Stop();
        }

        private bool CanAutoSwitch()
        {
            // Automatic switching is refused while any level is charged.
            return energyLevel == 0;
        }

        private void Update()
        {
            if(GameManager.IsPaused)
            {
                return;
            }

            // Runs before the release check, so energy is current when Shoot reads it in the same
            // frame.
            if(energyLevel > 0)
            {
                UpdateFeedback();
            }

            if(weapon.owner.IsPlayer)
            {
                // The player's lock expires once LevelFrames passes the stored frame, 40 frames
                // after the shot.
                if(isLocked && locked < GameManager.LevelFrames)
                {
                    isLocked = false;
                }

                // Releasing the trigger with any charge fires it. The 40-frame lock that follows
                // makes the callback ignore trigger pulls until it expires.
                if(!weapon.IsTriggerPulled && energyLevel > 0)
                {
                    Shoot();
                    isLocked = true;
                    locked = GameManager.LevelFrames + 40;
                }
            }
        }

        /// <summary>
        /// For an AI, cancels a charge in progress. Stopping AIShooting skips its Shoot, so no ammo
        /// is spent, and the lock has to be released by hand.
        /// </summary>
        private void OnStagger()
        {
            if(!weapon.owner.IsPlayer)
            {
                StopAllCoroutines();
                energyLevel = 0;
                ResetFeedback();
                isLocked = false;
            }
        }

        private MonoBehaviour ShootRailgunBullet(Vector2 muzzleVelocity, Vector3 sightPosition, int i, float distribution)
        {
            if(isLocked)
            {
                return null;
            }

            // An AI's pull never charges directly. The coroutine sets isLocked at once, so only
            // one runs at a time.
            if(!weapon.owner.IsPlayer)
            {
                StartCoroutine(AIShooting());
                return null;
            }

            // The cap is the smaller of ammo and two; for example, with one round left a player
            // can only reach level 1. Pulls at the cap change nothing.
            if(energyLevel < Mathf.Min(weapon.GetAmmo(), maxEnergyLevels))
            {
                if(energyLevel == 0)
                {
                    loading.Play();
                    flameSphere.gameObject.SetActive(true);
                    flameLight.gameObject.SetActive(true);
                }

                // Restarts the loading ramp for the new level.
                feedbackCount = 0;
                energyLevel++;
                weapon.hudLockedAmmo = energyLevel;

                EnergyLevelChangeZap();
            }

            return null;
        }

        /// <summary>
        /// Charges level 1, waits aiShootingDelay frames while refreshing feedback, charges level 2
        /// and waits again. It then fires and keeps isLocked set for 1.5 more seconds. The pause
        /// loops hold all progress while the game is paused.
        /// </summary>
        private IEnumerator AIShooting()
        {
            WaitForEndOfFrame frame = new WaitForEndOfFrame();
            isLocked = true;
            energyLevel = 0;
            loading.Play();
            flameSphere.gameObject.SetActive(true);
            flameLight.gameObject.SetActive(true);
            for(int i = 0; i < maxEnergyLevels; i++)
            {
                while(GameManager.IsPaused)
                {
                    yield return frame;
                }

                long frames = GameManager.LevelFrames + aiShootingDelay;
                feedbackCount = 0;
                energyLevel++;

                EnergyLevelChangeZap();

                while(frames > GameManager.LevelFrames)
                {
                    while(GameManager.IsPaused)
                    {
                        yield return frame;
                    }

                    UpdateFeedback();
                    yield return frame;
                }
            }
            Shoot();
            yield return new WaitForSeconds(1.5f);
            isLocked = false;
        }

        private void ResetFeedback()
        {
            feedbackCount = 0;

            flameSphere.gameObject.SetActive(false);
            flameLight.gameObject.SetActive(false);

            loading.Stop();
        }

        /// <summary>
        /// Advances the ramp counter up to feedbackCountPerLevel, then sets sound, light, flame
        /// size and sparks from the level. The loading parameter is energy - 0.5 plus up to 0.5.
        /// With 30 per level it climbs from 0 to 0.5 at level 1 and from 0.5 to 1 at level 2.
        /// </summary>
        private void UpdateFeedback()
        {
            if(feedbackCount < feedbackCountPerLevel)
            {
                feedbackCount++;
            }

            energy = ((float)energyLevel) / ((float)maxEnergyLevels);

            loading.SetParameter(0, energy - 0.5f + ((float)feedbackCount) / (2 * feedbackCountPerLevel));

            // Color.Lerp clamps its factor, so at level 2 (energy 1) any random factor above 1
            // gives the full colour. At level 1 the factor ranges from 0.4 to 0.9.
            flameLight.color = Color.Lerp(Color.black, originalLightColor, energy * Random.Range(0.8f, 1.8f));
            flameSphere.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * Random.Range(0.8f, 1.2f), energy);

            SharedParticleSystem.Emit(sparkParticles, 2, weapon.muzzle.position, 400 * energyLevel / (float)maxEnergyLevels, speed, new Color(1, 0, 0));
        }

        private void EnergyLevelChangeZap()
        {
             SharedParticleSystem.Emit(sparkParticles, 14, weapon.muzzle.position, 400f, speed, new Color(1, 0.9f, 0.6f));
        }

        /// <summary>
        /// Spends energyLevel rounds from the owner's inventory, fires a single bullet along the
        /// owner's aim and resets the charge. It expects energyLevel above zero.
        /// </summary>
        private void Shoot()
        {
            if(weapon.owner != null && weapon.owner.inventory != null)
            {
                weapon.owner.inventory[weapon.ammoType] -= energyLevel;
                weapon.hudLockedAmmo = 0;
            }

            loading.Stop();

            flameSphere.gameObject.SetActive(false);
            flameLight.gameObject.SetActive(false);

            RailgunBullet bullet = ObjectPool.Next(bulletParticle);

            float angle = weapon.owner.AimAngle;
            // AimAngle is in degrees. It is converted to radians for the direction vector but used
            // as-is for the sprite rotation.
            float fluctuated = angle * Mathf.Deg2Rad;

            bullet.transform.position = weapon.muzzle.position;
            bullet.direction = new Vector2(Mathf.Cos(fluctuated), Mathf.Sin(fluctuated));
            bullet.maxLife = weapon.bulletLife;

            bullet.transform.localRotation = Quaternion.Euler(0, 0, angle);

            bullet.energy = energy;

            bullet.owner = weapon.owner;

            // Works out to bulletHurt times energyLevel to the power 0.7: level 1 gives
            // bulletHurt, and level 2 gives about 1.62 times it.
            bullet.hurtAmount = weapon.bulletHurt * Mathf.Pow(energyLevel, 1.7f) / energyLevel;

            ObjectPool.Done(bullet);

            SpawnFlameCone(angle);

            Butcher.CameraUtils.SideScroller.Instance.Shake(15 * energy);
            Butcher.CameraUtils.SideScroller.Instance.DirectionalShake(-7*bullet.direction);

            shot.SetParameter(0, energy);

            FMOD.Studio.EventInstance shotEvent = shot.CreateOneShot(weapon.muzzle.position);
            shotEvent.setParameterValueByIndex(0, energy);
            shotEvent.start();
            shotEvent.release();

            // The reset comes last because SpawnFlameCone and the hurt formula above still read
            // the charged level.
            energyLevel = 0;
            feedbackCount = 0;
        }

        /// <summary>
        /// Full charge uses the max cone with no rotation; any other level uses the low cone turned
        /// to the aim angle. The cone is placed at the railgun's own transform, not at the muzzle.
        /// </summary>
        private void SpawnFlameCone(float angle)
        {
            GameObject flame = flameConeLow;

            if(energyLevel == 2)
            {
                flame = flameConeMax;
                angle = 0;
            }

            GameObject flameCone = ObjectPool.Next(flame);
            flameCone.transform.rotation = Quaternion.Euler(0, 0, angle);
            PhysicalComponent physical = flameCone.GetComponent<PhysicalComponent>();
            physical.RealPosition = transform.position;
        }
    }
}
