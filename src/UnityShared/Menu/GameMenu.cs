/*
 * Runs a menu canvas: showing and hiding it, switching between mouse and keyboard or gamepad
 * control, and running coroutines that capture key bindings. ShowNoEvents stores the instance in
 * the static current, and every static member reaches the menu through it, so Show or ShowNoEvents
 * must run before any of them. Each popup or probe coroutine calls LockMenu first and UnlockMenu
 * when done; in between, the raycaster, UI navigation and back-key handling are off and Update
 * does nothing. Update otherwise turns the raycaster off on directional menu input and back on
 * when the mouse moves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityShared.IO;
using UnityShared.Input;

namespace UnityShared.Menu
{
    public class GameMenu : MonoBehaviour
    {

        /// <summary>
        /// When true, LateUpdate sets this object's x and y to the main camera's each frame and
        /// keeps its own z.
        /// </summary>
        [SerializeField]
        private bool setPositionToCamera = true;

        /// <summary>
        /// Off while keys or a gamepad drive the menu, on once the mouse moves, so pointer hover
        /// only applies when the mouse is in use.
        /// </summary>
        private GraphicRaycaster raycaster;

        /// <summary>
        /// Mouse position at the last check; Update compares against it to detect movement.
        /// </summary>
        private Vector3 oldMousePos;

        private SubMenu subMenu;

        [SerializeField]
        private MenuRunner menuRunner;

        [SerializeField]
        private ProbeKeyPanel probeKey;

        [SerializeField]
        private JoystickDetectPanel ignoreInputWindow;

        /// <summary>
        /// Menu most recently shown; every static member goes through it.
        /// </summary>
        private static GameMenu current;

        /// <summary>
        /// Holds one saved value, not a stack, so each LockMenu should be matched by UnlockMenu
        /// before the next LockMenu.
        /// </summary>
        private static bool oldRaycasterState;

        public static SubMenu MainMenu
        {
            get { return current.subMenu; }
        }

        /// <summary>
        /// Taken from EventSystem.current in Awake; LockMenu and UnlockMenu toggle its navigation
        /// events.
        /// </summary>
        public static EventSystem eventSystem = null;

        /// <summary>
        /// While true, Update returns at once, so input can't turn the raycaster back on during a
        /// probe or popup.
        /// </summary>
        private bool lockMenu = false;

        private void Awake()
        {
            raycaster = GetComponent<GraphicRaycaster>();
            eventSystem = EventSystem.current;
        }

        #region Show,Hide & Settings stuff

        public void Show()
        {
            Show(null);
        }

        public void Show(object data)
        {
            // ShowNoEvents runs first so subMenu is already set when it is handed to menuRunner.
            ShowNoEvents();
            menuRunner.OnShow(subMenu, data);
        }

        public void ShowNoEvents()
        {
            current = this;

            gameObject.SetActive(true);
            subMenu = GetComponent<SubMenu>();

            // The position is stored here so that only mouse movement after showing turns the
            // raycaster on.
            oldMousePos = UnityEngine.Input.mousePosition;

            raycaster.enabled = false;
        }

        public Coroutine ShowPopup(GameObject obj, IEnumerator subCoroutine)
        {
            return StartCoroutine(ShowPopupCoroutine(obj, subCoroutine));
        }

        /// <summary>
        /// The menu stays locked while obj is visible and subCoroutine runs; obj is hidden and the
        /// menu unlocked only after subCoroutine finishes.
        /// </summary>
        private IEnumerator ShowPopupCoroutine(GameObject obj, IEnumerator subCoroutine)
        {
            LockMenu();
            obj.SetActive(true);
            yield return StartCoroutine(subCoroutine);
            obj.SetActive(false);
            UnlockMenu();
        }

        /// <summary>
        /// Cancelling uses the menuCancel group, and keys are gathered with
        /// GameInput.GetActiveCombinations.
        /// </summary>
        public static Coroutine ProbeKey(string actionName, ISetting setting)
        {
            return current.StartCoroutine(
                current.ProbeKeyCoroutine(actionName, setting, true, GameInput.GetActiveCombinations));
        }

        /// <summary>
        /// Cancelling uses the Escape key, and keys are gathered with
        /// GameInput.GetGamepadCombinations.
        /// </summary>
        public static Coroutine ProbeGamepadKey(string actionName, ISetting setting)
        {
            return current.StartCoroutine(
                current.ProbeKeyCoroutine(actionName, setting, false, GameInput.GetGamepadCombinations));
        }

        private IEnumerator ProbeKeyCoroutine(string actionName, ISetting setting, bool menuEscape, System.Func<List<GameKeyCode>, bool> probeKeyFunc)
        {
            LockMenu();
            GameKeyGroup probedKey = new GameKeyGroup(new GameKeyCode[0]);
            probeKey.Show(actionName);
            probeKey.UpdateCombination(string.Empty);
            // Waits until no key is held, so the key that started the probe isn't recorded as part
            // of the binding.
            while (GameInput.GetActiveKey() != GameKeyCode.None)
            {
                yield return null;
            }
            GameInput.ClearCombination();
            List<GameKeyCode> combination = new List<GameKeyCode>();

            int oldLength = combination.Count;
            bool cancelled = false;
            // probeKeyFunc gets the list each frame and is the only code here that adds to it; the
            // loop ends when it returns false with at least one key in the list, or on cancel.
            while (probeKeyFunc(combination) || combination.Count == 0)
            {
                if ((!menuEscape && GameInput.IsDown(GameKeyCode.Escape)) || (menuEscape && GameInput.IsGroupDown(GameInput.menuCancel)))
                {
                    cancelled = true;
                    break;
                }
                // The label is rebuilt only when the key count changes; for example two keys show
                // as "first+second".
                if (oldLength != combination.Count)
                {
                    string[] temps = new string[combination.Count];

                    for (int i = 0; i < temps.Length; i++)
                    {
                        temps[i] = combination[i].ToFriendlyString();
                    }

                    probeKey.UpdateCombination(string.Join("+", temps));
                    oldLength = combination.Count;
                }
                yield return null;
            }

            // The panel is hidden and the menu unlocked on both cancel and success; the setting is
            // written only when not cancelled.
            probeKey.Hide();
            UnlockMenu();
            if (!cancelled)
            {
                probedKey.keyCodes = combination.ToArray();
                setting.BoxedValue = probedKey;
            }
        }

        /// <summary>
        /// setting.Number selects which joystick is read.
        /// </summary>
        public static Coroutine ProbeRawGamepadKey(string actionName, JoystickConfig.JoyMapping setting)
        {
            return current.StartCoroutine(current.ProbeJoystickConfigKeyCoroutine(actionName, setting.Number, setting));
        }

        /// <summary>
        /// Three phases follow: wait until no raw key is held, wait for a press, then wait for its
        /// release. In each phase, holding Escape breaks out of the loop.
        /// </summary>
        private IEnumerator ProbeJoystickConfigKeyCoroutine(string actionName, int num, ISetting setting)
        {
            LockMenu();
            probeKey.Show(actionName);
            probeKey.UpdateCombination(string.Empty);

            // This joystick's ignored-input map is passed to every raw key read.
            var ignoredKeys = GameInput.joysticks[num].ignoredInput.map;

            bool esc = false;
            while (GameInput.GetActiveRawGamepadKey(num, ignoredKeys) != GameKeyCode.None)
            {
                esc = GameInput.IsPressed(GameKeyCode.Escape, 0.2f);
                if (esc)
                {
                    break;
                }
                yield return null;
            }

            GameKeyCode probedKey;
            // The first non-None key read here is the one stored in the setting.
            while ((probedKey = GameInput.GetActiveRawGamepadKey(num, ignoredKeys)) == GameKeyCode.None)
            {
                esc = GameInput.IsPressed(GameKeyCode.Escape, 0.2f);
                if (esc)
                {
                    break;
                }
                yield return null;
            }

            // Waiting for release means the captured key is no longer held when menu input
            // resumes.
            while (GameInput.GetActiveRawGamepadKey(num, ignoredKeys) != GameKeyCode.None)
            {
                esc = GameInput.IsPressed(GameKeyCode.Escape, 0.2f);
                if (esc)
                {
                    break;
                }
                yield return null;
            }

            probeKey.Hide();
            UnlockMenu();
            // Only the Escape result from the last phase decides whether the setting is written.
            if (!esc)
            {
                setting.BoxedValue = probedKey;
            }
        }

        public static Coroutine ProbeIgnoredJoystickKeys(JoystickConfig cfg)
        {
            return current.StartCoroutine(current.ProbeIgnoredJoystickKeysCoroutine(cfg));
        }

        /// <summary>
        /// After Return is pressed and released, the ignored map is cleared and rebuilt from every
        /// raw input active at that moment. The result is saved after a second Return press and
        /// release.
        /// </summary>
        private IEnumerator ProbeIgnoredJoystickKeysCoroutine(JoystickConfig cfg)
        {
            LockMenu();
            ignoreInputWindow.Show(cfg.name, cfg.Number);
            yield return  StartCoroutine(WaitForKey(GameKeyCode.Return));
            cfg.ignoredInput.map.Clear();
            GameKeyCode probedKey;
            // The map read so far is passed to each read, and each new key is added to it. The
            // loop runs one frame per new key and ends when no key outside the map is active.
            while ((probedKey = GameInput.GetActiveRawGamepadKey(cfg.Number, cfg.ignoredInput.map)) != GameKeyCode.None)
            {
                cfg.ignoredInput.map.Add(probedKey, true);
                yield return null;
            }

            while (GameInput.GetActiveRawGamepadKey(cfg.Number, cfg.ignoredInput.map) != GameKeyCode.None)
            {
                yield return null;
            }
            ignoreInputWindow.ShowConfirmation();
            yield return StartCoroutine(WaitForKey(GameKeyCode.Return));
            ignoreInputWindow.Hide();
            UnlockMenu();
            cfg.Save();
        }

        /// <summary>
        /// Waits for a full release, press and release, so a key already held on entry doesn't
        /// count as the press.
        /// </summary>
        private IEnumerator WaitForKey(GameKeyCode keyCode)
        {
            while (GameInput.IsPressed(keyCode, 0.2f))
            {
                yield return null;
            }
            while (!GameInput.IsPressed(keyCode, 0.2f))
            {
                yield return null;
            }
            while (GameInput.IsPressed(keyCode, 0.2f))
            {
                yield return null;
            }
        }

        /// <summary>
        /// Saves the raycaster state before turning it off, so UnlockMenu can restore it.
        /// </summary>
        public static void LockMenu()
        {
            oldRaycasterState = current.raycaster.enabled;
            current.raycaster.enabled = false;
            eventSystem.sendNavigationEvents = false;
            SubMenu.allowBackWithKey = false;
            current.lockMenu = true;
        }

        public static void UnlockMenu()
        {
            // Restores the saved state rather than always enabling it, since keyboard use may have
            // turned it off before the lock.
            current.raycaster.enabled = oldRaycasterState;
            eventSystem.sendNavigationEvents = true;
            SubMenu.allowBackWithKey = true;
            current.lockMenu = false;
        }

        public static bool IsRaycasterEnabled()
        {
            return current.raycaster.enabled;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            menuRunner.OnHide();
        }

        #endregion

        #region GameMenu update

        private void Update()
        {
            if (lockMenu)
            {
                return;
            }
           
            if (GameInput.IsGroupPressed(GameInput.menuLeft, 0.2f) ||
                GameInput.IsGroupPressed(GameInput.menuRight, 0.2f) ||
                GameInput.IsGroupPressed(GameInput.menuUp, 0.2f) ||
                GameInput.IsGroupPressed(GameInput.menuDown, 0.2f))
            {
                // Directional menu input turns off pointer raycasts, so a still cursor doesn't
                // keep hovering items while keys or a gamepad move the selection.
                raycaster.enabled = false;
            }

            // Any mouse movement (squared distance above zero) turns pointer input back on.
            // Because this check comes second, the mouse wins when both happen in one frame.
            if ((UnityEngine.Input.mousePosition - oldMousePos).sqrMagnitude > 0)
            {
                raycaster.enabled = true;
                oldMousePos = UnityEngine.Input.mousePosition;
            }
        }

        private void LateUpdate()
        {
            if (setPositionToCamera)
            {
                Vector3 camPos = Camera.main.transform.position;
                transform.position = new Vector3(camPos.x, camPos.y, transform.position.z);
            }
        }

        #endregion
    }
}
