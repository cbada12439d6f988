/*
 * Forwards each update to the single child widget at the given index and passes the same index
 * along; an index out of range or pointing at an empty slot is ignored.
 */
using UnityEngine;

using Object = UnityEngine.Object;

namespace Butcher.Game.UI.HUDElements {
    public class HUDList : HUDValue {
        public HUDValue[] values;

        public override void SetValue(int index, float value) {
            if(index < 0 || index >= values.Length) return;
            if(values[index] != null) values[index].SetValue(index, value);
        }

        public override void SetValue(int index, string value) {
            if(index < 0 || index >= values.Length) return;
            if(values[index] != null) values[index].SetValue(index, value);
        }
    }
}
