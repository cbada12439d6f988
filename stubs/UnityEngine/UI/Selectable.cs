// Stand-in for UnityEngine.UI's Selectable, Button, Toggle, ToggleGroup and ScrollRect (Unity is not
// available here): selection, arrow-key navigation to a neighbour, clicks, submit and toggling.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler
	{
		protected enum SelectionState
		{
			Normal,
			Highlighted,
			Pressed
		}

		[SerializeField]
		private bool interactableFlag = true;

		[SerializeField]
		private Graphic target;

		public bool interactable
		{
			get { return interactableFlag; }
			set
			{
				interactableFlag = value;
				if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
				{
					EventSystem.current.SetSelectedGameObject(null);
				}
			}
		}

		public Graphic targetGraphic
		{
			get { return target; }
			set { target = value; }
		}

		/// <summary>Interactable, and no CanvasGroup above it (itself included) forbids interaction.</summary>
		public virtual bool IsInteractable()
		{
			if (!interactableFlag)
			{
				return false;
			}
			for (Transform t = transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
				{
					if (group.enabled && !group.interactable)
					{
						return false;
					}
				}
			}
			return true;
		}

		public virtual void Select()
		{
			EventSystem system = EventSystem.current;
			if (system == null || system.alreadySelecting)
			{
				return;
			}
			system.SetSelectedGameObject(gameObject);
		}

		/// <summary>
		/// The neighbour in a local direction: among the other active interactable Selectables whose
		/// centre lies ahead of this one's centre, the one with the least distance ahead plus twice
		/// its distance off the line of the direction.
		/// </summary>
		private Selectable Neighbour(Vector3 localDirection)
		{
			Vector3 direction = (transform.rotation * localDirection).normalized;
			Vector3 here = WorldCentre(this);
			Selectable nearest = null;
			float nearestCost = float.MaxValue;
			foreach (Selectable other in Object.FindObjectsOfType<Selectable>())
			{
				if (other == this || !other.isActiveAndEnabled || !other.IsInteractable())
				{
					continue;
				}
				Vector3 offset = WorldCentre(other) - here;
				float ahead = Vector3.Dot(direction, offset);
				if (ahead <= 0f)
				{
					continue;
				}
				float aside = (offset - direction * ahead).magnitude;
				float cost = ahead + 2f * aside;
				if (cost < nearestCost)
				{
					nearestCost = cost;
					nearest = other;
				}
			}
			return nearest;
		}

		private static Vector3 WorldCentre(Selectable s)
		{
			RectTransform rt = s.transform as RectTransform;
			Vector3 local = Vector3.zero;
			if (rt != null)
			{
				Rect r = rt.rect;
				local = new Vector3(r.center.x, r.center.y, 0f);
			}
			return s.transform.TransformPoint(local);
		}

		public virtual void OnMove(AxisEventData eventData)
		{
			Selectable next = null;
			switch (eventData.moveDir)
			{
				case MoveDirection.Left:
					next = Neighbour(Vector3.left);
					break;
				case MoveDirection.Right:
					next = Neighbour(Vector3.right);
					break;
				case MoveDirection.Up:
					next = Neighbour(Vector3.up);
					break;
				case MoveDirection.Down:
					next = Neighbour(Vector3.down);
					break;
			}
			if (next != null && next.IsActive())
			{
				eventData.selectedObject = next.gameObject;
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			}
		}

		/// <summary>Nothing here draws, so a state has no look to apply.</summary>
		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		private readonly ButtonClickedEvent clicked = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return clicked; }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
		}

		private void Press()
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			clicked.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[SerializeField]
		private bool on;

		public bool isOn
		{
			get { return on; }
			set { on = value; }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				Flip();
			}
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Flip();
		}

		private void Flip()
		{
			if (IsActive() && IsInteractable())
			{
				on = !on;
			}
		}
	}

	/// <summary>Marks a group of radio buttons; the menu only tells it apart from other elements.</summary>
	public class ToggleGroup : UIBehaviour
	{
	}

	/// <summary>Nothing in this game carries content to scroll, so the position is only kept.</summary>
	public class ScrollRect : UIBehaviour
	{
		public float verticalNormalizedPosition { get; set; }
	}
}
