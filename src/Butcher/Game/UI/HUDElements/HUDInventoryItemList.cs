/*
 * Routes inventory counts to the widgets configured for each InventoryItem, treating the incoming
 * index as the item. Awake groups the config rows by item and caches each widget's Graphic.
 * SetValue forwards the value to every widget of that item. Where applyColor is set, it also tints
 * the widget's graphic with the band the shared HUDColor finds for the value.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Butcher.Game.Components;

using Object = UnityEngine.Object;

namespace Butcher.Game.UI.HUDElements {
    public class HUDInventoryItemList : HUDValue {
        /// <summary>
        /// Runtime form of a config row, holding the Graphic that Awake looks up once.
        /// </summary>
        private class Entry {
            public HUDValue value;
            public bool applyColor;
            public Graphic graphic;
        }
        [System.Serializable]
        public class InventoryItemConfig {
            public InventoryItem item;
            public HUDValue value;
            public bool applyColor;
        }

        [SerializeField] private InventoryItemConfig[] config;
        [SerializeField] private HUDColor color;

        private Dictionary<InventoryItem, List<Entry>> itemToValue = new Dictionary<InventoryItem, List<Entry>>();

        void Awake() {
            for(int i = 0; i < config.Length; i++) {
                var cfg = config[i];
                List<Entry> list;
                var entry = new Entry { value = cfg.value, applyColor = cfg.applyColor, graphic = cfg.value.GetComponent<Graphic>() };
                // Several rows for one item share a list, so one update reaches all of them.
                if(itemToValue.TryGetValue(cfg.item, out list)) {
                    list.Add(entry);
                } else {
                    list = new List<Entry>();
                    list.Add(entry);
                    itemToValue.Add(cfg.item, list);
                }
            }
        }

        public override void SetValue(int index, float value) {
            // The index is reinterpreted as an InventoryItem value, and items without config rows
            // are ignored.
            var item = (InventoryItem)index;
            List<Entry> entries;
            if(itemToValue.TryGetValue(item, out entries)) {
                if(entries == null) return;
                HUDColor.ColorLevel level = null;
                // Without a HUDColor, or when no band matches, graphics keep their current color.
                if(color != null) level = color.FindThreshold(value);
                for(int i = 0; i < entries.Count; i++) {
                    var entry = entries[i];
                    // The original index is passed on, so child widgets receive the item number as
                    // their index.
                    entry.value.SetValue(index, value);
                    if(level != null && entry.applyColor) entry.graphic.color = level.color;
                }
            }
        }

        public override void SetValue(int index, string value) {
            int val;
            if(int.TryParse(value, out val)) {
                SetValue(index, val);
            }
        }
    }
}
