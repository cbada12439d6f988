/*
 * Menu control that cycles through the screen resolutions Unity reports and hands each pick to a
 * callback; it does not change the screen mode itself. The constructor stops with an exception
 * when the list is empty. AttachTo finds the current resolution in the list and shows it. Left and
 * right moves, clicks and submit then step the index with wrap-around. CleanUp removes the trigger
 * subscriptions that AttachTo added.
 */
using System;
using Butcher.Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityShared.Menu;

namespace Butcher.UI.Menu {
    public class ResolutionSetting : IMenuActionHandler {
        private Action<Resolution> onChange;

        /// <summary>
        /// Position in Screen.resolutions; Array.IndexOf leaves it at -1 when the current
        /// resolution is not in the list.
        /// </summary>
        private int index = -1;

        private ValueElement value;
        private MenuEventTriggers triggers;

        public ResolutionSetting(Action<Resolution> onChange) {
            this.onChange = onChange;

            Init();
        }

        private void Init() {
            if(Screen.resolutions.Length == 0) {
                // With no resolution there is nothing to cycle through, so construction fails here
                // instead.
                throw new System.Exception("There's no available resolution.");
            }
        }

        public void AttachTo(UIBehaviour element) {
            triggers = element.GetComponent<MenuEventTriggers>();
            value = element.GetComponentInChildren<ValueElement>();

            // If the current resolution is not found, the next step up lands on 0, and a step down
            // goes to -2 and wraps to the last entry.
            index = Array.IndexOf(Screen.resolutions, Screen.currentResolution);
            value.SetValue(Config.ResolutionToString(Screen.currentResolution));

            triggers.onSubmit += OnSubmit;
            triggers.onPointerClick += OnPointerClick;
            triggers.onMove += OnMove;
        }

        private void OnMove(BaseEventData data) {
            var axisData = data as AxisEventData;

            if(axisData.moveDir == MoveDirection.Left) { SubMenu.PlayActionSound(); ExecuteReversed(); }
            if(axisData.moveDir == MoveDirection.Right) { SubMenu.PlayActionSound(); Execute(); }
        }

        private void OnPointerClick(BaseEventData data) {
            var pointerData = data as PointerEventData;

            if(pointerData.button == PointerEventData.InputButton.Left) Execute();
            else ExecuteReversed();
        }

        private void OnSubmit(BaseEventData data) {
            Execute();
        }

        public void Execute() {
            index++;
            if(index >= Screen.resolutions.Length) index = 0;

            OnChange();
        }

        public void ExecuteReversed() {
            index--;
            if(index < 0) index = Screen.resolutions.Length - 1;

            OnChange();
        }

        private void OnChange() {
            // Screen.resolutions is read again on each call, and an index outside the current list
            // skips both the label update and the callback.
            if(index >= 0 && index < Screen.resolutions.Length) {
                Resolution res = Screen.resolutions[index];
                value.SetValue(Config.ResolutionToString(res));
                // When no callback was given, only the label changes.
                if(onChange != null) onChange(res);
            }
        }

        public void CleanUp() {
            triggers.onSubmit -= OnSubmit;
            triggers.onPointerClick -= OnPointerClick;
            triggers.onMove -= OnMove;
        }
    }
}
