/*
 * Keeps at most one child widget on. Each SetValue first sends 0 to the previously chosen child,
 * then forwards the value to the child at the given index. An out-of-range index only clears the
 * selection, and an OnHUDDisable message sends 0 to every child.
 */
using UnityEngine;

using Object = UnityEngine.Object;

namespace Butcher.Game.UI.HUDElements {
    public class HUDEnableList : HUDValue {
        public HUDValue[] values;

        private int enabledElement = -1;

        void OnHUDDisable() {
            enabledElement = -1;
            // Each child receives its own position as the index.
            for(int i = 0; i < values.Length; i++) if(values[i]) values[i].SetValue(i, 0);
        }

        public override void SetValue(int index, float value) {
            if(enabledElement >= 0 && values[enabledElement]) values[enabledElement].SetValue(enabledElement, 0);

            if(index < 0 || index >= values.Length) {
                enabledElement = -1;
                return;
            }
            if(values[index] != null) values[index].SetValue(index, value);
            enabledElement = index;
        }

        public override void SetValue(int index, string value) {
            int val;
            if(int.TryParse(value, out val)) {
                SetValue(index, val);
            }
        }
    }
}
