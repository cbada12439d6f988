/*
 * Runs a side-scrolling character on top of its Platformer physics and ActorAnimation components.
 * While a MovementController is attached, each Update reads the controller's feed to aim, fire,
 * melee, drown, walk and jump, then pushes ammo changes to a linked HUD. Damage arrives through
 * message-style methods such as HurtMessage, BurnMessage and KillMessage, which share
 * DecreaseHealthArmor and UpdateHealthStatus and end in Death, where the "kill" event fires and
 * the object is destroyed. Weapons live in a dictionary keyed by HUD slot index, and GiveWeapon,
 * SwitchToWeapon and the auto-switch coroutine keep the current weapon, inventory ammo and HUD in
 * step. Visibility callbacks and vehicle boarding switch physics and the controller on and off.
 */
using Butcher.CameraUtils;
using Butcher.Core;
using Butcher.Game.Animations;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using Butcher.Game.Particles;
using Butcher.Game.UI;
using Butcher.Game.UI.HUDElements;
using Butcher.Game.Weapons;
using Butcher.InGameEditor;
using SteamworksWrapper;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityShared.Common;
using UnityShared.Sound;
using Random = UnityEngine.Random;

namespace Butcher.Game.Actors
{
    [RequireComponent(typeof(Platformer))]
    [RequireComponent(typeof(ActorAnimation))]
    public class PlatformerActor : PausableMonoBehaviour
    {
        /// <summary>
        /// Read by UpdateUpgrades for doubleJumpMode: ENABLED always allows a double jump, DISABLED
        /// never does, and INVENTORY allows it only while the inventory holds more than zero
        /// DOUBLE_JUMP_UPGRADE items.
        /// </summary>
        public enum UpgradeMode
        {
            INVENTORY,
            ENABLED,
            DISABLED
        }

        #region Private/SerializeField

        /// <summary>
        /// Handed to Utils.GoreExplosion by ExplodeTheBody, with the counts 70 and 10, when the
        /// body is blown apart.
        /// </summary>
        [SerializeField]
        private PersistentShit gibParticle;

        /// <summary>
        /// Divisor for the walk animation speed in Behave: with the defaults, a ground movement of
        /// 10 over 0.2 plays the walk cycle at speed 50.
        /// </summary>
        [SerializeField]
        private float neutralAnimationSpeedMovement = 0.2f;

        /// <summary>
        /// Move amount passed to platformer.Move while grounded and not swimming;
        /// horizontalAirMovementAmount below is used in every other case.
        /// </summary>
        [SerializeField]
        private float horizontalMovementAmount = 10f;

        [SerializeField]
        private float horizontalAirMovementAmount = 10f;

        /// <summary>
        /// Replaced in Awake by the result of Utils.Create under this transform; entries are looked
        /// up by names such as "Death", "Drowning", "Burn" and "LavaScream".
        /// </summary>
        [SerializeField]
        public MultipleAudioClipSet deathSounds;

        /// <summary>
        /// An empty name means no HUD is connected, and all HUD updates in this class are then
        /// skipped.
        /// </summary>
        [SerializeField]
        private string hudName = string.Empty;

        [SerializeField]
        private bool canJump = true;

        /// <summary>
        /// Health set on Respawn and the cap for ordinary heals; IsMaxHealth also compares against
        /// it.
        /// </summary>
        [SerializeField]
        public float startHealth = 100f;
        /// <summary>
        /// Cap for heals that may exceed the start value, the scale for fall damage, and the
        /// divisor for the HUD bars and the low-health check.
        /// </summary>
        [SerializeField]
        public float maxHealth = 200f;

        [SerializeField]
        private MultipleAudioClipSet meleeSounds;

        [SerializeField]
        private Transform weaponSpot;

        /// <summary>
        /// When set, every accepted HurtMessage cancels a melee wind-up and restarts the melee
        /// cooldown.
        /// </summary>
        [SerializeField]
        private bool stopMeleeWhenHurt;

        /// <summary>
        /// Recoil scale: after a shot the platformer is kicked by the shot velocity times -0.01
        /// times this value.
        /// </summary>
        [SerializeField]
        public float kickbackFactor;

        [SerializeField]
        public float startArmor;

        /// <summary>
        /// Multiplies every accepted BurnMessage amount before armor is applied.
        /// </summary>
        [SerializeField]
        public float flameVulnerability = 1f;

        [SerializeField]
        public float railgunVulnerability = 1f;

        /// <summary>
        /// Extra multiplier on meleeHurt, applied in Melee only when the struck actor is a player.
        /// </summary>
        [SerializeField]
        public float playerMeleeHurtMultiplier = 1f;

        /// <summary>
        /// Base melee damage; Melee multiplies it by the caller's amount, and the same value is
        /// sent as hurt to destroyable objects.
        /// </summary>
        [SerializeField]
        public float meleeHurt;

        /// <summary>
        /// Melee knockback scale; the force sent to targets is direction times this value, times
        /// 0.2 for a normal strike or 0.5 for a dash.
        /// </summary>
        [SerializeField]
        public float meleeStrength;

        /// <summary>
        /// Frames of cooldown stored in meleeProcess after each strike, during which a new melee
        /// cannot start.
        /// </summary>
        [SerializeField]
        public int meleeDelay = 10;

        /// <summary>
        /// Fraction of damage absorbed by armor that still reaches health for ordinary hurts; see
        /// DecreaseHealthArmor for a worked case.
        /// </summary>
        [SerializeField]
        public float normalArmorHealthAffect = 0.1f;

        /// <summary>
        /// Same as normalArmorHealthAffect, used for burn damage instead.
        /// </summary>
        [SerializeField]
        public float burnArmorHealthAffect = 0.2f;

        /// <summary>
        /// Scales kicks from KickMessage(Vector2) and from MeleeMessage.
        /// </summary>
        [SerializeField]
        public float energyTransferFactor = 1f;

        /// <summary>
        /// Makes BurnMessage ignore all fire damage; LavaBurn then deals its damage through
        /// HurtMessage instead.
        /// </summary>
        [SerializeField]
        public bool immuneToFire;

        /// <summary>
        /// Blocks HurtMessage entirely; burns, drowning and falls routed through other methods are
        /// not covered by this flag.
        /// </summary>
        [SerializeField]
        public bool immuneToHarm;

        /// <summary>
        /// When KillMessage does not spawn a corpse, this flag chooses BurnToDeathMessage over a
        /// gore explosion.
        /// </summary>
        [SerializeField]
        public bool flameDeath;

        /// <summary>
        /// Gates the death and agony screams; Drown forces it on before a fatal drowning.
        /// </summary>
        [SerializeField]
        public bool canScream = true;

        /// <summary>
        /// Fall speed (as a positive number) at which fall damage starts; GetFallAmount maps this
        /// speed to 0 and maxUnsafeFallSpeed to 1.
        /// </summary>
        [SerializeField]
        public float minUnsafeFallSpeed = 1.5f;

        /// <summary>
        /// Fall speed that deals one full maxHealth of damage; a value of zero or less switches
        /// TestFall to dealing twice maxHealth whenever the actor is grounded.
        /// </summary>
        [SerializeField]
        public float maxUnsafeFallSpeed = 2f;

        [SerializeField]
        public bool canBeSpiked = true;

        [SerializeField]
        public bool canBeHooked;

        /// <summary>
        /// Combined with the inventory in UpdateUpgrades to set doubleJumpEnabled.
        /// </summary>
        [SerializeField]
        private UpgradeMode doubleJumpMode = UpgradeMode.DISABLED;

        /// <summary>
        /// Template spawned by KillMessage when the corpse roll succeeds; null means a corpse is
        /// never left.
        /// </summary>
        [SerializeField]
        private Spawn corpse;

        /// <summary>
        /// Template spawned by BurnToDeathMessage, but only once StartLavaBurn has been called on
        /// this actor.
        /// </summary>
        [SerializeField]
        private Spawn burningCorpse;

        /// <summary>
        /// Wind-up frames between starting the melee animation and the actual strike; see Behave
        /// for the frame trace.
        /// </summary>
        [SerializeField]
        public int meleeMaxPreProcess = 30;

        /// <summary>
        /// Pooled template taken by ExplodeFlames for each burst part.
        /// </summary>
        [SerializeField]
        private ExplosionPart explosionPart;

        [SerializeField]
        private FMODAudioSource switchToWeaponClips;

        /// <summary>
        /// When ENEMY, incoming damage is divided by the difficulty multiplier in
        /// DecreaseHealthArmor.
        /// </summary>
        [SerializeField]
        public DifficultyModClass difficultyMod = DifficultyModClass.ENEMY;

        /// <summary>
        /// Chance from 0 to 1 that KillMessage leaves a corpse; Drown sets it to 1 before a fatal
        /// drowning.
        /// </summary>
        [SerializeField]
        public float corpseProbability = 0.8f;

        /// <summary>
        /// When false, the animation always plays at speed 1 instead of being scaled by the move
        /// amount.
        /// </summary>
        [SerializeField]
        private bool scaleAnimationSpeed = true;

        /// <summary>
        /// When set, a fatal burn goes through KillMessage instead of BurnToDeathMessage.
        /// </summary>
        [SerializeField]
        private bool dontBurnOnDeath = false;

        /// <summary>
        /// When false, a melee knockback stops walking and jumping until the actor lands.
        /// </summary>
        [SerializeField]
        private bool canMoveWhenKicked = false;

        /// <summary>
        /// A corpse is only spawned when health at death is at least this value; with the default
        /// -150, an overkill down to -200 blows the body apart instead.
        /// </summary>
        [SerializeField]
        private int fatalityHPThreshold = -150;

        /// <summary>
        /// Added to the dying actor's velocity to give the spawned corpse its start velocity.
        /// </summary>
        [SerializeField]
        private Vector2 corpseSpawnSpeed = new Vector2(0f, 1f);

        public float explosionTransfer = 1f;

        public float explosionHurt = 1f;

        /// <summary>
        /// Base damage of one lava tick; LavaBurn scales it by growing powers of 1.2.
        /// </summary>
        [SerializeField]
        private float lavaHurt = 40f;

        [SerializeField]
        public bool canBeMovedBySaw = true;

        #endregion

        #region Hidden

        /// <summary>
        /// Shared yield instruction used by SetReady so no new one is allocated per respawn.
        /// </summary>
        private static WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Interactables currently in reach; Interact picks the nearest usable one from this list.
        /// </summary>
        private List<IInteractable> availableInteractions = new List<IInteractable>();

        /// <summary>
        /// Multiplied into bulletHurt of every weapon created by GiveWeapon.
        /// </summary>
        [SerializeField]
        private float weaponDamageMultiplier = 1f;

        public float ownWallExplosionHurt = 1f;

        /// <summary>
        /// True while SwitchToBestAvailableWeapon has found no loaded weapon;
        /// ProcessSwitchingToBestWeapon keeps retrying while it stays true, and weapon pickups
        /// clear it.
        /// </summary>
        private bool noAmmoCondition = true;

        /// <summary>
        /// Breath counted in Behave frames: it drops by one per frame while submerged and is reset
        /// to 240 on leaving the liquid.
        /// </summary>
        private int oxygenLevel = 240;

        /// <summary>
        /// Frame of the last accepted burn; starting at long.MinValue keeps the first BurnMessage
        /// from being blocked by the flame immunity window.
        /// </summary>
        private long lastHurtByFlameFrames = long.MinValue;

        /// <summary>
        /// Last ammo values pushed by HUDUpdate; -1 forces the first comparison to differ so the
        /// HUD is filled once.
        /// </summary>
        private int oldAmmo = -1;

        private int oldLockedAmmo = -1;

        #endregion

        #region Public Variables

        /// <summary>
        /// Given in Start unless it is NONE or the slot for it is already filled.
        /// </summary>
        [Spawner(WeaponName.ASSAULT_RIFLE)]
        public WeaponName DefaultWeapon;

        [HideInInspector]
        public EventObject eventObject;

        [SerializeField]
        private bool isCorpse; // If set, the actor is always considered a corpse

        /// <summary>
        /// Set by MeleeMessage and cleared by Behave once the actor is grounded.
        /// </summary>
        [HideInInspector]
        public bool isMeleeKicked;

        [HideInInspector]
        public bool isHooked;

        #endregion

        #region Private Variables

        /// <summary>
        /// Owned weapons keyed by WeaponManager.GetWeaponHUDIndex, one per slot; only the current
        /// weapon's object is kept active.
        /// </summary>
        private Dictionary<int, Weapon> weapons = new Dictionary<int, Weapon>();
        /// <summary>
        /// Smoke puffs emitted under the actor on a double jump.
        /// </summary>
        private ParticleSystemData smokeParticles;
        /// <summary>
        /// Handle of the running LavaBurn coroutine; it is not cleared by EndLavaBurn, and
        /// BurnToDeathMessage checks it for being non-null.
        /// </summary>
        private Coroutine lavaBurnCoroutine;
        /// <summary>
        /// Hashed once so Interact can fire the press-button animation trigger without hashing the
        /// name each time.
        /// </summary>
        private int pressButtonHash = Animator.StringToHash("PressButton");
        [SerializeField]
        private HostilityClass hostility;
        /// <summary>
        /// Cleared for the duration of an invulnerability coroutine; HurtMessage and BurnMessage
        /// return early while it is false, KillMessage does not check it.
        /// </summary>
        private bool vulnerable = true;

        #endregion

        #region Hidden Variables

        /// <summary>
        /// Currently selected weapon, or null when none is held; the actor reads it every frame for
        /// shooting and HUD updates.
        /// </summary>
        public Weapon weapon;
        [HideInInspector]
        public Inventory inventory;
        [HideInInspector]
        public HUD connectedHud;
        [HideInInspector]
        public Platformer platformer;
        /// <summary>
        /// First collider found among the children in Awake; CenterPosition falls back to the
        /// transform when it is missing.
        /// </summary>
        [HideInInspector]
        public new Collider collider;
        [HideInInspector]
        public bool isHiding;
        /// <summary>
        /// Child whose x scale mirrors the sprite according to Direction.
        /// </summary>
        [SerializeField]
        private Transform visual;
        private ActorAnimation actorAnimation;
        private MovementController controller;
        private ComplexObject complexObject;
        /// <summary>
        /// Handle of ProcessSwitchingToBestWeapon; non-null means an auto-switch is pending, and
        /// SwitchToWeapon and NotifyAmmoChange(InventoryItem) stop it.
        /// </summary>
        private Coroutine switchingToBestWeapon;
        [HideInInspector]
        public PlatformerActor attacker;
        [HideInInspector]
        public PlatformerActor spawnedCorpse;
        private float health;
        private float armor;
        /// <summary>
        /// HUD slot last picked through a User* switch method, or -1;
        /// NotifyAmmoChange(InventoryItem) uses it to leave the chainsaw once that weapon's ammo
        /// arrives.
        /// </summary>
        private int lastSelectedWeapon = -1;
        [NonSerialized]
        public LayerMask hostileLayer = 0;
        /// <summary>
        /// Bit mask compared with another actor's hostility bits in IsHostile and Melee.
        /// </summary>
        [NonSerialized]
        public int hostilityRelation;
        [NonSerialized]
        public float lastSawHurtTime = float.NegativeInfinity;

        /// <summary>
        /// Melee cooldown in frames; Behave counts it down and only allows a new melee at zero.
        /// </summary>
        private int meleeProcess;
        /// <summary>
        /// Melee wind-up in frames; the strike happens on the frame it reaches zero.
        /// </summary>
        private int meleePreProcess;

        [SerializeField]
        private bool infiniteOxygen;

        /// <summary>
        /// Keeps physics and the controller running when the actor goes off screen.
        /// </summary>
        [HideInInspector]
        [Spawner(false)]
        public bool neverSleep;

        // Protects actors from inmediate re-kill when levitating after death
        private const int flameImmunityFrames = 4;

        #endregion

        #region Actor Properties

        /// <summary>
        /// Refilled every frame the actor is grounded and spent by a double jump, which allows one
        /// air jump per landing.
        /// </summary>
        private bool canDoubleJump;
        private bool doubleJumpEnabled;
        /// <summary>
        /// LevelFrames value of the last weapon switch; Behave refuses to fire for 10 frames after
        /// it.
        /// </summary>
        private long weaponChangeFrames;
        /// <summary>
        /// Tracks which horizontal key takes priority when both are held; see Behave for the trace.
        /// </summary>
        private bool inputPrimaryLeft;

        /// <summary>
        /// The enum's integer value is written straight into the x scale of visual, and Behave
        /// multiplies it into the animation mirror sign.
        /// </summary>
        [Spawner(CharacterDirection.RIGHT)]
        public CharacterDirection Direction
        {
            get { return direction; }
            set
            {
                direction = value;
                visual.localScale = new Vector3((int)Direction, 1f, 1f);
            }
        }

        private CharacterDirection direction;

        /// <summary>
        /// Reassigning the same value does nothing, so layers and tags are only recomputed on a
        /// real change.
        /// </summary>
        public HostilityClass Hostility
        {
            get { return hostility; }
            set
            {
                if (hostility != value)
                {
                    hostility = value;
                    UpdateHostility();
                }
            }
        }

        /// <summary>
        /// Sets the yellow, blue, red and green key counts to zero; without an Inventory nothing
        /// happens.
        /// </summary>
        public void RemoveKeysFromInventory()
        {
            if (inventory != null)
            {
                inventory[InventoryItem.YELLOW_KEY] = 0;
                inventory[InventoryItem.BLUE_KEY] = 0;
                inventory[InventoryItem.RED_KEY] = 0;
                inventory[InventoryItem.GREEN_KEY] = 0;
            }
        }

        private bool canDisplayWeaponMessage;
        private bool isPlayer;
        /// <summary>
        /// Set by the Controller setter: true exactly when the assigned controller is a
        /// PlayerController.
        /// </summary>
        public bool IsPlayer
        {
            get
            {
                return isPlayer;
            }
        }

        public bool IsCorpse
        {
            get
            {
                return isCorpse;
            }
        }

        /// <summary>
        /// Compares with startHealth, so health raised past it by an exceeding heal also counts as
        /// full.
        /// </summary>
        public bool IsMaxHealth
        {
            get { return health >= startHealth; }
        }

        /// <summary>
        /// Uses the actor's own x but the animation's aim point for y, so melee, sounds and gore
        /// start at aim height.
        /// </summary>
        public Vector2 SightPosition
        {
            get
            {
                return new Vector2(transform.position.x, actorAnimation.AimPosition.y);
            }
        }

        public Vector3 SightPosition3
        {
            get
            {
                return new Vector3(transform.position.x, actorAnimation.AimPosition.y, transform.position.z);
            }
        }

        public Vector3 CenterPosition
        {
            get
            {
                return collider != null ? collider.bounds.center : transform.position;
            }
        }

        private bool hasBeenKilled;

        /// <summary>
        /// True when any bit of this actor's hostility appears in the other's relation mask; the
        /// test is one-directional, as it uses only the other's mask.
        /// </summary>
        public bool IsHostile(PlatformerActor other)
        {
            return ((int)hostility & other.hostilityRelation) > 0;
        }

        public Vehicle vehicle;
        public bool IsMelee
        {
            get
            {
                return actorAnimation.IsMelee;
            }
        }

        /// <summary>
        /// Zero counts as dead, matching the health &lt;= 0 checks in the damage methods.
        /// </summary>
        public bool IsDead
        {
            get
            {
                return health <= 0;
            }
        }

        public MovementController.Feed Feed
        {
            get
            {
                return controller != null ? controller.feed : null;
            }
        }

        /// <summary>
        /// Runs on GameManager so the wait is not tied to the lifetime of any observed actor.
        /// </summary>
        public static Coroutine WaitForDeath(ICollection<MonoBehaviour> observedItems)
        {
            return GameManager.Instance.StartCoroutine(WaitForDeathCoroutine(observedItems));
        }

        /// <summary>
        /// Waits for each item in turn; null items and items without a PlatformerActor are skipped,
        /// and a destroyed actor compares equal to null under Unity's rules, which also ends its
        /// wait.
        /// </summary>
        private static System.Collections.IEnumerator WaitForDeathCoroutine(ICollection<MonoBehaviour> observedItems)
        {
            foreach (MonoBehaviour mb in observedItems)
            {
                if (mb == null)
                {
                    continue;
                }

                PlatformerActor pa = mb.GetComponent<PlatformerActor>();
                while (pa != null && !pa.IsDead)
                {
                    yield return null;
                }
            }
        }

        public bool IsReady
        {
            get
            {
                return isReady;
            }
        }

        /// <summary>
        /// False from Respawn until the end of that frame, when SetReady sets it; the switch sound
        /// and the kill methods check it.
        /// </summary>
        private bool isReady;
        #endregion

        #region Invulnerability

        /// <summary>
        /// Same as Invulnerability(2f): two seconds with the blinking visual.
        /// </summary>
        public void Invulnerability()
        {
            StartCoroutine(InvulnerabilityCoroutine(2f, false));
        }

        public void Invulnerability(float time)
        {
            StartCoroutine(InvulnerabilityCoroutine(time, false));
        }

        public void SilentInvulnerability(float time)
        {
            StartCoroutine(InvulnerabilityCoroutine(time, true));
        }

        /// <summary>
        /// Counts frames assuming 60 per second: time 2 gives 120 frames, and the visual toggles
        /// every fourth frame, so 30 times; silent mode skips the blinking.
        /// </summary>
        private System.Collections.IEnumerator InvulnerabilityCoroutine(float time, bool silent)
        {
            int totalFrames = 0;
            int maxFrames = (int)(60 * time);
            WaitForEndOfFrame endFrame = new WaitForEndOfFrame();

            vulnerable = false;

            while (totalFrames < maxFrames)
            {
                if (!silent && totalFrames % 4 == 0 && invulnerabilityVisual != null)
                {
                    invulnerabilityVisual.SetActive(!invulnerabilityVisual.activeSelf);
                }

                yield return endFrame;
                totalFrames ++;
            }

            // The visual is forced off at the end so the blink never leaves it showing.
            if (!silent && invulnerabilityVisual != null)
            {
                invulnerabilityVisual.SetActive(false);
            }

            vulnerable = true;
        }

        #endregion

        #region MonoBehaviour Related

        /// <summary>
        /// Component lookups come first because the Controller setter fills isPlayer and
        /// UpdateHostility needs platformer to set the collider layer.
        /// </summary>
        private void Awake()
        {
            smokeParticles = SharedParticleSystem.GetParticleSystem("Smoke");
            inventory = GetComponent<Inventory>();
            platformer = GetComponent<Platformer>();
            Controller = GetComponent<MovementController>();
            actorAnimation = GetComponent<ActorAnimation>();
            complexObject = GetComponentInChildren<ComplexObject>();
            collider = GetComponentInChildren<Collider>();
            eventObject = GetComponent<EventObject>();
            weapon = null;

            if (deathSounds != null)
            {
                deathSounds = Utils.Create(deathSounds, transform);
            }

            if (meleeSounds != null)
            {
                meleeSounds = Utils.Create(meleeSounds, transform);
            }

            // Keeps the pickup message hidden for the DefaultWeapon given in Start; Respawn
            // enables it.
            canDisplayWeaponMessage = false;
            UpdateHostility();
        }

        /// <summary>
        /// Assigning here rather than to the field keeps isPlayer in step with the controller type.
        /// </summary>
        public MovementController Controller
        {
            get
            {
                return controller;
            }

            set
            {
                isPlayer = value is PlayerController;
                controller = value;
            }
        }

        /// <summary>
        /// Unity calls this when a renderer starts being seen; the controller stays off in editor
        /// mode, and passengers are left to the vehicle logic.
        /// </summary>
        private void OnBecameVisible()
        {
            if (!neverSleep && !isPassenger)
            {
                platformer.TurnOn();
                enabled = true;

                if (controller != null)
                {
                    controller.enabled = !EditorManager.Instance.IsEditorMode;
                }
            }
        }

        /// <summary>
        /// Only turns physics off; the controller keeps running when its canTurnOff flag is false.
        /// </summary>
        private void OnBecameInvisible()
        {
            if (!neverSleep && !isPassenger)
            {
                platformer.TurnOff();

                if (controller != null && controller.canTurnOff)
                {
                    controller.enabled = false;
                }
            }
        }

        /// <summary>
        /// Derives the tag from the enum name, then the relation mask, own layer, collider layer
        /// and hostile layer mask from HostilityRelations.
        /// </summary>
        private void UpdateHostility()
        {
            tag = Hostility.ToString().UnderlineToCamelCase();
            hostilityRelation = HostilityRelations.GetRelation(hostility);
            gameObject.layer = (int)HostilityRelations.GetLayer(hostility);
            platformer.SetColliderLayer(gameObject.layer);
            hostileLayer = HostilityRelations.GetHostileLayer(hostility);
        }

        /// <summary>
        /// TestFall runs before disabling because it does nothing once enabled is false, so a
        /// pending landing still deals its damage.
        /// </summary>
        private void OnPlatformerDeactivate()
        {
            TestFall();
            enabled = false;

            if (controller != null)
            {
                controller.enabled = false;
            }
        }

        /// <summary>
        /// With a HUD name, the HUD is first cleared slot by slot, then filled with keys, owned
        /// weapons and health; the default weapon is given afterwards and the actor starts asleep
        /// until it becomes visible.
        /// </summary>
        private void Start()
        {
            if (hudName.Length > 0)
            {
                connectedHud = HUD.Get(hudName);
                connectedHud.Enable();

                if (isPlayer)
                {
                    connectedHud.SetTimerEnabled(ScriptEnvironment.IsSpeedrunning);
                }

                for (int a = 0; a < WeaponManager.MaxHUDIndex; a++)
                {
                    connectedHud.UpdateValue("wpn_avail", a, 0);
                    connectedHud.UpdateValue("wpn_select", a, 0);
                }

                connectedHud.UpdateValue("wpn_type", 0, 0);
                connectedHud.UpdateValue("ammo", 0);

                for (InventoryItem it = InventoryItem.RIFLE_ROUND; it <= InventoryItem.CHAINSAW_BLOOD; it++)
                {
                    connectedHud.UpdateValue("ammo_list", (int)it, 0);
                }

                connectedHud.UpdateValue("item", 6, inventory[InventoryItem.RED_KEY]);
                connectedHud.UpdateValue("item", 8, inventory[InventoryItem.GREEN_KEY]);
                connectedHud.UpdateValue("item", 9, inventory[InventoryItem.YELLOW_KEY]);
                connectedHud.UpdateValue("item", 7, inventory[InventoryItem.BLUE_KEY]);
                connectedHud.UpdateValue("item", 10, inventory[InventoryItem.VIOLET_KEY]);

                SendWeaponInfoToHUD();
                UpdateHealthStatus();
            }

            // No weapon is given when DefaultWeapon is NONE; otherwise it is given unless its HUD
            // slot is already filled.
            if (weapon == null && DefaultWeapon == WeaponName.NONE)
            {
                weapon = null;
            }
            else if (!weapons.ContainsKey(WeaponManager.GetWeaponHUDIndex(DefaultWeapon)))
            {
                GiveWeapon(DefaultWeapon);
            }

            // Starts with physics off; OnBecameVisible wakes the actor once a camera sees it.
            OnBecameInvisible();

            // Subscribed in Start, after the weapon setup above.
            platformer.onDeactivate += OnPlatformerDeactivate;
            platformer.onInsideWall += OnInsideWall;

            if (isPlayer && weapon != null)
            {
                CursorManager.SetCursor(weapon.crosshair);
            }
        }

        /// <summary>
        /// Called by the platformer when the actor is stuck in a wall; the actor is killed outright
        /// with an upward direction.
        /// </summary>
        private void OnInsideWall()
        {
            if (isPlayer)
            {
                Debug.Log("Player killed inside a wall.");
            }

            KillMessage(Vector2.up);
        }

        /// <summary>
        /// Wave bookkeeping counts only non-player, non-corpse actors while a wave is counted, and
        /// bornWaveID later decides whether Death counts toward the wave.
        /// </summary>
        public void Respawn()
        {
            if (ScriptEnvironment.IsCountingWave &&
                !isPlayer && !isCorpse)
            {
                ScriptEnvironment.respawnedCounter++;
                bornWaveID = ScriptEnvironment.WaveCounterID;
            }

            isReady = false;

            complexObject.UpdateStructure();

            health = startHealth;
            armor = startArmor;
            UpdateHealthStatus();
            NotifyAmmoChange();
            canDisplayWeaponMessage = true;
            // isReady turns true only at the end of this frame; see SetReady.
            StartCoroutine(SetReady());

            if (controller != null)
            {
                controller.enabled = !EditorManager.Instance.IsEditorMode;
            }

            // Aims once right away so the animation faces the feed's aim before the first Update.
            Aim();
        }

        private int bornWaveID;

        public float AimAngle
        {
            get
            {
                return actorAnimation.weaponAngle;
            }
        }

        public bool IsDrowning
        {
            get
            {
                return oxygenLevel <= 0;
            }
        }

        private System.Collections.IEnumerator SetReady()
        {
            yield return endOfFrame;
            isReady = true;
        }

        /// <summary>
        /// Marks every owned slot as available and refreshes its ammo count; the current weapon's
        /// slot is also shown selected with its type, ammo cap and switch message.
        /// </summary>
        private void SendWeaponInfoToHUD()
        {
            if (connectedHud != null)
            {
                foreach (KeyValuePair<int, Weapon> kvp in weapons)
                {
                    int index = kvp.Key;
                    Weapon w = kvp.Value;
                    connectedHud.UpdateValue("wpn_avail", index, 1f);

                    if (inventory != null)
                    {
                        connectedHud.UpdateValue("ammo_list", (int)w.ammoType, inventory[w.ammoType]);
                    }

                    if (w == weapon)
                    {
                        connectedHud.UpdateValue("wpn_select", index, 1f);
                        connectedHud.UpdateValue("wpn_type", (int)w.weaponName, 1f);
                        connectedHud.UpdateValue("ammo_cap", inventory.GetMax(w.ammoType));
                        WeaponManager.DisplaySwitchMessage(connectedHud, w.weaponName);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes locked ammo, current ammo and that ammo type's list entry; does nothing
        /// without an inventory, a HUD and a current weapon.
        /// </summary>
        public void NotifyAmmoChange()
        {
            if (inventory != null &&
                connectedHud != null &&
                weapon != null)
            {
                connectedHud.UpdateValue("locked_ammo", weapon.GetLockedAmmo());
                connectedHud.UpdateValue("ammo", inventory[weapon.ammoType]);
                connectedHud.UpdateValue("ammo_list", (int)weapon.ammoType, inventory[weapon.ammoType]);
            }
        }

        public bool IsPassenger
        {
            get
            {
                return isPassenger;
            }
        }

        /// <summary>
        /// The player's camera follows the vehicle; SetIsPassenger then suspends walking physics
        /// and hides the weapon.
        /// </summary>
        public void GetInVehicle(Vehicle v)
        {
            vehicle = v;

            if (isPlayer)
            {
                SideScroller.Instance.Following = vehicle.transform;
            }

            SetIsPassenger(true);
        }

        public void GetOutVehicle()
        {
            vehicle = null;

            if (isPlayer)
            {
                SideScroller.Instance.Following = transform;
            }

            SetIsPassenger(false);
        }

        private bool isPassenger;

        /// <summary>
        /// Acts only on a real change. Boarding disables the platformer and hides the weapon;
        /// leaving turns physics back on at the transform's current position with zero velocity, so
        /// the actor resumes where the vehicle left it.
        /// </summary>
        private void SetIsPassenger(bool value)
        {
            if (isPassenger != value)
            {
                isPassenger = value;

                if (value)
                {
                    platformer.enabled = false;
                }
                else
                {
                    platformer.TurnOn();
                }

                if (weapon != null)
                {
                    weapon.gameObject.SetActive(!value);
                }

                enabled = true;

                if (controller != null)
                {
                    controller.enabled = true;
                }

                if (value)
                {
                    actorAnimation.Walking = false;
                    actorAnimation.Jumping = false;

                    actorAnimation.SetTempSortingLayer("ItemsBack");

                    // Player cursor switches to the vehicle weapon's crosshair while riding.
                    if (isPlayer && vehicle.Weapon != null)
                    {
                        CursorManager.SetCursor(vehicle.Weapon.crosshair);
                    }
                }
                else
                {
                    // Reassigning Direction to itself rewrites the x scale of visual.
                    Direction = Direction;

                    actorAnimation.RestoreSortingLayer();
                    platformer.position = transform.position;
                    platformer.velocity = Vector2.zero;

                    if (isPlayer && weapon != null)
                    {
                        CursorManager.SetCursor(weapon.crosshair);
                    }
                }
            }
        }

        /// <summary>
        /// Called on an ammo change of one type. It refreshes the HUD, cancels a pending
        /// auto-switch, and if the player is holding the chainsaw while the weapon last chosen by
        /// hand uses this ammo and now has some, switches back to it when switchToNewWeapon is on.
        /// </summary>
        public void NotifyAmmoChange(InventoryItem ammoType)
        {
            if (inventory != null &&
                connectedHud != null)
            {
                if (weapon != null)
                {
                    connectedHud.UpdateValue("locked_ammo", weapon.GetLockedAmmo());
                }
                else
                {
                    connectedHud.UpdateValue("locked_ammo", inventory[ammoType]);
                }

                connectedHud.UpdateValue("ammo_list", (int)ammoType, inventory[ammoType]);

                if (switchingToBestWeapon != null)
                {
                    StopCoroutine(switchingToBestWeapon);
                    switchingToBestWeapon = null;
                }

                if (isPlayer && lastSelectedWeapon != -1 && weapons.ContainsKey(lastSelectedWeapon))
                {
                    // This local shadows the field; the field is reached through this.weapon
                    // below.
                    Weapon weapon = weapons[lastSelectedWeapon];

                    if (Config.switchToNewWeapon.Value &&
                        weapon.ammoType == ammoType && 
                        inventory[ammoType] > 0 && 
                        this.weapon != null)
                    {
                        if (this.weapon.ammoType == InventoryItem.CHAINSAW ||
                            this.weapon.ammoType == InventoryItem.CHAINSAW_BLOOD)
                        {
                            SwitchToWeapon(lastSelectedWeapon);
                        }
                    }
                }
            }
        }

        public void NotifyItemChange(InventoryItem type)
        {
            if (inventory != null &&
                connectedHud != null)
            {
                connectedHud.UpdateValue("item", (int)type, inventory[type]);
            }
        }

        /// <summary>
        /// Shows the current weapon as selected, with its type, switch message, locked ammo and
        /// ammo cap.
        /// </summary>
        private void NotifyWeaponSwitch()
        {
            if (connectedHud != null &&
                weapon != null)
            {
                connectedHud.UpdateValue("wpn_select", WeaponManager.GetWeaponHUDIndex(weapon.weaponName), 1f);
                connectedHud.UpdateValue("wpn_type", (int)weapon.weaponName, 1f);
                WeaponManager.DisplaySwitchMessage(connectedHud, weapon.weaponName);

                if (inventory != null)
                {
                    connectedHud.UpdateValue("locked_ammo", weapon.GetLockedAmmo());
                    connectedHud.UpdateValue("ammo_cap", inventory.GetMax(weapon.ammoType));
                }
            }
        }

        public void ResetPhysics()
        {
            platformer.ResetPhysics();
        }

        /// <summary>
        /// Stores the flag as a count of 1 or 0 and mirrors it on the HUD.
        /// </summary>
        public void SetInventoryItem(InventoryItem item, bool value)
        {
            if (inventory != null)
            {
                inventory[item] = value ? 1 : 0;

                if (connectedHud != null)
                {
                    connectedHud.UpdateValue("item", (int)item, inventory[item]);
                }
            }
        }

        #endregion

        /// <summary>
        /// Actors without a controller do nothing here. Riding actors copy the vehicle's velocity
        /// and face right; otherwise aim, behaviour and interaction run in that order before the
        /// HUD refresh.
        /// </summary>
        private void Update()
        {
            if (controller == null)
            {
                return;
            }

            if (isPassenger)
            {
                platformer.velocity = vehicle.Velocity;
                Direction = CharacterDirection.RIGHT;
                HUDUpdate();
                return;
            }
            else
            {
                Aim();
                Behave();
                Interact();

                HUDUpdate();
            }
        }

        public void ForceUpdateAim()
        {
            if (controller != null)
            {
                controller.UpdateAim();
            }
        }

        /// <summary>
        /// After Aim this is an offset from the actor, even when the feed gives an absolute world
        /// point; Melee uses its direction.
        /// </summary>
        private Vector2 aim;

        /// <summary>
        /// Weapon held when the player went under liquid, or NONE while not submerged.
        /// </summary>
        private WeaponName lastSubmergedWeapon;

        /// <summary>
        /// An absolute aim is passed to the animation as a world point, then turned into an offset
        /// from the actor. The weapon's local rotation and scale are reset every frame.
        /// </summary>
        private void Aim()
        {
            if (controller == null)
            {
                return;
            }

            controller.UpdateAim();

            aim = controller.feed.aim;

            if (controller.feed.isAbsoluteAim)
            {
                actorAnimation.LookAtGlobal(aim);
                aim -= (Vector2)transform.position;
            }
            else
            {
                actorAnimation.LookAt(aim);
            }

            if (weapon != null)
            {
                weapon.transform.localRotation = Quaternion.identity;
                weapon.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Runs in order: firing and auto-switch, melee timing, oxygen, walking, jumping, fall
        /// damage and screen shake, then the player-only water and platform effects.
        /// </summary>
        private void Behave()
        {
            // Ground speed applies only when grounded and not swimming; airborne or swimming
            // actors use the air amount.
            float movement = platformer.isGrounded > 0 && platformer.isSwimming == 0 ? 
                horizontalMovementAmount :
                horizontalAirMovementAmount;
            MovementController.Feed feed = controller.feed;

            {
                // Attack

                if (weapon != null)
                {
                    if (feed.shoot)
                    {
                        Vector2 velocity = Vector2.zero;

                        // Firing is refused for 10 frames after a switch. A successful shot
                        // returns its velocity, which drives the shoot animation and the recoil;
                        // for example velocity (100, 0) with kickbackFactor 1 kicks the actor by
                        // (-1, 0).
                        if (GameManager.LevelFrames - weaponChangeFrames > 10 &&
                            weapon.PullTrigger(actorAnimation.weaponAngle, out velocity))
                        {
                            actorAnimation.Shoot(velocity);
                            platformer.Kick(-velocity * 0.01f * kickbackFactor);
                        }
                    }
                    else if (weapon.IsTriggerPulled)
                    {
                        weapon.ReleaseTrigger();
                    }

                    // When the weapon is empty and allows auto-switching (no canAutoSwitch
                    // delegate, or one returning true), one trigger pull at angle 0 is made and
                    // ProcessSwitchingToBestWeapon starts, unless one is already running or the
                    // option is off.
                    if (!weapon.isWeaponLoaded())
                    {
                        if (weapon.canAutoSwitch == null ||
                            weapon.canAutoSwitch())
                        {
                            if (switchingToBestWeapon == null &&
                                Config.autoSwitchWeaponsOnNoAmmo.Value)
                            {
                                Vector2 unused;
                                weapon.PullTrigger(0, out unused);
                                switchingToBestWeapon = StartCoroutine(ProcessSwitchingToBestWeapon());
                            }
                        }
                    }
                }

                // A new melee starts only when both the cooldown and any wind-up are at zero.
                if (meleeProcess > 0)
                {
                    meleeProcess--;
                }
                else if (feed.melee && meleePreProcess == 0)
                {
                    actorAnimation.Melee();
                    // Trace with meleeMaxPreProcess 30: the press frame sets 31 and the block
                    // below lowers it to 30 in the same frame, so the strike lands 30 frames after
                    // the press.
                    meleePreProcess = meleeMaxPreProcess + 1;
                }

                if (meleePreProcess > 0)
                {
                    // melee pre-process doesn't affect melee mode or reload process
                    meleePreProcess--;

                    // The strike uses the current aim direction, not the one at the press.
                    if (meleePreProcess == 0)
                    {
                        Melee(1f, false, aim.normalized);
                    }
                }

                // Begin drowning logic 

                if (!infiniteOxygen)
                {
                    // With 240 breath, the first Drown comes after 240 submerged frames, at 0, and
                    // then every 30 frames at -30, -60 and so on, 20 damage each before armor.
                    // Surfacing with breath below zero plays "AfterDrown"; at exactly zero it is
                    // not played.
                    if (platformer.IsSubmergedInLiquid)
                    {
                        oxygenLevel--;

                        if (oxygenLevel <= 0)
                        {
                            if (oxygenLevel % 30 == 0)
                            {
                                Drown();
                            }
                        }
                    }
                    else
                    {
                        if (oxygenLevel < 0 && deathSounds != null)
                        {
                            deathSounds["AfterDrown"].PlayOneShot(CenterPosition);
                        }

                        oxygenLevel = 240;
                    }
                }

                // Movement

                platformer.SetRunning(feed.run);
                // Running is forwarded both to physics and to the animation.
                actorAnimation.Running = feed.run;
                actorAnimation.velocityY = platformer.velocity.y;

                // A melee knockback cancels walking until landing unless canMoveWhenKicked is set.
                bool isActorWalking = feed.moveLeft || feed.moveRight;

                if (!canMoveWhenKicked && isMeleeKicked)
                {
                    isActorWalking = false;
                }

                actorAnimation.Walking = isActorWalking;
                actorAnimation.Jumping = platformer.isGrounded == 0;

                if (scaleAnimationSpeed &&
                    platformer.isGrounded > 0 &&
                    isActorWalking)
                {
                    // Scaled only for grounded walking; jumps, falls and idling play at speed 1.
                    actorAnimation.Speed = movement / neutralAnimationSpeedMovement;
                }
                else
                {
                    actorAnimation.Speed = 1.0f;
                }

                // The sign is negative when the actor moves against its facing, so the walk can
                // play mirrored; Unity's Mathf.Sign treats a zero velocity as positive.
                actorAnimation.Mirror = Mathf.Sign((int)Direction * platformer.velocity.x);

                // With both keys held, the key pressed later wins. Holding right leaves
                // inputPrimaryLeft true; adding left then moves left. Holding left leaves it
                // false; adding right then moves right.
                if (isActorWalking)
                {
                    if (inputPrimaryLeft)
                    {
                        if (feed.moveLeft)
                        {
                            platformer.Move(-movement);
                            inputPrimaryLeft = feed.moveRight;
                        }
                        else if (feed.moveRight)
                        {
                            platformer.Move(movement);
                        }
                    }
                    else
                    {
                        if (feed.moveRight)
                        {
                            platformer.Move(movement);
                            inputPrimaryLeft = !feed.moveLeft;
                        }
                        else if (feed.moveLeft)
                        {
                            platformer.Move(-movement);
                        }
                    }
                }
                else
                {
                    platformer.StopMoving();
                }

                // The knockback flag lasts only while airborne.
                isMeleeKicked = isMeleeKicked && platformer.isGrounded == 0;

                if (canJump)
                {
                    if (!isMeleeKicked || canMoveWhenKicked)
                    {
                        // Each frame on the ground refills the double jump.
                        if (platformer.isGrounded > 0)
                        {
                            canDoubleJump = true;
                        }

                        if (feed.jump)
                        {
                            // A double jump needs the upgrade, a fresh press rather than a held
                            // jump, an airborne actor and an unused double jump; it zeroes
                            // vertical speed, releases the held jump and sets isGrounded to 1
                            // before platformer.Jump runs below.
                            if (doubleJumpEnabled && 
                                !platformer.IsJumpHold && 
                                canDoubleJump && 
                                platformer.isGrounded == 0)
                            {
                                platformer.velocity.y = 0f;
                                platformer.JumpRelease();
                                platformer.isGrounded = 1;

                                for (int i = 0; i < 5; i++)
                                {
                                    // Five smoke puffs within 6 units of the feet, pushed
                                    // downward.
                                    SharedParticleSystem.Emit(smokeParticles, 1, (Vector2)transform.position + Random.insideUnitCircle * 6f, Vector2.down * 20f);
                                }

                                canDoubleJump = false;
                            }

                            platformer.Jump();
                        }
                        else
                        {
                            platformer.JumpRelease();
                        }

                        if (feed.jumpOff)
                        {
                            platformer.JumpOff();
                        }
                        else
                        {
                            platformer.JumpOffRelease();
                        }
                    }
                }

                // Fall damage is checked every frame, as well as when the platformer deactivates.
                TestFall();

                if (platformer.velocity.y < 0f)
                {
                    // Shakes the player's camera during an unsafe fall: with the defaults 1.5 and
                    // 2, a velocity of -1.8 gives 0.6 every third frame, capped at 4.
                    float fv = GetFallAmount(platformer.velocity.y);

                    if (isPlayer && fv > 0f && GameManager.LevelFrames % 3 == 0)
                    {
                        SideScroller.Instance.Shake(Mathf.Min(4f, fv));
                    }
                }

                if (isPlayer)
                {
                    // Underwater the player is switched to the chainsaw and the previous weapon is
                    // remembered; on surfacing that weapon is restored and the memory cleared.
                    bool immersed = platformer.IsSubmergedInLiquid;

                    if (immersed && lastSubmergedWeapon == WeaponName.NONE)
                    {
                        lastSubmergedWeapon = weapon.weaponName;

                        SwitchToWeapon(WeaponManager.GetWeaponHUDIndex(WeaponName.CHAINSAW));
                    }
                    else if (!immersed && lastSubmergedWeapon != WeaponName.NONE)
                    {
                        SwitchToWeapon(WeaponManager.GetWeaponHUDIndex(lastSubmergedWeapon));
                        lastSubmergedWeapon = WeaponName.NONE;
                    }

                    GameManager.SetWater(immersed);

                    // Riding a fast platform shakes the camera: a platform speed of 1.3 gives 0.6,
                    // and 2.3 gives 2.6, capped to 2.
                    float pv = platformer.PlatformVelocity.magnitude;
                    if (pv > 1.8f)
                    {
                        SideScroller.Instance.Shake(Mathf.Min(2f, (pv - 1f) * 2));
                    }
                }
            }
        }

        /// <summary>
        /// Does fall killing logic.
        /// </summary>
        private void TestFall()
        {
            // With a positive maxUnsafeFallSpeed, damage is the fall amount times maxHealth:
            // defaults 1.5 and 2 with maxHealth 200 and fallVelocity -1.75 give 0.5, or 100 damage
            // before armor, while -1.4 gives a negative amount and no damage. Otherwise any
            // grounded frame deals twice maxHealth.
            if (enabled)
            {
                if (maxUnsafeFallSpeed > 0f)
                {

                    if (platformer.fallVelocity < 0f && enabled)
                    {
                        float fv = GetFallAmount(platformer.fallVelocity);
                        if (fv > 0f)
                        {
                            HurtMessage(fv * maxHealth, CenterPosition, Vector2.up);

                            if (isPlayer)
                            {
                                SideScroller.Instance.DirectionalShake(Vector2.down * Mathf.Min(8, fv));
                            }
                        }
                    }
                }
                else
                {
                    if (platformer.isGrounded > 0)
                    {
                        HurtMessage(2f * maxHealth, CenterPosition, Vector2.up);
                    }
                }
            }
        }

        /// <summary>
        /// Gets fall amount factor.
        /// Returns 1 if health should be 0.
        /// </summary>
        /// <param name="fallVelocity">Fall Velocity.</param>
        /// <returns>Fall amount.</returns>
        private float GetFallAmount(float fallVelocity)
        {
            // Linear and unclamped: a fall at minUnsafeFallSpeed gives 0, at maxUnsafeFallSpeed 1,
            // faster falls more than 1 and slower ones a negative value.
            return (-fallVelocity - minUnsafeFallSpeed) / (maxUnsafeFallSpeed - minUnsafeFallSpeed);
        }

        /// <summary>
        /// Hits everything in a sphere of radius 8 on the hostile layers and destroyable mask,
        /// centred 4 units along the direction from SightPosition, or on SightPosition for a dash.
        /// It returns whether a non-dash strike hit something, starts the cooldown, shakes the
        /// followed camera and plays hit or miss sounds.
        /// </summary>
        private bool Melee(float amount, bool dash, Vector2 direction)
        {
            Collider[] cs = Physics.OverlapSphere(SightPosition + (dash ? Vector2.zero : direction * 4), 8f, (int)hostileLayer | GameManager.destroyableMask);

            bool possitiveHit = false;

            for (int n = 0; n < cs.Length; n++)
            {
                var c = cs[n];

                // Objects on a destroyable layer get a DestroyMessage with this actor as attacker;
                // a missing receiver is not an error.
                if ((1 << c.gameObject.layer & GameManager.destroyableMask) > 0)
                {
                    c.SendMessage("DestroyMessage", new DestructionData
                    {
                        hurt = meleeHurt * amount,
                        force = direction * meleeStrength * (dash ? 0.5f : 0.2f),
                        point = SightPosition + direction * 4,
                        attacker = this
                    }, SendMessageOptions.DontRequireReceiver);

                    if (!dash)
                    {
                        possitiveHit = true;
                    }
                }
                else
                {
                    // The actor is found through the collider's attached rigidbody, not the
                    // collider itself.
                    PlatformerActor pa = cs[n].attachedRigidbody.GetComponent<PlatformerActor>();

                    // Self-hits and non-hostile actors are skipped. A hostile actor takes damage,
                    // knockback and is made airborne; a dash kills it outright.
                    if (pa != this && pa != null && ((int)hostility & pa.hostilityRelation) > 0)
                    {
                        float hurt = meleeHurt;
                        if (pa.IsPlayer)
                        {
                            hurt *= playerMeleeHurtMultiplier;
                        }
                        pa.attacker = this;
                        pa.HurtMessage(hurt * amount, SightPosition + direction * 4, direction);
                        pa.MeleeMessage(direction * meleeStrength);
                        pa.platformer.isGrounded = 0;

                        if (dash)
                        {
                            pa.KillMessage(direction);
                        }
                        else
                        {
                            possitiveHit = true;
                        }
                    }
                }
            }


            meleeProcess = meleeDelay;

            // Only the actor the camera follows shakes it; a hit adds 1.5 to the base strength of
            // 3.
            if (!dash && transform == SideScroller.Instance.Following)
            {
                SideScroller.Instance.DirectionalShake(direction * (3f + (possitiveHit ? 1.5f : 0f)));
            }

            if (meleeSounds != null)
            {
                // A dash never sets the hit flag, so it plays no melee sound.
                if (possitiveHit)
                {
                    meleeSounds["Hit"].PlayOneShot(SightPosition3);
                }
                else if (!dash)
                {
                    meleeSounds["Dry"].PlayOneShot(SightPosition3);
                }
            }

            return possitiveHit;
        }

        /// <summary>
        /// On an interact press the animation trigger always fires; then the nearest interactable
        /// that allows interaction, by squared 2D distance, is used, and on ties the earlier one in
        /// the list wins.
        /// </summary>
        private void Interact()
        {
            if (!controller.feed.interact)
            {
                return;
            }

            actorAnimation.SetCustomTrigger(pressButtonHash);

            IInteractable closestOnReachInteractable = null;

            float maxDist = float.PositiveInfinity;

            for (int a = 0; a < availableInteractions.Count; a++)
            {
                IInteractable io = availableInteractions[a];

                if (!io.CanInteract())
                {
                    continue;
                }

                MonoBehaviour mb = (MonoBehaviour)io;
                if (mb != null)
                {
                    float dist = ((Vector2)mb.transform.position - (Vector2)transform.position).sqrMagnitude;

                    if (dist < maxDist)
                    {
                        maxDist = dist;
                        closestOnReachInteractable = io;
                    }
                }
            }

            if (closestOnReachInteractable != null)
            {
                closestOnReachInteractable.Interact(this);
            }
        }

        /// <summary>
        /// Restores the player's cursor, which may have changed while paused, and refreshes the
        /// health display.
        /// </summary>
        protected override void OnUnpauseGame()
        {
            base.OnUnpauseGame();

            if (isPlayer)
            {
                CursorManager.SetCursor(weapon.crosshair);
            }

            UpdateHealthStatus();
        }

        /// <summary>
        /// Adds an interactable only once, so repeated entries do not duplicate it.
        /// </summary>
        private void EnterInteractiveObject(IInteractable obj)
        {
            if (availableInteractions.IndexOf(obj) == -1)
            {
                availableInteractions.Add(obj);
            }
        }

        private void ExitInteractiveObject(IInteractable obj)
        {
            availableInteractions.Remove(obj);
        }

        /// <summary>
        /// Updates the speedrun timer every fourth frame and resends ammo only when the inventory
        /// count or the weapon's locked ammo differs from the cached values.
        /// </summary>
        private void HUDUpdate()
        {
            if (connectedHud != null &&
                inventory != null &&
                weapon != null)
            {
                int testAmmo = inventory[weapon.ammoType];
                int testLocked = weapon.hudLockedAmmo;

                if (isPlayer && ScriptEnvironment.IsSpeedrunning && GameManager.LevelFrames % 4 == 0L)
                {
                    connectedHud.UpdateTimer(ScriptEnvironment.LevelTime);
                }

                if (oldAmmo != testAmmo || oldLockedAmmo != testLocked)
                {
                    oldAmmo = testAmmo;
                    oldLockedAmmo = testLocked;

                    connectedHud.UpdateValue("locked_ammo", weapon.GetLockedAmmo());
                    connectedHud.UpdateValue("ammo", inventory[weapon.ammoType]);
                    connectedHud.UpdateValue("ammo_list", (int)weapon.ammoType, inventory[weapon.ammoType]);
                }
            }
        }

        #region Inventory

        #region Save/Restore

        /// <summary>
        /// Stores inventory items, every owned weapon name in dictionary order, and the current
        /// weapon's name; a current weapon must exist since its name is read.
        /// </summary>
        public ActorItemsDataSet PrepareForSave()
        {
            ActorItemsDataSet aids = new ActorItemsDataSet();

            aids.inventoryItems = inventory.Items;
            aids.weapons = new WeaponName[weapons.Count];

            aids.usedWeapon = weapon.weaponName;

            int n = 0;
            foreach (Weapon w in weapons.Values)
            {
                aids.weapons[n++] = w.weaponName;
            }

            return aids;
        }

        /// <summary>
        /// Null data leaves the actor with no weapons. Otherwise each weapon is given with a bonus
        /// of 0, the saved inventory is assigned after them so saved counts decide the ammo, and
        /// the saved current weapon is selected.
        /// </summary>
        public void RestoreFromSave(ActorItemsDataSet aids)
        {
            weapon = null;
            weapons.Clear();

            if (aids == null)
            {
                NotifyAmmoChange();
                return;
            }

            for (int n = 0; n < aids.weapons.Length; n++)
            {
                GiveWeapon(aids.weapons[n], 0);
            }

            inventory.Items = aids.inventoryItems;

            SwitchToWeapon(WeaponManager.GetWeaponHUDIndex(aids.usedWeapon));

            NotifyAmmoChange();
        }

        #endregion

        /// <summary>
        /// An override of -1 means the weapon's default ammo bonus is used.
        /// </summary>
        public void GiveWeapon(WeaponName wn)
        {
            GiveWeapon(wn, -1);
        }

        /// <summary>
        /// True only when the weapon is owned and its ammo type is at the inventory maximum.
        /// </summary>
        public bool IsWeaponMaxed(WeaponName wn)
        {
            int idIndex = WeaponManager.GetWeaponHUDIndex(wn);
            Weapon w;

            if (inventory != null && weapons.TryGetValue(idIndex, out w))
            {
                return inventory.IsMax(w.ammoType);
            }

            return false;
        }

        /// <summary>
        /// Looks for the first owned weapon using this ammo type and reports whether its slot is
        /// present.
        /// </summary>
        public bool IsWeaponPickedUp(InventoryItem ammo)
        {
            int idIndex = -1;

            foreach (KeyValuePair<int, Weapon> kvp in weapons)
            {
                if (kvp.Value.ammoType == ammo)
                {
                    idIndex = kvp.Key;
                    break;
                }
            }

            return weapons.ContainsKey(idIndex);
        }

        public bool IsWeaponPickedUp(WeaponName wn)
        {
            int idIndex = WeaponManager.GetWeaponHUDIndex(wn);

            return weapons.ContainsKey(idIndex);
        }

        public Weapon GetWeaponByHUDIndex(int index)
        {
            Weapon w;

            if (weapons.TryGetValue(index, out w))
            {
                return w;
            }

            return null;
        }

        /// <summary>
        /// Three cases: an empty slot or a different weapon in that slot creates a new weapon,
        /// duplicate pickups only add ammo, and NONE is ignored. Either way, an actor holding no
        /// weapon then switches to this slot.
        /// </summary>
        public void GiveWeapon(WeaponName wn, int overrideAmmoBonus)
        {
            if (wn == WeaponName.NONE)
            {
                return;
            }

            int idIndex = WeaponManager.GetWeaponHUDIndex(wn);
            Weapon prevWep = weapons.ContainsKey(idIndex) ? weapons[idIndex] : null;

            if (prevWep == null || prevWep.weaponName != wn)
            {
                Weapon wep = WeaponManager.CreateWeapon(wn);

                wep.transform.position = weaponSpot.position;
                wep.transform.parent = weaponSpot;
                wep.owner = this;
                wep.bulletHurt *= weaponDamageMultiplier;
                complexObject.UpdateOneChild(wep.GetComponentInChildren<RelativeOrder>());
                int ammoBonus = wep.defaultAmmoBonus;
                if (overrideAmmoBonus >= 0)
                {
                    ammoBonus = overrideAmmoBonus;
                }

                // The bonus for a new weapon is scaled by difficulty: 50 with a multiplier of 1.5
                // gives 75. The duplicate-pickup branch below adds the bonus unscaled.
                ammoBonus = Mathf.RoundToInt(ammoBonus * ConstSettingsManager.GetDifficultyAmmoPickupMultiplier());
                if (inventory != null)
                {
                    inventory[wep.ammoType] += ammoBonus;
                }
                // New weapons stay hidden until SwitchToWeapon activates them.
                wep.gameObject.SetActive(false);
                weapons[idIndex] = wep;

                if (connectedHud != null)
                {
                    connectedHud.UpdateValue("wpn_avail", idIndex, 1f);

                    if (inventory != null)
                    {
                        connectedHud.UpdateValue("ammo_list", (int)wep.ammoType, inventory[wep.ammoType]);
                    }

                    if (canDisplayWeaponMessage)
                    {
                        WeaponManager.DisplayPickUpMessage(connectedHud, wn);
                    }
                }

                // A replaced weapon is destroyed; the new one is selected if the old one was
                // current or switchToNewWeapon is on. A brand-new slot is selected only for the
                // player with that option on.
                if (prevWep != null)
                {
                    UnityEngine.Object.Destroy(prevWep.gameObject);

                    if (weapon == prevWep)
                    {
                        weapon = null;
                        UserSwitchToWeapon(idIndex);
                    }
                    else if (Config.switchToNewWeapon.Value)
                    {
                        UserSwitchToWeapon(idIndex);
                    }
                }
                else if (isPlayer && Config.switchToNewWeapon.Value)
                {
                    UserSwitchToWeapon(idIndex);
                }

                noAmmoCondition = false;
            }
            else
            {
                if (inventory != null)
                {

                    Weapon w = weapons[idIndex];
                    Inventory i = inventory;
                    i[w.ammoType] = i[w.ammoType] + (overrideAmmoBonus >= 0 ? overrideAmmoBonus : w.defaultAmmoBonus);

                    if (connectedHud != null)
                    {
                        connectedHud.UpdateValue("ammo_list", (int)w.ammoType, inventory[w.ammoType]);

                        if (weapon == w)
                        {
                            connectedHud.UpdateValue("ammo", inventory[weapon.ammoType]);
                        }
                    }

                    noAmmoCondition = false;
                }
            }

            if (weapon == null)
            {
                SwitchToWeapon(idIndex);
            }
        }

        /// <summary>
        /// Does nothing underwater. Otherwise it waits half a second, then tries once per frame
        /// until a loaded weapon is found, and clears its handle when done.
        /// </summary>
        private IEnumerator ProcessSwitchingToBestWeapon()
        {
            if (!platformer.IsSubmergedInLiquid)
            {
                yield return new WaitForSeconds(0.5f);

                SwitchToBestAvailableWeapon();
                while (noAmmoCondition)
                {
                    yield return null;
                    SwitchToBestAvailableWeapon();
                }
            }

            switchingToBestWeapon = null;
        }

        /// <summary>
        /// Refused underwater, where the chainsaw is forced; a successful call records the slot for
        /// NotifyAmmoChange(InventoryItem).
        /// </summary>
        public void UserSwitchToWeapon(int w)
        {
            if (platformer.IsSubmergedInLiquid)
            {
                return;
            }

            SwitchToWeapon(w);
            lastSelectedWeapon = w;
        }

        /// <summary>
        /// Does nothing for a passenger or for the slot already held. An unknown slot leaves the
        /// current weapon active. A valid slot hides the old weapon, cancels any auto-switch, shows
        /// the new one, updates the cursor and HUD, and starts the 10-frame firing delay.
        /// </summary>
        public void SwitchToWeapon(int w)
        {
            if (IsPassenger)
            {
                return;
            }

            if (weapon != null)
            {
                if (WeaponManager.GetWeaponHUDIndex(weapon.weaponName) == w)
                {
                    return;
                }

                if (weapons.ContainsKey(w))
                {
                    weapon.ReleaseTrigger();
                    weapon.gameObject.SetActive(false);
                }
            }

            if (weapons.ContainsKey(w))
            {
                // The switch sound needs a previous weapon and isReady, so the first equip and
                // level start stay silent.
                if (weapon != null && switchToWeaponClips != null && isReady)
                {
                    // Avoid sound is played at the start of the level
                    switchToWeaponClips.PlayOneShot(SightPosition);
                }

                if (switchingToBestWeapon != null)
                {
                    StopCoroutine(switchingToBestWeapon);
                    switchingToBestWeapon = null;
                }

                weapon = weapons[w];
                weapon.gameObject.SetActive(true);

                if (isPlayer)
                {
                    CursorManager.SetCursor(weapon.crosshair);
                }

                actorAnimation.SetWeaponSpot(weapon.transform);

                NotifyAmmoChange();
                NotifyWeaponSwitch();
                weaponChangeFrames = GameManager.LevelFrames;
            }
        }

        /// <summary>
        /// doubleJumpEnabled keeps its last computed value until this runs again after the
        /// inventory changes.
        /// </summary>
        public void UpdateUpgrades()
        {
            doubleJumpEnabled = doubleJumpMode == UpgradeMode.ENABLED ||
                (doubleJumpMode == UpgradeMode.INVENTORY &&
                    inventory[InventoryItem.DOUBLE_JUMP_UPGRADE] > 0);
        }

        /// <summary>
        /// Picks the loaded weapon with the lowest rank; on equal rank the lower slot wins because
        /// the comparison is strict. noAmmoCondition stays true when none is loaded.
        /// </summary>
        public void SwitchToBestAvailableWeapon()
        {
            if (weapons.Count == 0)
            {
                return;
            }

            int total = WeaponManager.MaxHUDIndex + 1;

            noAmmoCondition = true;
            int minv = int.MaxValue;
            int mini = -1;

            for (int n = 0; n < total; n++)
            {
                Weapon wpn;
                if (weapons.TryGetValue(n, out wpn) &&
                    wpn.isWeaponLoaded())
                {

                    int rank = WeaponManager.GetWeaponRank(wpn.weaponName);
                    if (rank < minv)
                    {
                        mini = n;
                        minv = rank;
                    }
                }
            }

            if (mini >= 0)
            {
                noAmmoCondition = false;
                SwitchToWeapon(mini);
            }
        }

        /// <summary>
        /// Records the chosen slot, or -1 when no loaded weapon was found.
        /// </summary>
        public void UserSwitchToNextWeapon()
        {
            lastSelectedWeapon = SwitchToNextWeapon();
        }

        public void UserSwitchToPrevWeapon()
        {
            lastSelectedWeapon = SwitchToPrevWeapon();
        }

        /// <summary>
        /// Scans slots cyclically after the current one and ends on it: with 10 slots and current 8
        /// the order is 9, 0, 1 up to 8. A current weapon must be held.
        /// </summary>
        public int SwitchToNextWeapon()
        {
            if (weapons.Count == 0)
            {
                return -1;
            }

            int current = WeaponManager.GetWeaponHUDIndex(weapon.weaponName);

            int total = WeaponManager.MaxHUDIndex + 1;
            for (int n = current + 1; n < (current + total + 1); n++)
            {
                int i = n % total;
                Weapon wpn;
                if (weapons.TryGetValue(i, out wpn) &&
                    wpn.isWeaponLoaded())
                {
                    SwitchToWeapon(i);
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Scans backwards cyclically: with 10 slots and current 1 the order is 0, 9, 8 down to 1.
        /// </summary>
        public int SwitchToPrevWeapon()
        {
            if (weapons.Count == 0)
            {
                return -1;
            }

            int current = WeaponManager.GetWeaponHUDIndex(weapon.weaponName);

            int total = WeaponManager.MaxHUDIndex + 1;
            for (int n = current - 1; n > (current - total - 1); n--)
            {
                int i = (n + total) % total;
                Weapon wpn;
                if (weapons.TryGetValue(i, out wpn) &&
                    wpn.isWeaponLoaded())
                {
                    SwitchToWeapon(i);
                    return i;
                }
            }
            return -1;
        }

        #endregion

        /// <summary>
        /// Toggled by InvulnerabilityCoroutine to make the actor blink; null disables the blinking.
        /// </summary>
        [SerializeField]
        private GameObject invulnerabilityVisual;

        #region Healing and Hurting Methods

        /// <summary>
        /// Heals a fraction of startHealth, never past it: 0.25 with startHealth 100 heals 25.
        /// </summary>
        public void HealMessageFraction(float fraction)
        {
            HealMessage(fraction * startHealth, false);
        }

        /// <summary>
        /// Returns false without change when health is already at the cap; otherwise clamps, so 90
        /// plus 25 with startHealth 100 gives 100.
        /// </summary>
        public bool HealMessage(float amount, bool exceed100)
        {
            float max = exceed100 ? maxHealth : startHealth;

            if (health >= max)
            {
                return false;
            }

            health = Mathf.Min(max, health + amount);
            UpdateHealthStatus();
            return true;
        }

        /// <summary>
        /// The refusal test uses startHealth, or maxHealth with exceed100, but the result is always
        /// clamped to maxHealth: armor 90 plus 50 with startHealth 100 and maxHealth 200 becomes
        /// 140.
        /// </summary>
        public bool ArmorMesssage(float amount, bool exceed100)
        {
            float max = exceed100 ? maxHealth : startHealth;

            if (armor >= max)
            {
                return false;
            }

            armor = Mathf.Min(maxHealth, armor + amount);
            UpdateHealthStatus();
            return true;
        }

        /// <summary>
        /// Ignored for dead, harm-immune, invulnerable or riding actors. Otherwise it flashes
        /// blood, may cancel melee, sends OnStagger, paints five blood drops, applies damage
        /// through armor and kills on reaching zero.
        /// </summary>
        public void HurtMessage(float amount, Vector2 impact, Vector2 direction)
        {
            if (health <= 0f || immuneToHarm || !vulnerable || isPassenger)
            {
                return;
            }

            HUDBlood();

            if (stopMeleeWhenHurt)
            {
                actorAnimation.InterruptMelee();
                meleePreProcess = 0;
                meleeProcess = meleeDelay;
            }

            SendMessage("OnStagger", SendMessageOptions.DontRequireReceiver);

            attacker = null;

            for (int i = 0; i < 5; i++)
            {
                PaintSystem.Current.Spawn(impact, (direction + Vector2.one * Random.Range(-0.7f, 0.7f)).normalized * (Random.Range(1, 2)) + platformer.velocity, Random.Range(40, 60), true, ConstSettingsManager.GetBloodColor(), 0, (Random.value > 0.7f));
            }

            DecreaseHealthArmor(amount, normalArmorHealthAffect);

            UpdateHealthStatus();

            if (health <= 0f)
            {
                KillMessage(direction);
            }
        }

        /// <summary>
        /// Each call deals 20 before armor and difficulty scaling. A fatal drowning forces a corpse
        /// and a scream.
        /// </summary>
        private void Drown()
        {
            if (deathSounds != null)
            {
                deathSounds["Drowning"].PlayOneShot(CenterPosition);
            }

            HUDBlood();

            SendMessage("OnStagger", SendMessageOptions.DontRequireReceiver);

            attacker = null;

            DecreaseHealthArmor(20f, normalArmorHealthAffect);

            UpdateHealthStatus();

            if (health <= 0f)
            {
                corpseProbability = 1;
                canScream = true;
                KillMessage(Vector2.up);
            }
        }

        /// <summary>
        /// Hits closer than four level frames to the last accepted burn are dropped: a burn at
        /// frame 100 blocks frames 101 to 103 and accepts 104. A fatal burn either kills normally
        /// or burns to death, depending on dontBurnOnDeath.
        /// </summary>
        public void BurnMessage(float amount)
        {
            if (health <= 0f || immuneToFire || !vulnerable || isPassenger)
            {
                return;
            }

            if (GameManager.LevelFrames < lastHurtByFlameFrames + flameImmunityFrames)
            {
                return;
            }

            lastHurtByFlameFrames = GameManager.LevelFrames;

            amount *= flameVulnerability;

            DecreaseHealthArmor(amount, burnArmorHealthAffect);

            UpdateHealthStatus();

            SendMessage("OnBurnStagger", SendMessageOptions.DontRequireReceiver);

            attacker = null;

            if (health <= 0f)
            {
                if (dontBurnOnDeath)
                {
                    KillMessage(Vector2.zero);
                }
                else
                {
                    BurnToDeathMessage(Vector2.zero);
                }
            }
        }

        /// <summary>
        /// Stops any earlier lava coroutine first so only one runs.
        /// </summary>
        public void StartLavaBurn()
        {
            EndLavaBurn();
            lavaBurnCoroutine = StartCoroutine(LavaBurn());
        }

        public void EndLavaBurn()
        {
            if (lavaBurnCoroutine != null)
            {
                StopCoroutine(lavaBurnCoroutine);
            }
        }

        /// <summary>
        /// Every 0.1 seconds the damage grows as 1.2 to the power of a rising count times lavaHurt:
        /// with 40 the ticks deal 48, 57.6 and 69.12. A scream plays once per 10 ticks, and riding
        /// pauses the loop without raising the count.
        /// </summary>
        private IEnumerator LavaBurn()
        {
            WaitForSeconds wait = new WaitForSeconds(0.1f);

            int exp = 1;

            while (true)
            {
                if (isPassenger)
                {
                    yield return wait;
                    continue;
                }

                if (!isCorpse && deathSounds != null)
                {
                    deathSounds["LavaScream"].PlayOneShot(transform.position);
                }

                for (int i = 0; i < 10; i++)
                {
                    float hurt = Mathf.Pow(1.2f, exp) * lavaHurt;
                    if (immuneToFire)
                    {
                        HurtMessage(hurt, transform.position, Vector2.up);
                    }
                    else
                    {
                        BurnMessage(hurt);
                    }
                    exp++;
                    yield return wait;
                }
            }
        }

        #endregion

        public void KickMessage(Vector2 amount)
        {
            KickMessage(amount, energyTransferFactor);
        }

        /// <summary>
        /// The physics kick is scaled by the given factor, and a "Kicked" message goes to other
        /// components.
        /// </summary>
        public void KickMessage(Vector2 amount, float energyTransfer)
        {
            platformer.Kick(amount * energyTransfer);

            SendMessage("Kicked", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Also flags a melee knockback, which Behave uses to block walking and jumping until
        /// landing.
        /// </summary>
        public void MeleeMessage(Vector2 amount)
        {
            platformer.Kick(amount * energyTransferFactor);

            isMeleeKicked = true;

            SendMessage("MeleeKicked", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Runs once per actor, guarded by hasBeenKilled. While isReady is false, a WaitForReady
        /// coroutine is also started to call this again after SetReady. A successful corpse roll
        /// with health at or above fatalityHPThreshold spawns a corpse; otherwise the fatality
        /// sound plays and the body burns or explodes.
        /// </summary>
        public void KillMessage(Vector2 direction)
        {
            if (hasBeenKilled)
            {
                return;
            }

            if (!isReady)
            {
                StartCoroutine(WaitForReady(KillMessage, direction));
            }

            if (isPlayer)
            {
                Steam.UserStats.GrowIntStatBy("total_deaths", 1);
            }
            else
            {
                Steam.UserStats.GrowIntStatBy("total_kills", 1);
            }

            // With corpseProbability 0.8 a roll of 0.8 or below succeeds, so about four in five
            // deaths leave a corpse.
            if (corpse != null && Random.value <= corpseProbability && health >= fatalityHPThreshold)
            {
                if (canScream && deathSounds != null)
                {
                    if (platformer.IsSubmergedInLiquid)
                    {
                        deathSounds["DrownDeath"].PlayOneShot(CenterPosition);
                    }
                    else
                    {
                        deathSounds["Death"].PlayOneShot(SightPosition);
                    }
                }

                ZeroHealth();
                SpawnCorpse(corpse, platformer.IsSubmergedInLiquid);
                Death();

                return;
            }

            if (deathSounds != null)
            {
                // Play fatality sound
                deathSounds["Fatality"].PlayOneShot(SightPosition);
            }

            if (flameDeath)
            {
                BurnToDeathMessage(direction);
            }
            else
            {
                ExplodeTheBody();

                ZeroHealth();
                Death();
            }
        }

        /// <summary>
        /// Same single-kill and readiness guard as KillMessage. It plays burn sounds, explodes the
        /// body with flame parts and flashes light; a burning corpse is added only when a lava
        /// coroutine handle exists.
        /// </summary>
        public void BurnToDeathMessage(Vector2 direction)
        {
            if (hasBeenKilled)
            {
                return;
            }

            if (!isReady)
            {
                StartCoroutine(WaitForReady(BurnToDeathMessage, direction));
            }

            if (!isPlayer)
            {
                Steam.UserStats.GrowIntStatBy("total_enemies_burned", 1);
            }

            ZeroHealth();

            // Play death sound
            if (deathSounds != null)
            {
                // The agony scream is limited by canScream; the burn sound is not.
                deathSounds["Burn"].PlayOneShot(SightPosition);

                if (canScream)
                {
                    deathSounds["ExtremeAgony"].PlayOneShot(SightPosition);
                }
            }

            ExplodeTheBody();

            ExplodeFlames(direction);

            if (burningCorpse != null && lavaBurnCoroutine != null)
            {
                SpawnCorpse(burningCorpse, false);
                spawnedCorpse.platformer.velocity += direction * 1.3f;
            }

            GameManager.Instance.FlashExplosion(transform.position, 5f, 0.5f);

            Death();
        }

        /// <summary>
        /// Clamps health to at most zero, keeping any negative overkill.
        /// </summary>
        private void ZeroHealth()
        {
            health = Mathf.Min(0f, health);
            UpdateHealthStatus();
        }

        /// <summary>
        /// Polls once per frame until isReady, then passes the stored direction to the callback.
        /// </summary>
        private IEnumerator WaitForReady(Action<Vector2> callback, Vector2 data)
        {
            while (!isReady)
            {
                yield return null;
            }

            callback(data);
        }

        /// <summary>
        /// Fires the "kill" event, updates the kill counters, counting a wave kill only for actors
        /// born in the current wave, and destroys the game object.
        /// </summary>
        private void Death()
        {
            hasBeenKilled = true;

            eventObject.Trigger("kill");
            eventObject.Disable();

            ScriptEnvironment.killCounter++;

            if (bornWaveID == ScriptEnvironment.WaveCounterID)
            {
                ScriptEnvironment.waveKillCounter++;
            }

            Destroy(gameObject);
        }

        public void ExplodeTheBody()
        {
            HUDBlood();

            Utils.GoreExplosion(SightPosition, platformer.velocity, gibParticle, 70, 10);
        }

        /// <summary>
        /// Flashes the screen only when the camera is within 16 units of the actor's sight point.
        /// </summary>
        private void HUDBlood()
        {
            Transform cameraTransform = SideScroller.Instance.transform;
            Vector2 pos = cameraTransform.position;
            if ((pos - SightPosition).magnitude < 16)
            {
                GameManager.Instance.BloodFlash(0.8f);
            }
        }

        /// <summary>
        /// Fires five pooled flame parts from the sight point, each with a random direction and
        /// speed, the actor's velocity, a push along the death direction, gravity scaled by a
        /// random factor and a life of 18 to 28; each Next is paired with Done.
        /// </summary>
        private void ExplodeFlames(Vector2 direction)
        {
            for (int n = 0; n < 5; n++)
            {
                float rand = Random.Range(0, 360);
                ExplosionPart part = Core.ObjectPool.Next(explosionPart);
                part.physical.gravity.y *= Random.value;
                part.physical.RealPosition = SightPosition;
                part.physical.velocity = new Vector2(Mathf.Cos(rand), Mathf.Sin(rand)) * Random.Range(0f, 1f) + platformer.velocity + direction * 1.3f;
                part.life = (int)(18f + 10f * Random.value);
                part.owner = this;
                part.deathOnCollision = true;

                part.flameParticleLifeMul = 0.3f;
                part.childFlameParticleLifeMul = 0.8f;
                part.flameInterval = 2;
                part.childFlameInterval = 4;

                Core.ObjectPool.Done(part);
            }
        }

        /// <summary>
        /// Copies layer, tag, hostility and facing to the corpse, and gives it this actor's
        /// velocity plus corpseSpawnSpeed. An underwater corpse is prepared without bowels.
        /// </summary>
        private void SpawnCorpse(Spawn corpse, bool disableEmbowelment)
        {
            Spawn newCorpse = Spawner.SpawnCopy(corpse, transform.position);
            PlatformerActor spawnedActor = newCorpse.GetComponent<PlatformerActor>();
            Emboweled emboweled = spawnedActor.GetComponent<Emboweled>();

            if (emboweled != null)
            {
                if (disableEmbowelment)
                {
                    emboweled.PrepareNoBowel();
                }
                else
                {
                    emboweled.Prepare();
                }
            }

            spawnedActor.gameObject.layer = this.gameObject.layer;
            spawnedActor.tag = this.tag;
            spawnedActor.Hostility = this.Hostility;
            spawnedActor.platformer.velocity = platformer.velocity + corpseSpawnSpeed;
            spawnedActor.Direction = this.Direction;

            this.spawnedCorpse = spawnedActor;
        }

        /// <summary>
        /// Only living actors laugh, and only when the sound set has a "Laugh" entry.
        /// </summary>
        public void Laugh()
        {
            if (health > 0f)
            {
                FMODAudioSource fmodAudioSource = deathSounds["Laugh"];

                if (fmodAudioSource != null)
                {
                    fmodAudioSource.PlayOneShot(transform.position);
                }
            }
        }

        /// <summary>
        /// Enemy damage is divided by the difficulty multiplier first: a multiplier of 2 halves it.
        /// With armor 0 health takes all of it. With armor 30, amount 50 and affect 0.1, health
        /// loses 20 plus 3 and armor empties. With armor 80 the same hit leaves 30 armor and costs
        /// 5 health.
        /// </summary>
        private void DecreaseHealthArmor(float amount, float armorHealthAffect)
        {
            if (difficultyMod == DifficultyModClass.ENEMY)
            {
                amount *= (1 / ConstSettingsManager.GetDifficultyMultiplier());
            }

            if (armor <= 0f)
            {
                health -= amount;
            }
            else if (armor < amount)
            {
                health -= (amount - armor) + armor * armorHealthAffect;
                armor = 0f;
            }
            else
            {
                armor -= amount;
                health -= amount * armorHealthAffect;
            }

            actorAnimation.HurtBlink();
        }

        /// <summary>
        /// Low health means a quarter of maxHealth or less, so 50 with maxHealth 200. The HUD gets
        /// health and armor scaled to 0 to 200 of maxHealth: health 100 of 200 shows 100.
        /// </summary>
        private void UpdateHealthStatus()
        {
            actorAnimation.IsLowHealth = (health / maxHealth) <= 0.25f;

            if (connectedHud)
            {
                connectedHud.UpdateValue("health", health / maxHealth * 200f);
                connectedHud.UpdateValue("armor", armor / maxHealth * 200f);
            }
        }
    }
}
