/*
 * Resizes a UI rectangle's width in proportion to a value, for example as a health bar. Awake
 * takes the authored width minus the fixed alwaysAdd part as the full-scale length, and each
 * update maps value/maxValue onto that length, clamps it, then adds alwaysAdd back.
 */
using UnityEngine;

namespace Butcher.Game.UI.HUDElements {
    public class HUDBarValue : HUDValue {
        public int alwaysAdd;
        public int maxValue = 100;

        private RectTransform rectTransform;

        private int maxSize;

        void Awake() {
            rectTransform = GetComponent<RectTransform>();
            maxSize = (int)rectTransform.sizeDelta.x - alwaysAdd;
        }

        /// <summary>
        /// Example: an authored width of 110 with alwaysAdd 10 gives maxSize 100; with maxValue
        /// 100, value 45 yields width 55, value 150 clamps to 110 and value -5 clamps to 10. The
        /// index is ignored.
        /// </summary>
        void UpdateVal(float value) {
            rectTransform.sizeDelta = new Vector2(
                Mathf.Clamp(Mathf.RoundToInt((float)maxSize * value / (float)maxValue), 0, maxSize) + alwaysAdd,
                rectTransform.sizeDelta.y);
        }

        public override void SetValue(int index, float value) {
            UpdateVal(value);
        }

        public override void SetValue(int index, string value) {
            int val;
            if(int.TryParse(value, out val)) {
                UpdateVal(val);
            }
        }
    }
}
