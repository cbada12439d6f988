/*
 * Menu setting that cycles through the connected displays by index. It shows the chosen index in a
 * value element and passes each choice to the onChange callback. The constructor throws when no
 * display exists. AttachTo must run before input arrives, since it fetches the triggers and value
 * element and subscribes three handlers. CleanUp removes those same three handlers.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityShared.Menu;

namespace Butcher.UI.Menu {

	public class DisplayNumberSetting : IMenuActionHandler {

		private Action<Display, int> onChange;
		private ValueElement value;
		private MenuEventTriggers triggers;
		private int index = -1;

		public DisplayNumberSetting(Action<Display, int> onChange) {
			this.onChange = onChange;

			Init();
		}

		private void Init() {
			if (Display.displays.Length == 0)
				throw new Exception("There's no available display.");
		}

		/// <summary>
		/// The UI element, where the setting could be represented by a value and modified by left/right buttons.
		/// </summary>
		public void AttachTo(UIBehaviour element) {
			triggers = element.GetComponent<MenuEventTriggers>();
			value = element.GetComponentInChildren<ValueElement>();

			// IndexOf returns -1 when Display.main is absent from the list; the next Execute then
			// moves to 0.
			index = Array.IndexOf(Display.displays, Display.main);
			value.SetValue(index.ToString());

			triggers.onSubmit += OnSubmit;
			triggers.onPointerClick += OnPointerClick;
			triggers.onMove += OnMove;
		}

		private void OnMove(BaseEventData data) {
			var axis = data as AxisEventData;
			// Left steps back and Right steps forward; up and down are ignored.
			if (axis.moveDir == MoveDirection.Left) {
				SubMenu.PlayActionSound();
				ExecuteReversed();
			}
			if (axis.moveDir == MoveDirection.Right) {
				SubMenu.PlayActionSound();
				Execute();
			}
		}

		private void OnPointerClick(BaseEventData data) {
			var pdata = data as PointerEventData;
			// A left click advances and any other button steps back.
			if (pdata.button == PointerEventData.InputButton.Left) {
				Execute();
			} else {
				ExecuteReversed();
			}
		}

		private void OnSubmit(BaseEventData data) {
			Execute();
		}

		public void Execute() {
			index++;
			// Wraps around: with 2 displays, index 1 goes to 2 and then resets to 0.
			if (index >= Display.displays.Length)
				index = 0;
			OnChange();
		}

		public void ExecuteReversed() {
			index--;
			// From index 0 this wraps to the last display.
			if (index < 0)
				index = Display.displays.Length-1;
			OnChange();
		}

		private void OnChange() {
			// Only an index inside the display array is shown and passed to the callback.
			if (index >= 0 && index < Display.displays.Length) {
				var display = Display.displays[index];
				value.SetValue(index.ToString());

				if (onChange != null)
					onChange(display, index);
			}
		}

		public void CleanUp() {
			triggers.onSubmit -= OnSubmit;
			triggers.onPointerClick -= OnPointerClick;
			triggers.onMove -= OnMove;
		}
	}
}
