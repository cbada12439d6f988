/*
 * Runs a drivable vehicle that carries passengers on seat transforms. The passenger at index 0 is
 * the driver: their input feed sets flight forces, aim, shooting and the siren. Damage comes in
 * through DestroyMessage and lowers hp, which is mirrored on a HUD. At zero hp the Death coroutine
 * breaks the vehicle into spawned pieces, ejects everyone in turn and destroys the object. GetIn
 * and GetOut are the only places that add or remove riders, apart from the purge of destroyed ones
 * in Update, and they keep the seat order and the player pickup area in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using Butcher.Game.UI;
using Butcher.InGameEditor;
using UnityEngine;
using UnityShared.Common;
using UnityShared.Sound;

namespace Butcher.Game.Components
{
    public class Vehicle : Core.PausableMonoBehaviour
    {
        [SerializeField]
        private HUD hudPrefab;
        /// <summary>
        /// Local position of the HUD under visuals, set once in Awake.
        /// </summary>
        [SerializeField]
        private Vector2 offset;
        [SerializeField]
        private GameObject healthyVariant;
        /// <summary>
        /// The number of seats caps the number of passengers, and seat i holds passengers[i].
        /// </summary>
        [SerializeField]
        private Transform[] sittingPlaces;
        [SerializeField]
        private Transform doorPosition;
        [SerializeField]
        public Transform visuals;
        [SerializeField]
        public Transform rotation;
        [SerializeField]
        private Transform weaponAim;
        [SerializeField]
        private GameObject crushCollider;
        /// <summary>
        /// Template for the debris pieces spawned on death, each given a Variant from 0 to 3.
        /// </summary>
        [SerializeField]
        private Spawn destroyedVariants;
        [SerializeField]
        private float initHP = 2000f;
        [SerializeField]
        private Weapons.Weapon weapon;

        [SerializeField]
        private Animator engineAnimator;
        [SerializeField]
        private Collider playerPickUpArea;
        [SerializeField]
        private FMODAudioSource engineSound;
        [SerializeField]
        private FMODAudioSource damageSound;
        [SerializeField]
        private FMODAudioSource sirenSound;

        private Collider ownCollider;

        [SerializeField]
        private CharacterDirection direction = CharacterDirection.RIGHT;
        /// <summary>
        /// Semicolon-separated regex patterns naming spawners whose actors are seated when play
        /// starts outside editor mode.
        /// </summary>
        [Spawner("")]
        public string autoMount;

        private float hp;

        [Spawner(CharacterDirection.RIGHT)]
        public CharacterDirection Direction
        {
            get => direction;
            set
            {
                if (value != direction)
                {
                    direction = value;
                    // The enum's integer value becomes the x scale of the rotation transform, so
                    // it mirrors everything under it.
                    rotation.localScale = new Vector3((int)value, 1, 1);
                }
            }
        }

        /// <summary>
        /// Velocity times the fixed step, which is the distance moved per physics step rather than
        /// per second.
        /// </summary>
        public Vector2 Velocity => ownRigidbody.velocity * Time.fixedDeltaTime;
        public Weapons.Weapon Weapon => weapon;
        public bool IsDead => hp <= 0;

        private const float maxThrustPitch = 1.4f;
        private const float maxThrustVolume = 0.6f;

        private const float minThrustPitch = 0.7f;
        private const float minThrustVolume = 0.1f;

        /// <summary>
        /// Engine load for the animator and sound, set each physics step from 0.25 up to 1.25 with
        /// 0.5 when idle.
        /// </summary>
        private float thrusting;

        private int thrustHash = Animator.StringToHash("Thrust");

        private Rigidbody ownRigidbody;

        private HUD hud;
        private float enginePitch = 1;
        private readonly List<PlatformerActor> passengers = new List<PlatformerActor>();
        /// <summary>
        /// Indices of destroyed passengers found in one Update, emptied after they are removed.
        /// </summary>
        private readonly List<int> toPurge = new List<int>();

        private void Awake()
        {
            ownRigidbody = GetComponent<Rigidbody>();
            ownCollider = GetComponent<Collider>();
            // The HUD is parented to visuals, so it follows the rounded position that LateUpdate
            // sets.
            hud = UnityShared.Common.Utils.Create(hudPrefab, visuals);
            hud.transform.localPosition = offset;
            // hp must be set before UpdateHUD, which divides it by initHP.
            hp = initHP;
            UpdateHUD();
        }

        private void Start()
        {
            // An empty autoMount skips mounting, and so does editor mode.
            if (autoMount.Length > 0 && !EditorManager.Instance.IsEditorMode)
            {
                var mounts = autoMount.Split(';');
                var actors = new List<PlatformerActor>();
                for (var i = 0; i < mounts.Length; i++)
                {
                    var mountSpawner = LevelManager.Instance.FindSpawner(new System.Text.RegularExpressions.Regex(mounts[i]));
                    if (mountSpawner != null)
                    {
                        var mount = mountSpawner.SpawnNow<PlatformerActor>();
                        if (mount != null)
                        {
                            actors.Add(mount);
                        }
                        else
                        {
                            Debug.LogError("Vehicle can't mount non-PlatformerActor objects.");
                            // SpawnNow<T> spawns nothing for such a prefab, so there is nothing to destroy.
                            continue;
                        }
                    }
                }
                // Mounting waits in a coroutine because newly spawned actors may not be ready yet.
                // The actors are seated in pattern order, so the first match becomes the driver.
                StartCoroutine(MountLater(actors.ToArray()));
            }
        }

        private IEnumerator MountLater(PlatformerActor[] actors)
        {
            var frame = new WaitForEndOfFrame();
            for (var i = 0; i < actors.Length; i++)
            {
                while (!actors[i].IsReady) yield return frame;
                GetIn(actors[i]);
            }
        }

        private void DestroyMessage(Core.DestructionData data)
        {
            if (IsDead) return;
            // Hits from the vehicle's own riders are ignored.
            if (IsPassenger(data.attacker)) return;
            var force = data.force.sqrMagnitude;
            if (force > 0)
            {
                // The hit force is divided by the fixed step before it is applied as an impulse.
                ownRigidbody.AddForce(data.force / Time.fixedDeltaTime, ForceMode.Impulse);
            }
            hp -= data.hurt;
            SendMessage("OnStagger", SendMessageOptions.DontRequireReceiver);
            // Volume grows with the squared force, so a hit with force magnitude 0.5 plays at 0.5.
            damageSound.PlayOneShot(data.point, force * 2);
            UpdateHUD();
            // The IsDead guard at the top stops a second hit from starting Death again. The
            // collider, intact model, crush collider and HUD are switched off at once, while the
            // passengers stay on until Death ejects them.
            if (hp <= 0)
            {
                ownCollider.enabled = false;
                healthyVariant.SetActive(false);
                crushCollider.SetActive(false);
                hud.gameObject.SetActive(false);
                StartCoroutine(Death());
            }
        }

        private void OnCollisionEnter(Collision c)
        {
            var force = c.relativeVelocity.magnitude;
            if (force > 20f)
            {
                // Play sound when fast
                damageSound.PlayOneShot(c.contacts[0].point, (force - 20) / 10);
            }
        }

        private IEnumerator Death()
        {
            var wait = new WaitForSeconds(0.1f);
            ownRigidbody.velocity = Vector3.zero;
            var deathPos = ownCollider.bounds.center;

            GameManager.Instance.Explosion(deathPos, 0.3f, 24f);

            for (var i = 0; i < 4; i++)
            {
                // Angles 135, 225, 315 and 405 degrees point the four pieces along the diagonals,
                // up-left, down-left, down-right and up-right.
                var angle = Mathf.Deg2Rad * (135 + i * 90);
                var dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                // Each piece starts 16 units from the centre and flies outward at 60, with a
                // random spin between -2.5 and 2.5.
                var created = Spawner.SpawnCopy(destroyedVariants, (Vector2)deathPos + dir * 16);
                var compDestructible = created.GetComponent<Destructible>();
                compDestructible.Variant = i;
                var compRigidbody = compDestructible.GetComponent<Rigidbody>();
                compRigidbody.velocity = dir * 60;
                compRigidbody.angularVelocity = new Vector3(0, 0, UnityEngine.Random.value * 5 - 2.5f);
            }

            // The list is copied before the loop because GetOut removes entries from passengers.
            var pass = passengers.ToArray();
            yield return wait;
            // Riders are ejected and staggered 0.1 s apart, and the vehicle is destroyed after the
            // last one.
            for (var i = 0; i < pass.Length; i++)
            {
                GetOut(pass[i]);
                pass[i].SendMessage("OnStagger", SendMessageOptions.DontRequireReceiver);
                yield return wait;
            }
            Destroy(gameObject);
        }

        private void UpdateHUD()
        {
            // Shows health as a floored percentage: 1500 of 2000 gives 75, and hp below zero shows
            // a negative value.
            hud.UpdateValue("health", Mathf.FloorToInt(hp / initHP * 100));
        }

        public void HealMessageFraction(float amount)
        {
            // amount is a fraction of initHP, capped at full. With hp 1800 and initHP 2000, amount
            // 0.25 gives min(2300, 2000) = 2000.
            var newHp = Mathf.Min(hp + amount * initHP, initHP);
            if (hp != newHp)
            {
                hp = newHp;
                UpdateHUD();
            }
        }


        private void Update()
        {
            if (IsDead)
            {
                return;
            }

            if (passengers.Count > 0)
            {
                engineAnimator.gameObject.SetActive(true);
                // Each passenger who presses interact is let out at the end of the frame, so the
                // list is not changed during this loop.
                for (var i = 0; i < passengers.Count; i++)
                {
                    var mov = passengers[i];
                    if (mov == null)
                    {
                        toPurge.Add(i);
                    }
                    else if (mov.Feed.interact)
                    {
                        StartCoroutine(FreeActorDelayed(mov));
                    }
                }

                if (toPurge.Count > 0)
                {
                    // Removing from the highest index down keeps the lower stored indices valid.
                    for (var i = toPurge.Count - 1; i >= 0; i--)
                    {
                        passengers.RemoveAt(toPurge[i]);
                        // A destroyed driver at index 0 also switches off the player pickup area.
                        if (toPurge[i] == 0)
                        {
                            playerPickUpArea.gameObject.SetActive(false);
                        }
                    }
                    toPurge.Clear();
                }
                ProcessWeapon();
            }
            else
            {
                // With nobody aboard, the engine visual stays on until the vehicle has nearly
                // stopped, when its squared speed is below 0.02.
                if (ownRigidbody.velocity.sqrMagnitude < 0.02f)
                {
                    engineAnimator.gameObject.SetActive(false);
                }
                weapon.owner = null;
            }

            if (engineAnimator.gameObject.activeSelf)
            {
                engineAnimator.SetFloat(thrustHash, thrusting);
            }

            // Lerp(0, 1, thrusting) clamps thrusting to 0–1, and the pitch then moves 30% of the
            // way there each frame.
            enginePitch = Mathf.Lerp(enginePitch, Mathf.Lerp(0, 1, thrusting), 0.3f);
            engineSound.SetParameter(0, enginePitch);
        }

        public PlatformerActor DriverActor => (passengers.Count > 0) ? passengers[0] : null;

        public bool IsWeaponClear(Vector3 target)
        {
            var weaponRay = target - weaponAim.position;
            // Returns true when no obstacle is hit along the ray.
            return !Physics.Raycast(weaponAim.position, weaponRay, weaponRay.magnitude, GameManager.levelObstacleMask);
        }

        private void ProcessWeapon()
        {
            // Only the driver's feed controls the weapon.
            if (passengers.Count == 0 || passengers[0] == null) return;
            var feed = passengers[0].Feed;
            passengers[0].ForceUpdateAim();
            weapon.owner = passengers[0];
            var aim = feed.aim;
            if (feed.isAbsoluteAim)
            {
                // An absolute aim is a world point, so it becomes a direction from the weapon
                // muzzle.
                aim -= (Vector2)weaponAim.position;
            }
            var angle = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            // The weapon is rotated 90 degrees less than the aim angle, so aiming straight up (90)
            // gives rotation 0.
            weapon.transform.rotation = Quaternion.Euler(0, 0, angle - 90);

            if (feed.shoot)
            {
                weapon.PullTrigger(angle, out _);
            }
            else if (weapon.IsTriggerPulled)
            {
                weapon.ReleaseTrigger();
            }

            // Change direction
            if (aim.x < 0)
            {
                Direction = CharacterDirection.LEFT;
            }
            else if (aim.x > 0)
            {
                Direction = CharacterDirection.RIGHT;
            }

            if (feed.melee)
            {
                Siren();
            }
        }

        public void Siren()
        {
            // Stopping first makes each melee press restart the siren from the beginning.
            sirenSound.Stop();
            sirenSound.Play();
        }

        private void FixedUpdate()
        {
            if (IsDead)
            {
                return;
            }

            var isPlayer = DriverActor != null ? DriverActor.IsPlayer : false;
            // Player drivers push 2.5 times harder. With a fixed step of 0.02 the force is 400 for
            // a player and 160 otherwise.
            var force = (isPlayer ? 20000f : 8000f) * Time.fixedDeltaTime;
            var noLift = 1000f * Time.fixedDeltaTime;
            var noMove = true;

            if (passengers.Count > 0 && passengers[0] != null)
            {
                var feed = passengers[0].Feed;
                // Thrust is rebuilt each step from 0.5: sideways adds 0.25, up adds 0.5 and down
                // subtracts 0.25.
                thrusting = 0.5f;
                if (feed.moveLeft)
                {
                    ownRigidbody.AddForce(Vector3.left * force, ForceMode.Acceleration);
                    thrusting += 0.25f;
                    noMove = false;
                }
                else if (feed.moveRight)
                {
                    ownRigidbody.AddForce(Vector3.right * force, ForceMode.Acceleration);
                    thrusting += 0.25f;
                    noMove = false;
                }

                if (feed.jump)
                {
                    ownRigidbody.AddForce(Vector3.up * force, ForceMode.Acceleration);
                    thrusting += 0.5f;
                    noMove = false;
                }
                else if (feed.jumpOff)
                {
                    ownRigidbody.AddForce(Vector3.down * force, ForceMode.Acceleration);
                    thrusting -= 0.25f;
                    noMove = false;
                }
            }

            // With no input or no driver, a steady downward acceleration of 1000 × fixed step
            // makes the vehicle sink.
            if (noMove)
            {
                thrusting = 0.5f;
                ownRigidbody.AddForce(Vector3.down * noLift, ForceMode.Acceleration);
            }

            // Tilt against horizontal motion: at x velocity 100, atan(1)/π × 20 gives a tilt of −5
            // degrees, and the tilt never reaches ±10.
            rotation.localRotation = Quaternion.Euler(0, 0, 
                -Mathf.Atan(ownRigidbody.velocity.x * 0.01f) / Mathf.PI * 20);

            // The crush collider is on only at speeds of 20 or more, when CanHurt is false.
            crushCollider.SetActive(!CanHurt);
        }

        public bool IsPassenger(PlatformerActor actor) => !(passengers.IndexOf(actor) == -1);

        private IEnumerator FreeActorDelayed(PlatformerActor actor)
        {
            yield return new WaitForEndOfFrame();
            GetOut(actor);
        }

        private void GetOut(PlatformerActor actor)
        {
            // The actor keeps its world position when reparented, then moves to the door.
            actor.transform.SetParent(LevelManager.Instance.ObjectsContainer, true);
            actor.transform.position = doorPosition.position;
            // Scale and rotation are reset so nothing is kept from the seat hierarchy.
            actor.transform.localScale = Vector3.one;
            actor.transform.localRotation = Quaternion.identity;
            var passIndex = passengers.IndexOf(actor);
            if (actor.IsPlayer && passIndex == 0)
            {
                playerPickUpArea.gameObject.SetActive(false);
            }
            actor.GetOutVehicle();
            passengers.RemoveAt(passIndex);
            // The remaining riders move up to the freed seats, but only their positions change and
            // they stay parented to their old seats.
            SetupPassengerPositions();
        }

        public void GetIn(PlatformerActor actor)
        {
            // CanGetIn requires a free seat and hp above zero, so sittingPlaces[passCount] stays
            // in range.
            if (!CanGetIn)
            {
                return;
            }

            var passCount = passengers.Count;
            var sittingPlace = sittingPlaces[passCount];
            actor.transform.SetParent(sittingPlace, true);
            actor.transform.position = sittingPlace.position;
            // The pickup area turns on only when a player takes the driver's seat.
            if (actor.IsPlayer && passengers.Count == 0)
            {
                playerPickUpArea.gameObject.SetActive(true);
            }
            actor.GetInVehicle(this);
            passengers.Add(actor);
        }

        public bool CanHurt => ownRigidbody.velocity.magnitude < 20f;
        public bool CanGetIn => passengers.Count < sittingPlaces.Length && hp > 0;

        private void SetupPassengerPositions()
        {
            for (var i = 0; i < passengers.Count; i++)
            {
                if (passengers[i] != null)
                {
                    passengers[i].transform.position = sittingPlaces[i].position;
                }
            }
        }

        /// <summary>
        /// True if any passenger still exists and is not the player.
        /// </summary>
        private bool HasEnemyPassenger()
        {
            for (var i = 0; i < passengers.Count; i++)
            {
                if (passengers[i] != null && !passengers[i].IsPlayer)
                {
                    return true;
                }
            }
            return false;
        }

        private void LateUpdate()
        {
            var p = transform.position;
            // Only x and y are rounded to whole units, so 10.6 becomes 11. Mathf.Round rounds
            // halves to even, so 10.5 becomes 10.
            visuals.transform.position = new Vector3(
                Mathf.Round(p.x), Mathf.Round(p.y), p.z);
        }
    }
}
