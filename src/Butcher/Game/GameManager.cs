/*
 * Acts as the central singleton MonoBehaviour that boots the game and moves it between game
 * states. Awake sets up Steam, the FMOD banks, the layer masks, frame timing, the shared particle
 * systems, the camera and the spawn lookup, and stores the instance that the static accessors
 * read. Start then loads the save, hooks config settings to audio buses and visuals, and assigns
 * GameState.INIT. Every State change goes through PrepareStateChange, which tears down or vetoes,
 * and then PrepareNewState, which builds the new state. Update advances a static frame counter
 * that every FrameStopwatch reads, handles pausing and cursor modes, and decays the flash values
 * that the explosion and blood methods raise.
 */
using System;
using System.Collections.Generic;
using Butcher.CameraUtils;
using Butcher.Core;
using Butcher.Core.GameMath;
using Butcher.Game.Actors;
using Butcher.Game.Cutscenes;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using Butcher.Game.UI;
using Butcher.Game.UI.Menu;
using Butcher.InGameEditor;
using SteamworksWrapper;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Common;
using UnityShared.Input;
using FMOD.Studio;
using System.Linq;
using UnityShared.Sound;
using UnityShared.Menu;
using System.Collections;

namespace Butcher.Game
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Read through the static LevelKey property via the instance. It stays empty unless it is
        /// set on the component.
        /// </summary>
        [SerializeField]
        private string levelKey = string.Empty;
        /// <summary>
        /// Changed only through SetPaused. While it is true in GAME state, Update returns before
        /// counting the frame, so every frame-based timer stands still.
        /// </summary>
        private static bool isPaused = false;
        public static bool isDemo = false;
        /// <summary>
        /// Static level timer. Its constructor starts it when the class is first used, OnLoadLevel
        /// restarts it from zero, and LevelFrames exposes it.
        /// </summary>
        private static FrameStopwatch levelFrames = new FrameStopwatch();
        /// <summary>
        /// Measures rendered frames rather than wall time by reading the static gameFrames counter
        /// that Update advances. It keeps a stored total of finished segments plus, while running,
        /// the frames since the last Start. It therefore advances only on frames where Update
        /// reaches the increment.
        /// </summary>
        public class FrameStopwatch
        {
            private long startFrames;
            /// <summary>
            /// Sum of all finished running segments. Stop folds the current segment into it, and
            /// Reset clears it.
            /// </summary>
            private long elapsedFrames;
            private bool isRunning;

            public FrameStopwatch()
            {
                // A new stopwatch starts at once, counting from the current gameFrames value.
                Start();
            }

            /// <summary>
            /// Returns only the stored total, without the segment that is currently running.
            /// </summary>
            public long ElapsedFramesD1
            {
                get
                {
                    return elapsedFrames;
                }
            }
            /// <summary>
            /// Frames since the last Start. The value is meaningful only while running, because
            /// only Start moves startFrames.
            /// </summary>
            public long ElapsedSessionFrames
            {
                get
                {
                    return gameFrames - startFrames;
                }
            }
            /// <summary>
            /// For example, stopped after 120 frames, restarted at gameFrames 1000 and read at
            /// 1030, it returns 120 + 30 = 150.
            /// </summary>
            public long ElapsedFrames
            {
                get
                {
                    if (isRunning)
                    {
                        return elapsedFrames + ElapsedSessionFrames;
                    }
                    return elapsedFrames;
                }
            }
            /// <summary>
            /// Converts at a fixed 60 frames per second with integer division: 90 frames give 1500
            /// ms and a single frame gives 16 ms. Frames that take longer in real time still count
            /// as one sixtieth of a second.
            /// </summary>
            public long ElapsedMilliseconds
            {
                get
                {
                    return ElapsedFrames * 1000 / GameManager.framerate;
                }
            }

            public void Start()
            {
                // Calling Start while already running does nothing, so the current segment keeps
                // its starting frame.
                if(!isRunning)
                {
                    isRunning = true;
                    startFrames = GameManager.gameFrames;
                }
            }
            public void Stop()
            {
                // Calling Stop twice adds the segment only once.
                if(isRunning)
                {
                    isRunning = false;
                    elapsedFrames += ElapsedSessionFrames;
                }
            }
            /// <summary>
            /// Leaves the stopwatch stopped at zero. A later Start is needed to count again, as
            /// OnLoadLevel does.
            /// </summary>
            public void Reset()
            {
                elapsedFrames = 0;
                isRunning = false;
            }
        }
        /// <summary>
        /// Run timer behind ElapsedGameTime. The field initializer starts it when the component is
        /// created, PauseCountingTime stops it on pause and ResumeCountingTime restarts it on
        /// unpause.
        /// </summary>
        private FrameStopwatch gameStartTime = new FrameStopwatch();
        /// <summary>
        /// Milliseconds passed to StartGame and added to ElapsedGameTime, so a run can continue
        /// from an earlier total.
        /// </summary>
        private long startTimeOffset;
        /// <summary>
        /// Incremented once per Update, after the paused early return. It is the only frame source
        /// for every FrameStopwatch.
        /// </summary>
        private static long gameFrames = 0;
        /// <summary>
        /// Last value given to SetWater, so the water snapshot is started or stopped only when the
        /// state actually changes.
        /// </summary>
        private static bool isWater = false;

        /// <summary>
        /// Replaced in Start by DetectJoysticks. It starts as an empty array, so
        /// GetPreferredJoystickConfig never searches a null array.
        /// </summary>
        public static JoystickConfig[] detectedPads = new JoystickConfig[0];
        public static bool isWimpDLCDownloaded = false;

        // Replace with the application's Steam app id.
        private const uint steamAppId = 0;

        /// <summary>
        /// Set in Awake. GUIDToSpawn, LevelKey and SetWater dereference it, so they depend on Awake
        /// having already run.
        /// </summary>
        private static GameManager instance;
        /// <summary>
        /// All masks below hold their default values until Awake fills them.
        /// </summary>
        public static LayerMask destroyableMask;
        public static LayerMask actorObstacleMask;
        public static LayerMask levelOneWayMask;
        public static LayerMask interactiveObjectsMask;
        public static LayerMask levelObstacleMask;
        public static LayerMask levelObstacleWithCoverMask;
        public static LayerMask levelObstacleAndDefaultMask;
        public static LayerMask physicsDangersMask;
        public static LayerMask shieldMask;
        public static LayerMask waterMask;
        public static LayerMask dangersMask;
        public static LayerMask defaultMask;
        public static LayerMask physicalNoOneWayMask;
        
        public Texture[] palettes;

        private GameManager() { }

        public static GameManager Instance
        {
            get { return instance; }
        }

        [SerializeField]
        private Cutscene introCutscenePrefab;
        [SerializeField]
        private Cutscene gameIntroCutscenePrefab;
        [SerializeField]
        private Cutscene outroCutscenePrefab;

        /// <summary>
        /// Drives the target frame rate, the fixed physics step and FrameStopwatch's
        /// frame-to-millisecond conversion.
        /// </summary>
        const int framerate = 60;

        [SerializeField]
        private Texture2D menuCursor;

        [SerializeField]
        private GameObject gameCamera;

        [SerializeField]
        private bool toggleEditorOnStart;

        [SerializeField]
        public Transform oneShotSounds;

        [HideInInspector]
        public Cutscene currentCutscene;

        [SerializeField]
        private FMODAudioSource explosionSounds;
        [SerializeField]
        private FMODAudioSource waveSounds;

        [SerializeField]
        private GameMenu gameMenu;

        [SerializeField]
        private GameObject debugMenu;

        private SideScroller cam;

        /// <summary>
        /// Raised by FlashExplosion with its target set to 0. Update moves it toward that target
        /// with ProcessLinear on every frame that is not paused in GAME state.
        /// </summary>
        public LazyFloat explosionFlash = new LazyFloat(0, 2);

        /// <summary>
        /// Raised by BloodFlash and decayed in Update the same way as explosionFlash.
        /// </summary>
        public LazyFloat bloodFlash = new LazyFloat(0, 0.2f);

        private Bus soundBus;
        private Bus musicBus;
        private EventInstance waterSnapshot;
        private EventInstance pauseSnapshot;
        private EventInstance menuSnapshot;

        private ParticleSystemData explosionSparkParticles;
        private ParticleSystemData childFlameParticles;
        private ParticleSystemData persistentSmokeParticles;

        /// <summary>
        /// Run once before anything else.
        /// </summary>
        private void Awake()
        {
            // The DLC flag depends only on whether wimp.txt exists in the game folder, and it is
            // checked once at startup.
            isWimpDLCDownloaded = System.IO.File.Exists(UnityShared.Common.Utils.GetAbsoluteGamePath("wimp.txt"));

            FMODUnity.RuntimeUtils.EnforceLibraryOrder();

            // Steam is initialised here, ahead of the stats request at the end of Awake and every
            // achievement unlock.
            Steam.Init(steamAppId, gameObject);

            destroyableMask = LayerMask.GetMask("Destroyable");
            actorObstacleMask = LayerMask.GetMask("ActorObstacle");
            levelOneWayMask = LayerMask.GetMask("LevelOneWay");
            interactiveObjectsMask = LayerMask.GetMask("InteractiveObjects");
            levelObstacleMask = LayerMask.GetMask("LevelObstacle");
            levelObstacleWithCoverMask = LayerMask.GetMask("LevelObstacle", "Destroyable");
            // Adding 1 sets bit 0, the built-in Default layer, so this mask covers LevelObstacle
            // plus Default. The defaultMask below holds that bit alone.
            levelObstacleAndDefaultMask = LayerMask.GetMask("LevelObstacle") + 1;
            physicsDangersMask = LayerMask.GetMask("PhysicsDangers");
            shieldMask = LayerMask.GetMask("Shield");
            waterMask = LayerMask.GetMask("Water");
            dangersMask = LayerMask.GetMask("Dangers");
            physicalNoOneWayMask = LayerMask.GetMask("PhysicalNoOneWay");
            defaultMask = 1;

            // Bank files are read from StreamingAssets. The loadBankFile results are not checked,
            // and the bank handle is reused for the second load.
            string dir = Utils.PathAddBackslash(Application.streamingAssetsPath);
               
            FMOD.Studio.Bank bank;
            string masterBank = dir + "Master Bank.bank";
            FMODUnity.RuntimeManager.StudioSystem.loadBankFile(masterBank, LOAD_BANK_FLAGS.NORMAL, out bank);

            masterBank = dir + "Sounds.bank";
            FMODUnity.RuntimeManager.StudioSystem.loadBankFile(masterBank, LOAD_BANK_FLAGS.NORMAL, out bank);

            // Set during Awake, so other components can reach Instance from their own Start
            // methods, which run after every Awake.
            instance = this;
            
            Butcher.Game.Level.LevelIO.InitCrypto();
            SaveGame.InitCrypto();

            Application.targetFrameRate = framerate;
            // Capping maximumDeltaTime at one fixed step allows at most one physics step per
            // frame, so a slow frame slows the game instead of catching up.
            Time.maximumDeltaTime = Time.fixedDeltaTime = 1.0f / framerate;
            Time.timeScale = 1;

            // Unity ignores targetFrameRate while vSyncCount is above zero, so vsync is turned off
            // here to let the 60 fps target apply.
            QualitySettings.vSyncCount = 0;

            SharedParticleSystem.Initialize();
            explosionSparkParticles = SharedParticleSystem.GetParticleSystem("ExplosionSpark");
            childFlameParticles = SharedParticleSystem.GetParticleSystem("ChildFlames");
            persistentSmokeParticles = SharedParticleSystem.GetParticleSystem("PersistentSmoke");

            // The camera prefab is instantiated under this object, and the SideScroller found in
            // its children is what the Camera property returns.
            cam = Utils.Create(gameCamera, transform).GetComponentInChildren<SideScroller>();

            // Every Spawn asset under Resources is indexed by its guid. If two assets share a
            // guid, the one loaded later replaces the earlier one.
            Spawn[] allSpawns = Resources.LoadAll<Spawn>(string.Empty);

            foreach (Spawn spawn in allSpawns)
            {
                guidToSpawn[spawn.guid] = spawn;
            }

            gameMenu.gameObject.SetActive(false);

            // Reacts only to later changes of the setting; nothing here applies its current value
            // at startup.
            Config.debugInfo.onChange += (value) =>
            {
                if(debugMenu != null)
                {
                    debugMenu.gameObject.SetActive(Config.debugInfo.Value);
                }
            };

            // Broadcasts the new decal setting to all objects whenever the setting changes.
            Config.visualDecals.onChange += (value) =>
            {
                Utils.SendMessageToAll("OnDecalEnable", Config.visualDecals.Value);
            };

            Steam.UserStats.RequestCurrentStats();
        }

        public static bool IsInsideUnity()
        {
            return Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor;
        }

        /// <summary>
        /// Adds to the current flash and caps it at 1, so 0.7 plus 0.5 gives 1. The target of 0
        /// then lets Update fade it out.
        /// </summary>
        public void BloodFlash(float amount)
        {
            bloodFlash.Value = Mathf.Min(1, bloodFlash.Value + amount);
            bloodFlash.target = 0;
        }

        private void OnLoadLevel()
        {
            // Restarts level timing from zero, so LevelFrames counts from this point on.
            levelFrames.Reset();
            levelFrames.Start();
        }

        /// <summary>
        /// Run once after ALL MonoBehaviours have called Awake().
        /// </summary>
        private void Start()
        {
            // The slot must be selected before Load reads the save.
            SaveGame.SetSlot(Config.currentSaveSlot.Value);
            SaveGame.Load();
            if (toggleEditorOnStart)
                EditorManager.Instance.ToggleEditMode();

            HUD.HideAll();

            // Clears any leftover game and editor state before the menus and the INIT state are
            // set up.
            LevelManager.Instance.DestroyGame();
            EditorManager.Instance.Reset();

            detectedPads = GameInput.DetectJoysticks();

            SetupMenuNavigation();
            
            LevelManager.Instance.InitializeLayers();

            // The snapshots and buses are created before State is set to INIT below, because the
            // INIT branch of PrepareNewState starts menuSnapshot.
            waterSnapshot = FMODUnity.RuntimeManager.CreateInstance("snapshot:/water");
            menuSnapshot = FMODUnity.RuntimeManager.CreateInstance("snapshot:/menu");
            pauseSnapshot = FMODUnity.RuntimeManager.CreateInstance("snapshot:/pause");
            
            FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/game_music", out musicBus);
            FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/game_sounds", out soundBus);

            // Each volume is applied once now and again on every later change of its setting.
            Config.musicVolume.onChange += (value) =>
            {
                musicBus.setFaderLevel(Config.musicVolume.Value);
            };
            musicBus.setFaderLevel(Config.musicVolume.Value);

            Config.audioVolume.onChange += (value) =>
            {
                soundBus.setFaderLevel(Config.audioVolume.Value);
            };
            soundBus.setFaderLevel(Config.audioVolume.Value);

            Pixelation.Instance.SetContrast(Config.contrast.Value);
            Config.contrast.onChange += (value) =>
            {
                Pixelation.Instance.SetContrast(Config.contrast.Value);
            };

            Config.menuNavigateWithGamepad.onChange += (value) =>
            {
                SetupMenuNavigation();
            };

            // Ties the first player's hurt and low-health overlays to their config toggles.
            HUD hud = HUD.Get("player1");
            hud.hurtNoise.toggleSetting = Config.hurtFlash;
            hud.lowHPWarning.toggleSetting = Config.lowHealthOverlay;

            // The State setter runs PrepareStateChange for the field's current value and then
            // PrepareNewState for INIT, which starts the intro, the demo level and the menu
            // snapshot, provided the field does not already hold INIT.
            State = GameState.INIT;

            // Rechecks skull achievements at startup, so skulls already in the save unlock them.
            UnlockSkullAchievements();
        }

        /// <summary>
        /// Rebuilt whenever the gamepad-navigation setting changes. Both variants receive the
        /// preferred pad, which may be null.
        /// </summary>
        private void SetupMenuNavigation()
        {
            if (Config.menuNavigateWithGamepad.Value)
                GameInput.SetupMenuNavigation(GetPreferredJoystickConfig());
            else
                GameInput.SetupMenuNavigationNoGamepad(GetPreferredJoystickConfig());
        }

        /// <summary>
        /// Hiding and then showing with a fresh MenuData rebuilds the menu with default options.
        /// </summary>
        public void ReloadMenu()
        {
            gameMenu.Hide();
            gameMenu.Show(new MenuData());
        }

        /// <summary>
        /// Leaves fullscreen, waits 0.1 seconds of scaled time, then returns to fullscreen at the
        /// size captured beforehand, with the refresh rate taken from currentResolution. It is
        /// started only from the INIT state when the game begins in fullscreen.
        /// </summary>
        private IEnumerator BlackScreenWorkaround()
        {
            var res = Screen.currentResolution;
            var w = Screen.width;
            var h = Screen.height;
            
            Screen.fullScreen = false;
            yield return new WaitForSeconds(0.1f);
            Screen.SetResolution(w, h, true, res.refreshRate);
            Debug.Log("Black screen workaround:" + w + "x" + h);
        }

        /// <summary>
        /// The thresholds are cumulative: 25 skulls unlock skulls_10 and skulls_20, and 35 or more
        /// unlock all four. Nothing is unlocked in the editor save context.
        /// </summary>
        public static void UnlockSkullAchievements()
        {
            if (SaveGame.GetContextMode() != SaveContextMode.EDITOR)
            {
                var skulls = SaveGame.saveData.GetSkullsAmount();
                if (skulls >= 10)
                    Steam.UserStats.UnlockAchievement("skulls_10");
                if (skulls >= 20)
                    Steam.UserStats.UnlockAchievement("skulls_20");
                if (skulls >= 30)
                    Steam.UserStats.UnlockAchievement("skulls_30");
                if (skulls >= 35)
                    Steam.UserStats.UnlockAchievement("skulls_all");
            }
        }

        /// <summary>
        /// Resolves the pad in this order: a detected pad whose name matches the favourite setting;
        /// otherwise GameInput's first joystick when a favourite is set; otherwise the first
        /// joystick only if at least one pad was detected. With no favourite and no detected pads
        /// it returns null.
        /// </summary>
        public static JoystickConfig GetPreferredJoystickConfig()
        {
            string fav = Config.favoriteGamepad.Value;
            JoystickConfig preferred = null;
            if (fav.Length > 0)
            {
                preferred = Array.Find(detectedPads, (cfg) => { return cfg.name == fav; });
                if (preferred == null)
                {
                    Debug.Log("Couldn't find preferred pad: " + fav);
                    preferred = GameInput.GetFirstJoystick();
                }
                else
                    Debug.Log("Found preferred pad: " + fav);
            }
            if (preferred == null && detectedPads.Length > 0)
                preferred = GameInput.GetFirstJoystick();
            return preferred;
        }

        public SideScroller Camera { get { return cam; } }

        public object ConfigSystem { get; private set; }

        private Dictionary<string, Spawn> guidToSpawn = new Dictionary<string, Spawn>();

        /// <summary>
        /// Depends on the instance set in Awake; the dictionary itself is filled there.
        /// </summary>
        public static Dictionary<string, Spawn> GUIDToSpawn
        {
            get { return instance.guidToSpawn; }
        }

        public static bool IsPaused
        {
            get { return isPaused; }
        }

        public static string LevelKey
        {
            get
            {
                return instance.levelKey;
            }
        }

        /// <summary>
        /// Includes the segment currently running. Because Update does not count frames while
        /// paused in GAME state, pause time is left out.
        /// </summary>
        public static long LevelFrames
        {
            get
            {
                return levelFrames.ElapsedFrames;
            }
        }

        /// <summary>
        /// Uses no attacker and full self-damage.
        /// </summary>
        public void Explosion(Vector2 position, float strength, float radius)
        {
            Explosion(position, strength, radius, null);
        }

        public void Explosion(Vector2 position, float strength, float radius, PlatformerActor attacker)
        {
            Explosion(position, strength, radius, attacker, true);
        }

        /// <summary>
        /// Scales every effect by strength. At strength 1 it emits 100 sparks, 50 slow flames
        /// within half the radius, 12 moving flames within 0.45 of it and 4 smoke puffs. Counts are
        /// truncated, so strength 0.01 emits one spark and no flames. Camera shake is strength
        /// times 16, and the screen flash is raised to full.
        /// </summary>
        public void Explosion(Vector2 position, float strength, float radius, PlatformerActor attacker, bool hurtOwnerFully)
        {
            FlashExplosion(position, strength * 16, 1);

            SharedParticleSystem.Emit(explosionSparkParticles, (int)(100 * strength), position);

            int flameCount = (int)(50 * strength);
            for (int i = 0; i < flameCount; ++i)
            {
                SharedParticleSystem.Emit(childFlameParticles, 1, position + UnityEngine.Random.insideUnitCircle * radius * 0.5f, 8, UnityEngine.Random.Range(0.2f, 0.4f));
            }

            int flameCount2 = (int)(12 * strength);
            for (int i = 0; i < flameCount2; ++i)
            {
                SharedParticleSystem.Emit(childFlameParticles, 1, position + UnityEngine.Random.insideUnitCircle * radius * 0.45f, UnityEngine.Random.insideUnitCircle * 15, 1, 0.6f);
            }

            SharedParticleSystem.Emit(persistentSmokeParticles, (int)(4 * strength), position, 0, 5);

            // Kick and hurt both reach zero at 1.5 times the radius. Candidates are gathered
            // within twice that range.
            float innerRadius = radius * 1.5f;

            float searchRange = radius * 3;
            // A 3D sphere query around the position at z = 0. Each collider is measured from the
            // nearest point of its bounds, so large objects are hit at their near edge. A collider
            // whose bounds contain the centre gets distance 0 and a zero direction, so it takes
            // full hurt but no push.
            foreach (Collider coll in Physics.OverlapSphere(position, searchRange))
            {
                Vector2 closestPoint = (Vector2)coll.ClosestPointOnBounds(position);
                Vector2 fromClosest = closestPoint - position;
                Vector2 dir = fromClosest.normalized;
                // sqrDist holds the plain distance, and both falloffs below use it linearly.
                float sqrDist = fromClosest.magnitude;
                // The kick falls linearly from full at the centre to zero at innerRadius. With
                // radius 2, innerRadius is 3, so a distance of 1.5 gives 0.5.
                float kickStrength = Mathf.Clamp01(1 - sqrDist / innerRadius);
                Vector2 kick = dir * 3 * strength * kickStrength;
                // Hurt stays at 350 times strength out to the radius, then falls to zero at
                // innerRadius. With radius 2, a distance of 2.5 gives 1 - 0.5/1 = 0.5, or 175
                // times strength. A distance of 1 gives a value above 1, which is clamped to full.
                float hurt = 350 * strength * Mathf.Clamp01(1 - (sqrDist - radius) / (innerRadius - radius));                
                // Flesh colliders are affected only inside innerRadius. Any other collider in the
                // search range gets a destruction message and an impulse, though both carry zero
                // force and hurt beyond innerRadius.
                if(coll.sharedMaterial == PhysicsManager.Instance.materials.flesh)
                {
                    if(sqrDist <= innerRadius)
                    {
                        PlatformerActor other = coll.attachedRigidbody != null ? coll.attachedRigidbody.GetComponent<PlatformerActor>() : null;
                        if (other != null)
                        {
                            // h scales the damage. It is 1 normally, and ownWallExplosionHurt for
                            // the attacker's own explosion when hurtOwnerFully is false. A value
                            // of zero or below skips the actor entirely: no attacker assignment,
                            // hurt or kick.
                            float h = 1;
                            if (other == attacker && !hurtOwnerFully)
                                h = other.ownWallExplosionHurt;
                            if (h > 0)
                            {
                                // The actor's attacker field is set first, so it already holds the
                                // exploding actor, or null, when the hurt message is sent.
                                other.attacker = attacker;
                                other.HurtMessage(hurt * other.explosionHurt * h, coll.transform.position, dir);
                                // The actor is pushed only when explosionTransfer is positive, and
                                // that factor is passed along with the kick.
                                if (other.explosionTransfer > 0)
                                {
                                    other.KickMessage(kick, other.explosionTransfer);
                                }
                            }
                        }
                        else
                        {
                            ApplyDestruction(coll, attacker, position, hurt, kickStrength, kick);
                            if (coll.attachedRigidbody != null)
                                coll.attachedRigidbody.AddForce(kick / Time.fixedDeltaTime, ForceMode.Impulse);
                        }
                    }
                }
                else
                {
                    ApplyDestruction(coll, attacker, position, hurt, kickStrength, kick);
                    if (coll.attachedRigidbody != null)
                        coll.attachedRigidbody.AddForce(kick / Time.fixedDeltaTime, ForceMode.Impulse);
                }
            }

            // The sound plays at the explosion position after all effects are applied.
            explosionSounds.PlayOneShot(position);
        }

        /// <summary>
        /// Packs the kick, the nearest bounds point, the hurt and the attacker into DestructionData
        /// and sends DestroyMessage to the collider's GameObject. DontRequireReceiver makes objects
        /// without a handler ignore it instead of logging an error.
        /// </summary>
        private static void ApplyDestruction(Collider collider, PlatformerActor attacker, Vector2 position, float hurt, float kickStrength, Vector2 kick)
        {
            DestructionData data = new DestructionData
            {
                force = kick,
                point = collider.ClosestPointOnBounds(position),
                hurt = hurt,
                attacker = attacker
            };
            collider.SendMessage("DestroyMessage", data, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Shake falls off with distance from the camera's followed transform as 1 / (1 + d *
        /// 0.01): full at 0 units, half at 100 and a quarter at 300. There is no shake when
        /// shakeStrength is zero or less, or when nothing is followed. The flash takes the larger
        /// of the current and new value rather than their sum, then decays toward 0.
        /// </summary>
        public void FlashExplosion(Vector2 position, float shakeStrength, float flashStrength)
        {
            if (shakeStrength > 0)
            {
                SideScroller cam = SideScroller.Instance;
                if (cam.Following != null)
                {
                    float strength = 1 / (1 + (position - (Vector2)cam.Following.position).magnitude * 0.01f);
                    cam.Shake(strength * shakeStrength);
                }
            }

            explosionFlash.Value = Mathf.Max(explosionFlash.Value, flashStrength);
            explosionFlash.target = 0;
        }

        /// <summary>
        /// Only the cutscene stored here can be reached by InterruptCutscene. A new one replaces
        /// the reference without interrupting the previous one.
        /// </summary>
        public void RunCutscene(Cutscene cutscene)
        {
            cutscene.Run();
            currentCutscene = cutscene;
        }

        public void InterruptCutscene()
        {
            // Clears the global cutscene flag right away, so the pause and editor-key checks in
            // Update treat the cutscene as over.
            if (currentCutscene != null)
            {
                currentCutscene.Interrupt();
                Cutscene.isCutsceneActive = false;
                currentCutscene = null;
            }
        }

        /// <summary>
        /// Each of these methods runs a fresh copy of its prefab.
        /// </summary>
        public void RunIntro()
        {
            Cutscene cutscene = Instantiate(introCutscenePrefab);
            RunCutscene(cutscene);
        }
        public void RunGameIntro()
        {
            Cutscene cutscene = Instantiate(gameIntroCutscenePrefab);
            RunCutscene(cutscene);
        }

        public void RunOutro()
        {
            Cutscene cutscene = Instantiate(outroCutscenePrefab);
            RunCutscene(cutscene);
        }


        /// <summary>
        /// Run once every frame.
        /// </summary>
        private void Update()
        {
            // The hardware cursor is enabled only in fullscreen.
            GameInput.hardwareCursorEnabled = Screen.fullScreen;
            GameInput.Update();

            // This only pauses; Update has no path that unpauses.
            if (IsPausePossible() && GameInput.IsGroupDown(GameInput.gameQuit))
            {
                SetPaused(true);
            }

            if (state == GameState.GAME)
            {
                if (!EditorManager.Instance.IsEditorMode)
                {
                    // During unpaused play the cursor is locked in gamepad mode and confined
                    // otherwise. It stays hidden in both cases.
                    if (isPaused)
                        Cursor.lockState = CursorLockMode.None;
                    else
                        Cursor.lockState = Config.gamepadMode.Value ? CursorLockMode.Locked : CursorLockMode.Confined;
                    Cursor.visible = false;
                }
                else
                {
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                }

                // Returning here skips gameFrames++ and the flash decay, so every FrameStopwatch
                // and both flashes freeze while paused in GAME state.
                if (isPaused) return;

                if (!Cutscene.isCutsceneActive)
                {
                    // F2 toggles the editor only inside the Unity editor, for user-content
                    // packages, or while already editing, and never during a cutscene.
                    if (IsInsideUnity() || LevelIO.Package.Parent == GamePackageCategory.userContent || EditorManager.Instance.IsEditorMode)
                    {
                        if (Input.GetKeyDown(KeyCode.F2))
                        {
                            EditorManager.Instance.ToggleEditMode();
                        }
                    }
                }
            }
            else
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = false;
            }

            // Frames keep counting in every state except paused GAME.
            gameFrames++;
            explosionFlash.ProcessLinear();
            bloodFlash.ProcessLinear();
        }

        /// <summary>
        /// Pausing is also blocked during the intermission level browser.
        /// </summary>
        private bool IsPausePossible()
        {
            return state == GameState.GAME && !isPaused
                && !EditorManager.Instance.IsEditorMode
                && !Cutscene.isCutsceneActive
                && !isIntermission;
        }

        public void SetPaused(bool paused)
        {
            // A call with the current value does nothing, so time, music and the menu are never
            // paused or resumed twice.
            if (isPaused != paused)
            {
                isPaused = paused;

                SetSnapshot(pauseSnapshot, paused);
                
                if(paused)
                {
                    // Pausing stops the run timer and sets timeScale to 0, which also stalls
                    // scaled WaitForSeconds waits until unpause sets it back to 1.
                    PauseCountingTime();
                    MusicSystem.Instance.Pause();
                    Utils.SendMessageToAll("OnPauseGame", null);
                    gameMenu.Show(new MenuData{
                        isInGame = true        
                    });
                    Pixelation.Instance.useCustomCursorPosition = false;
                    Time.timeScale = 0;
                }
                else
                {
                    ResumeCountingTime();
                    MusicSystem.Instance.Unpause();
                    Utils.SendMessageToAll("OnUnpauseGame", null);
                    gameMenu.Hide();
                    Time.timeScale = 1;
                }
            }
            
        }

        private void LateUpdate()
        {
            // Runs after every Update, so the menu cursor is reapplied on each paused frame.
            if(isPaused)
            {
                CursorManager.SetCursor(menuCursor);
            }
        }

        public void StartLevelNow(IGamePackage package, string levelName)
        {
            // State is changed before loading. Leaving the previous state tears it down, for
            // example destroying the menu's demo game, and entering GAME enables the game and HUD.
            // The level is then loaded and played. If the state is already GAME, the setter
            // changes nothing.
            WeaponManager.ClearKnownWeapons();

            State = GameState.GAME;
            LevelIO.LoadLevel(package, levelName);

            LevelManager.Instance.Play();
        }

        public void StartGeneratedArena()
        {
            // The GENERATED save context is set before the arena is built and played.
            SaveGame.SetSaveContext(SaveContextMode.GENERATED);
            ScriptEnvironment.Instance.FirstLevelCleanUp();
            Pixelation.Instance.RunDoomEffect();

            WeaponManager.ClearKnownWeapons();

            State = GameState.GAME;

            LevelManager.Instance.GenerateArena();

            LevelManager.Instance.Play();
        }

        private GameState state;

        [SerializeField] GameObject skullsUnlockPopup;

        void CheckIfSkullsCanUnlock()
        {
            // Activates once: the flag is saved at once, so later menu visits skip this. The popup
            // stays open until ShowSkullsUnlockPopup finishes.
            if(!SaveGame.saveData.isSecretDifficultyActivated && SaveGame.saveData.GetSkullsAmount() >= 20)
            {
                SaveGame.saveData.isSecretDifficultyActivated = true;
                SaveGame.Save();

                gameMenu.Show();
                gameMenu.ShowPopup(skullsUnlockPopup, ShowSkullsUnlockPopup());

                Steam.UserStats.UnlockAchievement("impossible");
            }
        }

        /// <summary>
        /// Waits for all keys to be released, then 0.5 seconds, then a new key press, so a key
        /// still held from earlier cannot dismiss the popup.
        /// </summary>
        IEnumerator ShowSkullsUnlockPopup()
        {
            while (GameInput.GetActiveKey() != GameKeyCode.None)
                yield return null;
            yield return new WaitForSeconds(0.5f);
            while (GameInput.GetActiveKey() == GameKeyCode.None)
                yield return null;
        }

        public Texture2D MenuCursor
        {
            get { return menuCursor; }
        }

        public GameState State
        {
            get { return state; }
            // Assigning the current value does nothing. If PrepareStateChange refuses, state keeps
            // its old value and PrepareNewState is not called.
            set
            {
                if (state == value)
                    return;
                if (PrepareStateChange())
                {
                    state = value;
                    PrepareNewState();
                }
            }
        }

        static void RunDemoLevel()
        {
            Debug.Log(LevelIO.LevelName);
            // Reloads the demo only when a different level is loaded, so repeated menu entries
            // keep the demo that is already running.
            if (LevelIO.LevelName != "menu_demo")
            {
                LevelManager.Instance.EnableGame();
                LevelIO.LoadLevel(GamePackage.baseGame, "menu_demo");
                LevelManager.Instance.RunDemo();
            }
        }

        /// <summary>
        /// Both this and SetMenuGameView set a zero offset and apply it at once with
        /// UpdateOffset(0).
        /// </summary>
        public void SetInGameView()
        {
            SideScroller.Instance.targetOffset = new Vector2(0, 0);
            SideScroller.Instance.UpdateOffset(0);
        }

        public void SetMenuGameView()
        {
            SideScroller.Instance.targetOffset = new Vector2(0, 0);
            SideScroller.Instance.UpdateOffset(0);
        }

        /// <summary>
        /// True from RunIntermissionLevelBrowser until IntermissionCoroutine finishes, and it
        /// blocks pausing during that time.
        /// </summary>
        bool isIntermission = false;

        public void RunIntermissionLevelBrowser(IGamePackage package, string nextLevel)
        {
            isIntermission = true;
            Pixelation.Instance.RunDoomEffect();
            // The script hands a LevelBrowser to the callback, which runs the intermission as a
            // coroutine on this object.
            GamePackage.baseGame.RunScript("intermission_level_browser", new Action<LevelBrowser>((levelBrowser) =>
            {
                StartCoroutine(IntermissionCoroutine(levelBrowser, package, nextLevel));
            }));
        }

        IEnumerator IntermissionCoroutine(LevelBrowser levelBrowser, IGamePackage package, string nextLevel)
        {
            // The back key and the event system are disabled, so the browser shown with
            // ShowNoEvents cannot be navigated during the intermission.
            CursorManager.ClearCursor();
            SubMenu.allowBackWithKey = false;
            GameMenu.eventSystem.enabled = false;
            gameMenu.ShowNoEvents();

            levelBrowser.SetMode(LevelBrowser.Mode.INTERMISSION);

            // The wait of up to 3 seconds, ended early by a key, happens only when NextLevel
            // returns true.
            if(levelBrowser.NextLevel(nextLevel))
            {
                yield return StartCoroutine(Utils.WaitForSecondsOrKey(3));
            }

            gameMenu.Hide();
            SetInGameView();
            GameMenu.eventSystem.enabled = true;

            Pixelation.Instance.RunDoomEffect();
            // The intermission flag is cleared before StartLevelNow, so pausing works as soon as
            // the level is running.
            isIntermission = false;
            SubMenu.allowBackWithKey = true;

            HUD.RestoreAll();

            StartLevelNow(package, nextLevel);
        }

        private void OnApplicationFocus(bool focusState)
        {
            // When pausing is possible, losing focus opens the pause menu and regaining focus
            // keeps it paused. In other cases music just follows the focus state, and stays
            // paused while the game is.
            if (IsPausePossible())
            {
                if (!focusState)
                    SetPaused(true);
            }
            else if (focusState && !isPaused)
            {
                MusicSystem.Instance.Unpause();
            }
            else
            {
                MusicSystem.Instance.Pause();
            }
        }

        private void OnApplicationQuit()
        {
            // Reports a rage quit for the current level, forces the LIVE context before saving,
            // and shuts down Steam only after the save.
            if (ScriptEnvironment.CurrentLevel != null)
            {
                ScriptEnvironment.CurrentLevel.ReportRageQuit();
            }
            SaveGame.SetSaveContext(SaveContextMode.LIVE);
            SaveGame.Save();
            Steam.Shutdown();
        }

        /// <summary>
        /// Cleans up the state being left and returns whether the change may go ahead. It returns
        /// false only when leaving GAME in the EDITOR save context.
        /// </summary>
        private bool PrepareStateChange()
        {
            switch (state)
            {
                case GameState.OUTRO:
                    {
                        Pixelation.Instance.RunDoomEffect();
                        return true;
                    }
                case GameState.GAME_INTRO:
                    {
                        Pixelation.Instance.RunDoomEffect();
                        return true;
                    }
                case GameState.GAME:
                    {
                        if(ScriptEnvironment.CurrentLevel != null)
                        {
                            ScriptEnvironment.CurrentLevel.ReportRageQuit();
                            ScriptEnvironment.CurrentLevel.UpdateGameTime();
                        }
                        // In the editor save context the game is unpaused and returned to edit
                        // mode instead, and state stays GAME.
                        if (SaveGame.GetContextMode() == SaveContextMode.EDITOR)
                        {
                            if (isPaused)
                            {
                                gameMenu.Hide();
                                SetPaused(false);
                            }
                            EditorManager.Instance.SetEditMode(true, true);
                            return false;
                        }

                        // Leaving GAME stops the menu and water snapshots and unpauses, which
                        // restores timeScale 1 and hides the menu. It then interrupts any
                        // cutscene, resets the editor, destroys the level and hides the HUD.
                        SetSnapshot(menuSnapshot, false);
                        SetWater(false);
                        
                        SetPaused(false);
                        Pixelation.Instance.RunDoomEffect();
                        InterruptCutscene();
                        EditorManager.Instance.Reset();
                        LevelManager.Instance.DestroyGame();
                        HUD.HideAll();
                       
                        return true;
                    }
                case GameState.MAIN_MENU:
                    {
                        // Leaving the menu resets the view, hides the menu and destroys the demo
                        // game.
                        SetInGameView();
                        gameMenu.Hide();
                        LevelManager.Instance.DestroyGame();
                        return true;
                    }
            }
            return true;
        }

        void PrepareNewState()
        {
            // The custom cursor position is turned off for every new state. States without a case
            // below get only this.
            Pixelation.Instance.useCustomCursorPosition = false;
            switch (state)
            {
                case GameState.OUTRO:
                    {
                        CursorManager.ClearCursor();
                        break;
                    }
                case GameState.GAME_INTRO:
                    {
                        CursorManager.ClearCursor();
                        break;
                    }
                case GameState.GAME:
                    {
                        SetSnapshot(menuSnapshot, false);
                        SetSnapshot(pauseSnapshot, false);

                        SetInGameView();
                        LevelManager.Instance.EnableGame();
                        HUD.RestoreAll();
                        break;
                    }
                case GameState.INIT:
                    {
                        // The intro cutscene runs over the demo level loaded behind it.
                        RunIntro();
                        RunDemoLevel();

                        SetSnapshot(menuSnapshot, true);
                        SetSnapshot(pauseSnapshot, false);

                        if(Screen.fullScreen)
                            StartCoroutine(BlackScreenWorkaround());
                        break;
                    }
                case GameState.MAIN_MENU:
                    {
                        SetSnapshot(menuSnapshot, true);
                        SetSnapshot(pauseSnapshot, false);
                        SideScroller.Instance.Following = null;
                        // data stays null unless the player is returning from the level browser.
                        // The LEVEL_BROWSER context is read before it is reset to LIVE, so the
                        // browser reopens only once.
                        MenuData data = null;
                        if (SaveGame.GetContextMode() == SaveContextMode.LEVEL_BROWSER)
                        {
                            data = new MenuData
                            {
                                showLevelBrowser = true,
                                browserHideoutName = SaveGame.saveData.currentHideout,

                            };
                        }
                        SaveGame.SetSaveContext(SaveContextMode.LIVE);
                        gameMenu.Show(data);
                        CursorManager.SetCursor(menuCursor);
                        SetMenuGameView();
                        // The demo is reloaded only if it is not already running. The skull check
                        // may open its popup over the menu, and palette 0 is restored.
                        RunDemoLevel();
                        CheckIfSkullsCanUnlock();
                        SetupPalette(0);
                        break;
                    }

            }
        }

        /// <summary>
        /// true starts the snapshot and false stops it with fade-out.
        /// </summary>
        private void SetSnapshot(EventInstance e, bool state)
        {
            if(e != null)
            {
                if (state)
                    e.start();
                else
                    e.stop(STOP_MODE.ALLOWFADEOUT);
            }
        }
        /// <summary>
        /// Static, and reached through Instance. Only a change of state starts or stops the water
        /// snapshot.
        /// </summary>
        public static void SetWater(bool water)
        {
            if (water != isWater)
            {
                isWater = water;
                Instance.SetSnapshot(Instance.waterSnapshot, water);
            }
        }
        public void WaveSound()
        {
            waveSounds.PlayOneShot();
        }

        public void StartGame(IGamePackage package, string levelName, long stopwatchOffset)
        {
            ScriptEnvironment.Instance.FirstLevelCleanUp();

            // The offset is kept for ElapsedGameTime, and the level opens after the level-browser
            // intermission.
            startTimeOffset = stopwatchOffset;
            RunIntermissionLevelBrowser(package, levelName);
        }

        public void StartGameNoLevelBrowser(IGamePackage package, string levelName)
        {
            // Starts the level directly, with no intermission.
            ScriptEnvironment.Instance.FirstLevelCleanUp();

            Pixelation.Instance.RunDoomEffect();

            StartLevelNow(package, levelName);
        }

        public void StartSpeedrun(string levelName)
        {
            ScriptEnvironment.Instance.FirstLevelCleanUp();
            ScriptEnvironment.Instance.BeginSpeedrunning();

            Pixelation.Instance.RunDoomEffect();

            // Speedruns always load from the base game package.
            StartLevelNow(GamePackage.baseGame, levelName);
        }

        public void EditEmptyLevel()
        {
            WeaponManager.ClearKnownWeapons();

            State = GameState.GAME;

            // The state switches to GAME first, then the default level is loaded into the editor
            // rather than through LevelIO.
            EditorManager.Instance.LoadDefaultLevelToEditor();
        }

        public void ResetGame()
        {
            SaveGame.Reset();
        }

        public void ResetCountingTime()
        {
            // Leaves the run timer at zero and stopped. It counts again only after
            // ResumeCountingTime, which unpausing also calls.
            gameStartTime.Reset();
            gameStartTime.Stop();
        }
        public void PauseCountingTime()
        {
            gameStartTime.Stop();
        }
        public void ResumeCountingTime()
        {
            gameStartTime.Start();
        }

        public long ElapsedGameTime()
        {
            // For example, an offset of 120000 with 90 counted frames returns 121500 ms.
            return startTimeOffset + gameStartTime.ElapsedMilliseconds;
        }
        public void SetupPalette(int num)
        {
            // Indices outside the array, negative ones included, are ignored and leave the current
            // palette unchanged.
            if (num >= 0 && num < palettes.Length)
            {
                Texture palette = palettes[num];
                Pixelation.Instance.SetPalette(palette);
            }
        }
    }
}
