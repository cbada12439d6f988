/*
 * Collects HUD widgets (HUDValue components) under named fields so game code can push numbers or
 * strings to them by field name, and also drives timed text messages, a timer and the face mode.
 * In Awake each HUD registers itself in a static table by hudName and folds its serialized entries
 * into a name-to-list map. Later calls to UpdateValue, UpdateAllValues and the message methods fan
 * out through that map to every widget listed under the field. Enable and Disable toggle the whole
 * object, record whether it was switched off on purpose, and broadcast OnHUDEnable or OnHUDDisable
 * to each value so widgets can react. HideAll and RestoreAll use that record to hide every HUD for
 * a while and then bring back only those not disabled.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Butcher.Game.UI.HUDElements;
using UnityShared.Common;

namespace Butcher.Game.UI {
    public class HUD : MonoBehaviour {
        [System.Serializable]
        public class HUDEntry {
            public string fieldName;
            public HUDValue[] values;
        }


        public string hudName = "default";
        public bool initEnabled = true;

        [SerializeField] private UnityEngine.UI.Text timer;

        [SerializeField] private HUDFace face;

        public HUDEntry[] entries;
        public HUDMessages messageBox;
        public HUDMessages largeMessageBox;

        private Dictionary<string, List<HUDValue>> entriesMap = new Dictionary<string, List<HUDValue>>();

        /// <summary>
        /// Shared by all HUD instances, filled in Awake and read by Get, HideAll and RestoreAll; a
        /// later HUD with the same hudName replaces the earlier one.
        /// </summary>
        private static Dictionary<string, HUD> huds = new Dictionary<string, HUD>();

        /// <summary>
        /// Set only by Disable and cleared by Enable; HideAll leaves it alone so RestoreAll can
        /// tell a deliberate disable from the temporary hide.
        /// </summary>
        private bool isDisabled;

        public HUDValue hurtNoise;
        public HUDValue lowHPWarning;

        /// <summary>
        /// Returns null for a name that was never registered, including the empty name, which Awake
        /// skips.
        /// </summary>
        public static HUD Get(string name) {
            if(huds.ContainsKey(name)) return huds[name];
            return null;
        }

        public static void HideAll() {
            foreach(var hud in huds.Values) {
                hud.gameObject.SetActive(false);
            }
        }
        public static void RestoreAll() {
            foreach(var hud in huds.Values) {
                hud.gameObject.SetActive(!hud.isDisabled);
            }
        }

        public void SetTimerEnabled(bool e) {
            if(timer != null) timer.gameObject.SetActive(e);
        }

        public void UpdateTimer(long newTime) {
            timer.text = Utils.FormatTimeScore(newTime);
        }

        void Awake() {
            if(hudName.Length > 0) huds[hudName] = this;

            for(int i = 0; i < entries.Length; i++) {
                var entry = entries[i];
                // Rows with a repeated fieldName append to the existing list, so one UpdateValue
                // call reaches the widgets of all those rows.
                if(!entriesMap.ContainsKey(entry.fieldName)) {
                    entriesMap[entry.fieldName] = new List<HUDValue>();
                }

                entriesMap[entry.fieldName].AddRange(entry.values);
            }
        }

        /// <summary>
        /// Private and not called here, so it runs only when invoked by name, for example through
        /// SendMessage; it applies initEnabled.
        /// </summary>
        private void OnLoadLevel() {
            if(initEnabled) {
                Enable();
            } else {
                Disable();
            }
        }

        public void Enable() {
            // Every Enable hides the timer, so a caller that wants the timer shown must call
            // SetTimerEnabled(true) after Enable.
            SetTimerEnabled(false);

            gameObject.SetActive(true);
            isDisabled = false;

            SendMessageToValues("OnHUDEnable");
        }

        public void Disable() {
            gameObject.SetActive(false);
            isDisabled = true;

            SendMessageToValues("OnHUDDisable");
        }

        /// <summary>
        /// Walks the serialized rows rather than entriesMap; DontRequireReceiver lets widgets
        /// without a handler for msg be skipped without error.
        /// </summary>
        void SendMessageToValues(string msg) {
            for(int i = 0; i < entries.Length; i++) {
                var entry = entries[i];
                foreach(var value in entry.values) {
                    value.SendMessage(msg, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        /// <summary>
        /// Like OnLoadLevel, this runs only when invoked by name; it calls Reset on every widget so
        /// each can clear its per-level state, such as the previous value some widgets compare
        /// against.
        /// </summary>
        private void OnRunLevelScript() {
            for(int i = 0; i < entries.Length; i++) {
                var entry = entries[i];
                for(int j = 0; j < entry.values.Length; j++) {
                    entry.values[j].Reset();
                }
            }
        }

        public void UpdateValue(string fieldName, float value) {
            UpdateValue(fieldName, 0, value);
        }
        public void UpdateValue(string fieldName, string value) {
            UpdateValue(fieldName, 0, value);
        }
        /// <summary>
        /// An unknown field name is ignored; otherwise every widget under the field gets the same
        /// index and value, and each widget decides what the index means.
        /// </summary>
        public void UpdateValue(string fieldName, int index, float value) {
            List<HUDValue> entries = null;
            if(!entriesMap.TryGetValue(fieldName, out entries)) return;

            for(int i = 0; i < entries.Count; i++) {
                var entry = entries[i];
                entry.SetValue(index, value);
            }
        }

        /// <summary>
        /// Sends values[j] with index j to each widget, so (5, 10) becomes SetValue(0, 5) and then
        /// SetValue(1, 10) on every widget of the field; an empty params array changes nothing.
        /// </summary>
        public void UpdateAllValues(string fieldName, params float[] values) {
            List<HUDValue> entries = null;
            if(!entriesMap.TryGetValue(fieldName, out entries)) return;

            for(int i = 0; i < entries.Count; i++) {
                var entry = entries[i];
                for(int j = 0; j < values.Length; j++) {
                    entry.SetValue(j, values[j]);
                }
            }
        }

        public void UpdateValue(string fieldName, int index, string value) {
            List<HUDValue> entries = null;
            if(!entriesMap.TryGetValue(fieldName, out entries)) return;

            for(int i = 0; i < entries.Count; i++) {
                var entry = entries[i];
                entry.SetValue(index, value);
            }
        }

        /// <summary>
        /// The small box defaults to 4 seconds and the large one to 1 second (see SetLargeMessage);
        /// if the box is not assigned, the call does nothing.
        /// </summary>
        public void SetMessage(string message) {
            SetMessage(message, 4);
        }
        public void SetMessage(string message, float timeout) {
            if(messageBox != null) messageBox.SetMessage(message, timeout);
        }

        public void SetLargeMessage(string message) {
            SetLargeMessage(message, 1);
        }

        public void SetLargeMessage(string message, float timeout) {
            if(largeMessageBox != null) largeMessageBox.SetMessage(message, timeout);
        }

        public void SetFaceMode(HUDFace.FaceMode mode) {
            if(face != null) face.SetMode(mode);
        }
    }
}
