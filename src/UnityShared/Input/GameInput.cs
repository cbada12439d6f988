/*
 * Reads keyboard, mouse and up to four gamepads through Unity's input manager, treating each
 * GameKeyCode either as a Unity key or, from JoystickAxisXPlus upward, as one direction of a named
 * axis. DetectJoysticks or LazyDetectJoysticks fills the four JoystickConfig slots and records the
 * first plugged pad, which SetupMenuNavigation then binds, together with fixed keyboard keys, into
 * the shared menu groups. Single-code queries feed the group queries, and IsConsecutivePressed
 * adds key repeat on top of IsGroupPressed. All state is static and shared, including isEnabled,
 * the combination buffer tmpCombinations and the usedCodesInFrame table that KeyCombination reads
 * and writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityShared.Input {
    public class GameInput {

        /// <summary>
        /// GetAxisName indexes this list with one name per plus/minus code pair: 20 names for the
        /// generic pad block, then 20 for each of pads 1 to 4, then the mouse wheel, so one block
        /// of names covers 40 codes, the same step as joystickAxisMappingDifference.
        /// </summary>
        static String[] gamepadAxisNames = {
            //Alles auf null
            "j_x",
            "j_y",
            "j_3",
            "j_4",
            "j_5",
            "j_6",
            "j_7",
            "j_8",
            "j_9",
            "j_10",
            "j_11",
            "j_12",
            "j_13",
            "j_14",
            "j_15",
            "j_16",
            "j_17",
            "j_18",
            "j_19",
            "j_20",
            //Spieler 1
            "j1_x",
            "j1_y",
            "j1_3",
            "j1_4",
            "j1_5",
            "j1_6",
            "j1_7",
            "j1_8",
            "j1_9",
            "j1_10",
            "j1_11",
            "j1_12",
            "j1_13",
            "j1_14",
            "j1_15",
            "j1_16",
            "j1_17",
            "j1_18",
            "j1_19",
            "j1_20",
            //Spieler 2
            "j2_x",
            "j2_y",
            "j2_3",
            "j2_4",
            "j2_5",
            "j2_6",
            "j2_7",
            "j2_8",
            "j2_9",
            "j2_10",
            "j2_11",
            "j2_12",
            "j2_13",
            "j2_14",
            "j2_15",
            "j2_16",
            "j2_17",
            "j2_18",
            "j2_19",
            "j2_20",
            //Spieler 3
            "j3_x",
            "j3_y",
            "j3_3",
            "j3_4",
            "j3_5",
            "j3_6",
            "j3_7",
            "j3_8",
            "j3_9",
            "j3_10",
            "j3_11",
            "j3_12",
            "j3_13",
            "j3_14",
            "j3_15",
            "j3_16",
            "j3_17",
            "j3_18",
            "j3_19",
            "j3_20",
            //Spieler 4
            "j4_x",
            "j4_y",
            "j4_3",
            "j4_4",
            "j4_5",
            "j4_6",
            "j4_7",
            "j4_8",
            "j4_9",
            "j4_10",
            "j4_11",
            "j4_12",
            "j4_13",
            "j4_14",
            "j4_15",
            "j4_16",
            "j4_17",
            "j4_18",
            "j4_19",
            "j4_20",
            //
            "mouse_wheel",
        };

        //KeyCode.JoystickButton0 = 330,
        //KeyCode.JoystickAxisXPlus = 430
        //KeyCode.JoystickAxis20Minus = 469
        //KeyCode.Joystick1Button0 = 350
        //KeyCode.Joystick4Axis20Minus = 629
        const GameKeyCode minGenericJoystickButton = GameKeyCode.JoystickButton0;
        const GameKeyCode maxGenericJoystickButton = GameKeyCode.JoystickButton19;
        const GameKeyCode minGenericJoystickAxis = GameKeyCode.JoystickAxisXPlus;
        const GameKeyCode maxGenericJoystickAxis = GameKeyCode.JoystickAxis20Minus;

        const GameKeyCode minJoystickButton = GameKeyCode.Joystick1Button0;
        const GameKeyCode maxJoystickButton = GameKeyCode.Joystick4Button19;
        const GameKeyCode minJoystickAxis = GameKeyCode.Joystick1AxisXPlus;
        const GameKeyCode maxJoystickAxis = GameKeyCode.Joystick4Axis20Minus;

        const GameKeyCode minAbstractPadCode = GameKeyCode.LStick;
        const GameKeyCode maxAbstractPadCode = GameKeyCode.Back;

        /// <summary>
        /// Each pad owns 40 axis codes (20 axes, plus and minus), so the axes of pad index n (0 for
        /// the first pad) start 40 * n above the first pad's.
        /// </summary>
        const int joystickAxisMappingDifference = 40; // key code offset for gamepads

        /// <summary>
        /// Each pad owns 20 button codes, so the same button on the next pad is 20 codes higher.
        /// </summary>
        const int joystickButtonMappingDifference = 20; // key code offset for gamepads

        /// <summary>
        /// Slot i matches entry i of UnityEngine.Input.GetJoystickNames; detection reloads these
        /// objects in place rather than creating new ones.
        /// </summary>
        public static JoystickConfig[] joysticks = new JoystickConfig[] {
            new JoystickConfig(0),
            new JoystickConfig(1),
            new JoystickConfig(2),
            new JoystickConfig(3),
        };

        public static int frameSwitch = 0;
        static GameKeyCode[] allKeyCodes;
        /// <summary>
        /// Indexed by (int)GameKeyCode up to maxCode; during a KeyCombination poll it holds, per
        /// code, the level of the last state that claimed it.
        /// </summary>
        public static byte[] usedCodesInFrame;
        /// <summary>
        /// When false, the key, axis and group queries return false or 0, and mousePosition keeps
        /// returning the last position read while enabled.
        /// </summary>
        public static bool isEnabled = true;

        public const float deadZone = 0.2f;
        public const GameKeyCode minJoystickCode = GameKeyCode.Joystick1Button0;
        public const GameKeyCode maxJoystickCode = GameKeyCode.Joystick4Axis20Minus;
        public const GameKeyCode maxCode = GameKeyCode.Back;
        public static GameKeyGroup menuLeft = new GameKeyGroup();
        public static GameKeyGroup menuRight = new GameKeyGroup();
        public static GameKeyGroup menuUp = new GameKeyGroup();
        public static GameKeyGroup menuDown = new GameKeyGroup();
        public static GameKeyGroup menuSubmit = new GameKeyGroup();
        public static GameKeyGroup menuCancel = new GameKeyGroup();
        public static GameKeyGroup gameQuit = new GameKeyGroup();

        static Vector2 lastMousePosition;

        /// <summary>
        /// Set to -1 when detection finds no pad; GetFirstJoystick then falls back to slot 0.
        /// </summary>
        static int firstJoystick = 0; // first available joystick

        public static bool hardwareCursorEnabled = false;
        public static bool IsHardwareCursor {
            get { return false; }
        }
        public static void SetHardwareCursorPosition(int x, int y)
        {
        }
        public static void UpdateHardwareCursor() {
        }
        public static Vector2 mousePosition {
            get {
                if(GameInput.isEnabled) {
                    var mp = UnityEngine.Input.mousePosition;
                    lastMousePosition.x = mp.x;
                    lastMousePosition.y = mp.y;
                }
                return lastMousePosition;
            }
        }
        /// <summary>
        /// Keeps the code's offset within the generic axis or button range and moves it to pad
        /// joystickNum (0 is the first pad). Example: JoystickButton0 + 3 with joystickNum 2 gives
        /// Joystick1Button0 + 3 + 2 * 20. Codes outside both generic ranges come back unchanged.
        /// </summary>
        public static GameKeyCode GetGamepadRawConcreteCode(GameKeyCode generic, int joystickNum) {
            if (generic >= minGenericJoystickAxis && generic <= maxGenericJoystickAxis) {
                return (GameKeyCode)((int)generic - (int)(minGenericJoystickAxis) + (int)minJoystickAxis + joystickAxisMappingDifference * joystickNum);
            } else if (generic >= minGenericJoystickButton && generic <= maxGenericJoystickButton) {
                return (GameKeyCode)((int)generic - (int)(minGenericJoystickButton) + (int)minJoystickButton + joystickButtonMappingDifference * joystickNum);
            }
            return generic;
        }
        /// <summary>
        /// Inverse of GetGamepadRawConcreteCode: the modulo strips the pad offset, e.g.
        /// Joystick1Button0 + 43 gives 43 % 20 = 3, so JoystickButton0 + 3, whichever pad it came
        /// from.
        /// </summary>
        public static GameKeyCode GetGamepadRawGenericCode(GameKeyCode concrete) {
            if (concrete >= minJoystickAxis && concrete <= maxJoystickAxis) {
                return (GameKeyCode)((int)minGenericJoystickAxis + (((int)concrete - (int)minJoystickAxis) % joystickAxisMappingDifference));
            } else if (concrete >= minJoystickButton && concrete <= maxJoystickButton) {
                return (GameKeyCode)((int)minGenericJoystickButton + (((int)concrete - (int)minJoystickButton) % joystickButtonMappingDifference));
            }
            return concrete;
        }
        /// <summary>
        /// firstJoystick starts at 0, so before any detection this returns slot 0 whether or not a
        /// pad is plugged.
        /// </summary>
        public static JoystickConfig GetFirstJoystick() {
            if (firstJoystick >= 0) {
                return GameInput.joysticks[firstJoystick];
            }
            return GameInput.joysticks[0]; // fallback
        }
        /// <summary>
        /// Only the first four reported names are used; an empty name marks a slot without a pad
        /// and clears its config name, and slots past the reported count keep their previous state.
        /// </summary>
        public static JoystickConfig[] DetectJoysticks() {
            var joys = UnityEngine.Input.GetJoystickNames ();
            var minCount = Mathf.Min (4, joys.Length);
            firstJoystick = -1;
            for(var i = 0; i < minCount; i++) {
                var name = joys[i];
                var config = GameInput.joysticks[i];
                if (name.Length > 0) {
                    config.Load(name);
                    // firstJoystick is reset above, so the first plugged slot is taken.
                    if (firstJoystick < 0) {
                        firstJoystick = i; // first available joystick
                    }
                } else {
                    config.name = string.Empty;
                }
            }
            return GameInput.joysticks;
        }

        /// <summary>
        /// Coroutine version of DetectJoysticks: for each slot with a name it loads the config,
        /// starts cfg.onDetect on cfg.coroutineHolder and waits for that coroutine to finish before
        /// reading the next slot, then calls cfg.onEnd. Empty slots are skipped without clearing
        /// their names.
        /// </summary>
        public static IEnumerator LazyDetectJoysticks (JoystickDetectConfig cfg)
        {
            var joys = UnityEngine.Input.GetJoystickNames ();
            var minCount = Mathf.Min (4, joys.Length);
            firstJoystick = -1;
            for (var i = 0; i < minCount; i++) {
                var name = joys [i];
                if (name.Length > 0) {
                    var config = GameInput.joysticks [i];
                    config.Load (name);
                    if (firstJoystick < 0) {
                        firstJoystick = i; // first available joystick
                    }
                    yield return cfg.coroutineHolder.StartCoroutine(cfg.onDetect (config, i));
                }
            }
            cfg.onEnd ();
        }

        public class JoystickDetectConfig {
            public MonoBehaviour coroutineHolder;
            public Func<JoystickConfig, int, IEnumerator> onDetect;
            public Action onEnd;
        }

        /// <summary>
        /// Axis codes count when their direction passes deadZone; other codes go to Unity as the
        /// KeyCode with the same numeric value.
        /// </summary>
        public static bool IsPressed(GameKeyCode keyCode, float deadZone =  GameInput.deadZone) {
            if(GameInput.isEnabled) {
                if(IsAxis(keyCode)) {
                    return GetAxis(keyCode, deadZone);
                } else {
                    return UnityEngine.Input.GetKey((KeyCode)keyCode);
                }
            }
            return false;
        }
        /// <summary>
        /// Gives the non-negative magnitude of an axis direction, with the opposite direction
        /// reading 0, or 1/0 for a key; no dead zone is applied.
        /// </summary>
        public static float GetAxisValue(GameKeyCode keyCode) {
            if(GameInput.isEnabled) { 
                if(IsAxis(keyCode)) {
                    return GetRawAxis(keyCode);
                } else {
                    return UnityEngine.Input.GetKey((KeyCode)keyCode) ? 1 : 0;
                }
            }

            return 0;
        }
        /// <summary>
        /// The strongest member wins: a held key gives 1, otherwise the largest axis magnitude; an
        /// empty group gives 0.
        /// </summary>
        public static float GetGroupAxisValue(GameKeyGroup group) {
            if(!GameInput.isEnabled)
                return 0;
            var axisMax = 0f;
            for(var i = 0; i < group.keyCodes.Length; i++ ) {
                var keyCode = group.keyCodes[i];
                if(IsAxis(keyCode)) {
                    axisMax = Mathf.Max(axisMax, GetRawAxis(keyCode));
                } else {
                    axisMax = Mathf.Max(axisMax, UnityEngine.Input.GetKey((KeyCode)keyCode) ? 1 : 0);
                }
            }
            return axisMax;
        }
        /// <summary>
        /// For axis codes this is the same level test as IsPressed, true on every frame the axis
        /// stays past the dead zone rather than only the first.
        /// </summary>
        public static bool IsDown(GameKeyCode keyCode) {
            if(GameInput.isEnabled) {
                if(IsAxis(keyCode)) {
                    return GetAxis(keyCode, deadZone);
                } else {
                    return UnityEngine.Input.GetKeyDown((KeyCode)keyCode);
                }
            }
            return false;
        }
        /// <summary>
        /// For axis codes this is true while the axis is past the dead zone, the same as IsDown,
        /// not when it is released.
        /// </summary>
        public static bool IsUp(GameKeyCode keyCode) {
            if(GameInput.isEnabled) {
                if(IsAxis(keyCode)) {
                    return GetAxis(keyCode, deadZone);
                } else {
                    return UnityEngine.Input.GetKeyUp((KeyCode)keyCode);
                }
            }
            return false;
        }

        public static bool IsGroupPressed(GameKeyGroup group, float deadZone = GameInput.deadZone) {
            if(!GameInput.isEnabled) 
                return false;
            for(var i = 0; i < group.keyCodes.Length; i++) {
                if(IsPressed(group.keyCodes[i], deadZone))
                    return true;
            }
            return false;
        }
        public static bool IsGroupUp(GameKeyGroup group) {
            if(!GameInput.isEnabled)
                return false;
            for(var i = 0; i < group.keyCodes.Length; i++) {
                if(IsUp(group.keyCodes[i]))
                    return true;
            }
            return false;
        }

        public static bool IsGroupDown(GameKeyGroup group) {
            if(!GameInput.isEnabled)
                return false;
            for(var i = 0; i < group.keyCodes.Length; i++) {
                if(IsDown(group.keyCodes[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Values at or below 0.2, every negative value included, become 0: 0.5 stays 0.5, -0.9
        /// becomes 0.
        /// </summary>
        public static float DeadZone(float axisValue) {
            return axisValue > deadZone ? axisValue : 0f;
        }

        public static string GetKeyName(GameKeyCode keyCode) {
            return keyCode.ToString();
        }
        /// <summary>
        /// Finds a held axis direction or button on pad gamepadNum (0 is the first pad) by scanning
        /// allKeyCodes from the end and returning the first code in that pad's ranges whose value
        /// exceeds 0.7 and that ignoredKeys does not mark; None if there is none.
        /// </summary>
        public static GameKeyCode GetActiveRawGamepadKey(int gamepadNum, IDictionary<GameKeyCode, bool> ignoredKeys = null) {
            var minAxis = GetGamepadRawConcreteCode(GameInput.minGenericJoystickAxis, gamepadNum);
            var maxAxis = GetGamepadRawConcreteCode(GameInput.maxGenericJoystickAxis, gamepadNum);
            var minButton = GetGamepadRawConcreteCode(GameInput.minGenericJoystickButton, gamepadNum);
            var maxButton = GetGamepadRawConcreteCode(GameInput.maxGenericJoystickButton, gamepadNum);
            for (var i = GameInput.allKeyCodes.Length - 1; i >= 0; i--) {
                var keyCode = GameInput.allKeyCodes[i];
                if ((keyCode >= minAxis && keyCode <= maxAxis) || (keyCode >= minButton && keyCode <= maxButton)) {
                    if (GameInput.GetAxisValue(keyCode) > 0.7f) {
                        var excluded = false;
                        if (ignoredKeys != null) {
                            // A key mapped to false in ignoredKeys is still returned; only a true
                            // entry excludes it.
                            ignoredKeys.TryGetValue(keyCode, out excluded);
                        }
                        if (!excluded)
                            return keyCode;
                    }
                }
            }
            return GameKeyCode.None;
        }
        /// <summary>
        /// Scans allKeyCodes in order, skipping codes from Joystick1Button0 up, and returns the
        /// first whose value exceeds 0.7, or None.
        /// </summary>
        public static GameKeyCode GetActiveKey() {
            for(var i = 0; i < GameInput.allKeyCodes.Length; i++) {
                var keyCode = GameInput.allKeyCodes[i];
                if (keyCode >= GameInput.minJoystickCode)
                    continue;
                if(GameInput.GetAxisValue(keyCode) > 0.7f)
                    return keyCode;
            }
            return GameKeyCode.None;
        }
        /// <summary>
        /// Codes already added to the combination being built; shared by GetActiveCombinations and
        /// GetGamepadCombinations and emptied only by ClearCombination.
        /// </summary>
        static Dictionary<GameKeyCode, bool> tmpCombinations = new Dictionary<GameKeyCode, bool>();
        public static void ClearCombination() {
            tmpCombinations.Clear();
        }
        /// <summary>
        /// Appends each held code below JoystickButton0 (value above 0.7) that is not yet in
        /// tmpCombinations, so repeated calls collect keys in the order first pressed. Returns true
        /// while any such code is held, even if all were already recorded, so false means all are
        /// released.
        /// </summary>
        public static bool GetActiveCombinations(List<GameKeyCode> codes) {
            var anyActive = false;
            for(var i = 0; i < GameInput.allKeyCodes.Length; i++) {
                var keyCode = GameInput.allKeyCodes[i];
                if (keyCode >= GameInput.minGenericJoystickButton)
                    continue;
                if(GameInput.GetAxisValue(keyCode) > 0.7f) {
                    if(!tmpCombinations.ContainsKey(keyCode)) {
                        codes.Add(keyCode);
                        tmpCombinations[keyCode] = true;
                    }
                    anyActive = true;
                }
            }
            return anyActive;
        }
        static Dictionary<GameKeyCode, GameKeyCode> mutuallyExclusiveKeys;
        /// <summary>
        /// Does the same for the abstract pad codes LStick to Back, reading each through every pad
        /// with a name at a 0.7 dead zone. A stick direction is skipped while its opposite is
        /// already recorded, so LStickUp and LStickDown are never both added between two
        /// ClearCombination calls.
        /// </summary>
        public static bool GetGamepadCombinations(List<GameKeyCode> codes) {
            var anyActive = false;
            for(var keyCode = minAbstractPadCode; keyCode <= maxAbstractPadCode; keyCode++) {
                for(var joyIndex = 0; joyIndex < joysticks.Length; joyIndex++) {
                    var joy = joysticks[joyIndex];
                    if(joy.name.Length > 0 && GameInput.IsPressed(joy.FromGenericPadCode(keyCode).Value, 0.7f)) {
                        if(!tmpCombinations.ContainsKey(keyCode)) {
                            if(!(mutuallyExclusiveKeys.ContainsKey(keyCode) && tmpCombinations.ContainsKey(mutuallyExclusiveKeys[keyCode]))) {
                                codes.Add(keyCode);
                                tmpCombinations[keyCode] = true;
                            }
                        }
                        anyActive = true;
                    }
                }
            }
            return anyActive;
        }
        
        //Menu navigation
        public static void SetupMenuNavigation(JoystickConfig preferred = null) {
            // Without preferred the first detected pad is used. Only the keyCodes arrays are
            // replaced and the group objects stay, so holders of menuLeft and the other groups see
            // the new bindings.
            var useJoy = preferred == null ? GetFirstJoystick() : preferred;
            menuLeft.keyCodes = new GameKeyCode [] {
                GameKeyCode.LeftArrow,
                GameKeyCode.A,
                useJoy.dPadLeft.Value,
                useJoy.leftStickLeft.Value,
            };
            menuRight.keyCodes = new GameKeyCode [] {
                GameKeyCode.RightArrow,
                GameKeyCode.D,
                useJoy.dPadRight.Value,
                useJoy.leftStickRight.Value
            };
            menuUp.keyCodes = new GameKeyCode [] {
                GameKeyCode.UpArrow,
                GameKeyCode.W,
                useJoy.dPadUp.Value,
                useJoy.leftStickUp.Value
            };
            menuDown.keyCodes = new GameKeyCode [] {
                GameKeyCode.DownArrow,
                GameKeyCode.S,
                useJoy.dPadDown.Value,
                useJoy.leftStickDown.Value
            };
            menuSubmit.keyCodes = new GameKeyCode [] {
                GameKeyCode.Return,
                GameKeyCode.Space,
                GameKeyCode.KeypadEnter,
                useJoy.a.Value
            };
            menuCancel.keyCodes = new GameKeyCode [] {
                GameKeyCode.Escape,
                useJoy.b.Value
            };
            gameQuit.keyCodes = new GameKeyCode [] {
                GameKeyCode.Escape,
                useJoy.start.Value
            };
        }
        public static void SetupMenuNavigationNoGamepad (JoystickConfig preferred = null)
        {
            menuLeft.keyCodes = new GameKeyCode [] {
                GameKeyCode.LeftArrow,
                GameKeyCode.A
            };
            menuRight.keyCodes = new GameKeyCode [] {
                GameKeyCode.RightArrow,
                GameKeyCode.D
            };
            menuUp.keyCodes = new GameKeyCode [] {
                GameKeyCode.UpArrow,
                GameKeyCode.W
            };
            menuDown.keyCodes = new GameKeyCode [] {
                GameKeyCode.DownArrow,
                GameKeyCode.S
            };
            menuSubmit.keyCodes = new GameKeyCode [] {
                GameKeyCode.Return,
                GameKeyCode.Space,
                GameKeyCode.KeypadEnter,
            };
            menuCancel.keyCodes = new GameKeyCode [] {
                GameKeyCode.Escape,
            };
            gameQuit.keyCodes = new GameKeyCode [] {
                GameKeyCode.Escape,
            };
        }
        /// <summary>
        /// Every code at or above JoystickAxisXPlus counts as an axis and is read by name, so the
        /// order of GameKeyCode values decides which codes reach UnityEngine.Input.GetKey.
        /// </summary>
        public static bool IsAxis(GameKeyCode keyCode) {
            return keyCode >= GameInput.minGenericJoystickAxis;
        }
        /// <summary>
        /// Plus codes need a raw value above deadZone, minus codes one below -deadZone; with 0.2, a
        /// raw -0.5 makes the minus code true and the plus code false.
        /// </summary>
        static bool GetAxis(GameKeyCode keyCode, float deadZone =  GameInput.deadZone) {
            var name = GetAxisName(keyCode);
            if(IsAxisPlus(keyCode)) {
                return UnityEngine.Input.GetAxisRaw(name) > deadZone;
            } else {
                return UnityEngine.Input.GetAxisRaw(name) < -deadZone;
            }
        }
        /// <summary>
        /// Clamps to the code's direction: a raw -0.5 gives 0 for the plus code and 0.5 for the
        /// minus code.
        /// </summary>
        static float GetRawAxis(GameKeyCode keyCode) {
            var name = GetAxisName(keyCode);
            if(IsAxisPlus(keyCode)) {
                return Mathf.Max(0, UnityEngine.Input.GetAxisRaw(name));
            } else {
                return Mathf.Max(0, -UnityEngine.Input.GetAxisRaw(name));
            }
        }

        static string GetAxisName(GameKeyCode keyCode) {
            // Two codes per axis, so the offset from JoystickAxisXPlus halved is the name index:
            // JoystickAxisXPlus + 3 gives 1, the second name.
            int virtualCodeId = ((int)keyCode - (int)GameKeyCode.JoystickAxisXPlus) >> 1;
            return gamepadAxisNames[virtualCodeId];
        }

        public static bool IsAxisPlus(GameKeyCode keyCode) {
            // Even values are plus, odd values minus; this agrees with GetAxisName's pairing only
            // while JoystickAxisXPlus has an even value.
            return ((int)keyCode & 1) == 0;
        }

        public static void Update() {
            UpdateHardwareCursor();
        }
        
        static GameInput() {
            GameInput.allKeyCodes = EnumExt.GetValues<GameKeyCode>();
            // One byte per code from 0 to maxCode, so any GameKeyCode up to Back can index it.
            GameInput.usedCodesInFrame = new byte[(int)GameInput.maxCode + 1];
            mutuallyExclusiveKeys = new Dictionary<GameKeyCode, GameKeyCode>() {
                {GameKeyCode.LStickUp, GameKeyCode.LStickDown},
                {GameKeyCode.LStickDown, GameKeyCode.LStickUp},
                {GameKeyCode.LStickLeft, GameKeyCode.LStickRight},
                {GameKeyCode.LStickRight, GameKeyCode.LStickLeft},
                {GameKeyCode.RStickUp, GameKeyCode.RStickDown},
                {GameKeyCode.RStickDown, GameKeyCode.RStickUp},
                {GameKeyCode.RStickLeft, GameKeyCode.RStickRight},
                {GameKeyCode.RStickRight, GameKeyCode.RStickLeft},
            };
        }


        static GameKeyGroup lastPressedGroup = null;

        static int buttonCooldown = 0;

        /// <summary>
        /// Key repeat counted in calls: a fresh press returns true, then false for the next 30
        /// calls, then true every 7th call while held, e.g. true on calls 1, 32, 39, 46. One timer
        /// serves all groups, and a group pressed while a different tracked group is still held
        /// returns false until that one is released.
        /// </summary>
        public static bool IsConsecutivePressed(GameKeyGroup pressedGroup, float deadZone = GameInput.deadZone) {
            if(GameInput.IsGroupPressed(pressedGroup, deadZone)) {
                if (lastPressedGroup != pressedGroup) {
                    if (lastPressedGroup != null && IsGroupPressed(lastPressedGroup, deadZone)) {
                        //First overlaying key stays valid
                        return false;
                    }
                    // Switching to a new group clears the timer and lastPressedGroup, so the
                    // branch below treats it as a first press with the long delay.
                    buttonCooldown = 0;
                    lastPressedGroup = null;
                }
                if (buttonCooldown > 0) {
                    buttonCooldown --;
                } else {
                    //Timeout
                    if (lastPressedGroup != pressedGroup) {
                        //initial longer delay if key pressed
                        buttonCooldown = 30;
                    } else
                        //consecutive pressing
                        buttonCooldown = 6;
                    lastPressedGroup = pressedGroup;
                    return true;
                }

            } else {
                // Only releasing the tracked group resets it; releasing another group leaves the
                // tracked one's repeat state as it is.
                if (lastPressedGroup == pressedGroup)
                    lastPressedGroup = null;
            }
            return false;
        }




    }
}
