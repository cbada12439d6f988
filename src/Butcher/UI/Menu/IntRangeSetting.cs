/*
 * Menu control that steps an integer setting through rangeMin to rangeMax with wrap-around.
 * AttachTo binds it to a menu element: it shows the current value and subscribes to the setting's
 * change event and to the element's submit, click and move triggers. CleanUp removes those
 * subscriptions, one call for each AttachTo. Changes are written to the setting, and the label is
 * refreshed only through the setting's onChange event.
 */
using Butcher.Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityShared.Menu;

namespace Butcher.UI.Menu {
    public class IntRangeSetting : IMenuActionHandler {
        private Config.Setting<int> setting;
        private int rangeMin, rangeMax;
        /// <summary>
        /// Local copy of the stepped value, taken from the setting in AttachTo; it stays -1 until
        /// then.
        /// </summary>
        private int settingValue = -1;

        private ValueElement value;
        private MenuEventTriggers triggers;

        public IntRangeSetting(Config.Setting<int> setting, int rangeMin, int rangeMax) {
            this.setting = setting;
            this.rangeMin = rangeMin;
            this.rangeMax = rangeMax;
        }

        public void AttachTo(UIBehaviour element) {
            triggers = element.GetComponent<MenuEventTriggers>();
            value = element.GetComponentInChildren<ValueElement>();

            value.SetValue(setting.Value.ToString());

            setting.onChange += OnSettingChange;
            settingValue = setting.Value;

            triggers.onSubmit += OnSubmit;
            triggers.onPointerClick += OnPointerClick;
            triggers.onMove += OnMove;
        }

        private void OnMove(BaseEventData data) {
            var axisData = data as AxisEventData;

            // Left steps down and right steps up, each with the menu action sound; up and down
            // moves do nothing.
            if(axisData.moveDir == MoveDirection.Left) { SubMenu.PlayActionSound(); ExecuteReversed(); }
            if(axisData.moveDir == MoveDirection.Right) { SubMenu.PlayActionSound(); Execute(); }
        }

        private void OnPointerClick(BaseEventData data) {
            var pointerData = data as PointerEventData;

            // A left click steps up and any other mouse button steps down; submit also steps up.
            if(pointerData.button == PointerEventData.InputButton.Left) Execute();
            else ExecuteReversed();
        }

        private void OnSubmit(BaseEventData data) {
            Execute();
        }

        public void Execute() {
            // Example with a range of 0 to 3: stepping up from 3 gives 0, and stepping down from 0
            // in ExecuteReversed gives 3.
            settingValue++;
            if(settingValue > rangeMax) settingValue = rangeMin;

            OnChange();
        }
        public void ExecuteReversed() {
            settingValue--;
            if(settingValue < rangeMin) settingValue = rangeMax;

            OnChange();
        }

        private void OnChange() {
            setting.Value = settingValue;
        }

        /// <summary>
        /// Shows setting.Value rather than the event argument.
        /// </summary>
        private void OnSettingChange(object val) {
            value.SetValue(setting.Value.ToString());
        }

        public void CleanUp() {
            triggers.onSubmit -= OnSubmit;
            triggers.onPointerClick -= OnPointerClick;
            triggers.onMove -= OnMove;

            setting.onChange -= OnSettingChange;
        }

    }
}
