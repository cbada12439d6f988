/*
 * Runs a firearm held by a PlatformerActor: trigger state, fire-rate cooldown, ammo checks against
 * the owner's inventory, muzzle effects, case ejection, camera shake and kickback. Spawning
 * projectiles is left to shootingCallback, which a sibling component assigns. PullTrigger works
 * out a spread value and velocity for each bullet, hands them to the callback, then forwards any
 * homing target to what it returns. Callers pull the trigger every frame it is held and call
 * ReleaseTrigger when it is let go; that release lets semi-auto weapons fire again and dry-fire
 * reactions repeat.
 */
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Particles;
using Butcher.Game.Particles.CommonComponents;
using UnityEngine;
using UnityShared.Sound;
using Random = UnityEngine.Random;

namespace Butcher.Game.Weapons
{
    public class Weapon : PausableMonoBehaviour, System.IComparable<Weapon>
    {
        public enum FireMode
        {
            SEMI_AUTO,
            FULL_AUTO
        }

        public struct HomingTarget
        {
            public Transform transform;
            public Vector2 offset;
        }

        /// <summary>
        /// As PullTrigger passes them, the arguments are bullet velocity, sight position, bullet
        /// index and spread value in 0..1. A non-null return receives the homing target.
        /// </summary>
        public delegate MonoBehaviour ShootingCallback(Vector2 a, Vector3 b, int c, float d);

        [HideInInspector]
        public PlatformerActor owner;

        [HideInInspector]
        public WeaponName weaponName;

        [SerializeField]
        protected GameObject flameConeParticle;

        [SerializeField]
        public Texture2D crosshair;

        [SerializeField]
        private bool rotateFlameCone = true;

        [SerializeField]
        public Transform muzzle;

        [SerializeField]
        protected float directionalCameraShake = 3f;

        [SerializeField]
        protected float regularCameraShake = 3f;

        [SerializeField]
        protected float kickbackAmount = 15f;

        [SerializeField]
        protected int smokeParticles = 2;

        [SerializeField]
        protected int bulletParticles = 1;

        [SerializeField]
        protected float bulletDistribution = 0.5f;

        [SerializeField]
        protected float muzzleVelocityRange;

        [SerializeField]
        protected float muzzleVelocity = 50f;

        [SerializeField]
        public float bulletHurt = 6f;

        [SerializeField]
        public int bulletLife = 60;

        [SerializeField]
        public int bulletLifeRange;

        [SerializeField]
        protected int shotDelayFrames = 4;

        [SerializeField]
        public bool disableInWater = true;

        [SerializeField]
        public int defaultAmmoBonus = 10;

        [SerializeField]
        public InventoryItem ammoType = InventoryItem.RIFLE_ROUND;

        [SerializeField]
        public FireMode fireMode;

        [SerializeField]
        protected FMODAudioSource partialReloadSounds;

        [SerializeField]
        protected FMODAudioSource reloadFinishSounds;

        [SerializeField]
        protected FMODAudioSource reloadStartSounds;

        [SerializeField]
        protected FMODAudioSource noAmmoSounds;

        [SerializeField]
        public Sprite[] pickUpFrames;

        [SerializeField]
        public RoundCase roundCase;

        [SerializeField]
        public string roundCaseType;

        [SerializeField]
        public int roundCaseEjectionDelay;

        /// <summary>
        /// LevelFrames value from which the next shot is allowed; the initial -1 lets the first
        /// shot through.
        /// </summary>
        private long firedCounter = -1L;

        public float autoAimSpeed;

        public float autoAimGravity;

        protected bool isTriggerPulled;

        /// <summary>
        /// Frames left until a delayed case ejection, or 0 when none is pending.
        /// </summary>
        private int caseEjection;

        public bool consumeAmmo = true;

        public bool customConsumeAmmo;

        public bool isDisabled;

        public bool isRemote;

        /// <summary>
        /// Rounds reserved by a charging weapon; GetLockedAmmo subtracts them from the count.
        /// </summary>
        public int hudLockedAmmo;

        FMODAudioSource audioClips;

        [HideInInspector]
        public System.Func<bool> canAutoSwitch;

        private Transform homing;

        private Vector2 homingOffset = Vector2.zero;

        public float lastShootingAngle;

        [HideInInspector]
        public ShootingCallback shootingCallback;

        private ParticleSystemData gunSparkParticles;

        private void Awake()
        {
            gunSparkParticles = SharedParticleSystem.GetParticleSystem("GunSpark");
            audioClips = GetComponent<FMODAudioSource>();
        }

        /// <summary>
        /// Runs after sibling Awake methods, so a null callback here means no component took over
        /// shooting.
        /// </summary>
        private void Start()
        {
            if(shootingCallback == null)
            {
                Debug.LogError("Weapon " + name + ": shootingCallback is not assigned.");
            }

            if(canAutoSwitch == null)
            {
                canAutoSwitch = CanAutoSwitch;
            }
        }

        private bool CanAutoSwitch()
        {
            return true;
        }

        protected virtual bool CanShoot()
        {
            // Ammo counts as present when there is no owner, no ammo use or no inventory;
            // otherwise the inventory must hold at least one round.
            bool hasAmmo = (owner == null) || !consumeAmmo || ((owner != null) && ((owner.inventory == null) || (owner.inventory[ammoType] > 0)));
            // Semi-auto needs the trigger to have been released since the last pull; full-auto
            // ignores this.
            bool canPullTrigger = ((fireMode == FireMode.SEMI_AUTO) && !isTriggerPulled) || (fireMode == FireMode.FULL_AUTO);
            return hasAmmo && !isDisabled && !IsInWater() && canPullTrigger && (firedCounter <= GameManager.LevelFrames);
        }

        public bool IsTriggerPulled
        {
            get
            {
                return isTriggerPulled;
            }
        }

        /// <summary>
        /// The stored target is passed to every bullet a later shot's callback returns, until it is
        /// replaced.
        /// </summary>
        public void SetHomingTarget(Transform homing, Vector2 offset)
        {
            this.homing = homing;
            this.homingOffset = offset;
        }

        /// <summary>
        /// Blocks only when disableInWater is set and the owner is submerged.
        /// </summary>
        private bool IsInWater()
        {
            return (owner != null) && (owner.platformer.IsSubmergedInLiquid && disableInWater);
        }

        private void Update()
        {
            if(caseEjection > 0)
            {
                caseEjection--;
                if(caseEjection == 0)
                {
                    EjectCase();
                }
            }

            // Plays on the single frame where LevelFrames equals the cooldown end, shotDelayFrames
            // after a shot; the initial -1 keeps it silent before the first shot.
            if(firedCounter == GameManager.LevelFrames && reloadFinishSounds != null)
            {
                reloadFinishSounds.PlayOneShot(GetSightPosition());
            }
        }

        /// <summary>
        /// Returns true and the kickback when a shot happens. On a refused pull, only lack of ammo,
        /// water or being disabled gives a dry-fire reaction, and only once per held pull because
        /// isTriggerPulled is then set. A refusal caused by the cooldown or the semi-auto rule is
        /// silent.
        /// </summary>
        public virtual bool PullTrigger(float weaponAngle, out Vector2 kickback)
        {
            if(!CanShoot())
            {
                kickback = Vector2.zero;

                if(!isWeaponLoaded() || isDisabled)
                {
                    if(!isTriggerPulled)
                    {
                        if(noAmmoSounds != null && owner != null && owner.IsPlayer)
                        {
                            noAmmoSounds.PlayOneShot(GetSightPosition());
                        }

                        isTriggerPulled = true;
                        SendMessage("OnDryTriggerPull", SendMessageOptions.DontRequireReceiver);
                    }
                }

                return false;
            }

            // OnTriggerPull is sent only on the first shot of a held pull.
            if(!isTriggerPulled)
            {
                SendMessage("OnTriggerPull", SendMessageOptions.DontRequireReceiver);
            }

            isTriggerPulled = true;

            // Starts the cooldown; for example, a shot at frame 100 with a delay of 4 allows the
            // next one at 104.
            firedCounter = GameManager.LevelFrames + shotDelayFrames;

            float angle = weaponAngle;
            this.lastShootingAngle = angle * Mathf.Deg2Rad;

            Vector3 shootingDirection = new Vector3(Mathf.Cos(this.lastShootingAngle), Mathf.Sin(this.lastShootingAngle), 0);

            if(flameConeParticle != null)
            {
                GameObject flame = ObjectPool.Next(flameConeParticle);
                if(rotateFlameCone)
                {
                    flame.transform.rotation = Quaternion.Euler(0, 0, angle);
                }
                else
                {
                    flame.transform.rotation = Quaternion.Euler(0, 0, 0);
                }
                PhysicalComponent physical = flame.GetComponent<PhysicalComponent>();
                physical.RealPosition = muzzle.position;
            }

            // Smoke stuff
            for(int i = 0; i < smokeParticles; i++)
            {
                // Each smoke puff gets a random direction within 0.4 radians of the shot and a
                // speed of 1 to 4 scaled by 1/deltaTime.
                float f = this.lastShootingAngle + Random.Range(-0.4f, 0.4f);
                SharedParticleSystem.Emit(gunSparkParticles, 1, muzzle.position, new Vector2(Mathf.Cos(f), Mathf.Sin(f)) * Random.Range(1f, 4f) / Time.deltaTime, 5, Random.Range(0.05f, 0.2f));
            }

            if(roundCaseEjectionDelay == 0)
            {
                EjectCase();
            }
            else
            {
                // A new shot restarts any pending countdown, so at most one delayed case is
                // waiting.
                caseEjection = roundCaseEjectionDelay;
            }

            // Index of the last bullet, used to space several bullets evenly.
            int index = bulletParticles - 1;

            if(shootingCallback != null)
            {
                for(int i = 0; i < bulletParticles; i++)
                {
                    float distribution = 0;

                    // A single bullet gets a random bias; several get biases spaced evenly from 0
                    // to 1, so three bullets use 0, 0.5 and 1.
                    if(index == 0)
                    {
                        float bias = UnityEngine.Random.Range(0, 1f);
                        distribution = GetDistribution(bias);
                    }
                    else
                    {
                        float bias = (float) i / index;

                        distribution = GetDistribution(bias);
                    }

                    MonoBehaviour bullet = shootingCallback.Invoke(ComputeBulletVelocity(angle, distribution), GetSightPosition(), i, distribution);
                    if ((bullet != null) && (homing != null))
                    {
                        bullet.SendMessage("OnSetHomingTarget", new HomingTarget() { transform = homing, offset = homingOffset }, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }

            // The camera shakes only for the actor it follows.
            if((owner != null) && (owner.transform == CameraUtils.SideScroller.Instance.Following))
            {
                CameraUtils.SideScroller.Instance.DirectionalShake(shootingDirection * directionalCameraShake);
                CameraUtils.SideScroller.Instance.Shake(regularCameraShake);
            }

            // One round is spent per pull, whatever bulletParticles is.
            if((owner != null) && (owner.inventory != null))
            {
                if(consumeAmmo)
                {
                    owner.inventory[ammoType]--;
                }
            }

            if(audioClips != null)
            {
                audioClips.PlayOneShot(muzzle.position);
            }

            kickback = shootingDirection * kickbackAmount;
            return true;
        }

        public Vector2 GetSightPosition()
        {
            // Remote or ownerless weapons use their own position.
            return ((owner != null) && !isRemote) ? owner.SightPosition : (Vector2)transform.position;
        }

        /// <summary>
        /// Like the shot path but with a random spread at the owner's current aim; owner must be
        /// set.
        /// </summary>
        public Vector2 ComputeBulletVelocity()
        {
            return ComputeBulletVelocity(owner.AimAngle, GetDistribution(Random.value));
        }

        /// <summary>
        /// A spread value of 0.5 is the centre. The angle offset is bulletDistribution*(d-0.5)
        /// degrees, so the default 0.5 gives ±0.25 degrees at the ends. Speed drops by
        /// muzzleVelocityRange*(|d-0.5| + r)/2, with r random in ±0.5. Centre bullets vary by
        /// ±range/4, and edge bullets lose between 0 and range/2.
        /// </summary>
        public Vector2 ComputeBulletVelocity(float angle, float distribution)
        {
            float speed = 0;

            speed = muzzleVelocity - muzzleVelocityRange * (Mathf.Abs(distribution - 0.5f) + UnityEngine.Random.Range(-0.5f, 0.5f)) * 0.5f;

            float fluctuated = (angle + bulletDistribution * (distribution - 0.5f)) * Mathf.Deg2Rad;

            return (new Vector2(Mathf.Cos(fluctuated), Mathf.Sin(fluctuated))) * speed;
        }

        /// <summary>
        /// Unlike CanShoot, this also checks the count when only customConsumeAmmo is set, and it
        /// ignores the cooldown, the trigger and isDisabled.
        /// </summary>
        public bool isWeaponLoaded()
        {
            bool isInWater = IsInWater();
            if((owner != null) && (owner.inventory != null))
            {
                if(consumeAmmo || customConsumeAmmo)
                {
                    return (owner.inventory[ammoType] > 0 && !isInWater);
                }
                else
                {
                    return !isInWater;
                }
            }
            else
            {
                return !isInWater;
            }
        }

        /// <summary>
        /// Ammo not reserved by a charge; int.MaxValue without an inventory.
        /// </summary>
        public int GetLockedAmmo()
        {
            if((owner == null) || (owner.inventory == null))
            {
                return int.MaxValue;
            }
            else
            {
                return owner.inventory[ammoType] - hudLockedAmmo;
            }
        }

        public int GetAmmo()
        {
            if((owner == null) || (owner.inventory == null))
            {
                return int.MaxValue;
            }
            else
            {
                return owner.inventory[ammoType];
            }
        }

        public void SetAmmo(int ammo)
        {
            if((owner == null) || (owner.inventory == null))
            {
                return;
            }
            
            owner.inventory[ammoType] = ammo;
        }

        /// <summary>
        /// Maps a bias in 0..1 to 0..1, keeping 0, 0.5 and 1 fixed and pulling other values toward
        /// the middle. For example, 0.25 gives (0.25 + 0.4375)/2 = 0.34375.
        /// </summary>
        private float GetDistribution(float bias)
        {
            float flip = 2 * bias - 1;
            float logDistro = (bias + (flip * flip * flip + 1) / 2) / 2;
            return logDistro;
        }

        private void EjectCase()
        {
            if(roundCase != null)
            {
                // World-space direction of the weapon's local x axis. It is turned 90 degrees and
                // multiplied by the owner's facing value to throw the case sideways.
                Vector3 direction = (transform.TransformPoint(Vector3.right) - transform.position).normalized;

                RoundCase roundCaseInstance = ObjectPool.Next(roundCase);
                roundCaseInstance.SetVariant(roundCaseType);
                roundCaseInstance.persistentShit.unityPhysical.RealPosition = transform.position;
                roundCaseInstance.persistentShit.unityPhysical.Velocity = new Vector2(-direction.y, direction.x) * (int) (owner != null ? owner.Direction : CharacterDirection.RIGHT) * Random.Range(0.8f, 1);
                roundCaseInstance.persistentShit.unityPhysical.AngularVelocity = Random.value > 0.5f ? 70 : -70;
                ObjectPool.Done(roundCaseInstance);
            }
        }

        /// <summary>
        /// Sends a release message only if a pull was in progress, choosing the dry variant when
        /// the weapon is out of ammo or in water. The trigger is then cleared either way.
        /// </summary>
        public virtual void ReleaseTrigger()
        {
            if(isTriggerPulled)
            {
                if(!isWeaponLoaded())
                {
                    SendMessage("OnDryTriggerRelease", SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    SendMessage("OnTriggerRelease", SendMessageOptions.DontRequireReceiver);
                }
            }
            isTriggerPulled = false;
        }

        /// <summary>
        /// Orders weapons by HUD slot index; a null other is placed after this one.
        /// </summary>
        public int CompareTo(Weapon other)
        {
            if(other == null)
            {
                return -1;
            }
            return WeaponManager.GetWeaponHUDIndex(weaponName) - WeaponManager.GetWeaponHUDIndex(other.weaponName);
        }
    }
}
