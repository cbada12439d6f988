/*
 * Takes the EventSystem's pointer, navigation and selection callbacks for this UI object and
 * raises each one again as a C# event. ExposedButton and HoverEffect subscribe to these events. An
 * event fires only when it has subscribers. All but deselect also need the Selectable on this
 * object to be interactable, or no Selectable at all. Pointer down, up, enter and click are also
 * dropped while the application lacks focus.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

namespace UnityShared.Menu
{
    public class MenuEventTriggers : MonoBehaviour, 
        IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IMoveHandler, IScrollHandler, ISelectHandler, IDeselectHandler, ISubmitHandler, ICancelHandler
      {

          /// <summary>
          /// Set in Awake; when this is null, Interactable treats the object as interactable.
          /// </summary>
          Selectable selectable;

        public event Action<BaseEventData> onCancel;

        public event Action<BaseEventData> onDeselect;

        public event Action<BaseEventData> onPointerClick;

        public event Action<BaseEventData> onPointerDown;

        public event Action<BaseEventData> onPointerEnter;

        public event Action<BaseEventData> onPointerExit;

        public event Action<BaseEventData> onPointerUp;

        public event Action<BaseEventData> onScroll;

        public event Action<BaseEventData> onSelect;

        public event Action<BaseEventData> onSubmit;

        public event Action<BaseEventData> onMove;

        void Awake()
        {
            selectable = GetComponent<Selectable>();
        }

        bool Interactable
        {
            get { return (selectable == null || selectable.interactable); }
        }

        /// <summary>
        /// Starts true and is updated by OnApplicationFocus, which Unity calls when the application
        /// gains or loses focus.
        /// </summary>
        private bool isFocused = true;

        void OnApplicationFocus(bool focusStatus)
        {
            isFocused = focusStatus;

        }




        public void OnCancel(BaseEventData eventData)
        { 
            if (onCancel != null && Interactable)
            {
                onCancel(eventData);
            }
        }

        /// <summary>
        /// Unlike the other events, deselect fires even when the Selectable isn't interactable.
        /// </summary>
        public void OnDeselect(BaseEventData eventData) 
        { 
            if (onDeselect != null)
            {
                onDeselect(eventData);
            }
        }

        /// <summary>
        /// HoverEffect also calls this directly to forward clicks.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) 
        {
            if (!isFocused) { return; }

            if (onPointerClick != null && Interactable)
            { 
                onPointerClick(eventData); 
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!isFocused) { return; }
            if (onPointerDown != null && Interactable)
            {
                onPointerDown(eventData);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!isFocused) { return; }
            if (onPointerEnter != null && Interactable)
            {
                onPointerEnter(eventData);
            }
        }

        /// <summary>
        /// Exit has no focus check, so it still fires while the application is unfocused.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (onPointerExit != null && Interactable)
            {
                onPointerExit(eventData);
            }
        }

        public void OnPointerUp(PointerEventData eventData) 
        {
            if (!isFocused) { return; }
            if (onPointerUp != null && Interactable)
            {
                onPointerUp(eventData);
            }
        }

        public void OnScroll(PointerEventData eventData)
        {
            if (onScroll != null && Interactable)
            {
                onScroll(eventData);
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (onSelect != null && Interactable)
            {
                onSelect(eventData);
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (onSubmit != null && Interactable)
            {
                onSubmit(eventData);
            }
        }

        /// <summary>
        /// AxisEventData derives from BaseEventData, so it can be passed to the same kind of
        /// handler.
        /// </summary>
        public void OnMove(AxisEventData eventData)
        {
            if (onMove != null && Interactable)
            {
                onMove(eventData);
            }
        }
    }
}
