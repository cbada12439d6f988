/*
 * Shows or hides its own GameObject through a configurable comparison of the incoming value
 * against one or two thresholds. TestCondition first requires the base class's TestSetting to
 * pass. When canDisableOnDifficulty is set, the story difficulty must also be below
 * disableOndifficulty; only then is enableCondition evaluated. With valueFromIndex the comparison
 * applies to the index instead, and the value only decides on or off.
 */
using Butcher.Game.Components;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Common;

using Object = UnityEngine.Object;

namespace Butcher.Game.UI.HUDElements {
    public class HUDEnableObject : HUDValue {
        public enum Comparison {
            EQUAL,
            LESS,
            GREATER,
            LEQUAL,
            GEQUAL,
            NEQUAL,
            RANGE_BETWEEN,
            RANGE_OUTSIDE,
            RANGE_BETWEEN_EQ,
            RANGE_OUTSIDE_EQ
        }

        [SerializeField] private Comparison enableCondition;
        [SerializeField] private float enableOnValue = 1;
        [SerializeField] private float enableOnValue2 = 1;
        [SerializeField] private bool canDisableOnDifficulty;
        [SerializeField] private Difficulty disableOndifficulty = Difficulty.IMPOSSIBLE;
        [SerializeField] private bool valueFromIndex;
        /// <summary>
        /// When set, Reset hides the object at the start of a level; otherwise Reset leaves it as
        /// it is.
        /// </summary>
        [SerializeField] private bool startDisabled;

        public override void Reset() {
            if(startDisabled) gameObject.SetActive(false);
        }

        void UpdateVal(float value) {
            gameObject.SetActive(TestCondition(value));
        }

        public override void SetValue(int index, float value) {
            if(valueFromIndex) {
                // Example: with EQUAL and enableOnValue 2, SetValue(2, 1) shows the object,
                // SetValue(2, 0) hides it, and SetValue(3, 1) hides it.
                if(TestCondition(index)) gameObject.SetActive(value != 0);
                else gameObject.SetActive(false);
            } else UpdateVal(value);
        }

        public override void SetValue(int index, string value) {
            int val;
            if(int.TryParse(value, out val)) {
                SetValue(index, val);
            }
        }

        private bool TestCondition(float value) {
            if(!TestSetting()) return false;
            // Enum members are compared by their declared order, so every difficulty from
            // disableOndifficulty upward hides the object.
            if(canDisableOnDifficulty && SaveGame.saveData.storyDifficulty >= disableOndifficulty) return false;

            switch(enableCondition) {
                case Comparison.LESS:
                    return value < enableOnValue;

                case Comparison.GREATER:
                    return value > enableOnValue;

                case Comparison.LEQUAL:
                    return value <= enableOnValue;

                case Comparison.GEQUAL:
                    return value >= enableOnValue;

                case Comparison.NEQUAL:
                    return value != enableOnValue;

                // The plain range cases exclude both bounds and the _EQ cases include them: with
                // bounds 10 and 20, a value of 10 fails RANGE_BETWEEN but passes RANGE_BETWEEN_EQ,
                // and it passes RANGE_OUTSIDE_EQ but not RANGE_OUTSIDE.
                case Comparison.RANGE_BETWEEN:
                    return value > enableOnValue && value < enableOnValue2;

                case Comparison.RANGE_BETWEEN_EQ:
                    return value >= enableOnValue && value <= enableOnValue2;

                case Comparison.RANGE_OUTSIDE:
                    return value < enableOnValue || value > enableOnValue2;

                case Comparison.RANGE_OUTSIDE_EQ:
                    return value <= enableOnValue || value >= enableOnValue2;

                // EQUAL lands here, and the check is exact float equality.
                default:
                    return enableOnValue == value;
            }
        }
    }
}
