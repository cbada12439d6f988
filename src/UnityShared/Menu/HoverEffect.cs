/*
 * Tints a Graphic with the hover color when the pointer enters and the normal color when it
 * leaves, and passes clicks on to another MenuEventTriggers. Handlers are attached in Awake only
 * if a MenuEventTriggers is on the same object, so all three go through that component's
 * interactable and focus checks.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityShared.Menu
{
    public class HoverEffect : MonoBehaviour
    {
        [SerializeField]
        private Graphic graphic;
        [SerializeField]
        private Color hoverColor;
        [SerializeField]
        private Color normalColor;

        [SerializeField]
        private MenuEventTriggers clicksTarget;

        private void Awake()
        {
            MenuEventTriggers pet = GetComponent<MenuEventTriggers>();
            if (pet != null)
            {
                pet.onPointerEnter += OnHoverEnter;
                pet.onPointerExit += OnHoverExit;
                pet.onPointerClick += OnPointerClick;
            }
        }

        private void OnPointerClick(BaseEventData bed)
        {
            // The cast is needed because the target's OnPointerClick takes PointerEventData, while
            // the event hands over BaseEventData.
            clicksTarget.OnPointerClick((PointerEventData)bed);

        }

        private void OnHoverEnter(BaseEventData bed)
        {
            graphic.color = hoverColor;
        }

        private void OnHoverExit(BaseEventData bed)
        {
            graphic.color = normalColor;
        }
        
    }
}
