/*
 * Tints a set of UI graphics according to the threshold band a value falls into. FindThreshold is
 * public, and HUDInventoryItemList reuses it for its own coloring.
 */
using System;
using Butcher.Game.Components;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Sound;

namespace Butcher.Game.UI.HUDElements {
    public class HUDColor : HUDValue {
        [Serializable]
        public class ColorLevel {
            public float level;
            public Color color;
        }

        [SerializeField] private ColorLevel[] levels;
        [SerializeField] private Graphic[] coloredGraphics;

        void UpdateVal(float value) {
            var level = FindThreshold(value);
            if(level != null) {
                for(int i = 0; i < coloredGraphics.Length; i++) coloredGraphics[i].color = level.color;
            }
        }

        /// <summary>
        /// Scans every level and keeps the last one whose level is at or below value; with levels
        /// in ascending order this is the highest band reached, so for 0, 30 and 70 a value of 50
        /// picks 30. If the value is below every level it returns null, and UpdateVal then leaves
        /// the colors as they were.
        /// </summary>
        public ColorLevel FindThreshold(float value) {
            ColorLevel result = null;
            for(int i = 0; i < levels.Length; i++) {
                var lev = levels[i];
                if(value >= lev.level) {
                    result = lev;
                }
            }
            return result;
        }

        public override void SetValue(int index, float value) {
            UpdateVal(value);
        }

        public override void SetValue(int index, string value) {
            float val;
            if(float.TryParse(value, out val)) {
                SetValue(index, val);
            }
        }
    }
}
