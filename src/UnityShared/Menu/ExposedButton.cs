/*
 * Extends the UI button so that a right mouse press and release also drive its pressed and
 * highlighted looks, and lets other code set those looks directly. Awake subscribes only when a
 * MenuEventTriggers component sits on the same object. Every transition passes false for the
 * instant flag, so the button's normal color or sprite transition runs rather than snapping.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityShared.Menu
{
    public class ExposedButton : Button
    {
        protected override void Awake()
        {
            base.Awake();
            MenuEventTriggers pet = GetComponent<MenuEventTriggers>();
            if (pet != null)
            {
                pet.onPointerDown += OnPointerDown;
                pet.onPointerUp += OnPointerUp;
            }
        }

        private void OnPointerDown(BaseEventData bed)
        {
            var ped = bed as PointerEventData;
            // Only the right button is handled here, because the base Button already reacts to
            // left presses itself.
            if (ped.button == PointerEventData.InputButton.Right)
            {
                SetPressed();
            }
        }

        private void OnPointerUp(BaseEventData bed)
        {
            var ped = bed as PointerEventData;
            if (ped.button == PointerEventData.InputButton.Right)
            {
                // Releasing the right button returns the button to Highlighted, not Normal.
                SetHighlighted();
            }
        }

        public void SetPressed()
        {
            DoStateTransition(SelectionState.Pressed, false);
        }

        public void SetHighlighted()
        {
            DoStateTransition(SelectionState.Highlighted, false);
        }

        public void SetNormal()
        {
            DoStateTransition(SelectionState.Normal, false);
        }

        private void ReselectFix()
        {
            SetHighlighted();
        }

    }
}
