/*
 * Activates exactly one of several child objects, chosen by the value cast to an int. The index
 * argument is ignored.
 */
using UnityEngine;

using Object = UnityEngine.Object;

namespace Butcher.Game.UI.HUDElements {
    public class HUDGameObjectVariants : HUDValue {
        [SerializeField] private GameObject[] parts;

        void UpdateVal(float value) {
            // The cast truncates toward zero, so 2.9 selects part 2 and -0.5 selects part 0; a
            // value outside the array keeps the current selection.
            int val = (int)value;
            if(val < 0 || val >= parts.Length) return;

            for(int i = 0; i < parts.Length; i++) parts[i].SetActive(false);
            parts[val].SetActive(true);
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
