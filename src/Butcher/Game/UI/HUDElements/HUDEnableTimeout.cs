/*
 * Shows its object briefly when a value changes, then hides it after timeout seconds through a
 * delayed Invoke. Events closer together than minDelayBetweenEvents are ignored. Unless
 * alwaysEnable is set, only the increases or decreases allowed by enableOnPositive and
 * enableOnNegative trigger it.
 */
using UnityEngine;
using UnityEngine.UI;
using Butcher.Game.Components;

using Object = UnityEngine.Object;

namespace Butcher.Game.UI.HUDElements {
    public class HUDEnableTimeout : HUDValue {
        [SerializeField] private float minDelayBetweenEvents;
        [SerializeField] private float timeout = 1;
        [SerializeField] private bool enableOnNegative = true;
        [SerializeField] private bool enableOnPositive = true;
        [SerializeField] private bool alwaysEnable = true;
        [SerializeField] private bool disableBeforeReEnable = true;

        /// <summary>
        /// -1 marks the absence of a previous value, so after Reset the first value can trigger the
        /// object only with alwaysEnable.
        /// </summary>
        private float oldValue = -1;
        private float lastTime = float.NegativeInfinity;

        public override void Reset() {
            gameObject.SetActive(false);
            oldValue = -1;
        }

        public override void SetValue(int index, float value) {
            // lastTime starts at negative infinity, so the first event is never throttled;
            // oldValue is still updated below when an event is throttled or rejected.
            if(Time.time < lastTime + minDelayBetweenEvents) { }
            else if(!TestSetting()) { }
            else if(alwaysEnable || oldValue != -1 && ((enableOnPositive && (value - oldValue) > 0) || (enableOnNegative && (value - oldValue) < 0))) {
                // Cancelling the pending hide restarts the timeout. Switching the object off
                // before on makes its components get OnEnable again, so HUDEnabledSound, for
                // example, replays.
                CancelInvoke("Disable");
                if(disableBeforeReEnable) gameObject.SetActive(false);
                gameObject.SetActive(true);
                Invoke("Disable", timeout);
                lastTime = Time.time;
            }

            oldValue = value;
        }

        public override void SetValue(int index, string value) {
            // The text is not parsed, and any string update counts as the value 0.
            SetValue(index, 0);
        }

        void Disable() {
            gameObject.SetActive(false);
        }
    }
}
