/*
 * Drives a level's script: RunLevelScript resets the static per-level counters, builds a LevelAPI
 * (which may spawn the player) and schedules the run. The next Update passes the LevelAPI and a
 * fresh ScriptCallbacks to the package's script, then calls its start callback after the end of
 * that frame and its update callback every frame. LevelAPI is the object scripts use to find
 * spawners, spawns and lights by name or pattern, spawn the player, track secrets and wave kills,
 * and finish the level. On player death the game respawns at the active checkpoint or reruns the
 * whole script, and counters, the restart flag and speedrun state are static, so they persist
 * across runs until reset.
 */
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Objects;
using Butcher.Game.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using SteamworksWrapper;
using UnityShared.Common;
using Butcher.CameraUtils;
using Butcher.Game.Flow;
using Butcher.Game.Cutscenes;
using Butcher.Game.Particles;

namespace Butcher.Game.Level
{
    /// <summary>
    /// Awake stores the component in the static instance, and LevelAPI reaches coroutines and the
    /// intermission prefab through it, so most of the API needs Awake to have run first.
    /// </summary>
    public class ScriptEnvironment : PausableMonoBehaviour
    {
        /// <summary>
        /// Filled by the level script during RunScript; Update invokes update each frame and
        /// DoStart invokes start once, after the end of the frame in which the script ran. Either
        /// may stay null.
        /// </summary>
        public class ScriptCallbacks
        {
            public Action update;
            public Action start;
        }

        /// <summary>
        /// Shared lookup for one kind of level object: subclasses supply Find/FindAll returning the
        /// objects themselves, and the helpers here fetch a component from each match, logging an
        /// error when the match is missing.
        /// </summary>
        public abstract class Wrapper<T> where T : Component
        {
            public LevelManager levelManager;

            public Wrapper(LevelManager lm)
            {
                levelManager = lm;
            }
        

            /// <summary>
            /// Looks up the component by type name on the found object. When nothing matched, logs
            /// the searched key and returns null; GetAllComponents then only reports that the
            /// object is null.
            /// </summary>
            private Component TryGetComponent(string t, object key, T c)
            {
                if (c != null)
                    return c.GetComponent(t);
                else
                    Debug.LogError("Could not find " + t + " in " + key + ", valid types: " + GetAllComponents(c));

                return null;
            }

            private S TryGetComponent<S>(object key, T c) where S : Component
            {
                if (c != null)
                    return c.GetComponent<S>();
                else
                    Debug.LogError("Could not find " + typeof(S).Name + " in " + key + ", valid types: " + GetAllComponents(c));

                return null;
            }

            /// <summary>
            /// Joins the type names of the object's MonoBehaviour components with commas, e.g. two
            /// behaviours give "A, B"; components that are not MonoBehaviours are not listed.
            /// </summary>
            private string GetAllComponents(T c)
            {
                if (c == null) return "[the object is null]";
                var a = new List<MonoBehaviour>();
                c.GetComponents(a);
                var builder = new StringBuilder();
                for (var i = 0; i < a.Count; i++)
                {
                    builder.Append(a[i].GetType().Name);
                    if (i != a.Count - 1)
                        builder.Append(", ");
                }
                return builder.ToString();
            }

            public Component Find(string t, string name) { return TryGetComponent(t, name, Find(name)); }
            public Component Find(string t, Regex pattern) { return TryGetComponent(t, pattern, Find(pattern)); }

            public S Find<S>(string name) where S : Component { return TryGetComponent<S>(name, Find(name)); }
            public S Find<S>(Regex pattern) where S : Component { return TryGetComponent<S>(pattern, Find(pattern)); }

            public abstract T Find(string name);
            public abstract T Find(Regex pattern);

            /// <summary>
            /// A plain name becomes an anchored, case-insensitive pattern, so "door" matches "Door"
            /// but not "door2"; the name is inserted unescaped, so regex characters in it act as
            /// pattern syntax.
            /// </summary>
            public Component[] FindAll(string t, string name) { return FindAll(t, new Regex("^" + name + "$", RegexOptions.IgnoreCase)); }
            public S[] FindAll<S>(string name) where S : Component { return FindAll<S>(new Regex("^" + name + "$", RegexOptions.IgnoreCase)); }

            /// <summary>
            /// Returns an array parallel to the matches: entry i holds the requested component of
            /// match i, or null if that object lacks it, so callers should expect null entries.
            /// </summary>
            public Component[] FindAll(string t, Regex pattern)
            {
                var spawners = FindAll(pattern);
                var r = new Component[spawners.Length];
                for (int i = 0; i < spawners.Length; i++)
                {
                    r[i] = TryGetComponent(t, pattern, spawners[i]);
                }
                return r;
            }

            public S[] FindAll<S>(Regex pattern) where S : Component
            {
                var spawners = FindAll(pattern);
                var r = new S[spawners.Length];
                for (int i = 0; i < spawners.Length; i++)
                {
                    r[i] = TryGetComponent<S>(pattern, spawners[i]);
                }
                return r;
            }

            public abstract T[] FindAll(string name);
            public abstract T[] FindAll(Regex pattern);
        }

        public class SpawnerWrapper : Wrapper<Spawner>
        {
            public SpawnerWrapper(LevelManager lm) : base(lm) { }

            public override Spawner Find(string name)
            {
                return levelManager.FindSpawner(new Regex("^" + name + "$", RegexOptions.IgnoreCase));
            }

            public override Spawner Find(Regex pattern)
            {
                return levelManager.FindSpawner(pattern);
            }

            /// <summary>
            /// Results are sorted with Array.Sort using Spawner's default comparison, so scripts
            /// get them in that order; the objects and lights wrappers return their matches
            /// unsorted.
            /// </summary>
            public override Spawner[] FindAll(string name)
            {
                var spawners = levelManager.FindAllSpawners(new Regex("^" + name + "$", RegexOptions.IgnoreCase));
                Array.Sort(spawners);
                return spawners;
            }

            public override Spawner[] FindAll(Regex pattern)
            {
                var spawners = levelManager.FindAllSpawners(pattern);
                Array.Sort(spawners);
                return spawners;
            }
        }

        public class ObjectsWrapper : Wrapper<Spawn>
        {
            public ObjectsWrapper(LevelManager lm) : base(lm) { }

            public override Spawn Find(string name)
            {
                // Lowercasing does not change the result, since the pattern is already
                // case-insensitive.
                name = name.ToLower();
                return levelManager.FindSpawn(new Regex("^" + name + "$", RegexOptions.IgnoreCase));
            }

            public override Spawn Find(Regex pattern)
            {
                return levelManager.FindSpawn(pattern);
            }

            public override Spawn[] FindAll(string name)
            {
                return levelManager.FindAllSpawns(new Regex("^" + name + "$", RegexOptions.IgnoreCase));
            }

            public override Spawn[] FindAll(Regex pattern)
            {
                return levelManager.FindAllSpawns(pattern);
            }
        }

        public class LightsWrapper : Wrapper<Light2D>
        {
            public LightsWrapper(LevelManager lm) : base(lm) { }

            public override Light2D Find(string name)
            {
                name = name.ToLower();
                return levelManager.FindLight(new Regex("^" + name + "$", RegexOptions.IgnoreCase));
            }

            public override Light2D Find(Regex pattern)
            {
                return levelManager.FindLight(pattern);
            }

            public override Light2D[] FindAll(string name)
            {
                return levelManager.FindAllLights(new Regex("^" + name + "$", RegexOptions.IgnoreCase));
            }

            public override Light2D[] FindAll(Regex pattern)
            {
                return levelManager.FindAllLights(pattern);
            }
        }

        /// <summary>
        /// Created fresh by each RunLevelScript and handed to the level script; its instance fields
        /// last for one script run, while the counters it reads and writes are the outer class's
        /// statics.
        /// </summary>
        public class LevelAPI
        {
            #region Exposed API

            public LevelManager levelManager;
            public SpawnerWrapper spawners;
            public ObjectsWrapper objects;
            public LightsWrapper lights;
            public PlatformerActor player;

            public LevelAPI()
            {
                levelManager = LevelManager.Instance;
                spawners = new SpawnerWrapper(levelManager);
                objects = new ObjectsWrapper(levelManager);
                lights = new LightsWrapper(levelManager);

                // Non-gate levels spawn the player right away at the "player" spawner with the
                // inventory carried from the previous level; gate levels wait for the script to
                // call PreparePlayerAtSpawner.
                if (!LevelManager.Instance.isGate)
                    PreparePlayer(null, actorItemsFromPreviousLevel, false);
            }

            /// <summary>
            /// Kept only for old scripts: reads give 0 and writes are ignored; TotalSecretsCount
            /// counts the registered secrets.
            /// </summary>
            [Obsolete]
            public int TotalSecrets { get { return 0; } set { } }
            public int TotalSecretsCount { get { return secrets.Count; } }

            /// <summary>
            /// Registered on the player's "kill" event; the restart runs as a coroutine on the
            /// ScriptEnvironment, so StopLevelCoroutines can cancel it.
            /// </summary>
            void OnPlayerKill(EventObject eo, object data)
            {
                instance.StartCoroutine(DelayRestart());
            }

            public MusicSystem Music { get { return MusicSystem.Instance; } }

            /// <summary>
            /// When set, NextLevel treats a gate level as a normal one, so the intermission shows
            /// the level statistics.
            /// </summary>
            public bool forceNonGateLevelEnding;

            /// <summary>
            /// Inventory captured when the player dies with an active checkpoint, and restored on
            /// the checkpoint respawn.
            /// </summary>
            ActorItemsDataSet itemsSavedOnDeath;

            public void PreparePlayerAtSpawner(Spawner spawner)
            {
                // Reuses the current static restart flag as the delay choice.
                PreparePlayerAtSpawner(spawner, isRestarted);
            }

            /// <summary>
            /// Acts only on gate levels. delay is written to the static restart flag, which
            /// PreparePlayer reads to choose a deferred Spawn over SpawnNow; a null spawner falls
            /// back to the "player" spawner's own position.
            /// </summary>
            public void PreparePlayerAtSpawner(Spawner spawner, bool delay)
            {
                if (!LevelManager.Instance.isGate)
                {
                    return;
                }

                isRestarted = delay;
                PreparePlayer(spawner ? spawner.transform : null, actorItemsFromPreviousLevel, false);
            }


            [Obsolete]
            public void ResolveSecret() { }

            /// <summary>
            /// Counts the secret once and records its guid for the skull save: with two registered
            /// secrets, resolving one shows "(1/2)", and resolving it again still shows "(1/2)"
            /// while adding the guid to skullsTaken again. Needs a spawned player for the HUD
            /// message.
            /// </summary>
            public void ResolveSecret(Guid guid)
            {
                ResolveSecretSilently(guid);
                skullsTaken.Add(guid);

                // notify the player
                player.connectedHud.SetMessage(
                    "you've found a <color=\"cyan\">secret</color> (" +
                    secretsResolved + "/" + secrets.Count + ")"
                    );
            }

            public void RegisterSecret(Guid guid) { secrets[guid] = false; }

            /// <summary>
            /// Increments secretsResolved only on the first resolve of a guid. An unregistered guid
            /// is added as resolved, which also raises secrets.Count.
            /// </summary>
            public void ResolveSecretSilently(Guid guid)
            {
                bool resolved = false;
                if (!secrets.TryGetValue(guid, out resolved) || !resolved)
                {
                    ++secretsResolved;
                    secrets[guid] = true;
                }
            }

            /// <summary>
            /// Inventory is kept only when a checkpoint will be used for the respawn; game time is
            /// flushed before the wait, and the restart runs after the configured delay.
            /// </summary>
            IEnumerator DelayRestart()
            {
                // saving the current weapons and hp
                if (Checkpoint.activeCheckpoint != null && player != null)
                {
                    itemsSavedOnDeath = player.PrepareForSave();
                    Debug.Log(itemsSavedOnDeath.usedWeapon);
                }
                UpdateGameTime();

                yield return new WaitForSeconds(ConstSettingsManager.Main.levelRestartTime);

                RestartStuff();
            }

            void RestartStuff()
            {
                // With a checkpoint, only the player is respawned, immediately and with the saved
                // inventory; the level script and its coroutines keep running.
                if (Checkpoint.activeCheckpoint != null)
                {
                    var spawnPoint = Checkpoint.activeCheckpoint.transform;

                    Checkpoint.activeCheckpoint.Use();

                    PreparePlayer(spawnPoint, itemsSavedOnDeath, true);
                }
                else
                {
                    // Without a checkpoint the whole level restarts. The flag is set first so that
                    // RunLevelScript counts a restart and keeps levelStartTime; coroutines are
                    // then stopped and the level is reset before the script reruns.
                    isRestarted = true;
                    StopLevelCoroutines();
                    CameraUtils.Pixelation.Instance.RunDoomEffect();
                    LevelManager.Instance.PrepareForRestart();

                    if (Config.clearBloodAfterRespawn.Value)
                    {
                        LevelIO.ReloadLayers();
                        PaintSystem.Current.RemoveAllPaint();
                    }

                    // Speedruns restart the clock from zero on every full restart.
                    if (isSpeedrunning)
                    {
                        GameManager.Instance.ResetCountingTime();
                        GameManager.Instance.ResumeCountingTime();
                    }

                    instance.RunLevelScript();
                }
            }

            public void NextLevel(string nextLevel)
            {
                // In the editor context the level just returns to the main menu; no stats, time or
                // inventory are saved.
                if (SaveGame.GetContextMode() == SaveContextMode.EDITOR)
                {
                    GameManager.Instance.State = GameState.MAIN_MENU;
                }
                else
                {
                    GameManager.Instance.PauseCountingTime();

                    isRestarted = false;
                    isSubLevel = false;
                    // Keys are removed before the inventory is captured, so they never carry into
                    // the next level.
                    if (player != null)
                    {
                        player.RemoveKeysFromInventory();
                        actorItemsFromPreviousLevel = player.PrepareForSave();
                    }
                    else
                    {
                        actorItemsFromPreviousLevel = null;
                    }

                    var levelStats = SaveGame.saveData.GetLevelStats(LevelIO.Package, LevelIO.LevelName);

                    bool isGate = !forceNonGateLevelEnding && LevelManager.Instance.isGate;

                    var intermissionView = UnityEngine.Object.Instantiate(instance.intermission);
                    intermissionView.nextLevel = nextLevel;
                    intermissionView.isGate = isGate;

                    // LevelTime is in milliseconds, and a stored score below zero means there is
                    // no score yet. For example, ls = -1 always makes a personal best, and ls =
                    // 42000 is beaten by LevelTime 41000, which is then stored truncated to int.
                    if (isSpeedrunning)
                    {
                        intermissionView.speedrunStat = LevelTime;
                        intermissionView.isSpeedrun = true;
                        if (player != null)
                            player.connectedHud.SetTimerEnabled(false);
                        intermissionView.isPersonalBest = false;

                        var ls = SaveGame.saveData.GetLevelScore(LevelIO.Package, LevelIO.LevelName);

                        if (ls < 0 || LevelTime < ls)
                        {
                            intermissionView.isPersonalBest = true;
                            SaveGame.saveData.SetLevelScore(LevelIO.Package, LevelIO.LevelName, (int)LevelTime);
                        }
                    }
                    else
                    {
                        intermissionView.isSpeedrun = false;
                    }

                    // Gate levels get no kill, time or secret stats. Kills add
                    // beforeCheckpointKills to the current count, and times are converted from
                    // milliseconds to seconds.
                    if (!isGate)
                    {
                        intermissionView.killsStat = killCounter + beforeCheckpointKills;
                        intermissionView.timeStat = LevelTime / 1000f;
                        intermissionView.secretsStat = secretsResolved;
                        intermissionView.maxSecretsStat = secrets.Count;
                        intermissionView.gameTimeStat = GameManager.Instance.ElapsedGameTime() / 1000f;
                    }

                    // Game time is flushed and stats are saved before the intermission cutscene
                    // starts.
                    UpdateGameTime();
                    SaveLevelData(levelStats);
                    ReportLevelCompleted();

                    // hide and play it
                    GameManager.Instance.RunCutscene(intermissionView.GetComponent<Cutscenes.Cutscene>());
                }
            }

            /// <summary>
            /// Seconds since levelStartTime; e.g. elapsed 95000 ms with a start of 5000 ms gives
            /// 90.
            /// </summary>
            public float GetLevelTime()
            {
                return (GameManager.Instance.ElapsedGameTime() - levelStartTime) / 1000.0f;
            }

            /// <summary>
            /// Adds only the time since the last flush to totalGameTime, so repeated calls don't
            /// double count: stored 10000 and now 12500 add 2500 and store 12500.
            /// </summary>
            public void UpdateGameTime()
            {
                long gameTimeNow = GameManager.Instance.ElapsedGameTime();
                long deltaTime = gameTimeNow - SaveGame.saveData.gameTime;
                SaveGame.saveData.gameTime = gameTimeNow;
                SaveGame.saveData.totalGameTime += deltaTime;
            }

            /// <summary>
            /// Saves the current level's stats without leaving the level, which also marks it
            /// completed and records skulls.
            /// </summary>
            public LevelStats SaveLevelStatsManually()
            {
                var levelStats = SaveGame.saveData.GetLevelStats(LevelIO.Package, LevelIO.LevelName);
                SaveLevelData(levelStats);
                return levelStats;
            }

            public void ReportLevelCompleted()
            {

            }




            public void ReportRageQuit()
            {
            }

            /// <summary>
            /// Kills and secrets keep the best value across plays, while maxSecrets takes the
            /// current count. Skulls are recorded only for the base game package, and duplicates in
            /// skullsTaken are passed on as they are.
            /// </summary>
            void SaveLevelData(LevelStats levelStats)
            {
                levelStats.completed = true;
                levelStats.kills = Mathf.Max(levelStats.kills, killCounter);
                levelStats.secrets = Mathf.Max(levelStats.secrets, secretsResolved);
                levelStats.maxSecrets = secrets.Count;

                if (LevelIO.Package == GamePackage.baseGame)
                {
                    for (var s = 0; s < skullsTaken.Count; s++)
                    {
                        SaveGame.saveData.TakeSkull(skullsTaken[s]);
                    }
                }

                GameManager.UnlockSkullAchievements();
            }

            #endregion
            /// <summary>
            /// Guids of secrets resolved with a message during this script run, kept for
            /// SaveLevelData.
            /// </summary>
            List<Guid> skullsTaken = new List<Guid>();
            
            /// <summary>
            /// Clears player first, so it stays null when no spawner named "player" exists.
            /// overridePosition replaces the spawner's position.
            /// </summary>
            void PreparePlayer(Transform overridePosition, ActorItemsDataSet previousItems, bool forceNow)
            {
                var pSpawn = spawners.Find("player");

                player = null;

                if (pSpawn != null)
                {
                    var position = (overridePosition == null ? pSpawn.transform.position : overridePosition.position);

                    // A deferred Spawn is used on a non-speedrun restart or on the first level,
                    // unless forceNow is set; the checkpoint respawn forces SpawnNow. For example,
                    // a speedrun restart on a later level gives (true && false) || false, so it
                    // uses SpawnNow.
                    if (!forceNow && ((isRestarted && !isSpeedrunning) || levelManager.isFirst))
                        player = pSpawn.Spawn<PlatformerActor>(position);
                    else
                        player = pSpawn.SpawnNow<PlatformerActor>(position);


                    // Speedruns skip the inventory restore entirely. Otherwise carried items
                    // replace the level's stored items and are saved there; with none carried the
                    // stored items are used, and with neither the player starts with the chainsaw.
                    if (!isSpeedrunning)
                    {
                        var treasure = previousItems;
                        var levelStats = SaveGame.saveData.GetLevelStats(LevelIO.Package, LevelIO.LevelName);

                        if (treasure != null)
                        {
                            levelStats.playerItems = treasure;
                        }
                        else
                        {
                            treasure = levelStats.playerItems;
                        }



                        if (treasure != null)
                        {
                            Debug.Log("Loading player items.");
                            player.RestoreFromSave(treasure);
                        }
                        else
                        {
                            Debug.Log("Creating player items.");
                            player.GiveWeapon(WeaponName.CHAINSAW);
                        }
                    }

                    BasicInitPlayer();
                }
                else
                {
                    Debug.LogError("'player' spawn not found!");
                }
            }

            /// <summary>
            /// Camera follow and the kill subscription are set on each spawn, so each new player
            /// instance gets its own handler.
            /// </summary>
            void BasicInitPlayer()
            {
                SideScroller.Instance.Following = player.transform;

                player.Events().On("kill", OnPlayerKill);
            }

            /// <summary>
            /// Requires a spawned player.
            /// </summary>
            public void StopListeningToKill()
            {
                player.Events().Off("kill", OnPlayerKill);
            }

            #region API

            public float Rnd() { return UnityEngine.Random.value; }
            public float RndRange(float a, float b) { return UnityEngine.Random.Range(a, b); }

            public void CameraFollow(Component component)
            {
                SideScroller.Instance.Following = component.transform;
            }

            public void CameraUnfollow()
            {
                SideScroller.Instance.Following = null;
            }

            /// <summary>
            /// Starts a new counting period with a higher id and both counters at zero.
            /// </summary>
            public void StartWaveCounter()
            {
                ++waveCounterID;
                respawnedCounter = 0;
                waveKillCounter = 0;
                isCountingWave = true;

                Debug.Log("Starting kill 'em all, id = " + waveCounterID);
            }

            public YieldInstruction WaitForWaveKills(float amount)
            {
                return instance.StartCoroutine(WaitForWaveKillsCoroutine(amount));
            }

            /// <summary>
            /// Stops counting new spawns, then waits frame by frame until kills reach the given
            /// fraction of those counted. For example, 10 counted and amount 0.5 waits for 5 kills;
            /// with none counted it finishes at once.
            /// </summary>
            private IEnumerator WaitForWaveKillsCoroutine(float amount)
            {
                isCountingWave = false;
                while (waveKillCounter < (respawnedCounter * amount))
                {
                    yield return null;
                }

                Debug.Log("Kill 'em all finished.");
            }

            /// <summary>
            /// Only delays anything when yielded from a coroutine.
            /// </summary>
            public YieldInstruction WaitSec(float sec)
            {
                return new WaitForSeconds(sec);
            }

            /// <summary>
            /// Returns null for a null coroutine instead of starting a wave.
            /// </summary>
            public Wave RunWave(string waveName, IEnumerator func)
            {
                if (func != null)
                    return Wave.Run(instance, waveName, func);

                return null;
            }

            /// <summary>
            /// Stops all coroutines running on the script machine instance.
            /// </summary>
            public void StopAllCoroutines()
            {
                instance.StopAllCoroutines();
            }

            public void SpawnAll(Spawner[] spawners)
            {
                for (var i = 0; i < spawners.Length; i++)
                {
                    spawners[i].Spawn();
                }
            }

            /// <summary>
            /// Spawns one, then waits, so n spawners take n × time seconds, including the wait
            /// after the last.
            /// </summary>
            public YieldInstruction SpawnAllTimed(Spawner[] spawners, float time)
            {
                return instance.StartCoroutine(SpawnAllTimedCoroutine(spawners, time));
            }

            IEnumerator SpawnAllTimedCoroutine(Spawner[] spawners, float time)
            {
                for (int i = 0; i < spawners.Length; i++)
                {
                    spawners[i].Spawn();
                    yield return WaitSec(time);
                }
            }

            public void SpawnAllNow(Spawner[] spawners)
            {
                for (var i = 0; i < spawners.Length; i++)
                {
                    spawners[i].SpawnNow();
                }
            }

            public bool IsRestarted { get { return ScriptEnvironment.isRestarted; } }

            /// <summary>
            /// Both arena calls play the wave sound, and show their banner only when the HUD named
            /// player1 exists.
            /// </summary>
            public void StartArena()
            {
                GameManager.Instance.WaveSound();
                var hud = HUD.Get("player1");
                if (hud != null)
                {
                    hud.SetMessage("<color=\"red\">EXTERMINATION</color>");
                }
            }

            public void EndArena()
            {
                GameManager.Instance.WaveSound();
                var hud = HUD.Get("player1");
                if (hud != null)
                {
                    hud.SetMessage("<color=\"red\">PROCEED</color>");
                }
            }

            public long LevelFrames
            {
                get
                {
                    return GameManager.LevelFrames;
                }
            }

            #endregion
        }

        /// <summary>
        /// Prefixes script log messages with "[script]".
        /// </summary>
        class ScriptDebug
        {
            public void Log(object attr)
            {
                Debug.Log("[script] " + attr);
            }
        }

        public static bool IsCountingWave { get { return isCountingWave; } }
        public static int WaveCounterID { get { return waveCounterID; } }

        /// <summary>
        /// Registered secrets by guid, mapped to whether they are resolved; cleared on every script
        /// run, including restarts.
        /// </summary>
        static Dictionary<Guid, bool> secrets = new Dictionary<Guid, bool>();
        static int beforeCheckpointKills = 0;

        public static int secretsResolved = 0;

        /// <summary>
        /// killCounter and secretsResolved reset on each RunLevelScript, while waveKillCounter and
        /// respawnedCounter reset on StartWaveCounter.
        /// </summary>
        public static int killCounter = 0;
        public static int waveKillCounter = 0;
        public static int respawnedCounter = 0;
        static bool isCountingWave = false;
        static int waveCounterID = 0;
        /// <summary>
        /// Milliseconds since the level's first start; restarts keep levelStartTime, so time spent
        /// before a restart still counts.
        /// </summary>
        public static long LevelTime { get { return GameManager.Instance.ElapsedGameTime() - levelStartTime; } }

        /// <summary>
        /// Consecutive full restarts of the current level, reset when a level starts fresh.
        /// </summary>
        public static int restarts = 0;

        public static bool isSubLevel = false;

        /// <summary>
        /// Inventory carried into the next level; set by NextLevel, cleared by FirstLevelCleanUp.
        /// </summary>
        public static ActorItemsDataSet actorItemsFromPreviousLevel = null;

        public static bool IsSpeedrunning { get { return isSpeedrunning; } }
        public static bool IsRestarted { get { return isRestarted; } }

        const WeaponName startWeapon = WeaponName.CHAINSAW;

        static bool isRestarted = false;
        static long levelStartTime = 0;
        static bool isSpeedrunning = false;
        static ScriptCallbacks callbacks = new ScriptCallbacks();

        private static ScriptEnvironment instance;
        public static ScriptEnvironment Instance { get { return instance; } }

        private ScriptEnvironment() { }

        /// <summary>
        /// Null until Awake has run.
        /// </summary>
        public static LevelAPI CurrentLevel { get { return instance != null ? instance.level : null; } }

        public bool IsRunSheduled { get { return isRunScheduled; } }

        [SerializeField]
        private Intermission intermission;

        LevelAPI level;

        bool isRunScheduled = false;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// A scheduled run happens on the next frame: the script runs, the level is saved, then the
        /// flag clears. The update callback is called every frame while it is set.
        /// </summary>
        void Update()
        {
            if (isRunScheduled)
            {
                RunScript();
                LevelManager.Instance.Save();
                isRunScheduled = false;
            }

            if (callbacks != null && callbacks.update != null)
                callbacks.update();
        }

        /// <summary>
        /// Nulling level and callbacks stops Update from calling into the script, and CurrentLevel
        /// then returns null.
        /// </summary>
        public void StopAllScripts()
        {
            StopLevelCoroutines();

            level = null;
            callbacks = null;

            MusicSystem.Instance.StopEvents();

            isRunScheduled = false;
        }

        /// <summary>
        /// Also stops every coroutine on GameManager, not only the script's own.
        /// </summary>
        static void StopLevelCoroutines()
        {
            instance.StopAllCoroutines();
            GameManager.Instance.StopAllCoroutines();
        }

        /// <summary>
        /// Marks the level as a gate, so the LevelAPI doesn't spawn the player.
        /// </summary>
        public void RunMenuDemoScript()
        {
            LevelManager.Instance.isGate = true;
            FirstRunLevelScript();
        }

        public void FirstRunLevelScript()
        {
            isRestarted = false;
            RunLevelScript();
        }

        /// <summary>
        /// Resets secrets, checkpoints and per-run counters before anything else, so the new
        /// LevelAPI starts clean.
        /// </summary>
        public void RunLevelScript()
        {
            secrets.Clear();
            Checkpoint.ResetCheckpoints();

            isCountingWave = false;
            killCounter = 0;
            secretsResolved = 0;
            waveCounterID = 0;

            Debug.Log("Running level: " + LevelIO.LevelName);
            Debug.Log("Package: " + LevelIO.Package.Name);
            Debug.Log("-------------------------------");

            Debug.Log("Is restarted: " + isRestarted);
            Debug.Log("Save context mode: " + SaveGame.GetContextMode().ToString());
            Debug.Log("-------------------------------");

            Debug.Log("Total kills: " + beforeCheckpointKills);
            Debug.Log("-------------------------------");

            Debug.Log("Total level time: " + Utils.FormatTime(levelStartTime));
            Debug.Log("Checkpoint time: " + Utils.FormatTime(Time.time));

            GameManager.SetWater(false);

            // The achievement fires only when the count reaches exactly 10, so once per streak of
            // restarts; a fresh start records levelStartTime and zeroes restarts.
            if (isRestarted)
            {
                ++restarts;

                if (restarts == 10)
                {
                    Steam.UserStats.UnlockAchievement("repeats");
                }
            }
            else
            {
                GameManager.Instance.ResumeCountingTime();
                levelStartTime = GameManager.Instance.ElapsedGameTime();
                restarts = 0;
            }

            // callbacks is cleared so that Update calls no stale update callback before RunScript
            // installs new ones. If LevelAPI construction throws, the run is not scheduled and all
            // scripts are stopped.
            callbacks = null;
            try
            {
                level = new LevelAPI();
                isRunScheduled = true;
            }
            catch (Exception e)
            {
                ReportError(e);
            }
            // Broadcast even when setting up the run failed.
            Utils.SendMessageToAll("OnRunLevelScript", null);
        }

        /// <summary>
        /// Clears per-playthrough state: the clock, the carried inventory and speedrun mode.
        /// </summary>
        public void FirstLevelCleanUp()
        {
            GameManager.Instance.ResetCountingTime();
            actorItemsFromPreviousLevel = null;
            isSpeedrunning = false;
        }

        public void BeginSpeedrunning()
        {
            isSpeedrunning = true;
        }

        /// <summary>
        /// Spawner connections are made before the script runs; the package script receives the
        /// LevelAPI and the new callbacks object to fill in.
        /// </summary>
        void RunScript()
        {
            try
            {
                callbacks = new ScriptCallbacks();

                Spawner.PerformConnections();

                LevelIO.Package.RunScript(LevelIO.LevelName, new object[] { level, callbacks });

                instance.StartCoroutine(DoStart());
            }
            catch (Exception e)
            {
                ReportError(e);
            }
        }

        /// <summary>
        /// Waits until the end of the frame, so start runs after everything else in that frame.
        /// </summary>
        IEnumerator DoStart()
        {
            yield return new WaitForEndOfFrame();

            if (callbacks != null && callbacks.start != null)
                callbacks.start();
        }

        /// <summary>
        /// Any script failure stops all scripts before logging the exception and its inner
        /// exception.
        /// </summary>
        void ReportError(Exception e)
        {
            StopAllScripts();

            Debug.LogError(e.ToString());
            if(e.InnerException != null)
                Debug.LogError(e.InnerException.ToString());
        }
    }
}
